using UnityEngine;

/// <summary>
/// Follow target for audio listener.
/// Prevent sound clipping.
/// </summary>
public class FollowTargetForAudioListener : MonoBehaviour {
	/// <summary>
	/// Target (player).
	/// </summary>
	public Transform target;
	/// <summary>
	/// The offset.
	/// </summary>
	public Vector3 offset = new Vector3(0, 0, 0);

	/// <summary>
	/// Running in LateUpdate picks up the target position after this frame's movement.
	/// </summary>
	void LateUpdate() {
		//if target exists
		if (target != null && target.transform != null) {
			this.transform.position = target.transform.position + offset;
		}
	}
}
