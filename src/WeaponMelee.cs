/*
 * Close-range weapon whose Attack deals damage itself after a 0.05-second delay. It hits
 * characters and explosives in a sphere in front of the weapon. GenerateProjectileCoroutine only
 * spawns a short-lived pooled ProjectileMelee attached to the owner.
 */
using UnityEngine;
using System.Collections;

public class WeaponMelee : Weapon
{
    protected override void Attack()
    {
        StartCoroutine(AttackAfter());        
    }

    IEnumerator AttackAfter()
    {
        yield return new WaitForSeconds(0.05f);

        // The sphere has radius range/2 and its centre lies range/4 ahead (MuzzleOffset): with
        // range 4, it is centred 1 unit ahead with radius 2.
        Collider[] detonatedChars = Physics.OverlapSphere(this.transform.position + MuzzleOffset, range / 2f);
        foreach (Collider detonatedChar in detonatedChars)
        {
            if (detonatedChar.transform == ownerInventory.transform)
                continue;

            Vector3 dir = detonatedChar.transform.position - ownerInventory.transform.position;
            // Colliders behind the owner's facing are skipped, as are any that a ray from the
            // weapon's position cannot reach directly.
            if (Vector3.Dot(dir, ownerInventory.transform.forward) < 0)
                continue;

            if (!CheckReachable(transform.position, Vector3.zero, detonatedChar.transform, Vector3.zero))
                continue;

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
                    // Knockback pushes away from the weapon's position, not from the centre of the
                    // sphere.
                    Vector3 knockbackDirection = Vector3.Normalize(detonatedChar.transform.position - this.transform.position) * knockbackHorizontalPower;
                    knockbackDirection = new Vector3(knockbackDirection.x, knockbackVerticalPower, knockbackDirection.z);
                    healthComp.ReceiveAttack(ownerInventory.OwnerPlayer, ownerState.characterID, Damage, attackMethodToShow, knockbackDirection);
                }
                else
                {
                    healthComp.ReceiveAttack(ownerInventory.OwnerPlayer, ownerState.characterID, Damage, attackMethodToShow, Vector3.zero);
                }
            }
        }
    }

    protected override IEnumerator GenerateProjectileCoroutine(bool isLocal)
    {
        Transform projectileTransformToUse = QuickPool.PoolsManager.Spawn(ProjectilePrefab.gameObject, Vector3.zero, Quaternion.identity).transform;
        ProjectileMelee projectileToUse = projectileTransformToUse.GetComponent<ProjectileMelee>();
        // Sized to the hit sphere's radius and parented to the owner so it follows the character.
        // The 90-degree X turn is applied in the owner's local space.
        projectileToUse.projectileSize = range / 2;

        projectileTransformToUse.position = transform.position + MuzzleOffset;
        projectileTransformToUse.SetParent(ownerInventory.transform);
        projectileTransformToUse.localRotation = Quaternion.Euler(90, 0, 0);

        projectileToUse.life = 1;
        projectileToUse.FiringCharacter = ownerInventory;        

        yield return null;
    }

    Vector3 MuzzleOffset
    {
        get
        {
            return transform.forward * (range / 2f / 2f);
        }
    }
}
