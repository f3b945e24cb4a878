/*
 * Shows the Loading Canvas with a connection status message whenever Photon's detailed client
 * state is anything other than PeerCreated or Joined. It hides the canvas once one of those two
 * states is reached. Update acts only when the state changes, and ShowItems calls UIManager only
 * when the visibility actually flips.
 */
using UnityEngine;
using UnityEngine.UI;

using Photon;

public class UIViewPhotonStatus : MonoBehaviour
{
    [SerializeField]
    private Text textToUse;
    [SerializeField]
    private Text leftDesc;
    [SerializeField]
    private Text rightDesc;

    private bool isShowing = false;
    /// <summary>
    /// Starts at the enum's zero value; Update returns early for as long as the live state still
    /// equals it.
    /// </summary>
    private ClientState previousState = 0;

    void Start()
    {
        leftDesc.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Loading.Move");
        rightDesc.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Loading.Aim");
    }

    void Update()
    {
        if(previousState == PhotonNetwork.connectionStateDetailed) { return; }

        previousState = PhotonNetwork.connectionStateDetailed;
        
        if(PhotonNetwork.connectionStateDetailed != ClientState.Joined &&
           PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated)
        {
            // Self-hosted servers use the generic server label, while cloud setups look up a label
            // per region under Server.<region>. Both fill the localized status format with the
            // label as {0} and the state name as {1}.
            if(PhotonNetwork.PhotonServerSettings.HostType == ServerSettings.HostingOption.SelfHosted)
            {
                textToUse.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.server_status"),
                                                    SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Option.Server"),
                                                    PhotonNetwork.connectionStateDetailed.ToString());
            }
            else
            {
                string serverLabel = SmartLocalization.LanguageManager.Instance.GetTextValue(
                    string.Format("Server.{0}", PhotonNetwork.networkingPeer.CloudRegion));

                textToUse.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.server_status"),
                                                    serverLabel,
                                                    PhotonNetwork.connectionStateDetailed.ToString());
            }

            ShowItems(true);
        }
        else
        {
            ShowItems(false);
        }
    }

    private void ShowItems(bool toSet)
    {
        // isShowing tracks what this view last requested, not the canvas itself, so a canvas shown
        // or hidden elsewhere goes unnoticed here.
        if(isShowing == true)
        {
            if(toSet == false)
            {
                isShowing = false;
				UIManager.Instance.HideCanvas ("Loading Canvas");
            }
        }
        else
        {
            if(toSet == true)
            {
                isShowing = true;
                UIManager.Instance.ShowCanvas("Loading Canvas");
            }
        }
    }
}
