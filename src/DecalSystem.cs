/*
 * Places pooled decals: CreateDecal takes an item from the sibling ObjectPool, positions it, then
 * copies lifetime, material and a colour chosen by colorMode onto its Decal and calls UpdateMesh
 * so the new scale and colour reach the mesh.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectPool))]
public class DecalSystem : MonoBehaviour {

	ObjectPool objectPool;
	public int maxDecals = 1000;

	public Material material;
	public float decalLifeTime = 5.0f;
	public bool normals;

	public enum ColorMode
	{
		Color,
		RandomBetweenTwoColors,
	}

	public ColorMode colorMode;
	public Color primaryColor;
	public Color[] randomColors;
	
	void Awake()
	{
		objectPool = GetComponent< ObjectPool >();
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void FixedUpdate () {
	
	}

	public void CreateDecal(Vector3 position, Quaternion rotation, Vector2 scale)
	{
		ObjectPoolItem item = objectPool.Allocate(position);
		
		// A null item means no decal is placed.
		if (null != item)
		{
			item.transform.position = position;
			item.transform.rotation = rotation;
			Decal decal = item.GetComponent< Decal >();
			// Only scale.x is used, since the decal quad is scaled uniformly.
			decal.scale = scale.x;
			decal.lifetime = decalLifeTime;
			decal.meshrenderer.material = material;
			switch (colorMode)
			{
			case ColorMode.Color:
				decal.color = primaryColor;
				break;
			case ColorMode.RandomBetweenTwoColors:
				// With fewer than two colours there is nothing to blend, so primaryColor is used.
				if (randomColors.Length < 2)
				{
					decal.color = primaryColor;
				}
				else
				{
					// Picks a random point between the first two colours; e.g. 0.25 gives three
					// quarters randomColors[0] and one quarter randomColors[1]. Any further
					// entries are ignored.
					decal.color = Color.Lerp(randomColors[0], randomColors[1], Random.Range( 0.0f, 1.0f ));

				}
				break;
			}
			decal.UpdateMesh();
		}
	}
}
