/*
 * Keeps a UI slider and the plane's static target throttle in step, and mirrors the current
 * throttle into an optional progress slider.
 */
using UnityEngine;

public class ThrottleSlider : MonoBehaviour {

	UISlider slider;
	
	public UISlider progress;
	
	private float lastThrottle = 0;
	
	void Start() {
		slider = GetComponent<UISlider>();
	}
	
	void Update() {
		if(slider.value != PlaneController.idealThrottle) {
			// A target changed elsewhere moves the slider; otherwise the slider was dragged.
			if(lastThrottle != PlaneController.idealThrottle) {
				slider.value = PlaneController.idealThrottle;
				lastThrottle = PlaneController.idealThrottle;
			}
			else {
				PlaneController.idealThrottle = lastThrottle = slider.value;
			}
		}
		
		PlaneController.idealThrottle = slider.value;
		
		if(progress != null) {
			progress.value = PlaneController.throttle;
		}
	}
}
