/*
 * Animates the child lightning meshes: while enabled, each frame it jitters their endpoints around
 * start and end, scrolls their texture at a per-mesh speed, and sometimes retargets their width
 * and speed. SetState toggles the renderers and the animation together.
 */
using UnityEngine;

public class LightningBoltController : MonoBehaviour
{
	private bool isEnabled;
	
	public Vector3 start;
	public Vector3 end;
	public LightningBoltMesh[] meshes;
	
	private float[] animationSpeeds;
	
	public float minSpeed = 0.1f;
	public float maxSpeed = 0.6f;
	public float minY = 0.25f;
	
	public void SetState(bool state)
	{
		for(int i = 0; i < meshes.Length; ++i)
		{
			meshes[i].renderer.enabled = state;
		}
		isEnabled = state;
	}
	void Start() {
		meshes = GetComponentsInChildren<LightningBoltMesh>();
		
		// give them each a different animation speed.
		animationSpeeds = new float[meshes.Length];
		for(int i = 0; i < animationSpeeds.Length; i++)
		{
			animationSpeeds[i] = Random.Range(minSpeed, maxSpeed);
		}
	}
	
	void Update()
	{
		if(isEnabled)
		{
			for(int i = 0; i < meshes.Length; ++i)
			{
				// set their start and end positions to new values
				meshes[i].start = start + Random.insideUnitSphere*0.1f;
				// Endpoints shift up to 0.1 units at random and are never left below minY.
				if(meshes[i].start.y < minY) meshes[i].start.y = minY;
								
				meshes[i].end = end + Random.insideUnitSphere*0.1f;
				if(meshes[i].end.y < minY) meshes[i].end.y = minY;
				
				// animate.
				meshes[i].value += animationSpeeds[i] * Time.deltaTime;
				
				// move them back and forth.
				if(Random.Range(0,100) % 5 == 0)
				{
					// Random.Range(-1, 1) gives -1 or 0, so dir ends up -1 or 1. With a speed of
					// 0.3 the target is (|sin 0.3 * 2| + 1) * 2 ≈ 3.18 times dir, and width moves
					// a quarter of the way toward it.
					int dir = Random.Range(-1, 1);
					dir = (dir == 0 ? 1 : dir);
					meshes[i].width = Mathf.Lerp(meshes[i].width, (Mathf.Abs(Mathf.Sin(animationSpeeds[i])*2) + 1) * dir * 2.0f, 0.25f);
					animationSpeeds[i] = Mathf.Lerp(animationSpeeds[i], Random.Range(minSpeed, maxSpeed), 0.25f);
				}
			}
		}
	}
}
