/*
 * Pins a nickname label to a character on screen and colours it myColor or otherColor. Each
 * LateUpdate projects the named character's position plus hudOffset through the main camera, then
 * adds nickNameTextOffset in screen pixels. In the tutorial the label is moved off-screen instead
 * while the team's character is DYING or DEAD. Colour comes from comparing the local player's
 * CharacterTeam with TargetCharacterTeam, which can be set independently of TargetCharacterName.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using ExitGames.Client.Photon;

public class FloatingHUDItemNickName : MonoBehaviour {

	public Vector3 hudOffset = new Vector3 (0f, 2f, 0f);

	[SerializeField]
    private CharacterName targetCharacterName;
    public CharacterName TargetCharacterName {
		set {
			targetCharacterName = value;
		}

		get {
			return targetCharacterName;
		}
	}

	[SerializeField]
    private CharacterTeam targetCharacterTeam;
    public CharacterTeam TargetCharacterTeam {
		set {
			targetCharacterTeam = value;
		}

		get {
			return targetCharacterTeam;
		}
	}

    CharacterTeam local0thCharacterTeam;

    [SerializeField] Color myColor;
    [SerializeField] Color otherColor;

    bool isColorAssigned = false;

	[SerializeField]
    private Text nickNameText;

	Camera cameraToUse;

	[SerializeField] Vector2 nickNameTextOffset = new Vector2 (0, 10);

	public string NickName {
		get{ return nickNameText.text; }
		set { nickNameText.text = value; }
	}

	void Awake(){
		cameraToUse = Camera.main;
	}

	void LateUpdate(){
        if (targetCharacterName != null) {
			Vector2 pos = RectTransformUtility.WorldToScreenPoint (cameraToUse, targetCharacterName.transform.position + hudOffset);

            if (ServerNetworkManager.Instance.inTutorial && targetCharacterTeam != null
                && (targetCharacterTeam.GetComponent<CharacterState>().CurrentState == CharacterStateType.DYING || targetCharacterTeam.GetComponent<CharacterState>().CurrentState == CharacterStateType.DEAD))
            {
                // Moving the label 100000 units up hides it without deactivating it, so it
                // reappears as soon as the state changes.
                transform.position = Vector3.up * 100000;
            }
            else
            {
		        // For example, a projected point (400, 300) with the default offset (0, 10) puts
		        // the label at (400, 310).
		        transform.position = new Vector3(pos.x + nickNameTextOffset.x, pos.y + nickNameTextOffset.y);
            }
		}

        // This lookup is cached, and it runs even when no name target is set.
        if (local0thCharacterTeam == null) local0thCharacterTeam = ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>();


        // In team modes colouring waits until both teams are known and not NONE, then
        // repeats every frame.
        if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_DEATHMATCH || RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
        {
            if (targetCharacterTeam != null && targetCharacterTeam.Team != CharacterTeamType.NONE && local0thCharacterTeam != null && local0thCharacterTeam.Team != CharacterTeamType.NONE)
            {
                isColorAssigned = true;
                if (local0thCharacterTeam.Team == targetCharacterTeam.Team)
                {
                    SetColor(true);
                }
                else
                {
                    SetColor(false);
                }
            }
        }
        else
        {

            // Decided only once, by reference: myColor only for the local player's own character.
            // If TargetCharacterTeam is still unset at this point, the label stays otherColor.
            if (!isColorAssigned)
            {

                isColorAssigned = true;
                
                if (local0thCharacterTeam == targetCharacterTeam)
                {
                    SetColor(true);
                }
                else
                {
                    SetColor(false);
                }
            }
        }
	}

    public void SetColor(bool isMine)
    {
        if (isMine)
        {
            nickNameText.color = myColor;
        }
        else
        {
            nickNameText.color = otherColor;
        }
    }
}
