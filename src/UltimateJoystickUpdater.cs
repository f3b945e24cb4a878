/*
 * When this UI element's rect changes size, tells every UltimateJoystick in the scene to update
 * its positioning.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class UltimateJoystickUpdater : UIBehaviour
{

    UltimateJoystick[] allJoysticks;

    protected override void OnRectTransformDimensionsChange()
    {
        StartCoroutine("YieldRepositioning");
    }

    IEnumerator YieldRepositioning()
    {
        // Waiting until the end of the frame lets the layout finish resizing before the joysticks
        // read it.
        yield return new WaitForEndOfFrame();

        allJoysticks = FindObjectsOfType(typeof(UltimateJoystick)) as UltimateJoystick[];
        for(int i = 0; i < allJoysticks.Length; i++)
        {
            allJoysticks[i].UpdatePositioning();
        }
    }
}
