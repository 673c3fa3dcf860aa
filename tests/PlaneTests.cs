/*
 * These xUnit tests drive the plane's controller through Host.Run, using steps of 0.02 s, with
 * keys, tilt values, static throttle fields and collision messages set directly, and then check
 * the numbers that result. Each test starts from the scene given by SceneTest and reads the
 * controller's static fields, such as throttle, idealThrottle and crashed, along with the scene's
 * components. Several expected values are sines of the angles being tested, so an angle can be
 * read back from them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlaneTests : SceneTest {
	
	/// <summary>
	/// The start sound is left out. Because OrderBy is stable, the later of two equally loud sounds
	/// is returned.
	/// </summary>
	AudioSource Loudest() => new[] { plane.takeOffSound, plane.landSound, plane.flySound, plane.idleSound }.OrderBy(a => a.volume).Last();
	
	// How far a blade has turned about its own forward axis, in degrees.
	static float Spin(Transform blade) {
		Vector3 up = blade.localRotation*Vector3.up;
		// A turn of θ about z takes up (0, 1, 0) to (−sin θ, cos θ, 0), so atan2(−x, y) gives θ
		// back in the range −180 to 180. For example, a 90° turn gives up = (−1, 0, 0), and
		// atan2(1, 0) = 90.
		return (float) (System.Math.Atan2(-up.x, up.y)/Mathf.Deg2Rad);
	}
	
	[Fact]
	public void HoldingWRaisesThrottleAndTheNoseSetsTheVelocity() {
		Host.keys.Add(KeyCode.W);
		Host.Run(25);
		// Holding W for 25 steps raises the target to 0.5, which is 0.02 per step, and the
		// throttle follows it.
		Assert.Equal(0.5f, PlaneController.idealThrottle, 3);
		Assert.Equal(0.5f, PlaneController.throttle, 3);
		// At throttle 0.5 the forward speed is 100.
		Assert.Equal(100f, plane.rigidbody.velocity.z, 1);
		
		Host.keys.Clear();
		Host.keys.Add(KeyCode.S);
		Host.Run(10);
		// Ten steps of S lower the throttle from 0.5 to 0.3, again 0.02 per step.
		Assert.Equal(0.3f, PlaneController.throttle, 3);
	}
	
	[Fact]
	public void ThrottleBrakesFasterOnTheGroundAndAClimbBleedsIt() {
		Host.Run(1);
		PlaneController.throttle = PlaneController.idealThrottle = 1;
		Host.Run(1);
		PlaneController.idealThrottle = 0;
		Host.Run(1);
		// On the wheels the throttle drops 0.05 in a single step.
		Assert.Equal(0.95f, PlaneController.throttle, 4);
		
		Fly(0, 1);
		PlaneController.idealThrottle = 0;
		Host.Run(1);
		// In level flight the throttle drops only 0.04 in a step.
		Assert.Equal(0.96f, PlaneController.throttle, 4);
		
		Fly(-30, 1);
		// A pitch argument of −30 costs 0.0012 of throttle in one step, while +30 adds 0.002,
		// which takes the throttle past 1.
		Assert.Equal(1 - 0.0012f, PlaneController.throttle, 4);
		Fly(30, 1);
		Assert.Equal(1.002f, PlaneController.throttle, 4);
	}
	
	[Fact]
	public void SpeedShrinksTheDownwardPull() {
		Host.Run(1);
		ConstantForce pull = plane.GetComponent<ConstantForce>();
		float full = pull.force.y;
		PlaneController.throttle = PlaneController.idealThrottle = 0.3f;
		Host.Run(2);
		// At throttle 0.3 the downward pull is half of the full weight.
		Assert.Equal(full/2, pull.force.y, 0);
		
		Fly(-20, 0.3f);
		// 0.342 is sin 20°, so at −20 the pull is 0.5 − 0.5 × 0.342 ≈ 0.33 of the weight.
		Assert.Equal(0.5f - 0.5f*0.342f, pull.force.y/full, 2);
		Fly(0, 0.6f);
		// At throttle 0.6 the pull vanishes completely.
		Assert.Equal(0, pull.force.y);
	}
	
	[Fact]
	public void TiltInputPitchesAndYawsAndTurnsTheRudderAndFlaps() {
		Fly(0, 0.6f);
		PlaneController.verticalTilt = -0.5f;
		PlaneController.horizontalTilt = 0.5f;
		Host.Run(25);
		Assert.True(t.forward.y > 0.1f);
		Assert.True(t.forward.x > 0.1f);
		// −0.383 is −sin 22.5°, so half tilt turns the rudder 22.5°.
		Assert.Equal(-0.383f, (plane.rudder.localRotation*Vector3.forward).x, 2);
		Assert.Equal(0.347f, (plane.leftFlap.localRotation*Vector3.up).z, 2);
	}
	
	[Fact]
	public void PitchStaysUnderItsRateCap() {
		Fly(0, 0.6f);
		plane.rigidbody.angularDrag = 0;
		PlaneController.verticalTilt = -1;
		Host.Run(45);
		// With the drag removed, the local pitch rate settles between −2.06 and −1.99 rad/s,
		// instead of growing with each of the 45 steps.
		Assert.InRange(t.InverseTransformDirection(plane.rigidbody.angularVelocity).x, -2.06f, -1.99f);
	}
	
	[Fact]
	public void DeviceTiltSteersFromTheCalibratedPoseOutsideTheDeadZone() {
		Fly(0, 0.6f);
		Host.tilt = new Vector3(0.3f, 0.2f, 0);
		PlaneController.Calibrate();
		Host.tilt = new Vector3(0.34f, 0.16f, 0);
		// The reading differs from the calibrated pose by only 0.04 on each axis, so it falls
		// inside the dead zone and leaves the rudder centred.
		Host.Run(1);
		Assert.Equal(0, (plane.rudder.localRotation*Vector3.forward).x, 3);
		
		Host.tilt = new Vector3(0.4f, 0.2f, 0);
		Host.Run(1);
		// A difference of 0.1 in x turns the rudder about 9°, since sin 9° ≈ 0.156.
		Assert.Equal(-0.156f, (plane.rudder.localRotation*Vector3.forward).x, 2);
		
		plane.lockSteering = true;
		PlaneController.horizontalTilt = 1;
		Host.Run(1);
		// While lockSteering is set, the controller resets horizontal tilt to zero.
		Assert.Equal(0, PlaneController.horizontalTilt);
		Assert.Equal(0, (plane.rudder.localRotation*Vector3.forward).x, 3);
		
		plane.lockSteering = false;
		GameManager.controlType = "keys";
		Host.Run(1);
		// With controlType "keys", the device tilt no longer moves the rudder.
		Assert.Equal(0, (plane.rudder.localRotation*Vector3.forward).x, 3);
	}
	
	[Fact]
	public void ABankYawsTowardTheLowerWingAndTheWingsReturnToLevel() {
		Fly(0, 0.6f);
		// A roll of +45° about forward raises the right wing, because right.y = sin 45° ≈ 0.71, so
		// the left (−x) wing is the lower one.
		t.rotation = Quaternion.AngleAxis(45, Vector3.forward);
		Host.Run(50);
		Assert.True(t.forward.x < -0.01f);
		// After 50 steps the wings are partly level again, with right.y between 0.3 and 0.6.
		Assert.InRange(t.right.y, 0.3f, 0.6f);
	}
	
	[Fact]
	public void NoseWheelSteeringFadesWithSpeed() {
		PlaneController.horizontalTilt = 1;
		Host.Run(10);
		// Ten steps of full tilt on the wheels turn the nose wheels more than 1°.
		Assert.True(plane.frontWheels[0].steerAngle > 1);
		PlaneController.throttle = PlaneController.idealThrottle = 0.5f;
		Host.Run(2);
		// At throttle 0.5 the nose-wheel steering is back to 0 within 2 steps.
		Assert.Equal(0, plane.frontWheels[0].steerAngle);
	}
	
	[Fact]
	public void OnTheGroundUnevenWheelsRollThePlaneLevel() {
		Host.Run(1);
		t.rotation = Quaternion.AngleAxis(8, Vector3.forward);
		Host.Run(2);
		// An 8° roll (sin 8° ≈ 0.14) is cut below about 4° (sin 4° ≈ 0.07) in two steps.
		Assert.InRange(t.right.y, 0f, 0.07f);
	}
	
	[Fact]
	public void TheStartSoundRestartsLowAndSweepsUp() {
		Host.Run(1);
		s.throttle.value = 0.5f;
		Host.Run(2);
		Assert.True(plane.startSound.isPlaying);
		// Moving the slider to 0.5 restarts the start sound at pitch 0.4.
		Assert.Equal(0.4f, plane.startSound.pitch, 3);
		Host.Run(100);
		Assert.InRange(plane.startSound.pitch, 0.41f, 0.99f);
		Host.Run(200);
		// After 300 steps in all, the pitch has reached 1 and stays there.
		Assert.Equal(1f, plane.startSound.pitch);
	}
	
	[Fact]
	public void EachStateFadesInItsOwnSound() {
		Host.Run(1);
		PlaneController.throttle = PlaneController.idealThrottle = 0.3f;
		Host.Run(2);
		s.throttle.value = 1;
		Host.Run(5);
		Assert.Equal(plane.takeOffSound, Loudest());
		
		PlaneController.throttle = PlaneController.idealThrottle = 0.8f;
		Host.Run(1);
		s.throttle.value = 0;
		Host.Run(5);
		Assert.Equal(plane.landSound, Loudest());
		
		Fly(0, 0.5f);
		Host.Run(60);
		Assert.Equal(plane.flySound, Loudest());
		// In flight at throttle 0.5, the fly sound leads at pitch 0.7.
		Assert.Equal(0.7f, plane.flySound.pitch, 3);
		
		Fly(0, 0.05f, 2);
		Host.Run(60);
		Assert.Equal(plane.idleSound, Loudest());
		// At throttle 0.05 the idle sound leads at pitch 0.6.
		Assert.Equal(0.6f, plane.idleSound.pitch, 3);
		
		PlaneController.throttle = PlaneController.idealThrottle = 0;
		Host.Run(60);
		// At throttle 0 all four engine sounds are silent.
		Assert.Equal(0, Loudest().volume);
	}
	
	[Theory]
	[InlineData(0.1f, 0, 20f)]
	[InlineData(0.4f, 1, 10f)]
	[InlineData(0.85f, 2, 2f)]
	public void TheBladeSetForThePropellerThrottleIsShownAndSpins(float propeller, int shown, float degrees) {
		plane.startThrottle = propeller;
		Host.Run(50);
		Transform[][] sets = { plane.regularBlades, plane.blurBlades1, plane.blurBlades2 };
		for(int i = 0; i < 3; i++)
			Assert.Equal(i == shown, sets[i][0].parent.gameObject.activeSelf);
		// Spin returns the blade's net angle within −180 to 180, so the expected value is what is
		// left after 50 steps, not the total turn.
		Assert.Equal(degrees, Spin(sets[shown][0]), 1);
	}
	
	[Theory]
	[InlineData(0, 12f, 45f)]
	[InlineData(1, 18f, 70f)]
	[InlineData(2, 0f, -20f)]
	public void TheCameraTakesTheModesOffsetAndFollows(int mode, float above, float behind) {
		PlaneController.cameraMode = mode;
		// Each camera mode has its own height above the plane and distance behind it. Mode 2 puts
		// the camera 20 ahead, which is why behind is −20.
		Host.Run(100);
		Vector3 gap = s.camera.transform.position - t.position;
		Assert.Equal(above, Vector3.Dot(gap, t.up), 1);
		Assert.Equal(-behind, Vector3.Dot(gap, t.forward), 1);
		// A dot product above 0.99 means the camera points within about 8° of the plane.
		Assert.True(Vector3.Dot(s.camera.transform.forward, Vector3.Normalize(-gap)) > 0.99f);
	}
	
	[Fact]
	public void AFastHitOffTheRunwayCrashesHardAndLeavesDebris() {
		Fly(0, 0.5f);
		Hit(s.ground);
		Assert.True(PlaneController.crashed);
		Assert.Contains("Not a runway", log.ToString());
		Assert.False(plane.GetComponent<Renderer>().enabled);
		Assert.True(plane.crashParticles[0].GetComponent<Renderer>().enabled);
		Assert.True(plane.rigidbody.isKinematic);
		Assert.False(plane.collider.enabled);
		GameObject debris = Host.roots.Find(g => g.name == "CrashedPlane(Clone)");
		// Each debris piece starts at the plane's forward speed of 100.
		Assert.All(debris.GetComponentsInChildren<Rigidbody>(), piece => Assert.Equal(100f, piece.velocity.z, 1));
		Host.Run(10);
		Assert.Equal(t.position.z, plane.transform.position.z);
	}
	
	[Fact]
	public void ASlowHitHalvesTheSpeedAndPlaysTheParticles() {
		Fly(30, 0.1f);
		float speed = plane.rigidbody.velocity.magnitude;
		Hit(s.runway);
		Assert.True(PlaneController.crashed);
		Assert.Equal(speed/2, plane.rigidbody.velocity.magnitude, 3);
		Assert.True(plane.crashParticles[0].isPlaying);
		Assert.True(plane.GetComponent<Renderer>().enabled);
		Assert.False(plane.rigidbody.isKinematic);
		
		Hit(s.runway, "OnCollisionStay");
		// One further Stay message leaves the speed 0.006 below half.
		Assert.Equal(speed/2 - 0.006f, plane.rigidbody.velocity.magnitude, 3);
	}
	
	[Theory]
	[InlineData(30f, 0.1f, 0f, "Landed with your face!")]
	[InlineData(20f, 0.5f, 0f, "Plane wasn't horizontal enough")]
	[InlineData(0f, 0.1f, 80f, "against regulations")]
	[InlineData(5f, 0.5f, 0f, null)]
	public void EachRunwayRuleCrashesWithItsReason(float pitch, float throttle, float roll, string reason) {
		Fly(pitch, throttle);
		// Multiplying on the right rolls the plane about its own forward axis, after the pitch has
		// been applied.
		t.rotation = t.rotation*Quaternion.AngleAxis(roll, Vector3.forward);
		Hit(s.runway);
		Assert.Equal(reason != null, PlaneController.crashed);
		if(reason != null)
			Assert.Contains(reason, log.ToString());
	}
	
	[Fact]
	public void ANoseIntoTheGroundUnderPowerCrashesOnStay() {
		Fly(15, 0.2f);
		Hit(s.runway, "OnCollisionStay");
		Assert.False(PlaneController.crashed);
		Fly(15, 0.4f);
		Hit(s.runway, "OnCollisionStay");
		// Under nose-down power, throttle 0.2 passes a Stay message without a crash, while 0.4
		// crashes.
		Assert.True(PlaneController.crashed);
		Assert.Contains("Crashed on collision stay", log.ToString());
	}
	
	[Fact]
	public void ACrashRespawnsAtTheCheckpointAndIgnoresCollisionsForASecond() {
		Fly(0, 0.5f);
		Vector3 saved = t.position;
		plane.CheckpointSave(saved, Quaternion.identity, 0);
		Fly(10, 0.9f, 50);
		Hit(s.ground);
		int steps = 0;
		for(; PlaneController.crashed; steps++)
			Host.Run(1);
		// The respawn arrives after 200 to 202 steps, which is about 4 s.
		Assert.InRange(steps, 200, 202);
		Assert.Equal(0.5f, PlaneController.throttle, 3);
		Assert.True((t.position - saved).magnitude < 0.01f);
		Assert.Null(Host.roots.Find(g => g.name == "CrashedPlane(Clone)"));
		Assert.True(plane.GetComponent<Renderer>().enabled);
		Assert.False(plane.crashParticles[0].isPlaying);
		// After the respawn the camera is more than 5 behind the plane along its forward axis.
		Assert.True(Vector3.Dot(s.camera.transform.position - t.position, t.forward) < -5);
		
		Hit(s.ground);
		Assert.False(PlaneController.crashed);
		// A hit right after the respawn is ignored, but one 52 steps (1.04 s) later crashes the
		// plane.
		Host.Run(52);
		Hit(s.ground);
		Assert.True(PlaneController.crashed);
	}
	
	[Fact]
	public void IsLandedOnlyWhenIdleOnThreeWheelsStoppedAndNotCrashed() {
		Host.Run(1);
		// The plane counts as landed from the first step, while it is at rest on its wheels.
		Assert.True(plane.IsLanded());
		PlaneController.throttle = 0.5f;
		Assert.False(plane.IsLanded());
		PlaneController.throttle = PlaneController.idealThrottle = 0.05f;
		Host.Run(2);
		Assert.False(plane.IsLanded());
		Fly(0, 0);
		Assert.False(plane.IsLanded());
		Fly(0, 0, 2);
		Assert.True(plane.IsLanded());
		PlaneController.crashed = true;
		Assert.False(plane.IsLanded());
	}
	
	[Fact]
	public void TurnOffHidesAndFreezesAndTurnOnRestoresWithProtection() {
		Fly(0, 0.5f);
		plane.TurnOff();
		Assert.False(plane.GetComponent<Renderer>().enabled);
		Assert.False(plane.collider.enabled);
		Assert.True(plane.rigidbody.isKinematic);
		Assert.Equal(0, plane.flySound.volume);
		
		plane.TurnOn();
		Assert.True(plane.GetComponent<Renderer>().enabled);
		Assert.True(plane.collider.enabled);
		Assert.False(plane.rigidbody.isKinematic);
		Hit(s.ground);
		Assert.False(PlaneController.crashed);
	}
	
	[Fact]
	public void StartKeepsTheScreenAwakeAndTheBannerLastsAsLongAsThePlane() {
		Host.Run(1);
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.Contains("Ad banner shown", log.ToString());
		Assert.Contains("TopCenter", log.ToString());
		Object.Destroy(plane.gameObject);
		Assert.Contains("Ad banner removed", log.ToString());
		// Destroy removes the plane from the scene, so a search for its tag no longer finds it.
		Assert.Null(GameObject.FindWithTag("VEHICLE"));
	}
}
