using UnityEngine;

public class ProjectileGroups : MonoBehaviour
{
	// singleton
	public static ProjectileGroups Instance
	{
		get; private set;
	}
	
	public int ebolaGroup = 129;
	public int fireballGroup = 130;
	public int slingshotGroup = 131;

	void Awake()
	{
		// save the global instance of this
		Instance = this;
	}
	void Update()
	{
	}
}
