/*
 * Network mine. It arms when a character other than its placer enters it. After a fuse of life
 * seconds it reports its position through DieEvent and is destroyed over Photon. Only the copy
 * owned by this client counts the fuse and reacts to triggers. Each destroyed copy spawns the hit
 * effect unless the app is quitting or disconnected. Instantiation data holds the owner's
 * character ID at index 0 and the owner's team at index 1. A guide object is shown to the placer
 * when its character ID is 0, and to local teammates. CheckCount lets a mine force older mines of
 * the same owner to go off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mine : Photon.PunBehaviour
{
    public PhotonPlayer OwnerPlayer
    {
        get
        {
            return ownerPlayer;
        }
    }

    public int OwnerCharacterID
    {
        get
        {
            return ownerCharacterID;
        }
    }

    /// <summary>
    /// Fuse length in seconds, counted only after the mine is touched or forced.
    /// </summary>
    [NonSerialized]
    public float life;
    protected float lifePassed;

    [SerializeField]
    private Transform guide;

    [SerializeField]
    protected Transform HitEffectPrefab;

    private PhotonPlayer ownerPlayer;
    private int ownerCharacterID;
    [SerializeField]
    private CharacterTeamType ownerTeam;

    [SerializeField]
    protected string interectingLayerName = "Character";

    public Action<Vector3> DieEvent;

    /// <summary>
    /// Once set, it is never cleared, so the fuse always runs to the end.
    /// </summary>
    private bool isTouched;

    #region UnityMethods

    private void Awake()
    {
        guide.gameObject.SetActive(false);
    }

    /// <summary>
    /// Updates on non-owner copies return early, so only the owning client ticks the fuse and
    /// destroys the mine for everyone.
    /// </summary>
    private void Update()
    {
        if (!PhotonNetwork.connected)
        {
            return;
        }

        if (!photonView.isMine)
        {
            return;
        }

        if (isTouched)
        {
            if (lifePassed < life)
            {
                lifePassed += Time.deltaTime;
            }
            else
            {
                if (DieEvent != null)
                {
                    // The callback gets the position the mine has at the moment the fuse runs out.
                    DieEvent(transform.position);
                }

                DieEvent = null;
                PhotonNetwork.Destroy(gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        if (PhotonHandler.AppQuits == true)
        {
            return;
        }

        if (!PhotonNetwork.connected)
        {
            return;
        }

        // This spawns on each client whose copy is destroyed, including through
        // PhotonNetwork.Destroy from the owner.
        QuickPool.PoolsManager.Spawn(HitEffectPrefab.gameObject, transform.position, Quaternion.identity);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!photonView.isMine)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            if (isTouched == false)
            {
                CharacterState state = other.transform.GetComponent<CharacterState>();
                CharacterTeam team = other.transform.GetComponent<CharacterTeam>();
                PhotonView otherPhotonView = other.transform.GetComponent<PhotonView>();
                // A mine with a team is never armed by its owner's teammates. With NONE, only the
                // self check below applies.
                if (ownerTeam != CharacterTeamType.NONE)
                {
                    if (ownerTeam == team.Team)
                    {
                        return;
                    }
                }

                // Any other player, or another character of the same player, arms the mine. Only
                // the exact placing character is ignored.
                if (otherPhotonView.owner != ownerPlayer || state.characterID != ownerCharacterID)
                {
                    isTouched = true;
                }
           }
        }
    }

    #endregion

    #region PhotonMethods

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        ownerPlayer = photonView.owner;
        // Index 0 of the instantiation data must be an int character ID; index 1 is read in
        // UpdateGuideLine.
        ownerCharacterID = (int)photonView.instantiationData[0];
        
        UpdateGuideLine();
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // The argument holds the player at index 0 and the changed properties at index 1; anything
        // else is ignored.
        PhotonPlayer targetPlayer = playerAndUpdatedProps[0] as PhotonPlayer;
        ExitGames.Client.Photon.Hashtable updatedProps = playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;

        if (targetPlayer == null || updatedProps == null)
        {
            return;
        }

        // Checks the keys team0 up to team(NumberOfPlayers-1). One matching key is enough to
        // schedule a single refresh.
        for (int i = 0; i < RealtimeNetworkManager.NumberOfPlayers; i++)
        {
            if (updatedProps.ContainsKey("team" + i.ToString()))
            {
                StartCoroutine(UpdateGuideLineCoroutine());
                break;
            }
        }
    }

    #endregion

    private IEnumerator UpdateGuideLineCoroutine()
    {
        // Yielding a plain value waits one frame before the guide is recomputed.
        yield return -1;

        UpdateGuideLine();
    }

    private void UpdateGuideLine()
    {
        // The owner's team is always re-read from instantiation data, so only the local
        // character's team can change the result.
        ownerTeam = (CharacterTeamType)photonView.instantiationData[1];

        // Requires the local player's TagObject to be a GameObject with a CharacterTeam.
        CharacterTeam localCharacterTeam = ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterTeam>();
        if (ownerPlayer == PhotonNetwork.player && ownerCharacterID == 0 || (localCharacterTeam.Team != CharacterTeamType.NONE && ownerTeam == localCharacterTeam.Team))
        {
            guide.gameObject.SetActive(true);
        }
        else
        {
            guide.gameObject.SetActive(false);
        }
    }

    public void ForceExplode()
    {
        isTouched = true;
    }

    /// <summary>
    /// Counts the other mines with the same owner player and character ID, in FindObjectsOfType
    /// order. It forces each one found once the count reaches allowedCount. Example: with
    /// allowedCount 2 and three older mines, the second and third found are forced, leaving one
    /// older mine plus this one. Forcing only starts their fuse, and only on the owning client.
    /// </summary>
    public void CheckCount(int characterID, int allowedCount)
    {
        int count = 0;

        Mine[] mines = GameObject.FindObjectsOfType<Mine>();
        foreach (Mine mine in mines)
        {
            if (mine == this)
            {
                continue;
            }
            
            if (mine.OwnerPlayer == ownerPlayer && mine.OwnerCharacterID == ownerCharacterID)
            {
                count++;

                if (count >= allowedCount)
                {
                    mine.ForceExplode();
                }
            }
        }
    }
}
