// Stand-in for the Unity engine: Renderer, MeshRenderer, TrailRenderer, LineRenderer, MeshFilter, Material,
// Light and TextMesh. Nothing is drawn; they hold their values.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		[System.NonSerialized] internal Renderer owner;
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
		}

		public void SetFloat(string property, float value) { floats[property] = value; }
		public void SetColor(string property, Color value) { colors[property] = value; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[1];

		/// <summary>
		/// Write-only in this stub, while Unity's sharedMaterial can also be read and gives the
		/// first shared material.
		/// </summary>
		public Material sharedMaterial
		{
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}

		// Reading gives this renderer its own copies of the materials (once).
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < sharedMaterials.Length; i++)
				{
					Material m = sharedMaterials[i];
					if (m != null && m.owner != this)
					{
						sharedMaterials[i] = new Material(m);
						sharedMaterials[i].owner = this;
					}
				}
				return (Material[])sharedMaterials.Clone();
			}
			set { sharedMaterials = (Material[])value.Clone(); }
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[2];
		public Color startColor = Color.white, endColor = Color.white;

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[System.NonSerialized] Mesh own;

		// Reading makes this filter's own copy of the shared mesh (once).
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh != own)
					sharedMesh = own = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
				return own;
			}
			set { sharedMesh = own = value; }
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
		public Color color = Color.white;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}
}
