/*
 * Caches one character's score, kills, deaths, assists and Elo, held on the owning player's
 * properties under keys suffixed with the character ID, so one player's characters keep separate
 * values. Getters load lazily, setters write both the cache and the property, and the
 * property-change callback refreshes the cache. In team arena fights, a kill update also grants
 * kill experience.
 */
using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;
using Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

[RequireComponent(typeof(CharacterState))]
[RequireComponent(typeof(CharacterExpInBattle))]
public class CharacterScore : PunBehaviour 
{
	public int Score 
	{
		get 
		{
			// -1 marks a value not yet loaded, so the first read fetches it from the owner and
			// later reads use the cache. The other stats follow the same pattern.
			if (this.score == -1) 
			{
				this.score = photonView.owner.GetScore(characterState.characterID);
			}
			return this.score;
		}
		set 
		{
			this.score = value;
			// The cache changes at once, without waiting for the property-change callback.
			photonView.owner.SetScore(characterState.characterID, this.score);
		}
	}
	
	public int KillCount 
	{
		get 
		{
			if (this.killCount == -1) 
			{
				this.killCount = photonView.owner.GetKillCount(characterState.characterID);
			}
			return this.killCount;
		}
		set 
		{
			this.killCount = value;
			photonView.owner.SetKillCount(characterState.characterID, this.killCount);
		}
	}

	public int DieCount
	{
		get 
		{
			if (this.dieCount == -1) 
			{
				this.dieCount = photonView.owner.GetDieCount(characterState.characterID);
			}
			return this.dieCount;
		}
		set 
		{
			this.dieCount = value;
			photonView.owner.SetDieCount(characterState.characterID, this.dieCount);
		}
	}
	
	public int AssistCount 
	{
		get 
		{
			if (this.assistCount == -1) 
			{
				this.assistCount = photonView.owner.GetAssistCount(characterState.characterID);
			}
			return this.assistCount;
		}
		set 
		{
			this.assistCount = value;
			photonView.owner.SetAssistCount(characterState.characterID, this.assistCount);
		}
	}
	
	public int Elo 
	{
		get 
		{
			if (this.elo == -1) 
			{
				this.elo = photonView.owner.GetElo(characterState.characterID);
			}
			return this.elo;
		}
		set 
		{
			this.elo = value;
			photonView.owner.SetElo(characterState.characterID, this.elo);
		}
	}

	[SerializeField]
	private int score = -1;
	
	[SerializeField]
	private int killCount = -1;
	
	[SerializeField]
	private int dieCount = -1;
	
	[SerializeField]
	private int assistCount = -1;
	
	[SerializeField]
	private int elo = -1;

	private CharacterState characterState;

	private CharacterExpInBattle characterExpInBattle;

	private TimeController timeController;
	
	private void Awake() 
	{
		characterState = GetComponent<CharacterState>();
		
		characterExpInBattle = GetComponent<CharacterExpInBattle>();

		timeController = FindObjectOfType<TimeController>();
	}

	public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) 
	{
		PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
		
		Hashtable propertiesThatChanged = playerAndUpdatedProps[1] as Hashtable;
		
		if (player == null || propertiesThatChanged == null) 
		{
			return;
		}
		
		// Only the owner's changes count, and only keys ending in this character's ID: character 2
		// listens for "score2", "score_kill2", "mmr_elo2" and so on.
		if (photonView.owner == player) 
		{
			if (propertiesThatChanged.ContainsKey("score" + characterState.characterID.ToString())) 
			{
				score = photonView.owner.GetScore(characterState.characterID);
			}
			
			if (propertiesThatChanged.ContainsKey("score_kill" + characterState.characterID.ToString())) 
			{
				killCount = photonView.owner.GetKillCount(characterState.characterID);

				// This runs on every client whose copy gets the callback, for any kill-key change
				// while the team arena timer is fighting and the count is above zero. Both the
				// popup and the grant use killed_exp.
				if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA && timeController.timerMode == TimeController.TimerModeType.FIGHTING && killCount > 0)
				{
					characterExpInBattle.PopupExpHUD(CharacterExpInBattle.ReceiveExpType.FROM_KILL, characterExpInBattle.GetLevelUpModel().killed_exp);	
					characterExpInBattle.DecentralizedAddExpInBattle(CharacterExpInBattle.ReceiveExpType.FROM_KILL, characterExpInBattle.GetLevelUpModel().killed_exp);
				}
			}
			
			if (propertiesThatChanged.ContainsKey("score_die" + characterState.characterID.ToString())) 
			{
				dieCount = photonView.owner.GetDieCount(characterState.characterID);
			}
			
			if (propertiesThatChanged.ContainsKey("score_assist" + characterState.characterID.ToString())) 
			{
				assistCount = photonView.owner.GetAssistCount(characterState.characterID);
			}
			
			if (propertiesThatChanged.ContainsKey("mmr_elo" + characterState.characterID.ToString())) 
			{
				elo = photonView.owner.GetElo(characterState.characterID);
			}
		}
	}
}
