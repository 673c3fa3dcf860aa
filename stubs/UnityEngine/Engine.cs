// Stand-in for the Unity engine, which is not here: physics kept plain on flat ground at height 0,
// sound and particles as state, input, time and logging, and Host, the loop that Unity's player
// would run (the one part with no Unity name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum ForceMode { Force }
public enum KeyCode { S = 115, W = 119 }

public static class SleepTimeout {
	public const int NeverSleep = -1;
}

public static class Screen {
	public static int sleepTimeout;
}

public static class Debug {
	public static void Log(object message) => Console.WriteLine(message);
}

public static class Time {
	public static float time { get; internal set; }
	public static float deltaTime => Host.step;
}

public static class Input {
	public static Vector3 acceleration => Host.tilt;
	public static bool GetKey(KeyCode key) => Host.keys.Contains(key);
}

public class WaitForSeconds {
	internal readonly float seconds;

	public WaitForSeconds(float seconds) {
		this.seconds = seconds;
	}
}

public class Rigidbody : Component {
	public float mass = 1, drag, angularDrag = 0.05f;
	public bool isKinematic;
	public Vector3 velocity, angularVelocity, centerOfMass;
	// Turning resistance about the body's own axes; left at zero, the mass stands for it.
	public Vector3 inertiaTensor;
	Vector3 force, torque;

	public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) {
		this.force += force;
		torque += Vector3.Cross(position - transform.TransformPoint(centerOfMass), force);
	}

	public void AddTorque(Vector3 torque, ForceMode mode) {
		this.torque += torque;
	}

	internal void Step(float dt) {
		ConstantForce constant = GetComponent<ConstantForce>();
		// Unlike Unity, this stub applies no gravity; only ConstantForce and added forces move the
		// body, and drag scales the velocity by 1 − drag × dt each step.
		if(constant != null) force += constant.force;
		if(isKinematic)
			velocity = angularVelocity = Vector3.zero;
		else {
			velocity = (velocity + force/mass*dt)*Mathf.Clamp01(1 - drag*dt);
			Vector3 spin = transform.InverseTransformDirection(torque);
			Vector3 inertia = inertiaTensor.magnitude > 0 ? inertiaTensor : Vector3.one*mass;
			spin = transform.TransformDirection(new Vector3(spin.x/inertia.x, spin.y/inertia.y, spin.z/inertia.z));
			angularVelocity = (angularVelocity + spin*dt)*Mathf.Clamp01(1 - angularDrag*dt);
			transform.position += velocity*dt;
			transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude*dt/Mathf.Deg2Rad, angularVelocity)*transform.rotation;
			// The wheels hold the body up: no wheel centre sinks below its radius.
			float sink = GetComponentsInChildren<WheelCollider>().Select(w => w.transform.position.y - w.radius).DefaultIfEmpty(0).Min();
			if(sink < 0) {
				transform.position -= Vector3.up*sink;
				velocity.y = Math.Max(velocity.y, 0);
			}
		}
		force = torque = Vector3.zero;
	}
}

public class ConstantForce : Component {
	public Vector3 force;
}

public class Collider : Component {
	public bool enabled = true;
}

public struct WheelHit {
	public Vector3 point;
}

public class WheelCollider : Collider {
	public float radius = 0.5f, suspensionDistance = 0.5f, steerAngle;
	/// <summary>
	/// Grounding here comes from height alone: the centre must be within radius plus suspension of
	/// y = 0. Unity instead casts against colliders.
	/// </summary>
	public bool isGrounded => transform.position.y <= radius + suspensionDistance;

	public bool GetGroundHit(out WheelHit hit) {
		hit = new WheelHit { point = new Vector3(transform.position.x, 0, transform.position.z) };
		return isGrounded;
	}
}

public struct RaycastHit {
	public Vector3 point, normal;
}

public static class Physics {
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
		direction = Vector3.Normalize(direction);
		// Only the flat plane y = 0 can be hit, and a level or upward ray always misses; Unity
		// tests the scene's colliders.
		float distance = direction.y < 0 ? origin.y/-direction.y : -1;
		hitInfo = new RaycastHit { point = origin + direction*distance, normal = Vector3.up };
		return distance >= 0 && distance <= maxDistance;
	}
}

public struct ContactPoint {
	public Vector3 point;
}

// Built and sent by the host: collisions are not detected here.
public class Collision {
	public Collider collider;
	public ContactPoint[] contacts = new ContactPoint[0];
	public Transform transform => collider.transform;
}

public class Renderer : Component {
	public bool enabled = true;
}

public struct Bounds {
	public Vector3 size;
}

public class Mesh {
	public Bounds bounds;
}

public class MeshFilter : Component {
	public Mesh sharedMesh;
}

public class ParticleSystem : Component {
	public bool isPlaying { get; private set; }
	public void Play() => isPlaying = true;
	public void Stop() => isPlaying = false;
}

public class AudioSource : Component {
	public float volume = 1, pitch = 1;
	float playedAt;
	public bool isPlaying { get; private set; }
	public float time => isPlaying ? Time.time - playedAt : 0;

	public void Play() {
		isPlaying = true;
		playedAt = Time.time;
	}

	public void Stop() => isPlaying = false;
}

public static class Host {
	public const float step = 0.02f;
	public static readonly List<GameObject> roots = new List<GameObject>();
	public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
	public static Vector3 tilt;
	static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();

	public static void Reset() {
		roots.Clear();
		keys.Clear();
		routines.Clear();
		tilt = Vector3.zero;
		Time.time = 0;
	}

	// Runs this many fixed steps of 0.02 s, each a frame.
	public static void Run(int steps) {
		for(int i = 0; i < steps; i++) {
			// Here Awake and Start wait for the next step, whereas Unity calls Awake as soon as
			// the component exists. FixedUpdate also runs exactly once per frame here.
			foreach(MonoBehaviour b in Live().Where(b => !b.awake)) {
				b.awake = true;
				Call(b, "Awake");
			}
			foreach(MonoBehaviour b in Live().Where(b => !b.started)) {
				b.started = true;
				Call(b, "Start");
			}
			Send("FixedUpdate");
			foreach(Rigidbody body in roots.ToArray().SelectMany(g => g.GetComponentsInChildren<Rigidbody>()))
				body.Step(step);
			Send("Update");
			foreach(var r in routines.ToArray().Where(r => r.at <= Time.time)) {
				routines.Remove(r);
				if(r.owner.gameObject.activeInHierarchy)
					Resume(r.owner, r.routine);
			}
			Send("LateUpdate");
			Time.time += step;
		}
	}

	static List<MonoBehaviour> Live() => roots.ToArray().SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>()).ToList();

	static void Send(string message) {
		foreach(MonoBehaviour b in Live()) {
			if(b.gameObject.activeInHierarchy)
				Call(b, message);
		}
	}

	// Messages are found by name, private methods included, as Unity does.
	internal static void Call(MonoBehaviour behaviour, string message, params object[] args) {
		behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
	}

	internal static void Resume(MonoBehaviour owner, IEnumerator routine) {
		if(routine.MoveNext())
			routines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0)));
	}
}
