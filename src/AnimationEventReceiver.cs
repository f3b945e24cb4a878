/*
 * Empty targets for the FootR, FootL, Shoot and Hit animation events.
 */
using UnityEngine;

public class AnimationEventReceiver : MonoBehaviour
{
    public void FootR()
    {
    }

    public void FootL()
    {
    }

    public void Shoot()
    {
    }

    public void Hit()
    {
    }
}
