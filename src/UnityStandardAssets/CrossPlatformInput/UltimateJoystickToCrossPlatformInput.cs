/*
 * Bridges an UltimateJoystick, looked up by name, to CrossPlatformInputManager's virtual input.
 * Awake uses axesToUse to decide which of the horizontal and vertical virtual axes to create and
 * register, and adds a virtual button when useAsButton is set. Update then copies the joystick
 * position into the axes and its state into the button every frame, and OnDestroy unregisters by
 * the same names. m_UseX and m_UseY are fixed in Awake, but useAsButton and the names are read
 * again later, so they should stay as they were at Awake.
 */
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public class UltimateJoystickToCrossPlatformInput : MonoBehaviour
    {
        // enum that determines which axes are used
        public enum AxisOption
        {              
            Both, // Use both
            OnlyHorizontal, // Only horizontal
            OnlyVertical // Only vertical
        }
        
        public AxisOption axesToUse = AxisOption.Both; // The options for the axes that the still will use
        [SerializeField]
        private string joystickName = "Left";
        public string horizontalAxisName = "Horizontal"; // The name given to the horizontal axis for the cross platform input
        public string verticalAxisName = "Vertical"; // The name given to the vertical axis for the cross platform input
        public string buttonName = "Fire"; // The name of the button that will be used for cross platform input
        
        private bool m_UseX; // Toggle for using the x axis
        private bool m_UseY; // Toggle for using the Y axis
        private CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; // Reference to the joystick in the cross platform input
        private CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis; // Reference to the joystick in the cross platform input

        
        public bool useAsButton;
        CrossPlatformInputManager.VirtualButton m_Button;

        void Update()
        {
            // The x and y components go to the axes unchanged each frame, with no smoothing here.
            UpdateVirtualAxes(UltimateJoystick.GetPosition(joystickName));
            UpdateVirtualButton(UltimateJoystick.GetJoystickState(joystickName));
        }

        void UpdateVirtualAxes(Vector2 value)
        {
            if (m_UseX)
            {
                m_HorizontalVirtualAxis.Update(value.x);
            }

            if (m_UseY)
            {
                m_VerticalVirtualAxis.Update(value.y);
            }
        }

        void UpdateVirtualButton(bool state)
        {
            // m_Button exists only when useAsButton was true in Awake, so this check keeps Pressed
            // and Released from running without it.
            if (!useAsButton)
                return;

            // Pressed or Released is sent on every frame according to the current state, not only
            // when the state changes.
            if (state)
            {
                m_Button.Pressed();
            }
            else
            {
                m_Button.Released();
            }
        }

        void Awake()
        {
            // For example, OnlyVertical gives m_UseX false and m_UseY true, so only the vertical
            // axis is created, registered, updated and later unregistered.
            m_UseX = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyHorizontal); // Gives the toggle the correct value
            m_UseY = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyVertical); // Gives the toggle the correct value

            if (m_UseX)
            {
                m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
                CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
            }
            if (m_UseY)
            {
                m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
                CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
            }

            if (useAsButton)
            {
                m_Button = new CrossPlatformInputManager.VirtualButton(buttonName);
                CrossPlatformInputManager.RegisterVirtualButton(m_Button);
            }
        }

        void OnDestroy()
        {
            // Unregisters by name, so the names must not change between Awake and destruction.
            if (m_UseX)
            {
                CrossPlatformInputManager.UnRegisterVirtualAxis(horizontalAxisName);
            }
            if (m_UseY)
            {
                CrossPlatformInputManager.UnRegisterVirtualAxis(verticalAxisName);
            }
            if (useAsButton)
            {
                CrossPlatformInputManager.UnRegisterVirtualButton(buttonName);
            }
        }
    }
}
