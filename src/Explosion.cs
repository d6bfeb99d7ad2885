/*
 * Stamps decalCount explosion marks at its position once on Start. It then fades its light each
 * frame by lerping lightFalloff of the way to zero, switching it off below 0.01.
 */
using UnityEngine;

public class Explosion : MonoBehaviour
{
    public float lightFalloff = 0.05f;
    public int decalCount = 32;
    public float decalRadius = 3.0f;

    private void Start ()
    {
        for(int i = 0; i < decalCount; i++)
            DecalManager.DoExplosionMark(transform.position, decalRadius);
	}
	
	// Update is called once per frame
	void Update ()
    {
        light.intensity = Mathf.Lerp(light.intensity, 0.0f, lightFalloff);
        if (light.intensity < 0.01f)
        {
            light.enabled = false;
        }
	}
}
