// Stand-in for the Unity engine: Rigidbody and FixedJoint.
using System;

namespace UnityEngine {
	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1;
		public bool useGravity = true;
		public bool isKinematic;
		[NonSerialized] internal Vector3 force;

		// A force over the next physics step: velocity += force / mass * dt.
		public void AddForce(Vector3 force) { this.force = this.force + force; }
		public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
	}

	public class FixedJoint : Component {
		public Rigidbody connectedBody;
	}
}
