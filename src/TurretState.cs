/*
 * Tracks which character holds a turret and shares that choice across clients through a Photon
 * room custom property. Only the master client decides ownership. OnTriggerStay gives a free
 * turret to a living character on the configured layer and marks the owner as present. A
 * 0.1-second coroutine releases the turret if no presence was marked since its last tick. Every
 * client hears of changes through the room-property callback, which updates the cached owner code
 * and calls OnStateChange. That hands the matching CharacterInventory to the child
 * TurretAttackMovement and tints the guide renderer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TurretState : Photon.PunBehaviour
{
    [SerializeField]
    protected Transform destructionEffectPrefab;
    [SerializeField]
    string interectingLayerName = "Character";
    [SerializeField]
    private Renderer guideRenderer;
    /// <summary>
    /// Built from the TurretName identifier on first use of OwnerKey, so each turret reads and
    /// writes its own room property.
    /// </summary>
    private string _cachedKey;
    /// <summary>
    /// Owner code: 0 means no owner and -1 means the room property has not been read yet. Any other
    /// value is player ID * 100 + characterID, e.g. player 3 with character 2 gives 302.
    /// </summary>
    int currentOwner = -1;
    bool isOwnerStaying = false;
    TurretName turretName;
    TurretAttackMovement turretAttackMovement;
    bool isRetry = false;

    public string OwnerKey
    {
        get
        {
            if (_cachedKey != null)
                return _cachedKey;
            else
            {
                _cachedKey = "strurcture_turret_owner_" + turretName.Identifier;
                return _cachedKey;
            }
        }
    }

    public int CurrentOwner
    {
        get
        {
            // Outside a room the turret reports no owner. If the room has no entry for the key,
            // the getter keeps returning -1 until UnSetOwner writes 0 on the master client.
            if (PhotonNetwork.room != null)
            {
                if (currentOwner == -1)
                {
                    if (PhotonNetwork.room.CustomProperties.ContainsKey(OwnerKey))
                    {
                        currentOwner = (int)PhotonNetwork.room.CustomProperties[OwnerKey];
                    }
                }

                return currentOwner;
            }
            else
                return 0;
            
        }

        set
        {
            if (PhotonNetwork.room != null)
            {
                currentOwner = value;
                // The setter updates only the cache and the room property; visuals change in
                // OnPhotonCustomRoomPropertiesChanged.
                ExitGames.Client.Photon.Hashtable propsToSet = new ExitGames.Client.Photon.Hashtable() { { OwnerKey, value } };
                PhotonNetwork.room.SetCustomProperties(propsToSet);
            }
        }
    }

    public bool IsOwnerStaying
    {
        get
        {
            return isOwnerStaying;
        }
    }

	void Awake ()
    {
        turretName = GetComponent<TurretName>();
        turretAttackMovement = GetComponentInChildren<TurretAttackMovement>();
    }

    void Start()
    {
        StartCoroutine(UnSetOwnerCoroutine());
        OnStateChange(CurrentOwner);
    }

    void OnTriggerStay(Collider other)
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            if(other.GetComponent<CharacterState> ().CurrentState == CharacterStateType.DEAD || other.GetComponent<CharacterState>().CurrentState == CharacterStateType.DYING)
                return;

            int newOwnerCode = other.GetComponent<PhotonView>().owner.ID * 100 + other.GetComponent<CharacterState>().characterID;
            if (CurrentOwner == 0)
            {
                CurrentOwner = newOwnerCode;
            }
            else
            {
                if (CurrentOwner == newOwnerCode)
                {
                    isOwnerStaying = true;
                }
            }
        }
    }

    void UnSetOwner()
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        if (CurrentOwner == 0)
            return;

        CurrentOwner = 0;
    }

    IEnumerator UnSetOwnerCoroutine()
    {
        while(true)
        {
            // The flag is checked and then cleared every 0.1 seconds. OnTriggerStay must see the
            // owner within each interval or the turret is released.
            yield return new WaitForSeconds(0.1f);

            if (!isOwnerStaying)
                UnSetOwner();

            isOwnerStaying = false;
        }    
    }

    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if(propertiesThatChanged.ContainsKey(OwnerKey))
        {
            // The cache is overwritten from the event data, so the CurrentOwner getter below
            // returns the new code without rereading the room.
            currentOwner = (int)propertiesThatChanged[OwnerKey];
            isRetry = false;
            OnStateChange(CurrentOwner);
        }
    }

    void OnStateChange(int newOwner)
    {
        if(newOwner == 0)
        {
            turretAttackMovement.SetNewOwner(null);
            guideRenderer.material.SetColor("_Color", new Color(1,1,1,0.25f));
        }
        else
        {
            // Each CharacterInventory in the scene is tested by recomputing owner ID * 100 +
            // characterID. With no match, the turret stays unowned for now.
            CharacterInventory[] chars = FindObjectsOfType<CharacterInventory>();
            bool isFoundAssignedOwner = false;
            foreach (CharacterInventory inventory in chars)
            {
                if(inventory.GetComponent<PhotonView>().ownerId * 100 + inventory.GetComponent<CharacterState>().characterID == newOwner)
                {                    
                    turretAttackMovement.SetNewOwner(inventory);
                    guideRenderer.material.SetColor("_Color", new Color(1, 1, 1, 1));
                    isFoundAssignedOwner = true;
                }
            }

            if (!isFoundAssignedOwner)
            {
                turretAttackMovement.SetNewOwner(null);
                guideRenderer.material.SetColor("_Color", new Color(1, 1, 1, 0.25f));

                // isRetry is reset on each owner change, so each new owner gets one retry.
                if(!isRetry)
                    StartCoroutine(RetryOnStateChangeAfter1Tick(newOwner));
            }
        }
    }

    IEnumerator RetryOnStateChangeAfter1Tick(int newOwner)
    {
        // Yielding a plain value waits one frame, which gives a just-spawned owner time to appear
        // before the second lookup. isRetry is set first so that a second miss schedules no
        // further retry.
        yield return -1;
        isRetry = true;
        OnStateChange(newOwner);
    }
}
