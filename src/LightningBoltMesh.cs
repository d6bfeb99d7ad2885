/*
 * Draws one textured strip from start to end. LateUpdate places the object at start, turns it
 * toward end and rebuilds a quad of the given width reaching dist along local z, with the UVs
 * offset by value so that raising value scrolls the texture.
 */
using UnityEngine;

public class LightningBoltMesh : MonoBehaviour
{
	public Vector3 start;
	public Vector3 end;
	public float width = 1.0f;
	public float value;

	private Vector3[] vertices;
	private Vector2[] uvs;
	private int[] indices;
	
	MeshFilter meshFilter;
	
	void Start ()
	{
		indices = new int[] { 0, 1, 2, 2, 1, 3 };
		vertices = new Vector3[4];
		uvs = new Vector2[4];
		meshFilter = GetComponent<MeshFilter> ();
		UpdateMesh ();
	}
	void LateUpdate() {
		transform.position = start;
		
		Vector3 distance = end - start;
		// LookRotation needs a nonzero direction, so coincident endpoints fall back to the x axis.
		if(distance.sqrMagnitude == 0)
			distance = Vector3.right;
		
		transform.rotation = Quaternion.LookRotation(distance, Vector3.up);
		UpdateMesh ();
	}
	
	void UpdateMesh ()
	{
		float dist = Vector3.Distance (start, end);
		
		vertices [0] = new Vector3 (width*0.5f, 0f, 0f);
		vertices [1] = new Vector3 (width*-0.5f, 0f, 0f);
		vertices [2] = new Vector3 (width*0.5f, 0f, dist);
		vertices [3] = new Vector3 (width*-0.5f, 0f, dist);
		
		// u spans value to value + 1, giving one texture repeat over the bolt's whole length.
		uvs [0] = new Vector2 (value, 1.0f);			
		uvs [1] = new Vector2 (value, 0f);
		uvs [2] = new Vector2 (value + 1.0f, 1.0f);
		uvs [3] = new Vector2 (value + 1.0f, 0f);
		
		Mesh m = meshFilter.mesh;
		m.vertices = vertices;
		m.uv = uvs;
		m.triangles = indices;
		
		// make sure the bounds are valid
		m.RecalculateBounds();
		
		meshFilter.mesh = m;
	}
}
