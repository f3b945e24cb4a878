using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// The navigation side of a character, and the brain of a bot. On the client that owns a bot (characterID
/// other than 0) it picks the nearest living character of another team, walks to it with the NavMeshAgent,
/// turns to it through CharacterMovement.MoveAndRotateByNavAgent and fires through CharacterInventory.UseWeapon
/// when it is in range and in front. StopNav hands the body to physics (knockback, springboards, death);
/// navigation comes back once the bot is alive and on the ground again. On the human's character and on
/// copies owned elsewhere the agent stays off.
/// </summary>
public class CharacterAI : Photon.PunBehaviour
{
    private NavMeshAgent navAgent;
    private CharacterState characterState;
    private CharacterMovement characterMovement;
    private CharacterInventory characterInventory;
    private CharacterTeam characterTeam;
    private Rigidbody body;

    private CharacterState target;
    private float retargetTimer;
    private float stoppedAt = -1f;
    private float speedSeen;

    /// <summary>
    /// How close a bot walks up to its target for each kind of weapon, and how far its shots reach.
    /// </summary>
    private const float meleeDistance = 1.5f, throwDistance = 6f, shootDistance = 9f;

    /// <summary>How far off its aim a bot still fires, in degrees.</summary>
    private const float fireAngle = 5f;

    void Awake()
    {
        navAgent = GetComponent<NavMeshAgent>();
        characterState = GetComponent<CharacterState>();
        characterMovement = GetComponent<CharacterMovement>();
        characterInventory = GetComponent<CharacterInventory>();
        characterTeam = GetComponent<CharacterTeam>();
        body = GetComponent<Rigidbody>();
        // A bot walks at the base speed the control moves the player at; SetAIMoveSpeed may change it later.
        speedSeen = ServerNetworkManager.Instance.gameConstantConfig.move_speed_multiplier;
        if (navAgent != null) navAgent.speed = speedSeen;
    }

    void Start()
    {
        if (navAgent == null) return;
        navAgent.updateRotation = false;
        if (!IsBot) navAgent.enabled = false;
    }

    bool IsBot
    {
        get { return photonView.isMine && characterState.characterID != 0; }
    }

    public bool IsNavEnabled
    {
        get { return navAgent != null && navAgent.enabled; }
    }

    public bool IsNavOnGround
    {
        get { return IsNavEnabled && navAgent.isOnNavMesh; }
    }

    public void StopNav()
    {
        if (!IsNavEnabled) return;
        navAgent.enabled = false;
        stoppedAt = Time.time;
    }

    bool IsAlive(CharacterState state)
    {
        return state.CurrentState == CharacterStateType.ALIVE || state.CurrentState == CharacterStateType.ON_MECH;
    }

    void FixedUpdate()
    {
        if (!PhotonNetwork.connected || !IsBot) return;

        if (!IsAlive(characterState))
        {
            target = null;
            if (IsNavEnabled) navAgent.ResetPath();
            return;
        }

        if (!IsNavEnabled)
        {
            // Physics has the body (knocked back, thrown by a springboard, respawned): navigation resumes
            // where it lands, once it stands on the ground and no longer rises.
            if (body.isKinematic || !characterMovement.IsOnGround || body.velocity.y > 0f || Time.time - stoppedAt < 0.1f) return;
            navAgent.enabled = true;
            navAgent.Warp(transform.position);
            body.velocity = Vector3.zero;
        }
        // The agent moves the body; the rigidbody only falls.
        body.velocity = new Vector3(0f, body.velocity.y, 0f);
        // Speed skills and bonuses change the agent's speed as they change the control's.
        navAgent.speed *= characterMovement.MoveSpeedMultiplier / speedSeen;
        speedSeen = characterMovement.MoveSpeedMultiplier;

        retargetTimer -= Time.fixedDeltaTime;
        if (target == null || !IsAlive(target) || retargetTimer <= 0f)
        {
            target = FindTarget();
            retargetTimer = 0.5f;
        }

        Vector3 aim = Vector3.zero;
        if (target != null)
        {
            Vector3 toTarget = target.transform.position - transform.position;
            toTarget.y = 0f;
            float engage = EngageDistance();
            if (toTarget.magnitude > engage) navAgent.SetDestination(target.transform.position);
            else navAgent.ResetPath();
            aim = toTarget.normalized;
        }
        else
        {
            navAgent.ResetPath();
        }
        characterMovement.MoveAndRotateByNavAgent(navAgent.velocity, aim != Vector3.zero ? aim : navAgent.velocity.normalized);
    }

    void Update()
    {
        if (!PhotonNetwork.connected || !IsBot || target == null || !IsAlive(characterState) || !IsAlive(target)) return;

        Vector3 toTarget = target.transform.position - transform.position;
        toTarget.y = 0f;
        if (toTarget.magnitude <= EngageDistance() + 1f && Vector3.Angle(transform.forward, toTarget) <= fireAngle)
        {
            characterInventory.UseWeapon();
        }
    }

    /// <summary>The nearest living character not on this one's team; with no team, everyone else.</summary>
    CharacterState FindTarget()
    {
        CharacterState nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (CharacterState other in FindObjectsOfType<CharacterState>())
        {
            if (other == characterState || !IsAlive(other)) continue;
            CharacterTeamType otherTeam = other.GetComponent<CharacterTeam>().Team;
            if (characterTeam.Team != CharacterTeamType.NONE && characterTeam.Team == otherTeam) continue;
            float distance = Vector3.Distance(transform.position, other.transform.position);
            if (distance < nearestDistance)
            {
                nearest = other;
                nearestDistance = distance;
            }
        }
        return nearest;
    }

    float EngageDistance()
    {
        Weapon weapon = characterInventory.CurrentWeapon;
        if (weapon is WeaponMelee) return meleeDistance;
        if (weapon is WeaponMine || weapon is WeaponPhysics || weapon is WeaponGuided) return throwDistance;
        return shootDistance;
    }
}
