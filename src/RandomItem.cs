/*
 * Network-spawned weapon box. When a collider on the configured layer enters, it picks a weapon
 * type and asks the scene's PropController to give it to that character. Outside the tutorial, the
 * pick is a weighted random draw over the server's weapon weight config, with each weight raised
 * by the character's enhanceWeaponWeight entry for that weapon. In the tutorial it is always
 * Mech_Normal. The identifier and a starting itemType come from instantiation data items 0 and 1,
 * and the drawn type overwrites itemType before both requests.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomItem : Photon.PunBehaviour
{
    public int Identifier
    {
        get
        {
            return identifier;
        }
    }

    public Transform WeaponAddEffectPrefab
    {
        get
        {
            return weaponAddEffectPrefab;
        }
    }

    [SerializeField]
    private int identifier = -1;

    [SerializeField]
    private Transform weaponAddEffectPrefab;

    [SerializeField]
    private Transform spawnEffectPrefab;

    [SerializeField]
    private string interectingLayerName = "Character";

    public string itemType = "None";

    /// <summary>
    /// Written by GetRandomWeaponWithExtraWeight and read by GetRandomWeapon, so the two must run
    /// in that order.
    /// </summary>
    public int totalWeaponWeight;

    public bool isAdding;
    public bool isDecentralizedAdding;

    private PropController propController;

    private void Awake()
    {
        propController = GameObject.FindObjectOfType<PropController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            if (!isDecentralizedAdding)
            {
                // The entering object must have a CharacterExpInBattle for the weighted draw, plus
                // PhotonView and CharacterState for the requests.
                itemType = ServerNetworkManager.Instance.inTutorial == true ? "Mech_Normal" : GetRandomWeaponWithExtraWeight(other.gameObject.GetComponent<CharacterExpInBattle>());
                propController.DecentralizedAddItem(identifier, other.gameObject.GetComponent<PhotonView>().owner, other.gameObject.GetComponent<CharacterState>().characterID, itemType);
                propController.AddItem(identifier, other.gameObject.GetComponent<PhotonView>().owner, other.gameObject.GetComponent<CharacterState>().characterID, itemType);

                InformTutorial();
            }
        }
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        identifier = (int)photonView.instantiationData[0];
        itemType = (string)photonView.instantiationData[1];

        GameObject effect = QuickPool.PoolsManager.Spawn(spawnEffectPrefab.gameObject, transform.position + new Vector3(0, 0.1f, 0), Quaternion.Euler(-90, 0, 0));
        effect.transform.SetParent(this.transform);
    }

    private string GetRandomWeaponWithExtraWeight(CharacterExpInBattle characterExpInBattle)
    {
        Dictionary<string, int> weightTable = new Dictionary<string, int>();
        totalWeaponWeight = 0;

        foreach (KeyValuePair<string, int> weight in ServerNetworkManager.Instance.weaponWeightConfig)
        {
            if(characterExpInBattle.enhanceWeaponWeight.ContainsKey(weight.Key))
            {
                // A weapon with base weight 10 and an enhancement of 5 enters the table as 15, and
                // the total grows by 15.
                weightTable.Add(weight.Key, weight.Value + characterExpInBattle.enhanceWeaponWeight[weight.Key]);
                totalWeaponWeight += (weight.Value + characterExpInBattle.enhanceWeaponWeight[weight.Key]);
            }
            else
            {
                weightTable.Add(weight.Key, weight.Value);
                totalWeaponWeight += weight.Value;
            }
        }

        return GetRandomWeapon(weightTable);
    }

    private string GetRandomWeapon(Dictionary<string, int> _weights)
    {
        // With ints, Random.Range excludes its upper bound, so rngValue lies in 1 to total.
        // Example: A=2, B=3 gives a total of 5, where 1–2 pick A and 3–5 pick B.
        int rngValue = Random.Range(1, (totalWeaponWeight + 1));
        int runningTotal = 0;

        foreach (KeyValuePair<string, int> weight in _weights)
        {
            runningTotal += weight.Value;
            // Entries are scanned in dictionary enumeration order. The first entry whose running
            // sum reaches rngValue wins.
            if(runningTotal >= rngValue)
            {
                return weight.Key;
            }
        }

        // Reached with an empty config, where Range(1,1) yields 1 and the loop never runs.
        return null;
    }

    private void InformTutorial()
    {
        if (ServerNetworkManager.Instance.inTutorial == true)
        {
            GameObject.FindObjectOfType<TutorialBattleController>().TriggerRobotBox();
        }
    }
}
