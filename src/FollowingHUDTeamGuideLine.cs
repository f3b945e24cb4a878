/*
 * Shows exactly one of two markers, ally or enemy, for a character by comparing its CharacterTeam
 * with the local player's. In team modes the choice is remade every frame once both teams are
 * known, and in the tutorial both markers are hidden while the character is DYING or DEAD. Other
 * modes decide only once, by reference.
 */
using UnityEngine;

public class FollowingHUDTeamGuideLine : MonoBehaviour {

	[SerializeField]
    private Transform allyGuide;
	[SerializeField]
    private Transform enemyGuide;

	[SerializeField]
    private CharacterTeam targetCharacterTeam;
    public CharacterTeam TargetCharacterTeam{
		set { targetCharacterTeam = value; }
		get { return targetCharacterTeam; }
	}

    private CharacterTeam local0thCharacterTeam;
	private bool isColorAssigned;

	void LateUpdate(){

		// The local player's character comes from the Photon player's TagObject and is cached.
		if (local0thCharacterTeam == null) local0thCharacterTeam = ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>();


		if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_DEATHMATCH || RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA) {
			// Both teams must be known and not NONE before any marker is chosen.
			if (targetCharacterTeam != null && targetCharacterTeam.Team != CharacterTeamType.NONE && local0thCharacterTeam != null && local0thCharacterTeam.Team != CharacterTeamType.NONE){
                isColorAssigned = true;


		    // Returning here skips SetColor. Once the character leaves DYING or DEAD, the next
		    // frame turns one marker back on.
		    if((ServerNetworkManager.Instance.inTutorial))
           {
               if( (targetCharacterTeam.GetComponent<CharacterState>().CurrentState == CharacterStateType.DYING || targetCharacterTeam.GetComponent<CharacterState>().CurrentState == CharacterStateType.DEAD))
               {
                   allyGuide.gameObject.SetActive(false);
                   enemyGuide.gameObject.SetActive(false);
                   return;
               }
           }

				if (local0thCharacterTeam.Team == targetCharacterTeam.Team) {
					SetColor(true);
				} else {
					SetColor(false);
				}
			}

		} else {
			if (!isColorAssigned) {

                isColorAssigned = true;
				
				if (local0thCharacterTeam == targetCharacterTeam) {
					SetColor(true);
				} else {
					SetColor(false);
				}

			}

		}


	}

	/// <summary>
	/// Both markers are always toggled together, so exactly one stays active.
	/// </summary>
	public void SetColor(bool isAlly){
		if (isAlly) {
			allyGuide.gameObject.SetActive (true);
			enemyGuide.gameObject.SetActive (false);
		} else {
			allyGuide.gameObject.SetActive (false);
			enemyGuide.gameObject.SetActive (true);
		}
	}
}
