/*
 * Keeps a screen-space emoticon marker above a target character and shows the icon for that
 * character's current emoticon. Each LateUpdate projects the target's position plus hudOffset
 * through the cached main camera into screen pixels. It then hides the whole marker for NONE, or
 * shows it with one of the four icons turned on. Because this runs in LateUpdate, the marker
 * follows positions after this frame's Update movement.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingHUDItemEmoticon : MonoBehaviour
{
    [SerializeField]
    private CharacterEmoticon target;    

    [SerializeField]
    private Transform itemToHideWhenValueIsNone;

    [SerializeField]
    private Transform happyEmoticon;

    [SerializeField]
    private Transform angryEmoticon;

    [SerializeField]
    private Transform sadEmoticon;

    [SerializeField]
    private Transform surprisedEmoticon;

    public CharacterEmoticon Target
    {
        get
        {
            return target;
        }
        set
        {
            target = value;
        }
    }

	/// <summary>
	/// World-space offset added before projection; the default places the marker 2 units above the
	/// target's pivot.
	/// </summary>
	public Vector3 hudOffset = new Vector3(0, 2f, 0);
    private Camera cameraToUse;

    void Awake()
    {
        // The camera is read once here, so a main camera that changes later is not used.
        cameraToUse = Camera.main;
    }
    
    void LateUpdate()
    {
        // With no target, the marker keeps its last position and visibility.
        if (target != null)
        {
            Vector2 interfacePosition = RectTransformUtility.WorldToScreenPoint(cameraToUse, target.transform.position + hudOffset);
            // The projected point is already in screen pixels, so it becomes the marker's position
            // directly, with z set to 0.
            transform.position = new Vector3(interfacePosition.x, interfacePosition.y, 0);          
            if (target.CurrentEmoticon == CharacterEmoticon.EmoticonType.NONE)
            {
                itemToHideWhenValueIsNone.gameObject.SetActive(false);
            }
            else
            {
                itemToHideWhenValueIsNone.gameObject.SetActive(true);
                // All four icons are turned off first so only the matched one stays on; a value
                // with no case leaves all four off while the container stays visible.
                happyEmoticon.gameObject.SetActive(false);
                angryEmoticon.gameObject.SetActive(false);
                sadEmoticon.gameObject.SetActive(false);
                surprisedEmoticon.gameObject.SetActive(false);
                switch (target.CurrentEmoticon)
                {
                    case CharacterEmoticon.EmoticonType.ANGRY:
                        angryEmoticon.gameObject.SetActive(true);
                        break;
                    case CharacterEmoticon.EmoticonType.HAPPY:
                        happyEmoticon.gameObject.SetActive(true);
                        break;
                    case CharacterEmoticon.EmoticonType.SAD:
                        sadEmoticon.gameObject.SetActive(true);
                        break;
                    case CharacterEmoticon.EmoticonType.SURPRISED:
                        surprisedEmoticon.gameObject.SetActive(true);
                        break;
                }
            }
        }
    }

}
