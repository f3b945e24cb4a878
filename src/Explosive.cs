/*
 * Network-spawned explosive box. Awake sets its damage and range from the server's constant
 * config, replacing the inspector defaults. Its identifier is read from instantiation data item 0.
 * Detonate passes that identifier, the local player and the attacker's character ID on to the
 * scene's PropController.
 */
using UnityEngine;

public class Explosive : Photon.PunBehaviour
{
    public int Identifier
    {
        get
        {
            return identifier;
        }
    }

    public bool DetonatableByExplosion
    {
        get
        {
            return detonatableByExplosion;
        }
    }

    public Transform ExplosionEffectPrefab
    {
        get
        {
            return explosionEffectPrefab;
        }
    }

    [SerializeField]
    private int identifier = -1;

    [SerializeField]
    private bool detonatableByExplosion;

    [SerializeField]
    private Transform explosionEffectPrefab;

    [SerializeField]
    private Transform spawnEffectPrefab;

    public int damage = 50;

    public float range = 3.0f;

    public bool isExploding;

    private PropController propController;

    private void Awake()
    {
        propController = GameObject.FindObjectOfType<PropController>();
        // Both public values are replaced here, so the inspector values of 50 and 3 never take
        // effect once Awake has run.
        damage = ServerNetworkManager.Instance.gameConstantConfig.explosion_damage;
        range = ServerNetworkManager.Instance.gameConstantConfig.explosion_range;
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        identifier = (int)photonView.instantiationData[0];

        // The pooled spawn effect is placed 0.1 above the box and parented to it.
        GameObject effect = QuickPool.PoolsManager.Spawn(spawnEffectPrefab.gameObject, transform.position + new Vector3(0, 0.1f, 0), Quaternion.Euler(-90, 0, 0));
        effect.transform.SetParent(this.transform);
    }

    /// <summary>
    /// The box itself does nothing here; the local player is sent as the requester, with the
    /// identifier that OnPhotonInstantiate assigned.
    /// </summary>
    public void Detonate(int attackerCharacterID)
    {
        propController.Detonate(PhotonNetwork.player, attackerCharacterID, identifier);
    }
}
