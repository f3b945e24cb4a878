/*
 * Moves straight along its forward at speed each frame. On death it spawns the hit effect, if
 * enabled, oriented along normalOfHit.
 */
using UnityEngine;

public class ProjectileRay : Projectile
{
    public bool showHitEffect = true;

    protected override void UpdateVisual()
    {
        transform.position += transform.forward * speed * Time.deltaTime;
    }

    protected override void Die()
    {
        if (showHitEffect)
        {
            // normalOfHit is whatever the firer last assigned; the class itself never sets it.
            QuickPool.PoolsManager.Spawn(HitEffectPrefab.gameObject, transform.position, Quaternion.LookRotation(normalOfHit));
        }

        base.Die();
    }
}
