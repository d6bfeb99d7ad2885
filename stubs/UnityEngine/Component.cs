// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;

namespace UnityEngine {
	public class Component : Object {
		[NonSerialized] internal GameObject gameObjectField;

		public GameObject gameObject { get { return gameObjectField; } }
		public Transform transform { get { return gameObjectField.transform; } }
		public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }

		internal override void DestroyNow() {
			destroyed = true;
			gameObjectField.components.Remove(this);
		}

		public T GetComponent<T>() where T : Component { return gameObjectField.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return gameObjectField.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return gameObjectField.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return gameObjectField.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { gameObjectField.SendMessage(methodName); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObjectField.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectField.SendMessage(methodName, value, options); }
		public void SendMessageUpwards(string methodName, object value) { gameObjectField.SendMessageUpwards(methodName, value); }

		public Rigidbody rigidbody { get { return gameObjectField.rigidbody; } }
		public Collider collider { get { return gameObjectField.collider; } }
		public Renderer renderer { get { return gameObjectField.renderer; } }
		public Light light { get { return gameObjectField.light; } }
		public AudioSource audio { get { return gameObjectField.audio; } }
		public Camera camera { get { return gameObjectField.camera; } }
		public NetworkView networkView { get { return gameObjectField.networkView; } }
		public ParticleSystem particleSystem { get { return gameObjectField.particleSystem; } }
	}

	public class Behaviour : Component {
		/// <summary>
		/// A plain field here: setting it calls no OnEnable or OnDisable, unlike Unity, which calls
		/// them when a script is enabled or disabled.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
	}
}
