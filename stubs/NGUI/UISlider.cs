// Stand-in for the NGUI kit's slider, which is not here: value is the slider's position, 0 to 1.
using UnityEngine;

public class UISlider : MonoBehaviour {
	float position;

	public float value {
		get => position;
		set => position = Mathf.Clamp01(value);
	}
}
