/*
 * Names a character and announces it. On network instantiation it derives a nickname and owner
 * identifier from the spawn data and sender, registers with the floating HUD and posts an enter
 * feed. On destroy it unregisters and, while still connected, posts a leave feed.
 */
using System;
using UnityEngine;
using Photon;

[RequireComponent(typeof(CharacterSkin))]
public class CharacterName : PunBehaviour
{
	public string NickName
	{
		get
		{
			return nickname;
		}
	}

	public string Identifier
	{
		get
		{
			return identifier;
		}
	}

	public double spawnTimestamp { get; set; }


	[SerializeField]
	private string nickname;
	
	[SerializeField]
	private string identifier;


	private void OnDestroy()
	{
		UIViewFloatingHUD uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD>();

		if (uiViewFloatingHUD != null)
		{
			uiViewFloatingHUD.RemoveHUDCharacterName(this);
		}
		
		// 캐릭터는 당연히 포톤 끊기고 제거됨.
		if (PhotonNetwork.connected)
		{
			UIViewFeedHUD uiViewFeedHUD = FindObjectOfType<UIViewFeedHUD>();
			
			if (uiViewFeedHUD != null)
			{
				uiViewFeedHUD.AddNormalFeed(String.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Ingame.feed_leave"), NickName));
			}
		}
	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		// identifier is the sender's actor ID as text. instantiationData[2] is the character ID: 0
		// marks the player's own character and any other value an AI it spawned.
		identifier = info.sender.ID.ToString();

		int characterID = (int)photonView.instantiationData[2];
		
		spawnTimestamp = info.timestamp;
		
		if (info.sender != PhotonNetwork.player) 
		{
			if (characterID != 0) 
			{
				gameObject.name = string.Format("Character (Remote AI, {0} (Of player {1}))", characterID, identifier);

				// AI nicknames come from instantiationData[3] when it is present and non-null;
				// otherwise a random name for that character ID is used.
				if (photonView.instantiationData.Length < 4 || photonView.instantiationData[3] == null) 
				{
					nickname = ServerNetworkManager.Instance.GetRandomName(characterID);
				} 
				else 
				{
					nickname = (string)photonView.instantiationData[3];
				}
			} 
			else 
			{
				gameObject.name = string.Format("Character (Remote, {0})", identifier);
				
				nickname = info.sender.NickName;
				
				// Only player characters become their owner's TagObject, so AI characters never
				// replace it.
				info.sender.TagObject = gameObject;
			}
		} 
		else 
		{
			// The local and remote branches differ only in the GameObject name, for example
			// "Character (Remote AI, 3 (Of player 2))".
			if (characterID != 0) 
			{
				gameObject.name = string.Format("Character (Local AI, {0} (Of player {1}))", characterID, identifier);

				if (photonView.instantiationData.Length < 4 || photonView.instantiationData[3] == null) 
				{
					nickname = ServerNetworkManager.Instance.GetRandomName(characterID);
				} 
				else 
				{
					nickname = (string)photonView.instantiationData[3];
				}
			} 
			else 
			{
				gameObject.name = string.Format("Character (Local, {0})", identifier);
				
				nickname = info.sender.NickName;
				
				info.sender.TagObject = gameObject;
			}
		}

		UIViewFloatingHUD uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD>();

		if (uiViewFloatingHUD != null)
		{
			uiViewFloatingHUD.AddHUDCharacterName(this);
		}
		
		UIViewFeedHUD uiViewFeedHUD = FindObjectOfType<UIViewFeedHUD>();
		
		if (uiViewFeedHUD != null)
		{
			uiViewFeedHUD.AddNormalFeed(String.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Ingame.feed_enter"), NickName));
		}
	}
}
