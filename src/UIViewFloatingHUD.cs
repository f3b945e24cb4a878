/*
 * Creates, tracks and destroys the floating HUD widgets that follow characters: health bars,
 * extra-character health bars, nicknames, emoticons and in-battle experience. Each kind has its
 * own prefab and list. An Add call instantiates the prefab under this transform, links it to the
 * owner component and records it in the list. The matching Remove call finds the item by that same
 * owner, drops it from the list and destroys its GameObject. The two getters find items by network
 * owner and character ID through the item's cached CharacterState.
 */
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// 플로팅(물리적) 유이를 관리
/// </summary>
public class UIViewFloatingHUD : MonoBehaviour
{
	/// <summary>
	/// Each prefab's root must carry the matching FloatingHUDItem component, because the Add
	/// methods call GetComponent on the clone and use the result without a null check.
	/// </summary>
	[SerializeField] private Transform HUDItemHPPrefab;
	[SerializeField] private Transform HUDItemAdditionalHPPrefab;
	[SerializeField] private Transform HUDItemNickNamePrefab;
	[SerializeField] private Transform HUDItemEmoticonPrefab;
	[SerializeField] private Transform HUDItemExpInBattlePrefab;

	/// <summary>
	/// Registries of the spawned items. An item stays here, and in the scene, until the Remove
	/// method for its kind is called with the same owner; nothing in this class removes it
	/// otherwise.
	/// </summary>
	private List<FloatingHUDItemHP> listOfHUDHP = new List<FloatingHUDItemHP>();
	private List<FloatingHUDItemHP> listOfHUDAdditionalHP = new List<FloatingHUDItemHP>();
	private List<FloatingHUDItemNickName> listOfNickName = new List<FloatingHUDItemNickName>();
	private List<FloatingHUDItemEmoticon> listOfEmoticon = new List<FloatingHUDItemEmoticon>();
	private List<FloatingHUDItemExpInBattle> listOfHUDExpInBattle = new List<FloatingHUDItemExpInBattle>();

	#region HP
	/// <summary>
	/// Calling this twice for the same owner creates two widgets, and Remove then clears only the
	/// first match, so one call per owner is expected.
	/// </summary>
	public void AddHUDHealth(CharacterHealth owner)
	{
		FloatingHUDItemHP createdHUD = Instantiate<Transform>(HUDItemHPPrefab).GetComponent<FloatingHUDItemHP>();
		
		createdHUD.Target = owner;
		// Cached so GetHUDHealth can match on characterID and photon owner. It is null if the
		// owner has no CharacterState, and GetHUDHealth dereferences it without a check.
		createdHUD.TargetState = owner.GetComponent<CharacterState>();
		createdHUD.transform.name = "HUD Item HP: " + owner.transform.name;
		// worldPositionStays is false, so the clone keeps the prefab's local position, rotation
		// and scale relative to this HUD root instead of keeping its world pose.
		createdHUD.transform.SetParent(this.transform, false);
		
		listOfHUDHP.Add(createdHUD);		
	}
	
	public void RemoveHUDHealth(CharacterHealth owner)
	{
		// Matches by reference to the owner component. When nothing matches, both the list and the
		// scene are left untouched.
		FloatingHUDItemHP foundItemHUDHP = listOfHUDHP.Find(n => n.Target == owner);
		
		if(foundItemHUDHP != null)
		{
            listOfHUDHP.Remove(foundItemHUDHP);
			Destroy(foundItemHUDHP.gameObject);
		}
	}
	
    /// <summary>
    /// Searches only the main health list, not the additional-character list. Returns the first
    /// item whose CharacterState has this characterID and whose PhotonView belongs to the given
    /// player, or null.
    /// </summary>
    public FloatingHUDItemHP GetHUDHealth(PhotonPlayer player, int characterID)
    {
        if (listOfHUDHP == null || listOfHUDHP.Count == 0)
            return null;

        return listOfHUDHP.Find(h => h.TargetState.characterID == characterID && h.TargetState.photonView.owner == player);
    }
	#endregion

	#region HP for AdditionalCharacter
	/// <summary>
	/// Same flow as AddHUDHealth but with its own prefab and list, so one owner can have a main and
	/// an additional bar at once, each removed by its own method.
	/// </summary>
	public void AddHUDAdditionalHealth(CharacterHealth owner)
	{
		FloatingHUDItemHP createdHUD = Instantiate<Transform>(HUDItemAdditionalHPPrefab).GetComponent<FloatingHUDItemHP>();
		
		createdHUD.Target = owner;
		createdHUD.TargetState = owner.GetComponent<CharacterState>();
		createdHUD.transform.name = "HUD Item Additional HP: " + owner.transform.name;
		createdHUD.transform.SetParent(this.transform, false);
		
		listOfHUDAdditionalHP.Add(createdHUD);		
	}
	
	public void RemoveHUDAdditionalHealth(CharacterHealth owner)
	{
		FloatingHUDItemHP foundItemHUDHP = listOfHUDAdditionalHP.Find(n => n.Target == owner);
		
		if(foundItemHUDHP != null)
		{
            listOfHUDAdditionalHP.Remove(foundItemHUDHP);
			Destroy(foundItemHUDHP.gameObject);
		}
	}
	#endregion

	#region CharacterName
	public void AddHUDCharacterName(CharacterName owner)
	{
		FloatingHUDItemNickName createdHUD = Instantiate<Transform>(HUDItemNickNamePrefab).GetComponent<FloatingHUDItemNickName>();
		
		createdHUD.TargetCharacterName = owner;
		createdHUD.TargetCharacterTeam = owner.GetComponent<CharacterTeam>();
		// The nickname is assigned once here; this class does not forward later changes to the
		// owner's NickName.
		createdHUD.NickName = owner.NickName;
		createdHUD.transform.name = "HUD Item Nickname: " + owner.transform.name;
		createdHUD.transform.SetParent(this.transform, false);
		
		listOfNickName.Add(createdHUD);		
	}
	
	public void RemoveHUDCharacterName(CharacterName owner)
	{
		FloatingHUDItemNickName foundItemHUDCharacterName = listOfNickName.Find(n => n.TargetCharacterName == owner);
		
		if(foundItemHUDCharacterName != null)
		{
            listOfNickName.Remove(foundItemHUDCharacterName);
			Destroy(foundItemHUDCharacterName.gameObject);
		}
	}
	#endregion

	#region CharacterEmoticon
	public void AddHUDCharacterEmoticon(CharacterEmoticon owner)
	{
		FloatingHUDItemEmoticon createdHUD = Instantiate<Transform>(HUDItemEmoticonPrefab).GetComponent<FloatingHUDItemEmoticon>();
		
		createdHUD.Target = owner;
		createdHUD.transform.name = "HUD Item Emoticon: " + owner.transform.name;
		createdHUD.transform.SetParent(this.transform, false);
		
		listOfEmoticon.Add(createdHUD);		
	}
	
	public void RemoveHUDCharacterEmoticon(CharacterEmoticon owner)
	{
		FloatingHUDItemEmoticon foundItemHUDEmoticon = listOfEmoticon.Find(n => n.Target == owner);
		
		if(foundItemHUDEmoticon != null)
		{
            listOfEmoticon.Remove(foundItemHUDEmoticon);
			Destroy(foundItemHUDEmoticon.gameObject);
		}
	}
	#endregion

	#region ExpInBattle
	public void AddHUDExpInBattle(CharacterExpInBattle owner)
	{
		FloatingHUDItemExpInBattle createdHUD = Instantiate<Transform>(HUDItemExpInBattlePrefab).GetComponent<FloatingHUDItemExpInBattle>();
		
		createdHUD.Target = owner;
		createdHUD.TargetState = owner.GetComponent<CharacterState>();
		createdHUD.transform.name = "HUD Item ExpInBattle: " + owner.transform.name;
		createdHUD.transform.SetParent(this.transform, false);
		
		listOfHUDExpInBattle.Add(createdHUD);		
	}
	
	public void RemoveHUDExpInBattle(CharacterExpInBattle owner)
	{
		FloatingHUDItemExpInBattle foundItemHUDExpInBattle = listOfHUDExpInBattle.Find(n => n.Target == owner);
		
		if(foundItemHUDExpInBattle != null)
		{
            listOfHUDExpInBattle.Remove(foundItemHUDExpInBattle);
			Destroy(foundItemHUDExpInBattle.gameObject);
		}
	}

    /// <summary>
    /// Same lookup rule as GetHUDHealth, applied to the experience list.
    /// </summary>
    public FloatingHUDItemExpInBattle GetHUDExpInBattle(PhotonPlayer player, int characterID)
    {
        if (listOfHUDExpInBattle == null || listOfHUDExpInBattle.Count == 0)
            return null;

        return listOfHUDExpInBattle.Find(h => h.TargetState.characterID == characterID && h.TargetState.photonView.owner == player);
    }
	#endregion
}
