using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// The navigation side of a character: bots walk with the NavMeshAgent, and StopNav hands the body back
/// to physics (knockback, springboards, death).
/// </summary>
public class CharacterAI : MonoBehaviour
{
    private NavMeshAgent navAgent;

    void Awake()
    {
        navAgent = GetComponent<NavMeshAgent>();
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
        if (IsNavEnabled) navAgent.enabled = false;
    }
}
