/*
 * Animates a character from how far it moved each frame, and switches it between a character
 * Animator, a mech Animator and ragdoll physics. Update turns the position change since the last
 * frame into local forward and right values and sends them, damped, to whichever animator is
 * current. SetMechMode changes which animator is current; SetTrigger and ResetTrigger follow that
 * choice. SetRagdollMode hands the visual root to its rigidbodies and colliders, and
 * SetHandIKTarget stores weapon grip transforms for hand IK.
 */
using UnityEngine;

public class CharacterAnimation : MonoBehaviour 
{

    [SerializeField]
    private Animator mechAnimator;
    [SerializeField]
    private Animator characterAnimator;
    [SerializeField]
    private Transform characterTransform; //character visual root, with rigidbody and colliders, used for ragdoll mode

    //animator currently driven, character or mech
    private Animator animatorToUse;
    //position in last frame, used to compute velocity for animation
    private Vector3 previousPosition;

    //IK hand targets
    private Transform ikRightHandTarget;
    private Transform ikLeftHandTarget;
    private bool isIKActive;

    //access character public data
    public Transform IKRightHandTarget
    {
        get { return ikRightHandTarget; }
    }
    public Transform IKLefttHandTarget
    {
        get { return ikLeftHandTarget; }
    }
    public bool IsIKActive
    {
        get { return isIKActive; }
    }
 
    //references
    CharacterMovement characterMovement;
    CharacterAI characterAI;


    void Awake()
    {
        // The character animator is driven until SetMechMode(true) switches to the mech.
        animatorToUse = characterAnimator;
        characterMovement = GetComponent<CharacterMovement>();
        characterAI = GetComponent<CharacterAI>();
    }

    void Start()
    {
        previousPosition = transform.position;
        // Starts out animated: rigidbodies kinematic, colliders off, animator on.
        SetRagdollMode(false);
    }

    void Update()
    {
        Vector3 velocity = (transform.position - previousPosition) / Time.deltaTime;
        previousPosition = transform.position;

        // Dividing by the speed multiplier scales full-speed movement to about 1, e.g. 3 units/s
        // forward with a multiplier of 6 gives 0.5 before the clamp.
        float forward = Mathf.Clamp(transform.InverseTransformDirection(velocity / characterMovement.MoveSpeedMultiplier).z, -1f, 1f);
        // Dead zone: values within ±0.01 snap to 0, so jitter in position does not register as
        // movement.
        if (-0.01f <= forward && forward <= 0.01f)
            forward = 0f;

        float right = Mathf.Clamp(transform.InverseTransformDirection(velocity / characterMovement.MoveSpeedMultiplier).x, -1f, 1f);
        if (-0.01f <= right && right <= 0.01f)
            right = 0f;

        // Each parameter eases toward its target over a 0.1 s damp time.
        animatorToUse.SetFloat("Forward", forward, 0.1f, Time.deltaTime);
        animatorToUse.SetFloat("Right", right, 0.1f, Time.deltaTime);
        // Forward 0.6 and right 0.8 give a Speed of 1.0; with both clamped at 1 it can reach about
        // 1.41.
        animatorToUse.SetFloat("Speed", Mathf.Sqrt(forward * forward + right * right), 0.1f, Time.deltaTime);
        // Counts as grounded if either the movement or the AI component reports ground.
        animatorToUse.SetBool("OnGround", characterMovement.IsOnGround || characterAI.IsNavOnGround);
    }

    public void SetMechMode(bool isOn)
    {
        if (isOn)
        {
            // Leaves the character animator idle and grounded, with pending Fire and Hit triggers
            // cleared so they don't play later, while the mech animator takes over.
            characterAnimator.SetTrigger("Swap_Ranged");
            characterAnimator.ResetTrigger("Fire");
            characterAnimator.ResetTrigger("Hit");
            characterAnimator.SetFloat("Forward", 0);
            characterAnimator.SetFloat("Right", 0);
            characterAnimator.SetFloat("Speed", 0);
            characterAnimator.SetBool("OnGround", true);

            mechAnimator.enabled = true;
            animatorToUse = mechAnimator;
        }
        else
        {
            characterAnimator.ResetTrigger("Fire");
            characterAnimator.ResetTrigger("Hit");

            mechAnimator.enabled = false;
            animatorToUse = characterAnimator;
        }
    }

    public void SetRagdollMode(bool isOn)
    {
        // Turning ragdoll on makes each rigidbody dynamic and gives it an instant 7.5 velocity
        // change opposite the character's facing.
        foreach (Rigidbody rb in characterTransform.GetComponentsInChildren<Rigidbody>())
        {
            rb.isKinematic = !isOn;
            if (isOn)
            {
                rb.AddForce((-7.5f) * transform.forward, ForceMode.VelocityChange);
            }
        }

        foreach (Collider col in characterTransform.GetComponentsInChildren<Collider>())
            col.enabled = isOn;

        // The animator is off during ragdoll so it does not override the physics-driven bones.
        characterAnimator.enabled = !isOn;
    }

    public void SetTrigger(string id)
    {
        animatorToUse.SetTrigger(id);
    }
    public void ResetTrigger(string id)
    {
        animatorToUse.ResetTrigger(id);
    }

    public void SetHandIKTarget(Weapon targetWeapon)
    {
        if (targetWeapon.isIKWeapon)
        {
            ikRightHandTarget = targetWeapon.FirstWeaponVisualRightGrip;
            ikLeftHandTarget = targetWeapon.FirstWeaponVisualLeftGrip;
            isIKActive = true;
        }
        else
        {
            // The grip transforms are kept as they were, so IsIKActive is what tells whether they
            // apply.
            isIKActive = false;
        }
    }
}
