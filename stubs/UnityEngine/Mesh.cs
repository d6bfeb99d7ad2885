// Stand-in for the Unity engine: Mesh and Bounds. A mesh holds its data; nothing is drawn.
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public class Mesh : Object
	{
		// Read directly by the physics stand-in (no copies).
		internal Vector3[] verts = new Vector3[0];
		internal int[][] subs = { new int[0] };
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];

		public Bounds bounds { get; set; }

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector2[] uv { set { uvs = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }

		// All submeshes one after the other; setting makes a single submesh.
		public int[] triangles
		{
			get
			{
				var all = new System.Collections.Generic.List<int>();
				foreach (int[] s in subs)
					all.AddRange(s);
				return all.ToArray();
			}
			set { subs = new int[][] { (int[])value.Clone() }; }
		}

		public int subMeshCount
		{
			get { return subs.Length; }
			set
			{
				int[][] n = new int[value][];
				for (int i = 0; i < value; i++)
					n[i] = i < subs.Length ? subs[i] : new int[0];
				subs = n;
			}
		}

		public void SetTriangles(int[] triangles, int submesh) { subs[submesh] = (int[])triangles.Clone(); }
		public int[] GetTriangles(int submesh) { return (int[])subs[submesh].Clone(); }

		public void Clear()
		{
			verts = new Vector3[0];
			uvs = new Vector2[0];
			cols = new Color[0];
			subs = new int[][] { new int[0] };
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 lo = verts[0], hi = verts[0];
			foreach (Vector3 v in verts)
			{
				lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
				hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
			}
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}

		// Normals only light the mesh, and the stand-in draws nothing.
		public void RecalculateNormals() { }

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m.verts = verts; m.uvs = uvs; m.cols = cols;
			m.subs = (int[][])subs.Clone();
			m.bounds = bounds;
			return m;
		}
	}
}
