/*
 * Each frame, places an experience bar and a level label for one character and fills them from
 * that character's level and progress. Its position comes from the matching HP HUD item, looked up
 * through UIViewFloatingHUD and offset left and up from it. When no such item is found, the
 * character's world position plus hudOffset is projected through the main camera instead. Nothing
 * happens until both Target and TargetState are set. A character that is neither ALIVE nor ON_MECH
 * has its bar moved out of view rather than deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using ExitGames.Client.Photon;

public class FloatingHUDItemExpInBattle : MonoBehaviour {

	public Vector3 hudOffset = new Vector3 (0, 2f, 0);

    [SerializeField]
    CharacterExpInBattle target;
    CharacterState targetState;
    public CharacterExpInBattle Target {
		set {
			target = value;
		}

		get {
			return target;
		}
	}

	public CharacterState TargetState {
		set {
			targetState = value;
		}

		get {
			return targetState;
		}
	}

	[SerializeField]
	Slider slider;

	[SerializeField]
	Image imgHP;

	[SerializeField]
	Text textLevel;

	[SerializeField]
	Transform itemToHideWhenValueIs0;

	Color enemyColor = new Color(0.9529412f, 0.25490198f, 0.3137255f);
	Color allyColor = Color.green;


	UIViewFloatingHUD uiViewFloatingHUD;
	FloatingHUDItemHP floatingHUDItemHP;

    RectTransform rect;

	Camera cameraToUse;


	void Awake(){

		cameraToUse = Camera.main;
		imgHP.color = Color.white; // dont know why this is needed but, color ignoring would happen without this line. maybe it is graphic update bug of Unity3d..
        // Resolved once here. LateUpdate later asks it for the HP item belonging to the same owner
        // and character ID.
        uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD> ();
        rect = GetComponent<RectTransform>();
    }

    CharacterTeam local0thCharacterTeam;
    CharacterTeam targetCharacterTeam;

    void ColorAssignAction()
    {
        if (local0thCharacterTeam == null) local0thCharacterTeam = ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>();
        if (targetCharacterTeam == null) targetCharacterTeam = targetState.GetComponent<CharacterTeam>();

        if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
        {
            if (local0thCharacterTeam.Team == targetCharacterTeam.Team)
            {
                SetColor(true);
            }
            else
            {
                SetColor(false);
            }
        }
        else
        {
            if (!isColorAssigned)
            {
                if (local0thCharacterTeam == targetCharacterTeam)
                {
                    SetColor(true);
                }
                else
                {
                    SetColor(false);
                }
                isColorAssigned = true;
            }
        }
    }

    bool isColorAssigned = false;

    void LateUpdate(){




        if (target != null && targetState != null) {


            // The lookup is cached once it succeeds. While it returns null, it is retried every
            // frame and the camera fallback below is used.
            if (floatingHUDItemHP == null)
            {
                floatingHUDItemHP = uiViewFloatingHUD.GetHUDHealth(targetState.photonView.owner, targetState.characterID);
            }

            Vector2 pos = Vector2.zero;


            if (floatingHUDItemHP != null)
            {
                var localPos = floatingHUDItemHP.GetComponent<RectTransform>().localPosition;
                // The bar sits 115 left of and 20 above the HP item. For example, an HP item at
                // local (300, 50) puts the bar at (185, 70).
                pos = new Vector3(localPos.x - 115f, localPos.y + 20f);
            }
            else
            {
                // The fallback gives screen pixels, shifted only horizontally by the same 115.
                pos = RectTransformUtility.WorldToScreenPoint (cameraToUse, target.transform.position + hudOffset);
                pos.x -= 115f;
            }


            if (targetState.CurrentState == CharacterStateType.ALIVE || targetState.CurrentState == CharacterStateType.ON_MECH)
            {
                rect.localPosition = new Vector3(pos.x, pos.y);
            }
            else
            {
                // x keeps tracking the character, but y = 10000 parks the bar out of view while
                // leaving it active.
                rect.localPosition = new Vector3(pos.x, 10000);
            }



            textLevel.text = target.level.ToString();


            // The progress value is copied straight into the slider each frame, with no smoothing.
            slider.value = target.process;
		}
	}

	/// <summary>
	/// Only the health image is tinted: green for allies and a fixed red for enemies.
	/// </summary>
	public void SetColor(bool isAlly){
		if (isAlly) {
			imgHP.color = allyColor;
		} else {
			imgHP.color = enemyColor;
		}
	}
}
