/*
 * Builds one flat quad mesh on the XZ plane, in edit mode as well as in play mode, and assigns it
 * to the MeshFilter.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof (MeshFilter))]
[RequireComponent(typeof (MeshRenderer))]
public class BulletPlane : MonoBehaviour
{
	/// <summary>
	/// x spans -1 to 0 and z spans -0.5 to 0.5, so the origin sits on one short edge and scaling x
	/// stretches the quad away from it.
	/// </summary>
	private static Vector3[] corners = {
		new Vector3(-1, 0, .5f),
		new Vector3(0, 0, .5f),
		new Vector3(0, 0, -.5f),
		new Vector3(-1, 0, -.5f)
    };
	
	private static Vector2[] uv = {
        new Vector2(0,1),
		new Vector2(1,1),
		new Vector2(1,0),
		new Vector2(0,0),
    };

	private static int[] tris = {
		0,1,2,
		0,2,3
	};
		
	MeshFilter meshFilter;
	MeshRenderer meshRenderer;

	void Start ()
	{
		Mesh mesh = new Mesh();

		mesh.vertices = corners;
	    mesh.uv = uv;
		mesh.triangles = tris;
		
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		
		meshFilter = GetComponent<MeshFilter>();
		meshFilter.sharedMesh = mesh;
	} 
	
	void Update ()
	{
	}
}
