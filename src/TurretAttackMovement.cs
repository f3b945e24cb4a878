/*
 * Aiming and firing for a turret, done only on the master client and only while its weapon has an
 * owner inventory. Once per second it picks the nearest living enemy within sight, but only when
 * the parent TurretState's CurrentOwner is non-zero. Each frame it turns toward that target. Every
 * 0.1 seconds it fires if a ray toward the target hits the target first. TryShoot runs on the
 * master, then an RPC to all clients spawns the projectile and applies recoil on each. SetNewOwner
 * hands the weapon to a character's inventory, state and team, and re-targets at once.
 */
using System.Collections;
using UnityEngine;

public class TurretAttackMovement : Photon.PunBehaviour
{
    [SerializeField]
    private Weapon weapon;
    /// <summary>
    /// Written only by TryFindTarget, and null when there is no owner, no enemy in range, or
    /// CurrentOwner is zero.
    /// </summary>
    private CharacterState currentTarget;
    [SerializeField]
    protected float sight = 10f;

    private TurretState turretState;

    private void Awake()
    {
        sight = ServerNetworkManager.Instance.gameConstantConfig.turret_lockon_enemy_sight;
        // Requires the turret's parent to hold a TurretState; the configured sight replaces the
        // inspector value.
        turretState = transform.parent.GetComponent<TurretState>();
    }

    /// <summary>
    /// Both loops run on every client, but each pass returns early unless this is the master
    /// client.
    /// </summary>
    private void Start()
    {
        StartCoroutine(TryFindTargetCoroutine());
        StartCoroutine(TryUseWeaponCoroutine());
    }

    private void Update()
    {
        if (weapon.OwnerInventory == null)
        {
            return;
        }

        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (currentTarget == null)
        {
            return;
        }

        if (turretState.CurrentOwner != 0)
        {
            float speed = Time.deltaTime * 5;
            Vector3 direction = currentTarget.transform.position - transform.position;
            // Clamping y at zero stops the turret pitching downward, so a target below is aimed at
            // level.
            direction = new Vector3(direction.x, Mathf.Max(direction.y, 0), direction.z);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), speed);
        }
    }

    public void SetNewOwner(CharacterInventory newOwnerInventory)
    {
        weapon.OwnerInventory = newOwnerInventory;

        if (newOwnerInventory != null)
        {
            // Owner state and team are set only for a non-null owner; TryFindTarget then returns
            // early for a null one.
            weapon.OwnerState = newOwnerInventory.gameObject.GetComponent<CharacterState>();
            weapon.OwnerTeam = newOwnerInventory.gameObject.GetComponent<CharacterTeam>();
        }
        TryFindTarget();
    }

    private void TryFindTarget()
    {
        if (weapon.OwnerInventory == null)
        {
            return;
        }

        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        CharacterState target = null;
        // Starting at sight makes sight the search radius. The test uses <=, so a later character
        // at equal distance wins.
        float nearestDistance = sight;
        if (turretState.CurrentOwner != 0)
        {
            CharacterTeam ownerTeam = weapon.OwnerState.GetComponent<CharacterTeam>();

            CharacterState[] allCharacterStates = GameObject.FindObjectsOfType<CharacterState>();
            foreach (CharacterState characterState in allCharacterStates)
            {
                // Skips the owner itself and anyone not ALIVE.
                if (characterState != weapon.OwnerState && characterState.CurrentState == CharacterStateType.ALIVE)
                {
                    // Teammates are skipped only when the owner has a team; with NONE, every other
                    // living character is a candidate.
                    if (ownerTeam.Team != CharacterTeamType.NONE && ownerTeam.Team == characterState.GetComponent<CharacterTeam>().Team)
                    {
                        continue;
                    }

                    float distance = Vector3.Distance(transform.position, characterState.transform.position);
                    if (distance <= nearestDistance)
                    {
                        target = characterState;
                        nearestDistance = distance;
                    }
                }
            }
        }
        
        // Overwritten on every call, so a target that leaves range or dies is dropped within about
        // a second.
        currentTarget = target;
    }
    private IEnumerator TryFindTargetCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            TryFindTarget();
        }
    }

    private void TryUseWeapon()
    {
        if (weapon.OwnerInventory == null)
        {
            return;
        }

        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (currentTarget == null)
        {
            return;
        }

        RaycastHit hit;
        Vector3 direction = currentTarget.transform.position - transform.position;
        Physics.Raycast(transform.position, direction, out hit, 100.0f);
        // Fires only when the first collider within 100 units along the ray belongs to the
        // target's transform.
        if (hit.transform == currentTarget.transform)
        {
            if(weapon.TryShoot(true))
            {
                // The RPC reaches all clients, the master included, so each one spawns its own
                // projectile.
                photonView.RPC("RPCUseWeaponGenerateProjectile", PhotonTargets.All);
            }
        }
    }
    private IEnumerator TryUseWeaponCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            TryUseWeapon();
        }
    }

    [PunRPC]
    private void RPCUseWeaponGenerateProjectile()
    {
        // isMine tells each client's weapon whether this client owns the turret's view.
        weapon.GenerateProjectile(photonView.isMine);
        weapon.ApplyRecoil();
    }
}
