/*
 * Fires one guided projectile per muzzle, spaced by the burst interval, and can aim each one at
 * the nearest character that is not an ally. Only the local shooter subscribes to a projectile's
 * death. There, OnProjectileExplode detonates explosives and damages characters within range of
 * the blast.
 */
using UnityEngine;
using System.Collections;

public class WeaponGuided : Weapon
{
    [SerializeField] bool assignTargetOfProjectile = true;

    protected override void GetConfig()
    {
        // Runs only when Awake found a config entry, so the server setting decides whether
        // projectiles get a target.
        assignTargetOfProjectile = weaponDetailConfig.auto_followed_bullet;
    }

    protected override void Attack()
    {

    }

    protected override IEnumerator GenerateProjectileCoroutine(bool isLocal)
    {
        foreach (Transform muzzle in weaponVisualMuzzles)
        {
            Transform projectileTransformToUse = QuickPool.PoolsManager.Spawn(ProjectilePrefab.gameObject, Vector3.zero, Quaternion.identity).transform;
            ProjectileGuided projectileToUse = projectileTransformToUse.GetComponent<ProjectileGuided>();

            // The projectile starts half its size ahead of the muzzle along the flattened forward
            // direction, with pitch removed, so it leaves level.
            projectileTransformToUse.position = Weapon.RemoveYAxis(muzzle.forward) * projectileToUse.projectileSize / 2.0f + muzzle.position;
            projectileTransformToUse.rotation = Weapon.RemoveXAngle(muzzle.rotation);

            projectileToUse.life = 1.5f;
            projectileToUse.FiringCharacter = ownerInventory;

            if(assignTargetOfProjectile)
            {
                CharacterInventory[] chars = FindObjectsOfType<CharacterInventory>();
                float minDistance = float.MaxValue;
                CharacterInventory targetChar = null;
                foreach (CharacterInventory tmpChar in chars)
                {
                    // The nearest-target search skips the owner and, unless the owner's team is
                    // NONE, every teammate. Because of <=, a later character at an equal distance
                    // replaces an earlier one.
                    if (tmpChar != OwnerInventory)
                    {
                        if (ownerTeam.Team != CharacterTeamType.NONE && ownerTeam.Team == tmpChar.GetComponent<CharacterTeam>().Team)
                            continue;

                        float currentDistance = Vector3.Distance(muzzle.position, tmpChar.transform.position);
                        if (currentDistance <= minDistance)
                        {
                            targetChar = tmpChar;
                            minDistance = currentDistance;
                        }
                    }
                }

                if (targetChar != null)
                    projectileToUse.TargetTransform = targetChar.transform;
                else
                    projectileToUse.TargetTransform = null;
            }
            
            // Only the shooter's instance handles the blast, so its damage is applied by that
            // instance alone.
            if (isLocal)
                projectileToUse.DieEvent += OnProjectileExplode;

            yield return new WaitForSeconds(timeBetweenShotsInBurst);
        }
    }

    protected override void OnProjectileExplode(Vector3 positionOfExplosion)
    {
        // Explosives in range detonate before the team check, so allied explosives go off too; the
        // team check only stops damage to allies.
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
					// The unit vector from blast to target is scaled by the horizontal power, then
					// its Y is replaced by the vertical power. A target 2 units east at blast
					// height, with both powers 5, gets (5, 5, 0). A target above the blast gets
					// less horizontal push, because its height was part of the normalised vector.
					Vector3 knockbackDirection = Vector3.Normalize(detonatedChar.transform.position - positionOfExplosion) * knockbackHorizontalPower;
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
