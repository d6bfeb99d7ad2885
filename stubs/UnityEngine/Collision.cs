// Stand-in for the Unity engine: Collision, ContactPoint and RaycastHit.
namespace UnityEngine {
	public class Collision {
		public Collider collider;
		public GameObject gameObject;
		public ContactPoint[] contacts;

		internal Collision(Collider other, Vector3 point, Vector3 normal) {
			collider = other;
			gameObject = other.gameObject;
			// Always one contact point here, where Unity can report several.
			contacts = new[] { new ContactPoint { point = point, normal = normal } };
		}
	}

	public struct ContactPoint {
		public Vector3 point;
		public Vector3 normal;
	}

	public struct RaycastHit {
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
		public float distance;
	}
}
