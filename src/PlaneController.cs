/*
 * Flies an arcade plane. A target throttle set from keys, a UI slider or other scripts eases the
 * actual throttle, which directly sets forward velocity, while tilt input from static fields or
 * the tilted device becomes torques scaled by take-off speed. FixedUpdate also fades four engine
 * loops by ground and throttle state, applies a camera preset and steers the front wheels, and
 * Update swaps propeller models by a slower-following propeller throttle. Collision handlers
 * decide whether contact is a crash; a crash hides the plane behind a spawned wreck or slows it
 * with particles, and four seconds later LoadCheckpoint restores the saved pose.
 */
using UnityEngine;
using System.Collections;

public class PlaneController : MonoBehaviour {
	
	/// <summary>
	/// Target throttle; keys keep it within 0..1, and throttle and propellerThrottle chase it at
	/// different rates.
	/// </summary>
	public static float idealThrottle = 0;
	/// <summary>
	/// Drives only the propeller models and start-sound pitch; it rises at 0.08 and falls at 0.04
	/// per second.
	/// </summary>
	private float propellerThrottle = 0;
	
	/// <summary>
	/// Pitch and yaw input written by other scripts; FixedUpdate adds device tilt and clamps the
	/// sum to -1..1.
	/// </summary>
	public static float verticalTilt = 0;
	public static float horizontalTilt = 0;
	
	/// <summary>
	/// Forward velocity is maxSpeed times this, so a dive can push it past 1, up to 1.2.
	/// </summary>
	public static float throttle = 0;
	
	/// <summary>
	/// Throttle rises by acceleration*0.1 per second, so 20 gives 2 per second; brakeForce sets the
	/// fall rate the same way.
	/// </summary>
	public float acceleration = 20;
	public float brakeForce = 20;
	/// <summary>
	/// Forward speed at which takeOffPower reaches 1 and the downward constant force is cancelled.
	/// </summary>
	public float takeOffSpeed = 120;
	public float maxSpeed = 200;
	
	private ConstantForce force;
	/// <summary>
	/// Starting y of the constant force, scaled down each step as forward speed builds.
	/// </summary>
	private float initialGravityForce;

	/// <summary>
	/// Pitch torque at full input and full takeOffPower; none is added once the pitch rate in that
	/// direction passes maxUpSpeed.
	/// </summary>
	public float upStrength = 500000;
	public float maxUpSpeed = 2;
	
	public float tiltStrength = 500000;
	public float maxTiltSpeed = 3;
	
	private float gravity = 1;
	/// <summary>
	/// Forward speed over takeOffSpeed, clamped to 0..1; it scales control authority, gravity force
	/// and rudder and flap angles.
	/// </summary>
	private float takeOffPower = 0;
	
	public WheelCollider[] frontWheels;
	public WheelCollider[] rearWheels;
	
	/// <summary>
	/// Velocity written last step; what differs from it now was added by physics since, and only
	/// its vertical part is kept.
	/// </summary>
	private Vector3 lastSetVelocity = Vector3.zero;
	private float wheelSteer = 0;

	public ParticleSystem[] crashParticles;
	public GameObject crashedModel;
	
	/// <summary>
	/// Static, so only one plane's state is held; other scripts can read it.
	/// </summary>
	public static bool crashed = false;

	/// <summary>
	/// Velocity in the plane's own axes, z being forward speed; updated each FixedUpdate and read
	/// by the collision handlers.
	/// </summary>
	private Vector3 localVelocity;
	
	public float regularBladeSpeed = 20f;
	public float blurBlades1Speed = 10f;
	public float blurBlades2Speed = 2f;
	
	public Transform[] regularBlades;
	public Transform[] blurBlades1;
	public Transform[] blurBlades2;
	
	Vector3 centerOfMass = Vector3.zero;
	
	public float startThrottle = 0f;
	public bool lockSteering = false;
	
	/// <summary>
	/// Velocity from the last frame, so a collision can judge impact speed from before the contact
	/// response.
	/// </summary>
	private Vector3 lastVelocity = Vector3.zero;
	
	/// <summary>
	/// Whole number of grounded wheels; the float flags in FixedUpdate holds the grounded fraction
	/// instead.
	/// </summary>
	private int groundFlag = 0;
	
	/// <summary>
	/// Device tilt recorded by Calibrate and subtracted as the neutral pose.
	/// </summary>
	private static Vector3 calibration = Vector3.zero;
	
	public static int cameraMode = 0;
	
	public AudioSource takeOffSound;
	public AudioSource landSound;
	public AudioSource flySound;
	public AudioSource idleSound;
	public AudioSource startSound;

	/// <summary>
	/// While true, collisions are ignored; set on respawn or TurnOn and cleared about a second
	/// later.
	/// </summary>
	bool turnOffProtect = false;
	
	public Transform rudder;
	
	public Transform leftFlap;
	public Transform rightFlap;
	
	GameObject debris;
	
	/// <summary>
	/// Size of the mesh bounds, used as lever arms for forces at the wing sides and nose.
	/// </summary>
	private Vector3 planeSize = Vector3.one;
	
	private Vector3 savePos = Vector3.zero;
	private Quaternion saveRot = Quaternion.identity;
	private float saveThrot = 0;
	
	private float crashTimer = 0;
	
	private SmoothFollow follower;
	
	void Start() {
		// Takes the first MeshFilter found among its children.
		planeSize = GetComponentInChildren<MeshFilter>().sharedMesh.bounds.size;
	
		force = GetComponent<ConstantForce>();
		initialGravityForce = force.force.y;
		
		// Needs a child named CenterOfMass.
		centerOfMass = transform.FindChild("CenterOfMass").localPosition;
		rigidbody.centerOfMass = centerOfMass;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// With all three equal, no easing happens until the target changes.
		throttle = idealThrottle = propellerThrottle = startThrottle;
		
		savePos = transform.position;
		saveRot = transform.rotation;
		saveThrot = throttle;

		// Needs a main camera carrying SmoothFollow; FixedUpdate rewrites its settings every step.
		follower = Camera.main.GetComponent<SmoothFollow>();
		follower.target = transform;
		
		idleSound.volume = 0f;		
		flySound.volume = 0f;		
		takeOffSound.volume = 0f;		
		landSound.volume = 0f;				
		
		// Creates a top-centre banner ad, which OnDestroy removes.
		AdMobAndroid.createBanner ("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX" , AdMobAndroidAd.Banner, AdMobAdPlacement.TopCenter);
	}
	
	void OnDestroy ()
	{
		AdMobAndroid.destroyBanner ();
	}

	public static void Calibrate() {
		// Later readings are measured relative to this pose.
		calibration = Input.acceleration;
	}
	
	void FixedUpdate() {
	
		// Presets are reapplied every step, so changing cameraMode takes effect at once; mode 2
		// turns off both smoothing speeds.
		if(cameraMode == 0) {
			follower.offset = new Vector3(0f, 12f, 45f);
			follower.lookOffset = new Vector3(0f, 3.8f, 0f);
			follower.positionSpeed = 25;
			follower.rotationSpeed = 10;				
		}
		
		if(cameraMode == 1) {
			follower.offset = new Vector3(0f, 18f, 70f);
			follower.lookOffset = new Vector3(0f, 3.8f, 0f);
			follower.positionSpeed = 25;
			follower.rotationSpeed = 8;	
		}
		
		if(cameraMode == 2) {
			follower.offset = new Vector3(0f, 0f, -20f);
			follower.lookOffset = new Vector3(0f, 0f, 0f);
			follower.positionSpeed = 0;
			follower.rotationSpeed = 0;	
		}
		
		// Counts grounded wheels, then becomes the grounded fraction: 3 of 4 gives 0.75.
		float flags = 0;
		
		for(int i=0;i<frontWheels.Length;i++) {
			if(frontWheels[i].isGrounded)
				flags ++;
		}
		
		for(int i=0;i<rearWheels.Length;i++) {
			if(rearWheels[i].isGrounded)
				flags ++;
		}
		
		groundFlag = Mathf.RoundToInt(flags);
		
		flags = flags / (frontWheels.Length + rearWheels.Length);
		
		//Sound
		if(throttle == 0f && idealThrottle > 0.1f) {
			// Fires while throttle is still exactly 0 and the target has jumped past 0.1,
			// restarting the start sound at low pitch.
			startSound.Stop();
			startSound.Play();
			startSound.pitch = 0.4f;
		}

		if(startSound.isPlaying) {
			// Pitch climbs to 1 at propellerThrottle/0.3 per second.
			startSound.pitch = Mathf.MoveTowards(startSound.pitch, 1f, Time.deltaTime*propellerThrottle/0.3f);
		}
		
		// On the ground and speeding up past half take-off speed plays the take-off loop; slowing
		// at take-off speed plays the landing loop; airborne plays the flight loop; otherwise
		// idle. Each volume fades by 1 per second.
		if(groundFlag > 0 && idealThrottle > throttle && takeOffPower >= 0.5f) {
			takeOffSound.volume = Mathf.MoveTowards(takeOffSound.volume, 1f, Time.deltaTime);
			idleSound.volume = Mathf.MoveTowards(idleSound.volume, 0f, Time.deltaTime);
			landSound.volume = Mathf.MoveTowards(landSound.volume, 0f, Time.deltaTime);
			flySound.volume = Mathf.MoveTowards(flySound.volume, 0f, Time.deltaTime);
		}
		else if(groundFlag > 0 && idealThrottle < throttle && localVelocity.z >= takeOffSpeed && takeOffPower >= 0.4f) {
			idleSound.volume = Mathf.MoveTowards(idleSound.volume, 0f, Time.deltaTime);
			landSound.volume = Mathf.MoveTowards(landSound.volume, 1f, Time.deltaTime);
			takeOffSound.volume = Mathf.MoveTowards(takeOffSound.volume, 0f, Time.deltaTime);
			flySound.volume = Mathf.MoveTowards(flySound.volume, 0f, Time.deltaTime);
		}
		else if(groundFlag == 0) {
			// Pitch is throttle*1.2 clamped to 0.7..1.2, so a throttle of 0.5 gives 0.7.
			flySound.pitch = Mathf.Clamp(throttle*1.2f , 0.7f, 1.2f);
			idleSound.volume = Mathf.MoveTowards(idleSound.volume, 0f, Time.deltaTime);
			flySound.volume = Mathf.MoveTowards(flySound.volume, 1f, Time.deltaTime);
			takeOffSound.volume = Mathf.MoveTowards(takeOffSound.volume, 0f, Time.deltaTime);
			landSound.volume = Mathf.MoveTowards(landSound.volume, 0f, Time.deltaTime);
		}
		else {
			// Idle waits until the start sound is 0.8 s in or finished; its pitch is 0.5 plus
			// twice the throttle.
			if(throttle > 0 && (startSound.time >= 0.8f || !startSound.isPlaying)) {
				idleSound.pitch = throttle/0.5f + 0.5f;
				idleSound.volume = Mathf.MoveTowards(idleSound.volume, 1f, Time.deltaTime);
				flySound.volume = Mathf.MoveTowards(flySound.volume, 0f, Time.deltaTime);
				takeOffSound.volume = Mathf.MoveTowards(takeOffSound.volume, 0f, Time.deltaTime);
				landSound.volume = Mathf.MoveTowards(landSound.volume, 0f, Time.deltaTime);
			}
			else {
				idleSound.volume = Mathf.MoveTowards(idleSound.volume, 0f, Time.deltaTime);
				flySound.volume = Mathf.MoveTowards(flySound.volume, 0f, Time.deltaTime);
				takeOffSound.volume = Mathf.MoveTowards(takeOffSound.volume, 0f, Time.deltaTime);
				landSound.volume = Mathf.MoveTowards(landSound.volume, 0f, Time.deltaTime);				
			}
		}

		// While crashed, only the sound code runs; once crashTimer passes, the checkpoint reloads.
		if(crashed) {
			if(crashTimer < Time.time) {
				LoadCheckpoint();
			}
			return;
		}
		
		// Kinematic after a hard crash or TurnOff, so no forces apply.
		if(rigidbody.isKinematic)
			return;
	
		float upness = Vector3.Dot(transform.up, Vector3.up);
		float upnessAbs = Mathf.Abs(upness);
		
		// Positive with the nose up, negative diving.
		float horiz = Vector3.Dot(transform.forward, Vector3.up);
		float horizAbs = Mathf.Abs(horiz);
		
		localVelocity = transform.InverseTransformDirection(rigidbody.velocity);
		Vector3 localAngularVelocity = transform.InverseTransformDirection(rigidbody.angularVelocity);
		
		// For example, takeOffSpeed 120 at forward speed 60 gives 0.5, so gravity is halved.
		takeOffPower = Mathf.Clamp01(localVelocity.z / takeOffSpeed);
		
		gravity = 1f - takeOffPower;
		
		// A steep nose cuts the downward force further: gravity 0.5 with horizAbs 0.4 leaves 0.3
		// of the initial force.
		float downScale = Mathf.Clamp01(gravity - 0.5f*horizAbs);
		
		Vector3 f = force.force;
		f.y = initialGravityForce * downScale;
		force.force = f;

		if(idealThrottle > propellerThrottle) {
			propellerThrottle = Mathf.MoveTowards(propellerThrottle, idealThrottle, Time.deltaTime*0.08f);
		}
		else {
			propellerThrottle = Mathf.MoveTowards(propellerThrottle, idealThrottle, Time.deltaTime*0.04f);
		}

		
		// W and S ramp the target by 1 per second within 0..1.
		if(Input.GetKey(KeyCode.W)) {
			idealThrottle = Mathf.MoveTowards(idealThrottle, 1, Time.deltaTime);
		}
		if(Input.GetKey(KeyCode.S)) {
			idealThrottle = Mathf.MoveTowards(idealThrottle, 0, Time.deltaTime);	
		}
	
		// Reads two front and two rear wheels, so each array needs at least two; a wheel with no
		// ground hit counts as 1.
		if(flags > 0) {
			WheelHit hit;
			
			float hit1 = 1;
			float hit2 = 1;
			float hit3 = 1;
			float hit4 = 1;
			
			if(frontWheels[0].GetGroundHit(out hit)) {
				// Depth of the contact below the wheel minus its radius, as a fraction of
				// suspension travel; larger means the spring is more extended.
				hit1 = (-frontWheels[0].transform.InverseTransformPoint(hit.point).y - frontWheels[0].radius) / frontWheels[0].suspensionDistance;
			}
			if(frontWheels[1].GetGroundHit(out hit)) {
				hit2 = (-frontWheels[1].transform.InverseTransformPoint(hit.point).y - frontWheels[1].radius) / frontWheels[1].suspensionDistance;
			}
			if(rearWheels[0].GetGroundHit(out hit)) {
				hit3 = (-rearWheels[0].transform.InverseTransformPoint(hit.point).y - rearWheels[0].radius) / rearWheels[0].suspensionDistance;
			}
			if(rearWheels[1].GetGroundHit(out hit)) {
				hit4 = (-rearWheels[1].transform.InverseTransformPoint(hit.point).y - rearWheels[1].radius) / rearWheels[1].suspensionDistance;
			}	
		
			// The averaged difference between the second and first wheel of each pair chooses a
			// side, which is pushed down at planeSize.x from the centre with force scaled by the
			// imbalance and the mass.
			float strengthWings = (hit2 - hit1 + (hit4 - hit3))/2;
			if(strengthWings < 0)
				rigidbody.AddForceAtPosition(transform.up*strengthWings*100*rigidbody.mass, transform.position - transform.right*planeSize.x, ForceMode.Force);
			if(strengthWings > 0)
				rigidbody.AddForceAtPosition(-transform.up*strengthWings*100*rigidbody.mass, transform.position + transform.right*planeSize.x, ForceMode.Force);
		}
		
		if(idealThrottle > throttle) {
			throttle = Mathf.MoveTowards(throttle, idealThrottle, Time.deltaTime*acceleration*0.1f);
		}
		else {
			// Falling adds a per-step term: brakeForce 20 with all wheels down adds 0.01 each
			// step.
			throttle = Mathf.MoveTowards(throttle, idealThrottle, Time.deltaTime*brakeForce*0.1f + brakeForce*0.0005f*flags);
		}
		
		// With the nose up by 0.1 or more, throttle bleeds toward 0.2; diving raises it toward
		// 1.2, faster with a higher target; both rates scale with mass.
		if(horizAbs >= 0.1f) {
			if(horiz > 0){
				if(throttle > 0.2f) {
					throttle = Mathf.MoveTowards(throttle, 0.2f, Time.deltaTime * rigidbody.mass*0.000004f*(horizAbs*3));
				}
			}
			else {
				throttle = Mathf.MoveTowards(throttle, 1.2f, Time.deltaTime * rigidbody.mass*0.00002f*horizAbs*idealThrottle);
			}
		}
		
		Vector3 accelCorrect = Input.acceleration - calibration;
		
		if(GameManager.controlType != "accelerometer") accelCorrect = Vector3.zero;
		else {
			// Each axis is rounded to three decimals, and readings within 0.05 are zeroed as a
			// dead zone.
			accelCorrect.x = Mathf.Round(accelCorrect.x*1000)/1000;
			if(Mathf.Abs(accelCorrect.x) <= 0.05f) accelCorrect.x = 0f;
			
			accelCorrect.y = Mathf.Round(accelCorrect.y*1000)/1000;
			if(Mathf.Abs(accelCorrect.y) <= 0.05f) accelCorrect.y = 0f;
			
			accelCorrect.z = Mathf.Round(accelCorrect.z*1000)/1000;
			if(Mathf.Abs(accelCorrect.z) <= 0.05f) accelCorrect.z = 0f;
		}

		if(lockSteering) {
			horizontalTilt = 0;
			accelCorrect.x = 0;
		}
			
		// Device tilt counts double: 0.3 input plus 0.2 tilt gives 0.7.
		float upTilt = Mathf.Clamp(verticalTilt + accelCorrect.y*2, -1f, 1f);
		float sideTilt = Mathf.Clamp(-horizontalTilt + -accelCorrect.x*2, -1f, 1f);
		
		// The rudder turns up to 45 degrees, scaled by takeOffPower, so it stays centred at rest.
		if(rudder != null)
			rudder.transform.localRotation = Quaternion.AngleAxis(45f*sideTilt*takeOffPower, Vector3.up);
			
		if(leftFlap != null && rightFlap != null) {
			// Flaps sit at ±25 degrees of yaw and deflect up to 45 degrees with pitch input, also
			// scaled by takeOffPower.
			leftFlap.transform.localEulerAngles = Vector3.up*-25 + -Vector3.right*45f*upTilt*takeOffPower;
			rightFlap.transform.localEulerAngles = Vector3.up*25 + -Vector3.right*45f*upTilt*takeOffPower;
		}
		
		// A takeOffPower of 0 removes all pitch and yaw authority at a standstill.
		float appliedUp = upTilt * upStrength * takeOffPower;

		// With more than one wheel down, the nose is pushed at 2% strength instead of torquing the
		// body.
		if((localAngularVelocity.x > -maxUpSpeed && appliedUp < 0) || (localAngularVelocity.x < maxUpSpeed && appliedUp > 0)) {
			if(groundFlag > 1) {
				rigidbody.AddForceAtPosition(transform.up*-appliedUp*0.02f, transform.position + transform.forward*planeSize.z, ForceMode.Force);
			}
			else {
				rigidbody.AddTorque(transform.right*appliedUp, ForceMode.Force);
			}
		}

		appliedUp = sideTilt * tiltStrength * takeOffPower;
		
		
		if((localAngularVelocity.y > -maxTiltSpeed && appliedUp < 0) || (localAngularVelocity.y < maxTiltSpeed && appliedUp > 0)) {
			// Input against the current yaw rate is doubled, or tripled with accelerometer
			// control, so reversals are quicker.
			if((localAngularVelocity.y > 0 && appliedUp < 0) || (localAngularVelocity.y < 0 && appliedUp > 0)) {
				if(GameManager.controlType == "accelerometer")
					appliedUp *= 3;
				else appliedUp *= 2;
			}
			rigidbody.AddTorque(transform.up*-appliedUp, ForceMode.Force);
		}
		
		// Off level, a world-up torque grows with right-wing height and bank, so banking turns the
		// plane.
		float dot = Vector3.Dot(transform.right, Vector3.up);
		if(upnessAbs < 0.9f) {
			rigidbody.AddTorque(Vector3.up*(1f - upnessAbs)*150000f*-dot, ForceMode.Force);
		}
		
		// The change since last step holds what gravity, collisions and forces added; only its
		// vertical part survives.
		Vector3 lift = rigidbody.velocity - lastSetVelocity;
		
		// When falling after a climb, part of the drop is cancelled, scaled by takeOffPower and
		// inversely by mass, and capped so it never becomes a rise.
		if(lift.y < 0 && lastSetVelocity.y > 0) {
			lift.y += lastSetVelocity.y * takeOffPower / (rigidbody.mass/10);
			if(lift.y > 0) {
				lift.y = 0;
			}
		}
		
		// Motion along the nose is set outright, for example 200*0.5 = 100, plus the kept vertical
		// part.
		lastSetVelocity = transform.forward * maxSpeed * throttle;			
		rigidbody.velocity = lastSetVelocity + Vector3.up * lift.y;
		
		// Eases at 0.2 per second when wheelSteer is positive with horizontalTilt non-negative, or
		// not positive with horizontalTilt negative; 0.4 in the other cases.
		if(wheelSteer > 0.0f) {
			if(horizontalTilt >= 0.0f) {
				wheelSteer = Mathf.MoveTowards(wheelSteer, -sideTilt, Time.deltaTime * 0.2f);
			}
			else {
				wheelSteer = Mathf.MoveTowards(wheelSteer, -sideTilt, Time.deltaTime * 0.4f);
			}
		}
		else {
			if(horizontalTilt >= 0.0f) {
				wheelSteer = Mathf.MoveTowards(wheelSteer, -sideTilt, Time.deltaTime * 0.4f);
			}
			else {
				wheelSteer = Mathf.MoveTowards(wheelSteer, -sideTilt, Time.deltaTime * 0.2f);
			}			
		}

		for(int i=0;i<frontWheels.Length;i++) {
			// Up to 50 degrees, fading to 0 once takeOffPower reaches two thirds.
			frontWheels[i].steerAngle = wheelSteer * 50f * Mathf.Clamp01(1-1.5f*takeOffPower);
		}
		
		// Unless the plane is nearly on edge, it slowly rolls level around its current heading.
		if(upnessAbs > 0.1f) {
			Quaternion newRot = Quaternion.LookRotation(transform.forward, Vector3.up);
			
			transform.rotation = Quaternion.Slerp(transform.rotation, newRot, Time.deltaTime * 0.5f);
		}
	}
	
	/// <summary>
	/// Stores the given pose and the current throttle for LoadCheckpoint.
	/// </summary>
	public void CheckpointSave(Vector3 pos, Quaternion rot, float minThrottle) {
		savePos = pos;
		saveRot = rot;
		saveThrot = throttle;
	}
	
	/// <summary>
	/// Restores pose and throttle, removes any wreck, shows every renderer, stops crash particles
	/// and turns on a second of collision protection.
	/// </summary>
	public void LoadCheckpoint() {
		transform.position = savePos;
		transform.rotation = saveRot;
		
		Camera.main.transform.position = transform.position - transform.forward*5f;
		
		if(debris != null)
			Destroy(debris);
		debris = null;
		crashed = false;
		collider.enabled = true;
		rigidbody.isKinematic = false;
	
		rigidbody.velocity = Vector3.zero;
		lastSetVelocity = transform.forward * maxSpeed * saveThrot;
		throttle = idealThrottle = saveThrot;
		
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		foreach(Renderer renderer in renderers)
			renderer.enabled = true;
		
		foreach(ParticleSystem particle in crashParticles)
			particle.Stop();
		
		turnOffProtect = true;
	}
	
	/// <summary>
	/// Each set is switched through its first blade's parent, so every array needs a blade. At 0.3,
	/// the first blur set spins at 10*(0.25/0.35), about 7.1 degrees per second.
	/// </summary>
	void Update() {
		if(propellerThrottle <= 0.2f) {
			blurBlades1[0].parent.gameObject.SetActive(false);
			blurBlades2[0].parent.gameObject.SetActive(false);
			regularBlades[0].parent.gameObject.SetActive(true);
			
			foreach(Transform blade in regularBlades) {
				blade.Rotate(Vector3.forward*regularBladeSpeed*(propellerThrottle/0.1f)*Time.deltaTime, Space.Self);
			}
		}
		else if(propellerThrottle <= 0.55f) {
			regularBlades[0].parent.gameObject.SetActive(false);
			blurBlades2[0].parent.gameObject.SetActive(false);
			blurBlades1[0].parent.gameObject.SetActive(true);
			
			foreach(Transform blade in blurBlades1) {
				blade.Rotate(Vector3.forward*blurBlades1Speed*((propellerThrottle-0.05f)/0.35f)*Time.deltaTime, Space.Self);
			}
		}
		else {
			regularBlades[0].parent.gameObject.SetActive(false);
			blurBlades1[0].parent.gameObject.SetActive(false);
			blurBlades2[0].parent.gameObject.SetActive(true);
			
			foreach(Transform blade in blurBlades2) {
				blade.Rotate(Vector3.forward*blurBlades2Speed*((propellerThrottle-0.4f)/0.45f)*Time.deltaTime, Space.Self);
			}
		}
	}
	
	/// <summary>
	/// While protection is on, a one-second clearing coroutine starts every frame; the first to
	/// finish clears it.
	/// </summary>
	void LateUpdate() {
		lastVelocity = rigidbody.velocity;
	
		if(turnOffProtect) {
			StartCoroutine(WearOffprotection());
		}
	}
	
	IEnumerator WearOffprotection() {
		yield return new WaitForSeconds(1f);
		turnOffProtect = false;
	}
	
	/// <summary>
	/// The ground normal comes from a 5-unit ray cast down from 1 unit above the first contact
	/// point, defaulting to world up.
	/// </summary>
	void OnCollisionEnter(Collision col) {
		if(turnOffProtect)
			return;
	
		
		if(!crashed) {
			Vector3 collisionNormal = Vector3.zero;
			RaycastHit hit;
			
			Vector3 position = transform.position;
			if(col.contacts.Length > 0) position = col.contacts[0].point;
			
			if(Physics.Raycast(position + Vector3.up, -Vector3.up, out hit, 5f)) {
				collisionNormal = hit.normal;
			}
			else {
				collisionNormal = Vector3.up;
			}
			
			Vector3 normalVelocity = Vector3.Normalize(rigidbody.velocity);
			
			float dot = Vector3.Dot(normalVelocity, collisionNormal);
			float dot2 = Vector3.Dot(collisionNormal, transform.up);
			
			
			// A contact with anything not tagged RUNWAY is a crash; on a runway it is one when
			// motion points into the ground (dot below -0.4 above speed 5, or at most -0.3 from
			// half take-off speed) or the plane's up is far from the normal.
			if(col.transform.tag != "RUNWAY" || (dot < -0.4f && localVelocity.z > 5) || (localVelocity.z >= takeOffSpeed/2 && dot <= -0.3f) || dot2 < 0.4f) {
			
				if(col.transform.tag != "RUNWAY")
					Debug.Log("Not a runway, man...not a runway");
				else if(dot < -0.4f && localVelocity.z > 5)
					Debug.Log("Landed with your face!");
				else if(localVelocity.z >= takeOffSpeed/2 && dot <= -0.3f)
					Debug.Log("Plane wasn't horizontal enough");
				else if(dot2 < 0.4f)
					Debug.Log("You wanted to land the plane against regulations didn't you ? You little retarded thing." + dot2);
				
				// At half take-off speed or more, the crash is hard.
				if(lastVelocity.magnitude >= takeOffSpeed/2) {
					Debug.Log("Crashed on collision enter");
					Crash(true);
				}
				else {
					Debug.Log("Crashed on collision enter");
					Crash(false);
				}
			}			
		}
	}
	
	/// <summary>
	/// A hard crash hides all renderers except the crash particles, spawns the wreck moving at the
	/// plane's velocity and freezes the plane; a soft crash halves velocity and plays the
	/// particles. Either way, FixedUpdate respawns after 4 seconds.
	/// </summary>
	void Crash(bool hard) {
		crashed = true;
		
		if(hard) {
			collider.enabled = false;
			Renderer[] renderers = GetComponentsInChildren<Renderer>();

			foreach(Renderer renderer in renderers) {	
				bool skip = false;
				for(int i=0;i<crashParticles.Length;i++) {
					skip = false;
					if(renderer.transform == crashParticles[i].transform) {
						skip = true;
						break;
					}
				}
				if(!skip)
					renderer.enabled = false;
			}
			debris = (GameObject) Instantiate(crashedModel, transform.position, transform.rotation);
			
			Rigidbody[] rigidbodies = debris.GetComponentsInChildren<Rigidbody>();
			
			if(rigidbodies != null){
				foreach(Rigidbody body in rigidbodies) {
					body.velocity = rigidbody.velocity;
				}
			}
			
			rigidbody.isKinematic = true;
		}
		else {
			rigidbody.velocity /= 2;
			foreach(ParticleSystem particle in crashParticles) {
				particle.Play();
			}
		}
		
		crashTimer = Time.time + 4f;

	}
	
	public bool IsLanded() {
		int flags = 0;
		
		if(frontWheels[0].isGrounded)
			flags ++;
		if(frontWheels[1].isGrounded)
			flags ++;
		if(rearWheels[0].isGrounded)
			flags ++;
		if(rearWheels[1].isGrounded)
			flags ++;

		// Also needs takeOffPower at most 0.05, e.g. a forward speed of 6 or less at takeOffSpeed
		// 120.
		return (throttle <= 0.1f && flags >= 3 && takeOffPower <= 0.05f && !crashed);
	}
	
	/// <summary>
	/// Hides and freezes the plane and silences the loops; TurnOn undoes the hiding and freezing
	/// and turns on collision protection.
	/// </summary>
	public void TurnOff() {
		collider.enabled = false;
		rigidbody.isKinematic = true;
		
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		foreach(Renderer renderer in renderers)
			renderer.enabled = false;
		
		idleSound.volume = 0f;		
		flySound.volume = 0f;		
		takeOffSound.volume = 0f;		
		landSound.volume = 0f;				
	}
	
	public void TurnOn() {
		turnOffProtect = true;
		collider.enabled = true;
		rigidbody.isKinematic = false;
	
	
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		foreach(Renderer renderer in renderers)
			renderer.enabled = true;
	}
	
	void OnCollisionStay(Collision col) {
		if(turnOffProtect)
			return;
	
		if(!crashed) {
			Vector3 collisionNormal = Vector3.zero;
			RaycastHit hit;
			
			Vector3 position = transform.position;
			if(col.contacts.Length > 0) position = col.contacts[0].point;
			
			if(Physics.Raycast(position + Vector3.up, -Vector3.up, out hit, 5f)) {
				collisionNormal = hit.normal;
			}
			else {
				collisionNormal = Vector3.up;
			}
			
			float dot = Vector3.Dot(transform.forward, collisionNormal);
		
			// The nose pointing into the ground normal with throttle over 0.3 makes a hard crash.
			if(dot < -0.2f && throttle > 0.3f) {
				Debug.Log("Crashed on collision stay");
				Crash(true);
			}
			
		}
		else {
			if(!rigidbody.isKinematic) {
				// After a soft crash, velocity drains by 0.3 per second while contact lasts.
				rigidbody.velocity = Vector3.MoveTowards(rigidbody.velocity, Vector3.zero, Time.deltaTime * 0.3f);		
			}
		}
	}
}
