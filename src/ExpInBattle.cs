/*
 * Network-spawned experience box. When a collider on the configured layer enters it, the box asks
 * the scene's PropController to grant experience to that character, identified by its PhotonView
 * owner and character ID, and shows the experience popup for that character. The identifier comes
 * from instantiation data item 0. Awake replaces the amount with the server constant config's
 * expbox value.
 */
using UnityEngine;

public class ExpInBattle : Photon.PunBehaviour
{
    public int Identifier
    {
        get
        {
            return identifier;
        }
    }

    public Transform HPAddEffectPrefab
    {
        get
        {
            return hpAddEffectPrefab;
        }
    }

    [SerializeField]
    private int identifier = -1;

    [SerializeField]
    private Transform hpAddEffectPrefab;

    [SerializeField]
    private Transform spawnEffectPrefab;

    [SerializeField]
    private string interectingLayerName = "Character";

    /// <summary>
    /// The inspector default is overwritten in Awake, so only the config value reaches the popup.
    /// </summary>
    public int expAmount = 10;

    public bool isReceivingExp;
    public bool isDecentralizedReceivingExp;

    private PropController propController;

    private void Awake()
    {
        propController = GameObject.FindObjectOfType<PropController>();
        expAmount = ServerNetworkManager.Instance.gameConstantConfig.add_exp_from_expbox;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            // The pickup is skipped while this public flag is true; the class itself never writes
            // it.
            if (isDecentralizedReceivingExp == false)
            {
                // The decentralized and regular requests go out in that order with the same
                // identifier, owner and character ID. The entering object must carry PhotonView,
                // CharacterState and CharacterExpInBattle.
                propController.DecentralizedExpInBattle(identifier, other.gameObject.GetComponent<PhotonView>().owner, other.gameObject.GetComponent<CharacterState>().characterID);
                propController.ExpInBattle(identifier, other.gameObject.GetComponent<PhotonView>().owner, other.gameObject.GetComponent<CharacterState>().characterID);
                other.gameObject.GetComponent<CharacterExpInBattle>().PopupExpHUD(CharacterExpInBattle.ReceiveExpType.FROM_EXP_BOX, expAmount);

                InformTutorial();
            }
        }
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        identifier = (int)photonView.instantiationData[0];

        // The pooled spawn effect sits 0.1 above the box, rotated -90 on x, and is parented so it
        // follows the box.
        GameObject effect = QuickPool.PoolsManager.Spawn(spawnEffectPrefab.gameObject, transform.position + new Vector3(0, 0.1f, 0), Quaternion.Euler(-90, 0, 0));
        effect.transform.SetParent(this.transform);
    }

    private void InformTutorial()
    {
    }
}
