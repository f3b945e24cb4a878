/*
 * Applies the skin named under "skinName" in the first instantiation entry, and shows or hides the
 * character's renderers.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon;

[RequireComponent(typeof(SkinApplier))]
public class CharacterSkin : PunBehaviour 
{
	public SkinApplier skinApplier;
	
	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		Dictionary<string, string> skinItemNames = (Dictionary<string, string>)photonView.instantiationData[0];
		
		skinApplier.ApplySkin(skinItemNames["skinName"]);
	}
	
	public void ShowRenderers() 
	{
		// GetComponentsInChildren skips inactive children by default, so renderers under inactive
		// objects keep their state.
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		for (int i = 0; i < renderers.Length; i++) 
		{
			renderers[i].enabled = true;
		}
	}
	
	public void HideRenderers() 
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		for (int i = 0; i < renderers.Length; i++) 
		{
			renderers[i].enabled = false;
		}
	}
}
