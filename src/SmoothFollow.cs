using UnityEngine;

/// <summary>
/// Chase camera. Each LateUpdate it closes positionSpeed × deltaTime of the gap to its spot in the
/// target's axes (offset.x to the side, offset.y above, offset.z behind) and rotationSpeed ×
/// deltaTime of the turn toward the target's lookOffset point. A speed of 0 goes there at once.
/// </summary>
public class SmoothFollow : MonoBehaviour {
	
	public Transform target;
	public Vector3 offset;
	public Vector3 lookOffset;
	public float positionSpeed;
	public float rotationSpeed;
	
	void LateUpdate() {
		if(target == null)
			return;
		
		Vector3 spot = target.position + target.right*offset.x + target.up*offset.y - target.forward*offset.z;
		float move = positionSpeed > 0 ? Mathf.Clamp01(positionSpeed*Time.deltaTime) : 1f;
		transform.position += (spot - transform.position)*move;
		
		Quaternion look = Quaternion.LookRotation(target.position + target.TransformDirection(lookOffset) - transform.position, target.up);
		transform.rotation = Quaternion.Slerp(transform.rotation, look, rotationSpeed > 0 ? rotationSpeed*Time.deltaTime : 1f);
	}
}
