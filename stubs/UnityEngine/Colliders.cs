// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, MeshCollider (shapes follow the transform).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Collider : Component {
		static int count;
		public bool enabled = true;
		public bool isTrigger;
		[NonSerialized] internal int id = ++count;
		[NonSerialized] internal Rigidbody body;
		[NonSerialized] internal Shape[] shapes;
		[NonSerialized] internal Vector3 bc;
		[NonSerialized] internal float br;

		// World shapes, made when first needed after Refresh; bc, br: a bounding sphere.
		internal Shape[] World() { return shapes ?? (shapes = Shapes()); }
		internal virtual void Refresh() { shapes = null; bc = transform.position; br = 0; }
		internal virtual Shape[] Shapes() { return new Shape[0]; }
		// Shapes that may touch the probe (all when it is null).
		internal virtual IEnumerable<Shape> Near(Shape probe, float skin) { return World(); }
		internal static float Max(Vector3 s) { return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;

		internal override void Refresh() { shapes = null; bc = transform.TransformPoint(center); br = radius * Max(transform.lossyScale); }
		internal override Shape[] Shapes() { return new[] { Shape.Round(bc, bc, br) }; }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void Refresh() { shapes = null; bc = transform.TransformPoint(center); br = size.magnitude * 0.5f * Max(transform.lossyScale); }
		internal override Shape[] Shapes() {
			Quaternion q = transform.rotation;
			Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
			return new[] { Shape.Box(bc, new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward },
				new[] { Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z) }) };
		}
	}

	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		[NonSerialized] Shape[] cache = new Shape[0], groups = new Shape[0];
		[NonSerialized] int[] ends = new int[0];
		[NonSerialized] object[] cacheKey;
		[NonSerialized] Vector3 cacheCentre;
		[NonSerialized] float cacheRadius;

		internal override void Refresh() { shapes = Shapes(); bc = cacheCentre; br = cacheRadius; }

		internal override IEnumerable<Shape> Near(Shape probe, float skin) {
			World();
			for (int g = 0, i = 0; g < groups.Length; i = ends[g++])
				if (probe == null || groups[g].Near(probe, skin)) for (int j = i; j < ends[g]; j++) yield return cache[j];
		}

		// World triangles, rebuilt when the mesh data or the transform changes; sorted into boxed groups by place.
		internal override Shape[] Shapes() {
			if (sharedMesh == null) { cacheCentre = transform.position; cacheRadius = 0; groups = new Shape[0]; return cache = new Shape[0]; }
			Vector3[] v = sharedMesh.verts;
			Quaternion q = transform.rotation;
			// Mesh edits show up here without reassigning sharedMesh, unlike Unity, which keeps
			// the old shape until sharedMesh is set again.
			var key = new List<object> { v, transform.position, transform.lossyScale, new Vector3(q.x, q.y, q.z), q.w };
			key.AddRange(sharedMesh.subs);
			bool same = cacheKey != null && cacheKey.Length == key.Count;
			for (int i = 0; same && i < key.Count; i++) same = key[i].Equals(cacheKey[i]);
			if (same) return cache;
			var w = new Vector3[v.Length];
			Vector3 lo = Vector3.one * float.MaxValue, hi = Vector3.one * float.MinValue;
			for (int i = 0; i < v.Length; i++) { w[i] = transform.TransformPoint(v[i]); lo = Shape.Min(lo, w[i]); hi = Shape.Max(hi, w[i]); }
			var list = new List<Shape>();
			foreach (int[] t in sharedMesh.subs)
				for (int i = 0; i + 2 < t.Length; i += 3) list.Add(Shape.Triangle(w[t[i]], w[t[i + 1]], w[t[i + 2]]));
			float cell = Math.Max(1, (hi - lo).magnitude / 16);
			Func<Shape, long> place = s => ((long)((s.c.x - lo.x) / cell) * 4096 + (long)((s.c.z - lo.z) / cell)) * 4096 + (long)((s.c.y - lo.y) / cell);
			cache = list.OrderBy(place).ToArray();
			var g = new List<Shape>();
			var e = new List<int>();
			for (int i = 0, j; i < cache.Length; i = j) {
				Vector3 gl = cache[i].min, gh = cache[i].max;
				for (j = i; j < cache.Length && j - i < 32 && place(cache[j]) == place(cache[i]); j++) { gl = Shape.Min(gl, cache[j].min); gh = Shape.Max(gh, cache[j].max); }
				g.Add(Shape.Round(gl, gh, 0));
				e.Add(j);
			}
			groups = g.ToArray();
			ends = e.ToArray();
			cacheCentre = (lo + hi) * 0.5f;
			cacheRadius = v.Length > 0 ? (hi - lo).magnitude * 0.5f : 0;
			cacheKey = key.ToArray();
			return cache;
		}
	}
}
