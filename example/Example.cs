/*
 * Builds a flight scene out of plain GameObjects around a PlaneController, then runs it step by
 * step through Host, standing in for both the player's input and the collision side of physics.
 * Build resets Host and must run first, because every GameObject it creates registers itself in
 * Host.roots. Main calls PlaneController.Calibrate once. Each step it then sets keys and tilt,
 * runs one 0.02 s frame, and turns wheel contact into OnCollisionEnter or OnCollisionStay messages
 * through Contact and Collide. The flag that Contact returns is carried from one step to the next,
 * and it decides between Enter and Stay.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Does Unity's part: builds the game's scene in code (art is blank placeholders), then flies a
/// short scripted flight through the host loop, sending the keys, tilt and collisions that the
/// player and Unity's physics would.
/// </summary>
public class Example {
	
	public PlaneController plane;
	public Camera camera;
	public Collider runway, ground;
	public UISlider throttle, progress;
	public GameObject[] terrains;
	public GameObject setter;
	public Straightener straightener;
	public Cross cross;
	
	/// <summary>
	/// The parent is set before localPosition, so `at` is measured in the parent's space; with a
	/// null parent the object stays in Host.roots.
	/// </summary>
	static Transform Make(string name, Transform parent, Vector3 at) {
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = at;
		return g.transform;
	}
	
	static T Add<T>(string name, Transform parent, Vector3 at) where T : Component, new() => Make(name, parent, at).gameObject.AddComponent<T>();
	
	/// <summary>
	/// Both blades share one holder 7.5 ahead of the plane's origin. The returned array holds the
	/// blades, but the holder is the object that Print checks for being shown.
	/// </summary>
	static Transform[] Blades(string name, Transform plane) {
		Transform set = Make(name, plane, new Vector3(0, 0, 7.5f));
		return new[] { Add<Renderer>(name + "A", set, Vector3.zero).transform, Add<Renderer>(name + "B", set, Vector3.zero).transform };
	}
	
	public static Example Build() {
		// Clearing Host first is needed because every GameObject created below adds itself to
		// Host.roots.
		Host.Reset();
		Example s = new Example();
		
		s.camera = Add<Camera>("Main Camera", null, new Vector3(0, 14, -45));
		// The tag is what lets Camera.main find this camera.
		s.camera.gameObject.tag = "MainCamera";
		s.camera.gameObject.AddComponent<SmoothFollow>();
		
		GameObject p = new GameObject("Plane") { tag = "VEHICLE" };
		p.transform.position = new Vector3(0, 2, 0);
		Rigidbody body = p.AddComponent<Rigidbody>();
		body.mass = 10000;
		body.angularDrag = 1;
		// A box of the plane's size, as Unity would work out from its collider.
		body.inertiaTensor = new Vector3(212, 452, 272)*body.mass/12;
		// The weight is a constant force of 9.81 × 10000 = 98,100 N downward; the stub Rigidbody
		// adds no gravity of its own.
		p.AddComponent<ConstantForce>().force = new Vector3(0, -9.81f*body.mass, 0);
		p.AddComponent<Collider>();
		// These bounds are the box behind the inertia above. With size 16 × 4 × 14, each axis gets
		// m(b² + c²)/12: x uses 4² + 14² = 212, y uses 16² + 14² = 452, and z uses 16² + 4² = 272.
		p.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds { size = new Vector3(16, 4, 14) } };
		p.AddComponent<Renderer>();
		Make("CenterOfMass", p.transform, new Vector3(0, 0, 0.5f));
		
		PlaneController c = s.plane = p.AddComponent<PlaneController>();
		// The wheels sit 1.5 below a body at y = 2, so their centres start at y = 0.5. That counts
		// as grounded (0.5 ≤ radius 0.5 + suspension 0.5) without sinking, so the plane starts at
		// rest on them.
		c.frontWheels = new[] { Add<WheelCollider>("FrontLeft", p.transform, new Vector3(-2, -1.5f, 3)), Add<WheelCollider>("FrontRight", p.transform, new Vector3(2, -1.5f, 3)) };
		c.rearWheels = new[] { Add<WheelCollider>("RearLeft", p.transform, new Vector3(-2, -1.5f, -5)), Add<WheelCollider>("RearRight", p.transform, new Vector3(2, -1.5f, -5)) };
		c.takeOffSound = Add<AudioSource>("TakeOffSound", p.transform, Vector3.zero);
		c.landSound = Add<AudioSource>("LandSound", p.transform, Vector3.zero);
		c.flySound = Add<AudioSource>("FlySound", p.transform, Vector3.zero);
		c.idleSound = Add<AudioSource>("IdleSound", p.transform, Vector3.zero);
		c.startSound = Add<AudioSource>("StartSound", p.transform, Vector3.zero);
		c.regularBlades = Blades("Blades", p.transform);
		c.blurBlades1 = Blades("BlurBlades1", p.transform);
		c.blurBlades2 = Blades("BlurBlades2", p.transform);
		c.rudder = Make("Rudder", p.transform, new Vector3(0, 2, -6));
		c.leftFlap = Make("LeftFlap", p.transform, new Vector3(-5, 0, -1));
		c.rightFlap = Make("RightFlap", p.transform, new Vector3(5, 0, -1));
		ParticleSystem smoke = Add<ParticleSystem>("CrashSmoke", p.transform, Vector3.zero);
		smoke.gameObject.AddComponent<Renderer>();
		c.crashParticles = new[] { smoke };
		
		// The debris model is a prefab: outside the scene until instantiated.
		c.crashedModel = new GameObject("CrashedPlane");
		// Removing the object from roots keeps it, and the pieces parented under it, out of
		// stepping, messages and tag searches until a copy is made.
		Host.roots.Remove(c.crashedModel);
		foreach(float x in new[] { -4f, 0f, 4f })
			Add<Rigidbody>("Piece", c.crashedModel.transform, new Vector3(x, 0, 0)).drag = 0.5f;
		
		// Contact chooses between this collider and the ground by the plane's position, not by
		// where this object sits.
		s.runway = Add<Collider>("Runway", null, new Vector3(0, 0, 1500));
		s.runway.gameObject.tag = "RUNWAY";
		s.ground = Add<Collider>("Ground", null, Vector3.zero);
		
		s.throttle = Add<UISlider>("ThrottleSlider", null, Vector3.zero);
		s.progress = Add<UISlider>("ProgressSlider", null, Vector3.zero);
		s.throttle.gameObject.AddComponent<ThrottleSlider>().progress = s.progress;
		
		TerrainMaster master = Add<TerrainMaster>("TerrainMaster", null, Vector3.zero);
		s.terrains = master.terrains = new[] { new GameObject("Terrain0"), new GameObject("Terrain1") };
		// Inactive terrains are skipped by the scene walk, so their components get no messages.
		foreach(GameObject terrain in s.terrains)
			terrain.SetActive(false);
		s.setter = new GameObject("TerrainSetter") { tag = "TERRAINSETTER" };
		s.setter.AddComponent<TerrainSetter>().id = 1;
		
		s.straightener = Add<Straightener>("Straightener", null, new Vector3(0, 20, 2500));
		s.straightener.gameObject.AddComponent<Collider>();
		s.cross = Add<Cross>("Cross", null, new Vector3(0, 30, 800));
		return s;
	}
	
	/// <summary>
	/// This is a strip 60 wide around x = 0, running from z = −50 to 3000. For example, (20, 0,
	/// 1500) is over it and (40, 0, 1500) is beside it.
	/// </summary>
	static bool OverRunway(Vector3 p) => Mathf.Abs(p.x) < 30 && p.z > -50 && p.z < 3000;
	
	// Unity's physics: the plane's contact with the runway or the ground beside it, once a wheel
	// touches. Returns whether it touches.
	public bool Contact(bool touching) {
		Transform t = plane.transform;
		// There is no contact while the plane's collider is off, or while every wheel centre is
		// above 1.0.
		if(!plane.collider.enabled || !plane.frontWheels.Concat(plane.rearWheels).Any(w => w.isGrounded))
			return false;
		// The first step with contact sends Enter and later steps send Stay, because Main passes
		// the previous result back in as touching.
		Collide(t, OverRunway(t.position) ? runway : ground, touching ? "OnCollisionStay" : "OnCollisionEnter");
		return true;
	}
	
	// Sends the plane a collision with this collider, touching the ground right below it.
	public static void Collide(Transform plane, Collider other, string message) {
		// The single contact point lies straight below the plane at y = 0. SendMessage reaches
		// each MonoBehaviour on the plane's own object.
		Collision col = new Collision { collider = other, contacts = new[] { new ContactPoint { point = new Vector3(plane.position.x, 0, plane.position.z) } } };
		plane.gameObject.SendMessage(message, col);
	}
	
	static void Main() {
		Example s = Build();
		PlaneController c = s.plane;
		Transform t = c.transform;
		// Host.tilt is still zero at this point, since Reset cleared it, so calibration happens at
		// zero tilt.
		PlaneController.Calibrate();
		bool touching = false, saved = false;
		float crashedAt = -1, respawnedAt = -1;
		
		// W down the runway, the nose pulled up, a turn, the nose pushed down into the ground beside
		// the runway; after the respawn, S, a descent to the runway and S until landed.
		for(int i = 1; i <= 3000; i++) {
			// The loop runs at most 3000 steps of 0.02 s, which is 60 s. The value of now is read
			// before this step's Run.
			float now = Time.time;
			// The key set is rebuilt every step, so a key is held only on steps that add it.
			Host.keys.Clear();
			if(now < 0.7f)
				Host.keys.Add(KeyCode.W);
			// After the respawn, S is held for 0.3 s (15 steps), and then on every step that
			// follows a step with wheel contact.
			if(respawnedAt > 0 && (now < respawnedAt + 0.3f || touching))
				Host.keys.Add(KeyCode.S);
			// From 1 to 1.5 s a tilt of −0.4 pulls the nose up. From 5 s onward, +0.2 pushes it
			// down until the first crash; at all other times the tilt is 0.
			PlaneController.verticalTilt = now > 1f && now < 1.5f ? -0.4f : now > 5f && crashedAt < 0 ? 0.2f : 0f;
			PlaneController.horizontalTilt = now > 3f && now < 4f ? 0.5f : 0f;
			
			// The checkpoint is saved once, on the first step that ends with the plane above y =
			// 10.
			if(!saved && t.position.y > 10) {
				saved = true;
				Debug.Log("Checkpoint saved");
				c.CheckpointSave(t.position, Quaternion.identity, 0f);
			}
			
			Host.Run(1);
			touching = s.Contact(touching);
			
			if(PlaneController.crashed && crashedAt < 0)
				crashedAt = now;
			// The respawn time is the first step after the crash on which crashed reads false
			// again.
			if(crashedAt > 0 && respawnedAt < 0 && !PlaneController.crashed)
				respawnedAt = now;
			
			bool landed = respawnedAt > 0 && c.IsLanded();
			if(i % 50 == 0 || landed)
				s.Print();
			if(landed) {
				Debug.Log("Landed");
				break;
			}
		}
	}
	
	void Print() {
		PlaneController c = plane;
		// This picks the loudest of the four engine sounds. OrderBy is stable, so on a tie the
		// later one in the list wins; if all are silent, "none" is printed.
		AudioSource loudest = new[] { c.takeOffSound, c.landSound, c.flySound, c.idleSound }.OrderBy(a => a.volume).Last();
		// This takes the first set, in the order regular, blur 1, blur 2, whose holder is active.
		Transform blades = new[] { c.regularBlades[0], c.blurBlades1[0], c.blurBlades2[0] }.First(b => b.parent.gameObject.activeSelf).parent;
		Debug.Log(string.Format("t={0:F1}s pos={1} speed={2:F1} throttle={3:F2} slider={4:F2} wheels={5} sound={6} blades={7} camera={8} crashed={9}",
			Time.time, c.transform.position, c.rigidbody.velocity.magnitude, PlaneController.throttle, throttle.value,
			c.frontWheels.Concat(c.rearWheels).Count(w => w.isGrounded), loudest.volume > 0 ? loudest.gameObject.name : "none",
			blades.gameObject.name, camera.transform.position, PlaneController.crashed));
	}
}
