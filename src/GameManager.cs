using UnityEngine;

/// <summary>
/// The chosen steering. "accelerometer" steers by device tilt, measured from
/// PlaneController.Calibrate().
/// </summary>
public class GameManager : MonoBehaviour {
	
	public static string controlType = "accelerometer";
	
}
