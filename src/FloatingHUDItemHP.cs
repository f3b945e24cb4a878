/*
 * Keeps a health bar pinned above one character and, for the variant flagged isAdditional, a
 * second bar for extra HP plus a ping label. Each LateUpdate projects the target's position plus
 * hudOffset through the main camera and moves the item to that screen point. It then feeds LeftHP
 * or LeftAdditionalHP into the slider. Only the main bar recolours itself, by comparing the local
 * Photon player's CharacterTeam with the target's. Both Target and TargetState must be set before
 * anything runs.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using ExitGames.Client.Photon;

public class FloatingHUDItemHP : MonoBehaviour {

	public Vector3 hudOffset = new Vector3 (0, 2f, 0);

	[SerializeField]
	bool isAdditional;

    [SerializeField]
    CharacterHealth target;
    CharacterState targetState;
    public CharacterHealth Target {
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
	Transform itemToHideWhenValueIs0;

	[SerializeField]
	Text textPing;

	Color enemyColor = new Color(0.9529412f, 0.25490198f, 0.3137255f);
	Color allyColor = Color.green;

	string pingLocalization = string.Empty;

	Camera cameraToUse;


	void Awake(){

		cameraToUse = Camera.main;
		// The localized format is fetched once and filled with the ping number in SetPingValue.
		pingLocalization = LanguageManager.Instance.GetTextValue("UI.Ingame.pingnum");

		if (!isAdditional) {
			// The main bar never shows ping. Only items flagged isAdditional keep the label
			// active.
			textPing.gameObject.SetActive (false);
		}
	}

    CharacterTeam local0thCharacterTeam;
    CharacterTeam targetCharacterTeam;

    void ColorAssignAction()
    {
        // The local player's character is taken from the Photon player's TagObject and cached
        // after the first lookup.
        if(local0thCharacterTeam == null) local0thCharacterTeam = ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>();
        if(targetCharacterTeam == null) targetCharacterTeam = targetState.GetComponent<CharacterTeam>();

        // Team modes compare team values on every call, so a team change recolours the bar. Other
        // modes compare component references once, so only the local player's own character counts
        // as an ally.
        if(RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_DEATHMATCH || RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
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



			Vector2 pos = RectTransformUtility.WorldToScreenPoint (cameraToUse, target.transform.position + hudOffset);
			transform.position = new Vector3(pos.x, pos.y);

			float val = 0;

			if (isAdditional) {


				float targetVal = target.LeftAdditionalHP;

				// Moves 10 × deltaTime of the way toward the target value. For example, slider
				// 100, target 50 and dt 0.016 give 100 − 50 × 0.16 = 92. It snaps when either
				// value is 0, so filling from empty and draining to empty are immediate.
				if (slider.value != 0 && targetVal != 0) {
					val = Mathf.Lerp (slider.value, targetVal, Time.deltaTime * 10);
				} else {
					val = targetVal;
				}

			} else {
				
				val = target.LeftHP;
                ColorAssignAction();
            }


			// A zero value hides the item whatever the state. A nonzero value is applied only
			// while ALIVE or ON_MECH; otherwise the slider keeps its last value.
			if (val == 0) {
				itemToHideWhenValueIs0.gameObject.SetActive (false);
				slider.value = val;
			} else {

				if (targetState.CurrentState == CharacterStateType.ALIVE || targetState.CurrentState == CharacterStateType.ON_MECH) {
					itemToHideWhenValueIs0.gameObject.SetActive (true);
					slider.value = val;
				}
			}
		}
	}

	public void SetColor(bool isAlly){
		if (isAlly) {
			imgHP.color = allyColor;
		} else {
			imgHP.color = enemyColor;
		}
	}

	public void SetPingValue(int ping){

		// Under 300 is green, 300 to 599 is yellow, and 600 or more is red. For example, 450 shows
		// yellow.
		if (ping < 300) {
			textPing.color = Color.green;
		} else if (ping < 600) {
			textPing.color = Color.yellow;
		} else {
			textPing.color = Color.red;
		}

		textPing.text = string.Format (pingLocalization, ping);

	}

}
