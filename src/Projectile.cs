/*
 * Base for pooled projectiles. Each frame, Update calls the overridable UpdateVisual and adds the
 * frame time until lifePassed reaches life. Die then invokes DieEvent with the current position,
 * clears it and returns the object to the QuickPool pool. OnSpawn resets the elapsed time and
 * clears child trails, so a reused instance starts fresh. Subclasses override UpdateVisual to move
 * and Die to add hit effects before calling the base.
 */
using System;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public Action<Vector3> DieEvent;

    /// <summary>
    /// Set by the firer. With life 0, the first Update goes straight to Die.
    /// </summary>
    [NonSerialized]
    public float life;
    protected float lifePassed;

    [SerializeField]
    protected float speed = 10f;

    [SerializeField]
    protected float angularSpeed;

    [NonSerialized]
    public Vector3 hitPosition;
    [NonSerialized]
    public Vector3 normalOfHit;

    [SerializeField]
    protected Transform HitEffectPrefab;

    private CharacterInventory firingCharacter;

    public float projectileSize = 1.0f;

    public float Speed
    {
        get
        {
            return speed;
        }
    }

    public float AngularSpeed
    {
        get
        {
            return angularSpeed;
        }
    }

    public CharacterInventory FiringCharacter
    {
        get
        {
            return firingCharacter;
        }
        set
        {
            firingCharacter = value;
        }
    }

    #region UnityMethods

    private void Update()
    {
        UpdateTime();
    }

    #endregion

    protected virtual void Die()
    {
        if (DieEvent != null)
        {
            DieEvent(transform.position);
        }

        // Clearing the callback stops a listener from a previous use being called again after the
        // object is reused.
        DieEvent = null;
        QuickPool.PoolsManager.Despawn(gameObject);
    }

    /// <summary>
    /// UpdateVisual runs before time is added. At 60 fps with life 0.5, the projectile moves on 30
    /// frames and dies on the next.
    /// </summary>
    protected virtual void UpdateTime()
    {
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

    protected virtual void UpdateVisual()
    {
    }

    private void OnSpawn()
    {
        lifePassed = 0;

        // Clearing the trails stops a reused projectile from drawing a streak from where it last
        // died.
        foreach (var t in GetComponentsInChildren<TrailRenderer>())
        {
            t.Clear();
        }
    }
}
