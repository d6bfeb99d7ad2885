using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(ObjectPoolItem))]
public class Decal : MonoBehaviour {
	/// <summary>
	/// Unit quad centred on the origin. UpdateMesh scales it by scale.
	/// </summary>
	private static Vector3[] cornerPoints = 
		{ 
			new Vector3(-0.5f, 0.5f, 0.0f),
			new Vector3(0.5f, 0.5f, 0.0f),
			new Vector3(0.5f, -0.5f, 0.0f),
			new Vector3(-0.5f, -0.5f, 0.0f)
		};
	private static Vector2[] uvs = 
		{
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0),
			new Vector2(0, 0)
		};
	// The numbers below match the 'cornerPoints' array above.
	private static int[] indices = { 0, 1, 2, 0, 2, 3 };
	
	ObjectPoolItem poolItem;
	Mesh mesh;
	MeshFilter meshFilter;
	public MeshRenderer meshrenderer;
	public float scale;
	public float lifetime;

	public Color color;
	Color[] colors;

	void Awake()
	{
		poolItem = GetComponent< ObjectPoolItem >();
		meshFilter = GetComponent< MeshFilter >();
		meshrenderer = GetComponent< MeshRenderer >();
	}
	
	// Use this for initialization
	void Start () {
		colors = new Color[4];
		mesh = new Mesh();
		mesh.vertices = cornerPoints;
		mesh.uv = uvs;
		mesh.triangles = indices;
		mesh.colors = colors;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		
		meshFilter = GetComponent< MeshFilter >();
		UpdateMesh();
	}
	
	// Update is called once per frame
	void Update () {

		// Lifetime counts down only while the pool item is active. At zero the decal is returned
		// to the pool.
		if (poolItem.isActive) {
			lifetime -= Time.deltaTime;
			if (lifetime <= 0f) {
				poolItem.Deactivate();
			}
		}
	}

	/// <summary>
	/// Rebuilds the quad from cornerPoints. With scale 0.2 it is 0.2 by 0.2 units, all four corners
	/// taking color.
	/// </summary>
	internal void UpdateMesh()
	{
		// Before Start there is no mesh yet; Start builds it.
		if (mesh == null)
			return;
		Vector3[] vertices = new Vector3[4];
		for (int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = cornerPoints[i] * scale;
			colors[i] = color;
		}
		
		mesh.colors = colors;
		mesh.vertices = vertices;
		mesh.RecalculateBounds();
		// Needed in order for Unity's culling to work properly.
		
		meshFilter.mesh = mesh;
	}
}
