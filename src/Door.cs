/*
 * Opens the door while a collider on the configured layer is inside its trigger, and closes it
 * once no such collider has been seen for a full check period. Entering starts a polling
 * coroutine. Trigger-stay keeps setting a shared flag, which the coroutine clears every 0.5
 * seconds, and the door closes on the first check that finds the flag still cleared. Open and
 * Close set the animator at once but change the blocking collider only after timeToMove.
 */
using System.Collections;
using UnityEngine;

public class Door : MonoBehaviour
{
    [SerializeField]
    private BoxCollider colliderToModify;
    [SerializeField]
    private float timeToMove = 0.25f;

    [SerializeField]
    private string interectingLayerName = "Character";

    private Animator animator;
    /// <summary>
    /// Shared between the trigger callbacks and CheckClosing: set by enter and stay, cleared by
    /// each polling pass.
    /// </summary>
    private bool isCharacterStaying = false;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            // A new open-and-poll chain starts only while the flag is false, so an entry while it
            // is set adds no extra coroutine.
            if (isCharacterStaying == false)
            {
                isCharacterStaying = true;
                Open();
                StartCoroutine(CheckClosing());
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            isCharacterStaying = true;
        }
    }

    /// <summary>
    /// A stay reported just after a clear is seen at the next pass, so the door closes between 0.5
    /// and 1 second after the last stay.
    /// </summary>
    private IEnumerator CheckClosing()
    {
        yield return new WaitForSeconds(0.5f);

        if (isCharacterStaying == true)
        {
            isCharacterStaying = false;
            StartCoroutine(CheckClosing());
        }
        else
        {
            Close();
        }
    }

    private void Open()
    {
        StartCoroutine(ModifyCollider(timeToMove, true));
        animator.SetBool("IsOpen", true);
    }

    private void Close()
    {
        StartCoroutine(ModifyCollider(timeToMove, false));
        animator.SetBool("IsOpen", false);
    }

    /// <summary>
    /// Opening moves the center 0.5 along local x and shrinks the x size from 2 to 1, so the box
    /// covers one half of the doorway. Closing restores the full 2-wide box at the origin.
    /// </summary>
    private IEnumerator ModifyCollider(float time, bool isOpen)
    {
        yield return new WaitForSeconds(time);

        if (isOpen == true)
        {
            colliderToModify.center = new Vector3(0.5f, 0f, 0f);
            colliderToModify.size = new Vector3(1f, 2f, 0.2f);
        }
        else
        {
            colliderToModify.center = new Vector3(0f, 0f, 0f);
            colliderToModify.size = new Vector3(2f, 2f, 0.2f);
        }
    }
}
