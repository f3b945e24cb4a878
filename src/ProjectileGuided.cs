/*
 * Homing projectile that steers on the horizontal plane toward an optional target. It moves along
 * the average of its facing and the target direction while gradually turning to face the target.
 * It ends its life early by setting lifePassed to life, either when it comes within
 * autoExplosionDistance of the target on the xz plane or when a ray finds a collider within 1 unit
 * ahead. Its Die spawns the hit effect facing backward, then runs the base pooled cleanup.
 */
using UnityEngine;

public class ProjectileGuided : Projectile
{
    private Transform targetTransform;

    [SerializeField]
    private float autoExplosionDistance = 3f;

    /// <summary>
    /// Null clears the target, so a reused projectile without one flies straight.
    /// </summary>
    public Transform TargetTransform
    {
        set
        {
            targetTransform = value;
        }
    }

    protected override void UpdateTime()
    {
        if (targetTransform != null)
        {
            Vector3 posA = new Vector3(transform.position.x, 0, transform.position.z);
            Vector3 posB = new Vector3(targetTransform.position.x, 0, targetTransform.position.z);

            // Height is ignored. A projectile at (0,5,0) and a target at (3,0,0) are 3 apart,
            // which triggers at the default distance of 3.
            if (Vector3.Distance(posA, posB) <= autoExplosionDistance)
            {
                // Setting lifePassed to life here makes the check below call Die in this same
                // frame.
                lifePassed = life;
            }
        }

        if (lifePassed < life)
        {
            UpdateVisual();
            lifePassed += Time.deltaTime;
        }
        else
        {
            Die();
        }
    }

    protected override void UpdateVisual()
    {
        Vector3 _translation = Vector3.zero;
        if (targetTransform != null)
        {
            Vector3 _direction = targetTransform.position - transform.position;
            _direction = new Vector3(_direction.x, 0, _direction.z).normalized;
            // Adding two unit vectors and normalizing gives their bisector. With the target 90° to
            // the side of a level forward, the step heads 45° off at full speed.
            _translation = (_direction + transform.forward.normalized).normalized * speed * Time.deltaTime;

            Quaternion targetRotation = Quaternion.LookRotation(_direction, Vector3.up);
            float rotationSpeed = Time.deltaTime * 2.5f;   //facing rate v.s. time
            // Each frame covers a fraction of the remaining angle, so the turn slows as the
            // heading nears the target.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationSpeed);
        }
        else
        {
            _translation += transform.forward * speed * Time.deltaTime;
        }

        // A blocked step leaves the projectile in place; the lifetime set below makes the next
        // UpdateTime call Die.
        if (!CheckWall(_translation.normalized))
        {
            transform.position += _translation;
        }
        else
        {
            lifePassed = life;
        }
    }

    protected override void Die()
    {
        QuickPool.PoolsManager.Spawn(HitEffectPrefab.gameObject, transform.position, Quaternion.LookRotation(transform.forward * -1));

        base.Die();
    }

    /// <summary>
    /// Any collider within 1 unit counts as a wall. The Raycast result is not used; hit.transform
    /// is null when nothing is hit.
    /// </summary>
    public bool CheckWall(Vector3 direction)
    {
        RaycastHit hit;
        Vector3 origin = transform.position;
        Physics.Raycast(origin, direction, out hit, 1.0f);
        if (hit.transform != null)
        {
            return true;
        }
        return false;
    }
}
