/*
 * On network instantiation, fetches the floating HUD's health item for this character's owner and
 * character ID. Awake must already have found both the HUD and CharacterState.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using Photon;

public class CharacterPing : PunBehaviour 
{
    private CharacterState characterState;

    private UIViewFloatingHUD uiViewFloatingHUD;

    private FloatingHUDItemHP HUDitemHP;

    private void Awake()
    {
        this.characterState = base.GetComponent<CharacterState>();

        this.uiViewFloatingHUD = FindObjectOfType<UIViewFloatingHUD>();
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        this.HUDitemHP = this.uiViewFloatingHUD.GetHUDHealth(base.photonView.owner, this.characterState.characterID);
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
    }
}
