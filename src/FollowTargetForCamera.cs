using UnityEngine;

/// <summary>
/// Follow target for camera.
/// </summary>
public class FollowTargetForCamera : MonoBehaviour {
	/// <summary>
	/// Target (player).
	/// </summary>
	public Transform target;
	/// <summary>
	/// The offset.
	/// </summary>
	public Vector3 offset = new Vector3(0, 7.5f, 0);	//default camera position

	/// <summary>
	/// Raises the late update event to track target.
	/// </summary>
	void LateUpdate () {
        // Lerp with this factor closes about five times deltaTime of the gap each frame, which
        // gives an easing follow.
        float step = Time.deltaTime * 5;
		//check target exists
		if (target != null && target.transform != null) {
            //move camera to target position
            Vector3 dest = target.transform.position + offset;
            // Snaps once within 0.01 so the lerp never creeps on forever toward dest.
            if ((this.transform.position - dest).magnitude <= 0.01f)
            {
                this.transform.position = dest;
            }
            else
            {
                this.transform.position = Vector3.Lerp(this.transform.position, dest, step);
            }
        }
	}
}
