/*
 * Implements a hitscan weapon with a 100-unit ray from each muzzle. Attack applies detonation,
 * damage and optional knockback to whatever each ray hits, all muzzles at once.
 * GenerateProjectileCoroutine casts the same rays to spawn pooled visual ray projectiles, waiting
 * timeBetweenShotsInBurst after each muzzle.
 */
using UnityEngine;
using System.Collections;

public class WeaponRay : Weapon{

    protected override void Attack () {
        foreach (Transform muzzle in weaponVisualMuzzles) {
			RaycastHit hit;
			Physics.Raycast (muzzle.position, muzzle.forward, out hit, 100f);
			// A miss leaves hit at its default, so a null transform means nothing was struck
			// within range.
			if (hit.transform != null) {
				Explosive explosive = hit.transform.GetComponent<Explosive> ();
				if (explosive != null) {
					// Detonation happens before the team check, so teammates' explosives still go
					// off.
					explosive.Detonate (ownerState.characterID);
				}

				CharacterHealth targetHealth = hit.transform.GetComponent<CharacterHealth> ();
				if (targetHealth != null) {
					CharacterTeam targetTeam = hit.transform.GetComponent<CharacterTeam> ();
					// Same-team targets are skipped only when the owner has a team; NONE owners
					// hit everyone.
					if (ownerTeam.Team != CharacterTeamType.NONE && ownerTeam.Team == targetTeam.Team) {
						// Skips only this muzzle's target; later muzzles still fire.
						continue;
					}

					if (isKnockbackWeapon) {
						Vector3 horizontalKnockbackVector = Vector3.Normalize(hit.transform.position - muzzle.position) * knockbackHorizontalPower;
						// Vertical knockback is fixed, and the ray's vertical direction is only
						// dropped after normalising, so targets above or below get less horizontal
						// push.
						Vector3 knockbackVector = new Vector3(horizontalKnockbackVector.x, knockbackVerticalPower, horizontalKnockbackVector.z);
						targetHealth.ReceiveAttack (ownerInventory.OwnerPlayer, ownerState.characterID, Damage, attackMethodToShow, knockbackVector);
					} else {
						targetHealth.ReceiveAttack (ownerInventory.OwnerPlayer, ownerState.characterID, Damage, attackMethodToShow, Vector3.zero);
					}
				}
			}
		}
    }

	protected override IEnumerator GenerateProjectileCoroutine(bool isLocal){
		foreach (Transform muzzle in weaponVisualMuzzles) {
			RaycastHit hitInfo;
 			Physics.Raycast (muzzle.position, muzzle.forward, out hitInfo, 100f);

			Transform projectileTransformToUse = QuickPool.PoolsManager.Spawn (ProjectilePrefab.gameObject, Vector3.zero, Quaternion.identity).transform;
			ProjectileRay projectileToUse = projectileTransformToUse.GetComponent<ProjectileRay> ();

			projectileTransformToUse.position = (muzzle.forward * projectileToUse.projectileSize / 2) + muzzle.position;		
			projectileTransformToUse.rotation = muzzle.rotation;

			if (hitInfo.transform != null){
				// Measured from the projectile's front tip, which sits one full size ahead of the
				// muzzle.
				float rayLength = Vector3.Distance (projectileTransformToUse.position + (muzzle.forward * (projectileToUse.projectileSize / 2)), hitInfo.point);			
				float tolerance = 4f;
				// With size 2 the cutoff is (2/2)/4 = 0.25; nearer hits give zero life, farther
				// ones live exactly long enough to reach the hit.
				if (rayLength >= (projectileToUse.projectileSize / 2) / tolerance) {
					projectileToUse.life = rayLength / projectileToUse.Speed;
				} else {
					projectileToUse.life = 0;
				}
			} else {
				// A miss lets the ray fly for one second.
				projectileToUse.life = 1f;
			}

			if (hitInfo.transform != null) {
				projectileToUse.hitPosition = hitInfo.point;
				projectileToUse.normalOfHit = hitInfo.normal;
				projectileToUse.showHitEffect = true;
			} else {
				projectileToUse.showHitEffect = false;
			}

			projectileToUse.FiringCharacter = ownerInventory;

			yield return new WaitForSeconds (timeBetweenShotsInBurst);
		}
	}
}
