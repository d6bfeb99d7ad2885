// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider (shapes follow the transform).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider : Component {
		static int count;
		public bool enabled = true;
		public bool isTrigger;
		[NonSerialized] internal int id = ++count;
		[NonSerialized] internal Rigidbody body;
		[NonSerialized] internal Shape[] shapes;

		internal virtual Shape[] Shapes() { return new Shape[0]; }
		internal static float Max(Vector3 s) { return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;

		internal override Shape[] Shapes() {
			Vector3 c = transform.TransformPoint(center);
			return new[] { Shape.Round(c, c, radius * Max(transform.lossyScale)) };
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Shape[] Shapes() {
			Quaternion q = transform.rotation;
			Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
			return new[] { Shape.Box(transform.TransformPoint(center), new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward },
				new[] { Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z) }) };
		}
	}

	public class CapsuleCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2;
		public int direction = 1;

		internal override Shape[] Shapes() {
			Vector3 s = transform.lossyScale;
			float[] k = { Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z) };
			Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward);
			float r = radius * Math.Max(k[(direction + 1) % 3], k[(direction + 2) % 3]);
			float half = Math.Max(0, height * k[direction] * 0.5f - r);
			Vector3 c = transform.TransformPoint(center);
			return new[] { Shape.Round(c - axis * half, c + axis * half, r) };
		}
	}

	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		[NonSerialized] Shape[] cache;
		[NonSerialized] object[] cacheKey;

		// World triangles, rebuilt when the mesh data or the transform changes.
		internal override Shape[] Shapes() {
			if (sharedMesh == null) return new Shape[0];
			Vector3[] v = sharedMesh.verts;
			Quaternion q = transform.rotation;
			var key = new List<object> { v, transform.position, transform.lossyScale, new Vector3(q.x, q.y, q.z), q.w };
			key.AddRange(sharedMesh.subs);
			bool same = cacheKey != null && cacheKey.Length == key.Count;
			for (int i = 0; same && i < key.Count; i++) same = key[i].Equals(cacheKey[i]);
			if (same) return cache;
			var w = new Vector3[v.Length];
			for (int i = 0; i < v.Length; i++) w[i] = transform.TransformPoint(v[i]);
			var list = new List<Shape>();
			foreach (int[] t in sharedMesh.subs)
				for (int i = 0; i + 2 < t.Length; i += 3) list.Add(Shape.Triangle(w[t[i]], w[t[i + 1]], w[t[i + 2]]));
			cacheKey = key.ToArray();
			return cache = list.ToArray();
		}
	}
}
