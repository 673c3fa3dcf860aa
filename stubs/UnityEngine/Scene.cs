// Stand-in for the Unity engine, which is not here: game objects, their components and the
// transform tree. Only active objects in the scene (Host.roots and their children) are found.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object {
	public string name;

	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		// Only a GameObject can be copied here; Unity's Instantiate also takes components.
		GameObject copy = ((GameObject) original).Copy(null);
		copy.name += "(Clone)";
		copy.transform.position = position;
		copy.transform.rotation = rotation;
		return copy;
	}

	public static void Destroy(Object obj) {
		// The object leaves the scene immediately here, while Unity destroys it at the end of the
		// frame.
		GameObject gone = (GameObject) obj;
		foreach(MonoBehaviour behaviour in gone.GetComponentsInChildren<MonoBehaviour>()) {
			if(behaviour.awake)
				Host.Call(behaviour, "OnDestroy");
		}
		gone.transform.parent = null;
		Host.roots.Remove(gone);
	}
}

public class Component : Object {
	public GameObject gameObject;
	public Transform transform => gameObject.transform;
	public string tag => gameObject.tag;
	public Rigidbody rigidbody => GetComponent<Rigidbody>();
	public Collider collider => GetComponent<Collider>();

	public T GetComponent<T>() => gameObject.GetComponent<T>();
	public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>().FirstOrDefault();
	public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

	internal Component Clone() => (Component) MemberwiseClone();
}

public class MonoBehaviour : Component {
	internal bool awake, started;

	public void StartCoroutine(IEnumerator routine) => Host.Resume(this, routine);
}

public class Camera : Component {
	public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
}

public class GameObject : Object {
	public string tag = "Untagged";
	public readonly Transform transform;
	readonly List<Component> components = new List<Component>();
	bool active = true;

	public GameObject(string name) {
		this.name = name;
		Host.roots.Add(this);
		transform = AddComponent<Transform>();
	}

	public bool activeSelf => active;
	public bool activeInHierarchy => active && (transform.parent == null ? Host.roots.Contains(this) : transform.parent.gameObject.activeInHierarchy);

	public void SetActive(bool value) {
		active = value;
	}

	public T AddComponent<T>() where T : Component, new() {
		T component = new T { gameObject = this };
		components.Add(component);
		return component;
	}

	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

	/// <summary>
	/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
	/// </summary>
	public static GameObject FindWithTag(string tag) => Host.roots.SelectMany(g => g.Tree()).FirstOrDefault(g => g.tag == tag);

	public void SendMessage(string methodName, object value) {
		// A missing method is passed over silently here, while Unity's SendMessage logs an error
		// when nothing receives the message.
		foreach(MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
			Host.Call(behaviour, methodName, value);
	}

	// This object and its active children, depth first.
	internal IEnumerable<GameObject> Tree() => active ? transform.children.ToArray().SelectMany(t => t.gameObject.Tree()).Prepend(this) : Enumerable.Empty<GameObject>();

	internal GameObject Copy(Transform parent) {
		GameObject copy = new GameObject(name) { tag = tag, active = active };
		copy.transform.parent = parent;
		copy.transform.localPosition = transform.localPosition;
		copy.transform.localRotation = transform.localRotation;
		copy.transform.localScale = transform.localScale;
		foreach(Component component in components.Skip(1)) {
			// Each component is copied shallowly, so its references still point into the original
			// rather than the copy; Unity remaps references within the copied hierarchy.
			Component clone = component.Clone();
			clone.gameObject = copy;
			if(clone is MonoBehaviour behaviour)
				behaviour.awake = behaviour.started = false;
			copy.components.Add(clone);
		}
		foreach(Transform child in transform.children)
			child.gameObject.Copy(copy.transform);
		return copy;
	}
}

public enum Space { World, Self }

public class Transform : Component {
	Transform parentTransform;
	internal readonly List<Transform> children = new List<Transform>();
	public Vector3 localPosition;
	public Vector3 localScale = Vector3.one;
	public Quaternion localRotation = Quaternion.identity;

	// Like Unity, a new parent keeps the world pose.
	public Transform parent {
		get => parentTransform;
		set {
			Vector3 p = position;
			Quaternion r = rotation;
			if(parentTransform == null) Host.roots.Remove(gameObject);
			else parentTransform.children.Remove(this);
			parentTransform = value;
			if(value == null) Host.roots.Add(gameObject);
			else value.children.Add(this);
			position = p;
			rotation = r;
		}
	}

	public Vector3 position {
		get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
		set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
	}

	public Quaternion rotation {
		get => parentTransform == null ? localRotation : parentTransform.rotation*localRotation;
		set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation)*value;
	}

	public Vector3 localEulerAngles {
		set => localRotation = Quaternion.Euler(value);
	}

	public Vector3 forward => rotation*Vector3.forward;
	public Vector3 up => rotation*Vector3.up;
	public Vector3 right => rotation*Vector3.right;

	public Transform FindChild(string name) => children.Find(t => t.gameObject.name == name);

	public void Rotate(Vector3 eulerAngles, Space relativeTo) {
		if(relativeTo == Space.Self) localRotation = localRotation*Quaternion.Euler(eulerAngles);
		else rotation = Quaternion.Euler(eulerAngles)*rotation;
	}

	public Vector3 TransformDirection(Vector3 direction) => rotation*direction;
	public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation)*direction;

	public Vector3 TransformPoint(Vector3 point) {
		Vector3 p = localPosition + localRotation*new Vector3(point.x*localScale.x, point.y*localScale.y, point.z*localScale.z);
		return parentTransform == null ? p : parentTransform.TransformPoint(p);
	}

	public Vector3 InverseTransformPoint(Vector3 point) {
		Vector3 p = Quaternion.Inverse(localRotation)*((parentTransform == null ? point : parentTransform.InverseTransformPoint(point)) - localPosition);
		return new Vector3(p.x/localScale.x, p.y/localScale.y, p.z/localScale.z);
	}
}
