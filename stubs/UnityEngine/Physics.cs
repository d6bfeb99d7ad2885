// Stand-in for the Unity engine: Physics (raycasts, overlap tests, the rigidbody step with collision and trigger messages).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		const float Skin = 0.01f;
		static HashSet<long> contacts = new HashSet<long>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, float.PositiveInfinity); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			List<RaycastHit> hits = Cast(Live(), origin, direction, maxDistance, null);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) {
			// Sorted nearest first here; Unity gives RaycastAll results in no guaranteed order.
			return Cast(Live(), origin, direction, maxDistance, null).ToArray();
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			Shape[] probe = { Shape.Round(position, position, radius) };
			return Live().FindAll(c => (c.bc - position).magnitude <= c.br + radius && Touch(probe, c, 0, false) != null).ToArray();
		}

		// Live colliders (of live, active objects, enabled), with their rigidbody and bounding sphere.
		static List<Collider> Live() {
			var list = new List<Collider>();
			foreach (GameObject go in GameObject.all) {
				if (go.isPrefab || go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component comp in go.components) {
					var c = comp as Collider;
					if (c == null || !c.enabled) continue;
					c.body = null;
					for (Transform t = c.transform; t != null && c.body == null; t = t.parent) c.body = t.gameObject.GetComponent<Rigidbody>();
					c.Refresh();
					list.Add(c);
				}
			}
			return list;
		}

		// Hits sorted by distance, one per collider; a mover skips triggers, its own colliders and layers it does not collide with, a query the Ignore Raycast layer.
		static List<RaycastHit> Cast(List<Collider> colliders, Vector3 origin, Vector3 direction, float maxDistance, Rigidbody mover) {
			var hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-9f) return hits;
			Vector3 d = direction / len;
			Shape segment = float.IsInfinity(maxDistance) ? null : Shape.Round(origin, origin + d * maxDistance, 0);
			foreach (Collider c in colliders) {
				if (mover != null ? c.isTrigger || ReferenceEquals(c.body, mover) || !LayerMask.Collide(mover.gameObject.layer, c.gameObject.layer) : c.gameObject.layer == 2) continue;
				if ((origin + d * Math.Max(0, Math.Min(maxDistance, Vector3.Dot(c.bc - origin, d))) - c.bc).sqrMagnitude > c.br * c.br) continue;
				var hit = new RaycastHit { distance = maxDistance };
				foreach (Shape s in c.Near(segment, 0)) {
					float t;
					Vector3 n;
					if ((segment == null || s.Near(segment, 0)) && s.Ray(origin, d, out t, out n) && t <= hit.distance) { hit.distance = t; hit.normal = n; hit.collider = c; }
				}
				if (hit.collider != null) { hit.point = origin + d * hit.distance; hits.Add(hit); }
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		// Deepest contact between two colliders; normal points from the second into the first.
		static Contact Touch(Collider a, Collider b, float skin) {
			if ((a.bc - b.bc).magnitude > a.br + b.br + skin) return null;
			return a.World().Length <= b.World().Length ? Touch(a.World(), b, skin, false) : Touch(b.World(), a, skin, true);
		}
		static Contact Touch(Shape[] shapes, Collider c, float skin, bool flip) {
			Contact best = null;
			foreach (Shape x in shapes) foreach (Shape y in c.Near(x, skin)) {
				if (!x.Near(y, skin)) continue;
				Contact k = flip ? Sat(y, x, skin) : Sat(x, y, skin);
				if (k != null && (best == null || k.depth > best.depth)) best = k;
			}
			return best;
		}

		// Separating axes: face normals, edge crosses and the closest-points axis (round shapes project with their radius).
		static Contact Sat(Shape a, Shape b, float skin) {
			Vector3 pa = a.c, pb = b.Closest(pa);
			for (int i = 0; i < 8; i++) {
				Vector3 last = pa;
				pa = a.Closest(pb);
				pb = b.Closest(pa);
				if ((pa - last).sqrMagnitude < 1e-12f) break;
			}
			var k = new Contact { depth = float.MaxValue, normal = Vector3.up };
			if (!Axis(a, b, pa - pb, skin, k)) return null;
			foreach (Vector3 n in a.axes) if (!Axis(a, b, n, skin, k)) return null;
			foreach (Vector3 n in b.axes) if (!Axis(a, b, n, skin, k)) return null;
			foreach (Vector3 e in a.edges) foreach (Vector3 f in b.edges) if (!Axis(a, b, Vector3.Cross(e, f), skin, k)) return null;
			if (k.depth == float.MaxValue) k.depth = a.r + b.r;
			k.point = pb + k.normal * b.r;
			return k;
		}

		static bool Axis(Shape a, Shape b, Vector3 axis, float skin, Contact k) {
			float len = axis.magnitude;
			if (len < 1e-6f) return true;
			axis = axis / len;
			float aMin, aMax, bMin, bMax;
			a.Project(axis, out aMin, out aMax);
			b.Project(axis, out bMin, out bMax);
			float up = bMax - aMin, down = aMax - bMin, d = Math.Min(up, down);
			if (d < -skin) return false;
			if (d < k.depth) { k.depth = d; k.normal = up < down ? axis : -axis; }
			return true;
		}

		// One physics step: move the non-kinematic bodies, then report the contacts of colliders that have a rigidbody.
		internal static void Simulate(float dt) {
			List<Collider> live = Live();
			var bodies = new List<Rigidbody>();
			foreach (GameObject go in GameObject.all)
				if (!go.isPrefab && !go.destroyed && go.activeInHierarchy) bodies.AddRange(go.GetComponents<Rigidbody>());
			// Velocity changes only through gravity, accumulated force and blocking here, and no
			// body is ever rotated; Unity also applies drag, angular velocity, friction and
			// bounce.
			foreach (Rigidbody rb in bodies) {
				if (!rb.isKinematic) {
					if (rb.useGravity) rb.velocity = rb.velocity + gravity * dt;
					rb.velocity = rb.velocity + rb.force * (dt / rb.mass);
					Move(rb, live, dt);
				}
				rb.force = Vector3.zero;
			}
			var found = new List<Contact>();
			var now = new HashSet<long>();
			for (int i = 0; i < live.Count; i++) for (int j = 0; live[i].body != null && j < live.Count; j++) {
				Collider a = live[i], b = live[j];
				if (ReferenceEquals(a.body, b.body) || b.body != null && j < i || !LayerMask.Collide(a.gameObject.layer, b.gameObject.layer)) continue;
				bool trigger = a.isTrigger || b.isTrigger;
				if (!trigger && !Dynamic(a.body) && !Dynamic(b.body)) continue;
				Contact k = Touch(a, b, Skin);
				if (k == null) continue;
				long key = ((long)Math.Min(a.id, b.id) << 32) + Math.Max(a.id, b.id);
				now.Add(key);
				k.a = a; k.b = b; k.trigger = trigger; k.stay = contacts.Contains(key);
				found.Add(k);
			}
			// Pairs that stopped touching are dropped without a message: this stub sends no
			// OnTriggerExit or OnCollisionExit, which Unity does send.
			contacts = now;
			foreach (Contact k in found) {
				if (k.trigger) {
					string message = k.stay ? "OnTriggerStay" : "OnTriggerEnter";
					Send(k.a, message, k.b);
					Send(k.b, message, k.a);
				} else {
					string message = k.stay ? "OnCollisionStay" : "OnCollisionEnter";
					Send(k.a, message, new Collision(k.b, k.point, k.normal));
					Send(k.b, message, new Collision(k.a, k.point, -k.normal));
				}
			}
		}

		static bool Dynamic(Rigidbody rb) { return rb != null && !rb.isKinematic; }

		// To the collider's object and, if elsewhere, its rigidbody's object.
		static void Send(Collider c, string message, object arg) {
			if (c.gameObject) Messages.Send(c.gameObject, message, arg);
			if (c.body != null && c.body.gameObject != c.gameObject) Messages.Send(c.body.gameObject, message, arg);
		}

		// Sweep each solid shape's centre along the move and stop at the first surface; then push out of any overlap.
		static void Move(Rigidbody rb, List<Collider> live, float dt) {
			List<Collider> own = live.FindAll(c => ReferenceEquals(c.body, rb));
			Transform t = rb.transform;
			Vector3 move = rb.velocity * dt;
			float len = move.magnitude;
			if (len > 1e-7f) {
				Vector3 dir = move / len, normal = Vector3.zero;
				foreach (Collider c in own) {
					if (c.isTrigger) continue;
					foreach (Shape s in c.World()) {
						float extent = s.Extent(dir);
						List<RaycastHit> hits = Cast(live, s.c, dir, len + extent, rb);
						if (hits.Count > 0 && hits[0].distance - extent < len) { len = Math.Max(0, hits[0].distance - extent); normal = hits[0].normal; }
					}
				}
				t.position = t.position + dir * len;
				Block(rb, normal);
				Refresh(own);
			}
			for (int pass = 0; pass < 3; pass++) {
				bool pushed = false;
				foreach (Collider c in own) {
					if (c.isTrigger) continue;
					foreach (Collider o in live) {
						if (o.isTrigger || ReferenceEquals(o.body, rb) || !LayerMask.Collide(c.gameObject.layer, o.gameObject.layer)) continue;
						Contact k = Touch(c, o, 0);
						if (k == null || k.depth <= 0) continue;
						// Only this body moves out of the overlap, and only its velocity into the
						// surface is removed; Unity would also push a dynamic body it hits and
						// apply bounciness and friction.
						t.position = t.position + k.normal * k.depth;
						Block(rb, k.normal);
						Refresh(own);
						pushed = true;
					}
				}
				if (!pushed) break;
			}
		}

		static void Refresh(List<Collider> colliders) { foreach (Collider c in colliders) c.Refresh(); }
		static void Block(Rigidbody rb, Vector3 n) {
			float into = Vector3.Dot(rb.velocity, n);
			if (into < 0) rb.velocity = rb.velocity - n * into;
		}
	}

	internal sealed class Contact {
		internal Vector3 normal, point;
		internal float depth;
		internal Collider a, b;
		internal bool trigger, stay;
	}

	// A convex piece in world space: a segment with a radius (sphere, capsule), a box or a triangle.
	internal sealed class Shape {
		internal int kind;
		internal Vector3[] pts, axes, edges;
		internal float[] half;
		internal float r;
		internal Vector3 c, min, max;

		Shape(int kind, Vector3 c, Vector3[] pts, Vector3[] axes, Vector3[] edges, float r) {
			this.kind = kind; this.c = c; this.pts = pts; this.axes = axes; this.edges = edges; this.r = r;
			min = max = pts[0];
			foreach (Vector3 p in pts) { min = Min(min, p); max = Max(max, p); }
			min = min - Vector3.one * r;
			max = max + Vector3.one * r;
		}

		internal static Shape Round(Vector3 a, Vector3 b, float r) { return new Shape(0, (a + b) * 0.5f, new[] { a, b }, new Vector3[0], new[] { b - a }, r); }
		internal static Shape Triangle(Vector3 a, Vector3 b, Vector3 c) {
			return new Shape(2, (a + b + c) / 3, new[] { a, b, c }, new[] { Vector3.Cross(b - a, c - a) }, new[] { b - a, c - b, a - c }, 0);
		}
		internal static Shape Box(Vector3 c, Vector3[] axes, float[] half) {
			var pts = new Vector3[8];
			for (int i = 0; i < 8; i++)
				pts[i] = c + axes[0] * ((i & 1) == 0 ? -half[0] : half[0]) + axes[1] * ((i & 2) == 0 ? -half[1] : half[1]) + axes[2] * ((i & 4) == 0 ? -half[2] : half[2]);
			return new Shape(1, c, pts, axes, axes, 0) { half = half };
		}

		internal static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		internal static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

		internal bool Near(Shape o, float skin) {
			return min.x <= o.max.x + skin && o.min.x <= max.x + skin && min.y <= o.max.y + skin && o.min.y <= max.y + skin
				&& min.z <= o.max.z + skin && o.min.z <= max.z + skin;
		}

		internal void Project(Vector3 axis, out float lo, out float hi) {
			lo = float.MaxValue; hi = float.MinValue;
			foreach (Vector3 p in pts) { float d = Vector3.Dot(p, axis); lo = Math.Min(lo, d); hi = Math.Max(hi, d); }
			lo -= r; hi += r;
		}

		internal float Extent(Vector3 dir) {
			float e = 0;
			foreach (Vector3 p in pts) e = Math.Max(e, Vector3.Dot(p - c, dir));
			return e + r;
		}

		internal Vector3 Closest(Vector3 p) {
			if (kind == 0) return OnSegment(p, pts[0], pts[1]);
			if (kind == 1) {
				Vector3 q = c;
				for (int i = 0; i < 3; i++) q = q + axes[i] * Math.Max(-half[i], Math.Min(half[i], Vector3.Dot(p - c, axes[i])));
				return q;
			}
			Vector3 a = pts[0], b = pts[1], e = pts[2], n = axes[0];
			float nn = Vector3.Dot(n, n);
			if (nn > 1e-12f) {
				Vector3 q = p - n * (Vector3.Dot(p - a, n) / nn);
				if (Vector3.Dot(Vector3.Cross(b - a, q - a), n) >= 0 && Vector3.Dot(Vector3.Cross(e - b, q - b), n) >= 0
					&& Vector3.Dot(Vector3.Cross(a - e, q - e), n) >= 0) return q;
			}
			Vector3 best = OnSegment(p, a, b), s = OnSegment(p, b, e), u = OnSegment(p, e, a);
			if ((s - p).sqrMagnitude < (best - p).sqrMagnitude) best = s;
			if ((u - p).sqrMagnitude < (best - p).sqrMagnitude) best = u;
			return best;
		}

		static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b) {
			Vector3 ab = b - a;
			float l = Vector3.Dot(ab, ab);
			return l < 1e-12f ? a : a + ab * Math.Max(0, Math.Min(1, Vector3.Dot(p - a, ab) / l));
		}

		// Ray (unit direction) entering the shape: none from inside a solid, triangles from either side.
		internal bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n) {
			t = float.PositiveInfinity; n = Vector3.zero;
			if (kind == 0) {
				Vector3 a = pts[0], b = pts[1];
				if (r <= 0 || (o - OnSegment(o, a, b)).sqrMagnitude < r * r) return false;
				Sphere(o, d, a, ref t, ref n);
				Sphere(o, d, b, ref t, ref n);
				float l = (b - a).magnitude;
				if (l > 1e-6f) {
					Vector3 u = (b - a) / l, op = o - a - u * Vector3.Dot(o - a, u), dp = d - u * Vector3.Dot(d, u);
					float A = Vector3.Dot(dp, dp), B = Vector3.Dot(op, dp), disc = B * B - A * (Vector3.Dot(op, op) - r * r);
					if (A > 1e-12f && disc >= 0) {
						float tt = (-B - (float)Math.Sqrt(disc)) / A, s = Vector3.Dot(o - a + d * tt, u);
						if (tt >= 0 && tt < t && s >= 0 && s <= l) { t = tt; n = (op + dp * tt) / r; }
					}
				}
				return !float.IsPositiveInfinity(t);
			}
			if (kind == 1) {
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				for (int i = 0; i < 3; i++) {
					float oi = Vector3.Dot(o - c, axes[i]), di = Vector3.Dot(d, axes[i]);
					if (Math.Abs(di) < 1e-9f) { if (Math.Abs(oi) > half[i]) return false; continue; }
					float t1 = (-half[i] - oi) / di, t2 = (half[i] - oi) / di;
					if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
					if (t1 > enter) { enter = t1; n = di > 0 ? -axes[i] : axes[i]; }
					exit = Math.Min(exit, t2);
				}
				if (enter > exit || enter < 0) return false;
				t = enter;
				return true;
			}
			Vector3 e1 = pts[1] - pts[0], e2 = pts[2] - pts[0], pv = Vector3.Cross(d, e2);
			float det = Vector3.Dot(e1, pv);
			if (Math.Abs(det) < 1e-12f) return false;
			Vector3 tv = o - pts[0], qv = Vector3.Cross(tv, e1);
			float bu = Vector3.Dot(tv, pv) / det, bv = Vector3.Dot(d, qv) / det;
			if (bu < 0 || bu > 1 || bv < 0 || bu + bv > 1) return false;
			t = Vector3.Dot(e2, qv) / det;
			n = Vector3.Cross(e1, e2).normalized;
			// Unity skips mesh back faces unless Physics.queriesHitBackfaces is set; here a back
			// face is hit too, with its normal turned toward the ray.
			if (Vector3.Dot(n, d) > 0) n = -n;
			return t >= 1e-4f;
		}

		void Sphere(Vector3 o, Vector3 d, Vector3 centre, ref float t, ref Vector3 n) {
			Vector3 oc = o - centre;
			float B = Vector3.Dot(oc, d), disc = B * B - (Vector3.Dot(oc, oc) - r * r);
			if (disc < 0) return;
			float tt = -B - (float)Math.Sqrt(disc);
			if (tt >= 0 && tt < t) { t = tt; n = (oc + d * tt) / r; }
		}
	}
}
