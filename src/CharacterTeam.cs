/*
 * Keeps a character's team in the owner's player properties under a key with the character ID and
 * caches it locally. It asks TeamController to assign teams whenever a character is instantiated
 * and tells the scoreboard when one is destroyed.
 */
using System.Collections;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

[RequireComponent(typeof(CharacterState))]
public class CharacterTeam : PunBehaviour 
{
	public CharacterTeamType Team 
	{
		get 
		{
			// NONE marks a team not yet loaded, so the first read fetches it. The setter writes
			// the cache and the property together.
			if (team == CharacterTeamType.NONE) 
			{
				team = photonView.owner.GetTeam(characterState.characterID);
			}
			
			return team;
		}
		set 
		{
			team = value;
			photonView.owner.SetTeam(characterState.characterID, team);
		}
	}
	
	[SerializeField]
	private CharacterTeamType team;

    public bool ShouldNotAssignedToAnyTeam;
	
	private CharacterState characterState;
	
	private void Awake() 
	{
		characterState = GetComponent<CharacterState>();
	}

	private void OnDestroy()
	{
		UIViewScoreboard uiViewScoreboard = FindObjectOfType<UIViewScoreboard>();

		if (uiViewScoreboard != null)
		{
			uiViewScoreboard.OnCharacterTeamDestroyed();
		}
	}
	
	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// This is the same value CharacterState sets, so the "team" key is correct whichever
		// instantiate callback runs first.
		characterState.characterID = (int)photonView.instantiationData[2];
		Debug.Log("CharacterTeam.OnPhotonInstantiate: Need to assign team. New character enters.");
		FindObjectOfType<TeamController>().AssignTeam();
	}
	
	public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) 
	{
		PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
		
		Hashtable propertiesThatChanged = playerAndUpdatedProps[1] as Hashtable;
		
		if (player == null || propertiesThatChanged == null) 
		{
			return;
		}
		
		if (photonView.owner == player) 
		{
			if (propertiesThatChanged.ContainsKey("team" + characterState.characterID.ToString())) 
			{
				team = photonView.owner.GetTeam(characterState.characterID);
			}
		}
	}
}
