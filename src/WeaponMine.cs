/*
 * Places networked mines. The local shooter creates each mine through PhotonNetwork.Instantiate,
 * passing the owner's characterID and team as instantiation data. It also subscribes to the mine's
 * death to apply blast damage reported as a mine attack.
 */
using UnityEngine;
using System.Collections;

public class WeaponMine : Weapon
{
    [SerializeField] private int allowedMineCount = 1;

    public int AllowedMineCount
    {
        get
        {
            return allowedMineCount;
        }

        set
        {
            allowedMineCount = value;
        }
    }

    protected override void GetConfig()
    {
        // Runs only when a config entry matched, and then replaces the inspector limit.
        allowedMineCount = weaponDetailConfig.allowed_mine_count;
    }

    protected override void Attack()
    {
        
    }

    protected override IEnumerator GenerateProjectileCoroutine(bool isLocal)
    {
        // Only the local shooter instantiates, since PhotonNetwork.Instantiate creates the object
        // for every client in the room.
        if (isLocal)
        {
            GameObject mineGO = PhotonNetwork.Instantiate("Mine", this.transform.position, this.transform.rotation, 0, new object[] { ownerState.characterID, (int)ownerTeam.Team });
            Mine mine = mineGO.GetComponent<Mine>();
            mine.life = 0;
            mine.DieEvent += OnProjectileExplode;
            mine.CheckCount(ownerState.characterID, allowedMineCount);
        }

        yield return null;
    }

    protected override void OnProjectileExplode(Vector3 positionOfExplosion)
    {
        // Explosives in range detonate with the owner's characterID even when they belong to
        // allies; the team check only guards damage.
        Collider[] detonatedChars = Physics.OverlapSphere(positionOfExplosion, range);
        foreach (Collider detonatedChar in detonatedChars)
        {
            Explosive explosiveToDetonate = detonatedChar.GetComponent<Explosive>();
            if (explosiveToDetonate != null)
            {
                explosiveToDetonate.Detonate(ownerState.characterID);
            }

            CharacterHealth healthComp = detonatedChar.GetComponent<CharacterHealth>();
            if (healthComp != null)
            {
                CharacterTeam team = detonatedChar.GetComponent<CharacterTeam>();
                if (ownerTeam.Team != CharacterTeamType.NONE && ownerTeam.Team == team.Team)
                    continue;
                if (isKnockbackWeapon)
                {
                    Vector3 knockbackDirection = Vector3.Normalize(detonatedChar.transform.position - positionOfExplosion) * knockbackHorizontalPower;
                    knockbackDirection = new Vector3(knockbackDirection.x, knockbackVerticalPower, knockbackDirection.z);
                    // This handler reports the attack as MINE, whatever attackMethodToShow holds.
                    healthComp.ReceiveAttack(ownerInventory.OwnerPlayer, ownerState.characterID, Damage, AttackMethod.MINE, knockbackDirection);
                }
                else
                {
                    healthComp.ReceiveAttack(ownerInventory.OwnerPlayer, ownerState.characterID, Damage, AttackMethod.MINE, Vector3.zero);
                }
            }
        }
    }
}
