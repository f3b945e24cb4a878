/*
 * Adds nothing to Projectile: it does not move itself and is returned to the pool after life
 * seconds.
 */
using UnityEngine;

public class ProjectileMelee : Projectile
{

}
