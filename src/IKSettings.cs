/*
 * Drives both hands with inverse kinematics from the animator's IK callback. When
 * CharacterAnimation reports IK as active, each hand gets full position and rotation weight and is
 * pinned to the matching target transform it exposes. Otherwise the weights drop to zero and the
 * animation alone poses the hands. Both references are assigned in the Inspector.
 */
using UnityEngine;

/// <summary>
/// IK settings.
/// for setting Inverse Kinematics.
/// </summary>
public class IKSettings : MonoBehaviour {
	/// <summary>
	/// The character animation.
	/// </summary>
	[SerializeField]
	private CharacterAnimation characterAnimation;

	/// <summary>
	/// Reference to animator.
	/// </summary>
	[SerializeField]
	private Animator animator;

	/// <summary>
	/// Unity calls this during each IK pass, so the goals and weights are set again on every call.
	/// </summary>
	void OnAnimatorIK() {
		//determine animation is moving.
		if (characterAnimation.IsIKActive) {
            animator.SetIKPositionWeight (AvatarIKGoal.RightHand, 1f);
			animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1f);
			animator.SetIKPosition (AvatarIKGoal.RightHand, characterAnimation.IKRightHandTarget.position);
			animator.SetIKRotation (AvatarIKGoal.RightHand, characterAnimation.IKRightHandTarget.rotation);
			animator.SetIKPositionWeight (AvatarIKGoal.LeftHand, 1f);
			animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1f);
			animator.SetIKPosition (AvatarIKGoal.LeftHand, characterAnimation.IKLefttHandTarget.position);
			animator.SetIKRotation (AvatarIKGoal.LeftHand, characterAnimation.IKLefttHandTarget.rotation);
		} else {
			animator.SetIKPositionWeight (AvatarIKGoal.RightHand, 0f);
			animator.SetIKRotationWeight (AvatarIKGoal.RightHand, 0f);
			animator.SetIKPositionWeight (AvatarIKGoal.LeftHand, 0f);
			animator.SetIKRotationWeight (AvatarIKGoal.LeftHand, 0f);
		}
	}
}
