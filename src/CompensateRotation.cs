/*
 * Each frame turns this transform toward the rotation halfway between the character and the
 * target, or snaps straight to the target's rotation when immediateApply is set.
 */
using UnityEngine;

public class CompensateRotation : MonoBehaviour
{
    [SerializeField]
    private Transform target = null; //The target to follow.
    [SerializeField]
    private CharacterMovement characterMovement;
    float rotationSpeed = 5;
    [SerializeField]
    private bool immediateApply;

    private void Update()
    {
        Quaternion rot1 = characterMovement.transform.rotation;
        Quaternion rot2 = target.rotation;

        if (immediateApply == true)
            transform.rotation = rot2;
        else
        {
            // The step is rotationSpeed * deltaTime, so at 50 fps it is 5 * 0.02 = 0.1, which
            // closes a tenth of the remaining angle per frame.
            Quaternion rotMid = Quaternion.Slerp(rot1, rot2, 0.5f);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotMid, rotationSpeed * Time.deltaTime);
        }
    }
}
