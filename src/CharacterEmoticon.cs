/*
 * Shows a networked emoticon above a character. The owner requests one, an RPC sets it on every
 * client, and each client clears it to NONE after 3.5 seconds. Instances register with the
 * floating HUD when network-instantiated and unregister when destroyed.
 */
using UnityEngine;
using System.Collections;

public class CharacterEmoticon : Photon.PunBehaviour
{
    public enum EmoticonType {NONE, HAPPY, ANGRY, SAD, SURPRISED}

    public EmoticonType CurrentEmoticon;
    
    private IEnumerator ResetEmoticonAfter()
    {
        yield return new WaitForSeconds(3.5f);
        CurrentEmoticon = EmoticonType.NONE;
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        UIViewFloatingHUD uiView = FindObjectOfType<UIViewFloatingHUD>();
        if (uiView != null)
            uiView.AddHUDCharacterEmoticon(this);
    }

    void OnDestroy()
    {
        UIViewFloatingHUD uiView = FindObjectOfType<UIViewFloatingHUD>();
        if (uiView != null)
            uiView.RemoveHUDCharacterEmoticon(this);
    }

    public void SetEmoticon(EmoticonType typeToShow)
    {
        if (!photonView.isMine)
            return;
        // A request is ignored while an emoticon is still showing on the owner's copy.
        if (CurrentEmoticon != EmoticonType.NONE)
            return;
        photonView.RPC("RPCSetEmoticon", PhotonTargets.All, typeToShow);
    }

    [PunRPC]
    void RPCSetEmoticon(EmoticonType typeToShow)
    {
        CurrentEmoticon = typeToShow;
        // Each client runs its own reset timer.
        StartCoroutine(ResetEmoticonAfter());
    }
}
