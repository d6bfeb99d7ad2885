// Stand-in for the Unity engine: GameObject, its components, activity, tags and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal static int wakeSuspended;
		internal List<Component> components = new List<Component>();
		internal bool isPrefab;
		internal bool activeSelfField = true;
		Transform transformField;

		/// <summary>
		/// Any string can be set as a tag here, unlike Unity, which throws when the tag is not
		/// defined.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name) {
			this.name = name;
			isPrefab = FrameLoop.makingPrefabs;
			all.Add(this);
			transformField = (Transform)AddComponentInternal(typeof(Transform), false);
		}

		public Transform transform { get { return transformField; } }
		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy {
			get { return activeSelfField && (transformField.parent == null || transformField.parent.gameObject.activeInHierarchy); }
		}
		/// <summary>
		/// This stub only sends Awake to scripts not yet awoken and never sends OnEnable or
		/// OnDisable. Unity sends OnEnable when an object becomes active and OnDisable when it is
		/// deactivated.
		/// </summary>
		public void SetActive(bool value) {
			activeSelfField = value;
			if (value) WakeTree();
		}

		internal void WakeTree() {
			if (isPrefab || destroyed || !activeInHierarchy || wakeSuspended > 0) return;
			foreach (Component c in components.ToArray()) Wake(c);
			foreach (Transform child in transform) child.gameObject.WakeTree();
		}
		static void Wake(Component c) {
			var script = c as MonoBehaviour;
			if (script == null || script.awoken || script.destroyed || wakeSuspended > 0 || script.gameObject.isPrefab) return;
			script.awoken = true;
			Messages.Call(script, "Awake");
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return AddComponentInternal(type, true); }
		internal Component AddComponentInternal(Type type, bool requirements) {
			if (requirements) {
				foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
					foreach (Type needed in req.types) if (GetComponent(needed) == null) AddComponentInternal(needed, true);
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectField = this;
			components.Add(c);
			if (transformField != null && activeInHierarchy) Wake(c);
			return c;
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type) {
			foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>() where T : Component {
			var found = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T) found.Add((T)c);
			return found.ToArray();
		}
		public T GetComponentInChildren<T>() where T : Component {
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : null;
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component {
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}
		void Collect<T>(List<T> found, bool includeInactive) where T : Component {
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents<T>());
			foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
		}

		public void SendMessage(string methodName) { Send(methodName, null, false, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, object value) { Send(methodName, value, true, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options, 0); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options, 0); }
		public void SendMessageUpwards(string methodName, object value) { Send(methodName, value, true, SendMessageOptions.RequireReceiver, -1); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options, -1); }

		void Send(string methodName, object value, bool hasValue, SendMessageOptions options, int direction) {
			object[] args = hasValue ? new[] { value } : new object[0];
			bool received = false;
			var targets = new List<GameObject> { this };
			if (direction < 0) for (Transform t = transform.parent; t != null; t = t.parent) targets.Add(t.gameObject);
			foreach (GameObject go in targets) received |= Messages.Send(go, methodName, args);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal override void DestroyNow() {
			if (destroyed) return;
			foreach (Transform child in transform) child.gameObject.DestroyNow();
			foreach (Component c in components) c.destroyed = true;
			destroyed = true;
			all.Remove(this);
			if (transform.parentField != null) transform.parentField.children.Remove(transform);
		}

		static bool Live(GameObject go) { return !go.isPrefab && !go.destroyed && go.activeInHierarchy; }
		/// <summary>
		/// A name containing '/' is matched literally here, whereas Unity reads it as a path
		/// through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in all) if (Live(go) && go.name == name) return go;
			return null;
		}
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return all.FindAll(go => Live(go) && go.tag == tag).ToArray();
		}
		internal static GameObject FindPrefab(string name) {
			foreach (GameObject go in all) if (go.isPrefab && go.transform.parent == null && go.name == name) return go;
			return null;
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}
}
