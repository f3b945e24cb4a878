/*
 * Adds no movement of its own. On death it spawns the hit effect facing opposite its forward
 * before the base cleanup.
 */
using UnityEngine;

public class ProjectilePhysics : Projectile
{
    protected override void Die()
    {
        QuickPool.PoolsManager.Spawn(HitEffectPrefab.gameObject, transform.position, Quaternion.LookRotation(transform.forward * -1));

        base.Die();
    }
}
