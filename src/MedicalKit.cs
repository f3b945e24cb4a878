/*
 * Network-spawned medical kit. When a collider on the configured layer enters it, the kit asks the
 * scene's PropController to heal that character, identified by its PhotonView owner and character
 * ID. Awake takes the heal amount from the server's constant config. The identifier comes from
 * instantiation data item 0. During the tutorial, each pickup also notifies the
 * TutorialBattleController.
 */
using UnityEngine;

public class MedicalKit : Photon.PunBehaviour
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
    /// Replaced in Awake, so the inspector value of 50 is only a fallback before then.
    /// </summary>
    public int healAmount = 50;

    public bool isHealing;
    public bool isDecentralizedHealing;

    private PropController propController;

    private void Awake()
    {
        propController = GameObject.FindObjectOfType<PropController>();
        healAmount = ServerNetworkManager.Instance.gameConstantConfig.medical_kit_heal_ammount;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            // Pickups are ignored while this public flag is true; the class never sets it itself.
            if (isDecentralizedHealing == false)
            {
                // Both requests are sent in this order with the same identifier, owner and
                // character ID. The entering object needs PhotonView and CharacterState
                // components.
                propController.DecentralizedHeal(identifier, other.gameObject.GetComponent<PhotonView>().owner, other.gameObject.GetComponent<CharacterState>().characterID);
                propController.Heal(identifier, other.gameObject.GetComponent<PhotonView>().owner, other.gameObject.GetComponent<CharacterState>().characterID);

                InformTutorial();
            }
        }
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        identifier = (int)photonView.instantiationData[0];

        GameObject effect = QuickPool.PoolsManager.Spawn(spawnEffectPrefab.gameObject, transform.position + new Vector3(0, 0.1f, 0), Quaternion.Euler(-90, 0, 0));
        effect.transform.SetParent(this.transform);
    }

    /// <summary>
    /// Requires a TutorialBattleController in the scene whenever inTutorial is true.
    /// </summary>
    private void InformTutorial()
    {
        if (ServerNetworkManager.Instance.inTutorial == true)
        {
            GameObject.FindObjectOfType<TutorialBattleController>().TriggerMedicalBox();
        }
    }
}
