using UnityEngine;

public class CharacterManager : MonoBehaviour
{
	void Awake()
	{
		// Keeps this object across scene loads, so Instance stays usable.
		DontDestroyOnLoad (this);
		Instance = this;
	}

	public static CharacterManager Instance{get;private set;}

	public Transform[] characters;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
