using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using System.Collections;
using System.Collections.Generic;

public class CharacterControl : Photon.PunBehaviour
{
    //used Vectors
    Vector3 moveVector;
    Vector3 aimVector;

    //Originating Camera
    private Transform cameraToUse;

    //Forward direction of camera, y value zeroed - stored for rotation of robot running animation
    private Vector3 cameraForward;

    //Nearest enemy, used for aim assist
    CharacterMovement nearestCharacterForAimAssist;

    //Own components
    CharacterMovement characterMovement;
    CharacterInventory characterInventory;
    CharacterState characterState;
    CharacterTeam characterTeam;

    //aim assist mark offset
    float aimAssistOffset;

    void Awake()
    {
        if (Camera.main != null)
            cameraToUse = Camera.main.transform;
        else
            Debug.LogWarning("Warning: no main camera found. Third person character needs a Camera tagged \"MainCamera\", for camera-relative controls.");

        characterMovement = GetComponent<CharacterMovement>();
        characterInventory = GetComponent<CharacterInventory>();
        characterState = GetComponent<CharacterState>();
        characterTeam = GetComponent<CharacterTeam>();

        aimAssistOffset = 0.3f;
    }


    // Use this for initialization
    void Start()
    {
        // Input is read only when connected, on the locally owned view, and for characterID 0. The
        // other copies of this component do nothing.
        if (!PhotonNetwork.connected)
        {
            return;
        }
        // Don't control other GameObject's movement, as this component is on every players character
        if (!photonView.isMine)
        {
            return;
        }

        // Only control the Player1
        if (characterState.characterID != 0)
        {            
            return;
        }

        StartCoroutine(AimAssistTargetFindCoroutine());
    }

    // Update is called once per frame
    void Update()
    {
        if (!PhotonNetwork.connected)
        {
            return;
        }
        // Don't control other GameObject's movement, as this component is on every players character
        if (!photonView.isMine)
        {
            return;
        }

        // Only control the Player1
        if (characterState.characterID != 0)
        {
            return;
        }

        CheckInputUseWeapon();
    }

    void FixedUpdate()
    {
        if (!PhotonNetwork.connected)
        {
            return;
        }
        // Don't control other GameObject's movement, as this component is on every players character
        if (!photonView.isMine)
        {
            return;
        }

        // Only control the Player1
        if (characterState.characterID != 0)
        {            
            return;
        }

        CheckInputMoveAndRoate();
    }

    IEnumerator AimAssistTargetFindCoroutine()
    {
        while (true)
        {
            // The target is rescanned every 0.5 s, so it can stay set for up to half a second
            // after that enemy dies or moves away.
            yield return new WaitForSeconds(0.5f);

            nearestCharacterForAimAssist = null;
            // Only characters closer than 10 units can be chosen. If none are, the target stays
            // null and aim assist is off.
            float nearest = 10;
            foreach (CharacterState charState in FindObjectsOfType<CharacterState>())
            {
                if (charState.CurrentState != CharacterStateType.ALIVE && charState.CurrentState != CharacterStateType.ON_MECH)
                    continue;
                if (charState == characterState)
                    continue;

                CharacterTeam charTeam = charState.GetComponent<CharacterTeam>();
                // Teammates are skipped, unless our team is NONE, in which case every other living
                // character counts as an enemy.
                if (characterTeam.Team != charTeam.Team || characterTeam.Team == CharacterTeamType.NONE)
                {
                    float curDist = Vector3.Distance(transform.position, charState.transform.position);
                    if (curDist < nearest)
                    {
                        nearestCharacterForAimAssist = charState.GetComponent<CharacterMovement>();
                        nearest = curDist;
                    }
                }
            }
        }
    }

    void CheckInputMoveAndRoate()
    {
        if (characterState.CurrentState == CharacterStateType.ALIVE || characterState.CurrentState == CharacterStateType.ON_MECH)
        {
            float hMove = CrossPlatformInputManager.GetAxis("Horizontal");
            float vMove = CrossPlatformInputManager.GetAxis("Vertical");
            float hAim = CrossPlatformInputManager.GetAxis("Aim Horizontal");
            float vAim = CrossPlatformInputManager.GetAxis("Aim Vertical");

            //aim assist--if aim idle aling with nearest enemy
            if (hAim < aimAssistOffset && hAim > -aimAssistOffset && vAim < aimAssistOffset && vAim > -aimAssistOffset && nearestCharacterForAimAssist != null && cameraToUse != null)
            {
                // The camera forward is flattened onto the ground plane so that moving forward
                // does not push into or away from the ground.
                cameraForward = Vector3.Scale(cameraToUse.forward, new Vector3(1, 0, 1)).normalized;
                moveVector = vMove * cameraForward + hMove * cameraToUse.right;
                Vector3 directionToEnemy = nearestCharacterForAimAssist.transform.position - transform.position;
                // The direction to the enemy is not flattened, so a height difference tilts the
                // aim vector.
                aimVector = directionToEnemy.normalized;
            }    
            else if (cameraToUse != null)
            {
                cameraForward = Vector3.Scale(cameraToUse.forward, new Vector3(1, 0, 1)).normalized;
                moveVector = vMove * cameraForward + hMove * cameraToUse.right;
                aimVector = vAim * cameraForward + hAim * cameraToUse.right;
            }
            else
            {
                // With no main camera, the sticks map to world axes.
                moveVector = vMove * Vector3.forward + hMove * Vector3.right;
                aimVector = vAim * Vector3.forward + hAim * Vector3.right;
            }

            //Call move accordingly
            characterMovement.MoveAndRotateByControl(moveVector, aimVector);
        }
        else
        {
            //If not ALIVE, then just perform movement physics -- gravity and collisions 
            characterMovement.MoveAndRotateByControl(Vector3.zero, Vector3.zero);
        }
    }

    void CheckInputUseWeapon()
    {
        if (characterState.CurrentState != CharacterStateType.ALIVE && characterState.CurrentState != CharacterStateType.ON_MECH)
            return;

        // GetButton is true on every frame the button is held, so UseWeapon is called each frame
        // while firing.
        if (CrossPlatformInputManager.GetButton("Fire"))
        {
            characterInventory.UseWeapon();
        }
    }
}
