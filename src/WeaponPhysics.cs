/*
 * Launches rigidbody projectiles, one per muzzle and spaced by the burst interval. Each flies
 * along its muzzle's full forward direction and spins about the world X axis. Only the local
 * shooter hooks a projectile's death to run the blast. The blast detonates explosives and damages
 * characters in range that are not allies.
 */
using UnityEngine;
using System.Collections;

public class WeaponPhysics : Weapon
{
    protected override void Attack()
    {
    }

    protected override IEnumerator GenerateProjectileCoroutine(bool isLocal)
    {
        foreach (Transform muzzle in weaponVisualMuzzles)
        {
            Transform projectileTransformToUse = QuickPool.PoolsManager.Spawn(ProjectilePrefab.gameObject, Vector3.zero, Quaternion.identity).transform;
            ProjectilePhysics projectileToUse = projectileTransformToUse.GetComponent<ProjectilePhysics>();
            Rigidbody projectileRigidBody = projectileTransformToUse.GetComponent<Rigidbody>();

            Vector3 shootDirection = muzzle.forward.normalized;

            // Unlike the guided weapon, the spawn offset and velocity keep the muzzle's pitch, so
            // shots can leave at an angle; only the rotation has its pitch removed.
            projectileTransformToUse.position = muzzle.forward * projectileToUse.projectileSize / 2.0f + muzzle.position;
            projectileTransformToUse.rotation = Weapon.RemoveXAngle(muzzle.rotation);
            projectileRigidBody.velocity = projectileToUse.Speed * shootDirection;
            // Spin is set about the world X axis, whatever the firing direction.
            projectileRigidBody.angularVelocity = projectileToUse.AngularSpeed * Vector3.right;
            projectileToUse.life = 2.5f;
            projectileToUse.FiringCharacter = ownerInventory;

            if (isLocal)
                projectileToUse.DieEvent += OnProjectileExplode;

            yield return new WaitForSeconds(timeBetweenShotsInBurst);
        }
    }

    protected override void OnProjectileExplode(Vector3 positionOfExplosion)
    {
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
                // An owner team of NONE turns off the ally filter, so every character in range is
                // damaged, including the shooter if it is inside the sphere.
                if (ownerTeam.Team != CharacterTeamType.NONE && ownerTeam.Team == team.Team)
                    continue;
                if (isKnockbackWeapon)
                {
                    Vector3 knockbackDirection = Vector3.Normalize(detonatedChar.transform.position - positionOfExplosion) * knockbackHorizontalPower;
                    // The push's Y is replaced by knockbackVerticalPower, so every damaged target
                    // gets the same upward force whatever its distance.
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
}
