using System.IO;
using UnityEngine;
using Xunit;

// The scripts keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the example's scene afresh, resets the scripts' statics as a new game would
/// and reads the scripts' logs.
/// </summary>
public abstract class SceneTest {
	
	protected readonly Example s = Example.Build();
	protected readonly StringWriter log = new StringWriter();
	protected PlaneController plane => s.plane;
	protected Transform t => s.plane.transform;
	
	protected SceneTest() {
		System.Console.SetOut(log);
		PlaneController.crashed = false;
		PlaneController.verticalTilt = PlaneController.horizontalTilt = 0;
		PlaneController.cameraMode = 0;
		GameManager.controlType = "accelerometer";
		PlaneController.Calibrate();
	}
	
	// Puts the started plane in the air at this pitch (degrees, nose down above 0) and throttle.
	protected void Fly(float pitch, float throttle, float height = 100) {
		Host.Run(1);
		t.position = new Vector3(0, height, 0);
		t.rotation = Quaternion.Euler(new Vector3(pitch, 0, 0));
		PlaneController.throttle = PlaneController.idealThrottle = throttle;
		Host.Run(2);
	}
	
	protected void Hit(Collider other, string message = "OnCollisionEnter") => Example.Collide(t, other, message);
}
