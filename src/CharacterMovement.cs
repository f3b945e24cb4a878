/*
 * Drives a networked character's rigidbody: only the owning client moves, turns, resets or knocks
 * back the body, while every copy refreshes its own grounded flag from a capsule cast each
 * FixedUpdate. Player input goes through MoveAndRotateByControl, which sets velocity, and AI
 * movement through MoveAndRotateByNavAgent, which only turns the body. Both report velocity to
 * PhotonTransformView and do nothing while the collider is off. isOnGround and groundNormal decide
 * whether velocity is overwritten and which plane inputs are flattened onto.
 */
using UnityEngine;
using Photon;
using UnityEngine.AI;

public class CharacterMovement : PunBehaviour
{	
	public float MoveSpeedMultiplier
	{
		get
		{
			// The battle speed bonus is a fraction added on top: a multiplier of 1.2 with
			// enhanceSpeed 0.1 gives 1.2 + 0.12 = 1.32.
			if (characterExpInBattle != null) {
				return moveSpeedMultiplier + moveSpeedMultiplier * characterExpInBattle.enhanceSpeed;
			}
			
			return moveSpeedMultiplier;
		}
	}
	
	public bool IsOnGround
	{
		get
		{
			return isOnGround;
		}
	}
	
	public float CurrentYSpeed
	{
		get
		{
			return rigidbodyToUse.velocity.y;
		}
	}
	
	
	[SerializeField]
	private bool isOnGround;
	
	private Vector3 groundNormal;
		
	protected PhotonTransformView photonTransformView;
	
	private Rigidbody rigidbodyToUse;
	
	private CapsuleCollider colliderToUse;
	
	private NavMeshAgent navAgentToUse;
	
	private CharacterExpInBattle characterExpInBattle;
	
	
	[SerializeField]
	private float moveSpeedMultiplier = 1f;
	
	[SerializeField]
	private float groundCheckDistance = 0.1f;
	
	
	private void Awake() 
	{
		rigidbodyToUse = GetComponent<Rigidbody>();
		
		colliderToUse = GetComponent<CapsuleCollider>();
		
		navAgentToUse = GetComponent<NavMeshAgent>();
		
		characterExpInBattle = GetComponent<CharacterExpInBattle>();
		
		photonTransformView = GetComponent<PhotonTransformView>();

		// Non-owned copies are kinematic, so local physics never moves them. The owner's body
		// keeps physics but cannot tip over on X or Z.
		if (!photonView.isMine) 
		{
			rigidbodyToUse.isKinematic = true;
		} 
		else 
		{
			rigidbodyToUse.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		}

		moveSpeedMultiplier = ServerNetworkManager.Instance.gameConstantConfig.move_speed_multiplier;
	}
	
	private void FixedUpdate() 
	{
		CheckGroundStatus();
	}
	
	public void Reset(Vector3 newPosition) 
	{
		if (!photonView.isMine) 
		{
			return;
		}
		
		rigidbodyToUse.position = newPosition;
		// Respawn facing is a fixed 45-degree yaw, and velocities are cleared so no motion carries
		// over from before the reset.
		rigidbodyToUse.MoveRotation(Quaternion.Euler(0f, 45f, 0f));
		rigidbodyToUse.velocity = Vector3.zero;
		rigidbodyToUse.angularVelocity = Vector3.zero;
	}
	
	public void ApplyBonusSpeed(int bonusAmount)
	{
		// This is a percentage bonus that compounds on the current value: 1.0 with bonusAmount 20
		// becomes 1.2, and a second call with 20 gives 1.44.
		moveSpeedMultiplier += moveSpeedMultiplier * bonusAmount / 100f;
	}

	public void MoveAndRotateByControl(Vector3 moveDirection, Vector3 aimDirection) 
	{
		if (!photonView.isMine) 
		{
			return;
		}
		
		if (!colliderToUse.enabled) 
		{
			return;
		}
		
		// Inputs are clamped to length 1 and flattened onto the ground plane. groundNormal is
		// always up, so only the y part is dropped: for example, (3, 0, 4) becomes (0.6, 0, 0.8).
		Vector3 detachedMoveDirection = Vector3.ProjectOnPlane(Vector3.ClampMagnitude(moveDirection, 1f), groundNormal);
		
		Vector3 detachedAimDirection = Vector3.ProjectOnPlane(Vector3.ClampMagnitude(aimDirection, 1f), groundNormal);
		
		
		if (detachedAimDirection != Vector3.zero) 
		{
			float aimTurnAmount = Time.fixedDeltaTime * 10f;
			
			Quaternion newRotation = Quaternion.LookRotation(detachedAimDirection, groundNormal);
			
			// Aim wins over movement for facing. Within 1 degree the rotation snaps to the target;
			// otherwise it closes a fraction of the gap. With fixedDeltaTime 0.02, that fraction
			// is 0.2 of the remaining angle per call, or half that in the move-only branch.
			if (Quaternion.Angle(transform.rotation, newRotation) <= 1f) 
			{
				rigidbodyToUse.MoveRotation(newRotation);
			} 
			else 
			{
				rigidbodyToUse.MoveRotation(Quaternion.Slerp(transform.rotation, newRotation, aimTurnAmount));
			}
		} 
		else if (detachedMoveDirection != Vector3.zero) 
		{
			float dontAimMoveTurnAmount = Time.fixedDeltaTime * 5f;
			
			Quaternion newRotation = Quaternion.LookRotation(detachedMoveDirection, groundNormal);
			
			if (Quaternion.Angle(transform.rotation, newRotation) <= 1f) 
			{
				rigidbodyToUse.MoveRotation(newRotation);
			} 
			else 
			{
				rigidbodyToUse.MoveRotation(Quaternion.Slerp(transform.rotation, newRotation, dontAimMoveTurnAmount));
			}
		}
		
		rigidbodyToUse.angularVelocity = Vector3.zero;
		
		
		// Only grounded bodies have their velocity replaced, with y forced to 0, so a TryGetForce
		// knockback in the air is left to physics. For example, (0.6, 0, 0.8) at multiplier 1.32
		// gives (0.792, 0, 1.056).
		if (isOnGround) 
		{
			rigidbodyToUse.velocity = new Vector3(detachedMoveDirection.x * MoveSpeedMultiplier, 0f, detachedMoveDirection.z * MoveSpeedMultiplier);
		}
		
		
		// Grounded bodies report only horizontal velocity, while airborne ones report the full
		// vector.
		if (isOnGround) 
		{
			photonTransformView.SetSynchronizedValues(new Vector3(rigidbodyToUse.velocity.x, 0f, rigidbodyToUse.velocity.z), 0);
		} 
		else 
		{
			photonTransformView.SetSynchronizedValues(rigidbodyToUse.velocity, 0);
		}
	}
	
	public void MoveAndRotateByNavAgent(Vector3 moveVelocity, Vector3 aimDirection) 
	{
		if (!photonView.isMine) 
		{
			return;
		}
		
		if (!colliderToUse.enabled) 
		{
			return;
		}
		
		// This uses the same flattening and aim turning, at a quarter of the player rate. Velocity
		// is not set here, only reported.
		Vector3 detachedAimDirection = Vector3.ProjectOnPlane(Vector3.ClampMagnitude(aimDirection, 1f), groundNormal);
		
		if (detachedAimDirection != Vector3.zero) 
		{
			float aimTurnAmount = Time.fixedDeltaTime * 2.5f;
			
			Quaternion newRotation = Quaternion.LookRotation(detachedAimDirection, groundNormal);
			
			if (Quaternion.Angle(transform.rotation, newRotation) <= 1f) 
			{
				rigidbodyToUse.MoveRotation(newRotation);
			} 
			else 
			{
				rigidbodyToUse.MoveRotation(Quaternion.Slerp(transform.rotation, newRotation, aimTurnAmount));
			}
		}
		
		rigidbodyToUse.angularVelocity = Vector3.zero;
		
		if (isOnGround) 
		{
			photonTransformView.SetSynchronizedValues(new Vector3(moveVelocity.x, 0f, moveVelocity.z), 0);
		} 
		else 
		{
			photonTransformView.SetSynchronizedValues(moveVelocity, 0);
		}
	}

	private void CheckGroundStatus() 
	{
		RaycastHit hitInfo;
		
		// The cast starts from the rigidbody position and ignores the collider center, which
		// SetMechMode keeps at half height. The capsule is 90% as wide, and its bottom starts
		// groundCheckDistance up and sweeps twice that down, so the default 0.1 detects from 0.1
		// above to 0.1 below the base. No layer mask is given.
		float capsuleRadius = colliderToUse.radius * 0.9f;
		
		Vector3 point1 = rigidbodyToUse.position + new Vector3(0f, colliderToUse.height - capsuleRadius, 0f);
		
		Vector3 point2 = rigidbodyToUse.position + new Vector3(0f, capsuleRadius, 0f) + new Vector3(0f, groundCheckDistance, 0f);
		
		bool isGroundHit = Physics.CapsuleCast(point1, point2, capsuleRadius, Vector3.down, out hitInfo, groundCheckDistance + groundCheckDistance);
		
		
		if (isGroundHit) 
		{
			isOnGround = true;
			
			groundNormal = Vector3.up;
		} 
		else 
		{
			isOnGround = false;
			
			groundNormal = Vector3.up;
		}
	}
	
	public void SetPhysicsApplied(bool isOn, bool shouldResetVelocity = true) 
	{
		if (!photonView.isMine) 
		{
			return;
		}
		
		if (isOn) 
		{
			rigidbodyToUse.isKinematic = false;
		} 
		else 
		{
			rigidbodyToUse.isKinematic = true;
			
			if (shouldResetVelocity)
			{
				rigidbodyToUse.velocity = Vector3.zero;
				
				rigidbodyToUse.angularVelocity = Vector3.zero;
			}
		}
	}

	public void SetMechMode(bool isOn) 
	{
		if (isOn) 
		{
			// The center stays at half the height (1.3 of 2.6, 1.0 of 2), so the capsule bottom
			// stays at the pivot the ground cast uses. This is not owner-gated, so every copy
			// resizes.
			colliderToUse.center = new Vector3(0, 1.3f, 0);
			
			colliderToUse.radius = 1.2f;
			
			colliderToUse.height = 2.6f;
			
			navAgentToUse.radius = 1.2f;
		} 
		else 
		{
			colliderToUse.center = new Vector3(0, 1.0f, 0);
			
			colliderToUse.radius = 0.75f;
			
			colliderToUse.height = 2f;
			
			navAgentToUse.radius = 0.75f;
		}
	}
	
	public bool TryGetForce(Vector3 giverPosition, Vector3 forceVector) 
	{
		if (!photonView.isMine) 
		{
			return false;
		}
		
		if (rigidbodyToUse.isKinematic) 
		{
			return false;
		}
		
		CharacterAI characterAI = GetComponent<CharacterAI>();
		
		// Knockback needs ground contact, taken from the nav agent when navigation is on and from
		// the capsule cast otherwise.
		if (!characterAI.IsNavEnabled && !isOnGround) 
		{
			return false;
		}
		
		if (characterAI.IsNavEnabled && !characterAI.IsNavOnGround) 
		{
			return false;
		}
		
		characterAI.StopNav();
		
		// The lift is 0.2 with the default distance, past the cast's 0.1 reach below the base. The
		// following CheckGroundStatus therefore clears isOnGround unless other colliders are that
		// close, and MoveAndRotateByControl keeps the new velocity.
		rigidbodyToUse.position = new Vector3(rigidbodyToUse.position.x, Mathf.Max(giverPosition.y, rigidbodyToUse.position.y) + (groundCheckDistance * 2f), rigidbodyToUse.position.z);
		
		CheckGroundStatus();
		
		rigidbodyToUse.velocity = forceVector;
		
		rigidbodyToUse.angularVelocity = Vector3.zero;
		
		return true;
	}
	
	public void UseCollider(bool isOn) 
	{
		colliderToUse.enabled = isOn;
	}
	
	public void SetAIMoveSpeed(float _speed)
	{
		navAgentToUse.speed = _speed;
	}
}
