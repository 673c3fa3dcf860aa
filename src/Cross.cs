/*
 * Spins the object about its local up axis while one sine wave bobs its height and pulses its size
 * in step.
 */
using UnityEngine;

public class Cross : MonoBehaviour {
	
	Vector3 initPos;
	float initScale;
	
	void Start() {
		initPos = transform.localPosition;
		// This is the length of the scale vector, so a uniform scale of 1 gives about 1.73.
		initScale = transform.localScale.magnitude;
	}
	
	void Update() {
		transform.Rotate(Vector3.up*Time.deltaTime*120, Space.Self);
	
		float value = Mathf.Sin(Time.time*6f);
	
		transform.localPosition = initPos + Vector3.up*value * 0.3f;
		transform.localScale = Vector3.one*3.2f*initScale + Vector3.one*(value*1f*initScale);
	}

}
