/*
 * Launch pad that acts while a collider on the configured layer stays in its trigger and the pad
 * is not already expanded. It tries to push the character, and on success plays the expand
 * animation, notifies the tutorial when one is running, and contracts 0.5 seconds later. Only the
 * client that owns the character applies the force, using forceVector converted from local to
 * world space. For other clients' characters the pad still animates.
 */
using System.Collections;
using UnityEngine;

public class Springboard : MonoBehaviour
{
    private Animator animator;

    [SerializeField]
    private string interectingLayerName = "Character";

    /// <summary>
    /// Blocks further pushes while true, so one expansion gives one push.
    /// </summary>
    [SerializeField]
    private bool isExpanded;

    [SerializeField]
    private Vector3 forceVector = new Vector3();

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer(interectingLayerName))
        {
            if (!isExpanded)
            {
                if (TryGiveForce(other))
                {
                    isExpanded = true;
                    ShowExpansion();
                    InformTutorial();
                    StartCoroutine(CheckContractionCoroutine());
                }
            }
        }
    }

    private bool TryGiveForce(Collider other)
    {
        CharacterMovement movement = other.GetComponent<CharacterMovement>();
        if (movement != null)
        {
            // A remote character reports success without force, so this client still shows the
            // expansion while the owner moves it.
            if (movement.GetComponent<PhotonView>().isMine == true)
            {
                // TransformVector applies the pad's rotation and scale, so the same setting works
                // on rotated or scaled pads.
                return movement.TryGetForce(transform.position, transform.TransformVector(forceVector));
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    private IEnumerator CheckContractionCoroutine()
    {
        // A character still on the pad after 0.5 seconds is pushed again on its next stay once the
        // flag is cleared.
        yield return new WaitForSeconds(0.5f);

        if (isExpanded)
        {
            isExpanded = false;
            ShowContraction();
        }
    }

    private void ShowExpansion()
    {
        if (animator != null)
        {
            animator.SetBool("IsOn", true);
        }
    }

    private void ShowContraction()
    {
        if (animator != null)
        {
            animator.SetBool("IsOn", false);
        }
    }

    private void InformTutorial()
    {
        if (ServerNetworkManager.Instance.inTutorial == true)
        {
            GameObject.FindObjectOfType<TutorialBattleController>().TriggerSpringBoard();
        }
    }
}
