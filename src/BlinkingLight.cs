/*
 * Blinks the attached Light, keeping it on for onTime seconds and off for offTime, using one
 * countdown that Update runs down.
 */
using UnityEngine;

public class BlinkingLight : MonoBehaviour
{
    public float onTime = 0.5f;
    public float offTime = 0.5f;
    private float stateTimer = 0;

    // Use this for initialization
    void Start()
    {
		if (light.enabled) { 
			stateTimer = onTime;
		} else {
			stateTimer = offTime;
		}
    }

    // Update is called once per frame
    void Update()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0)
        {
            // The timer is set for the state the light is about to enter.
            if (light.enabled == false)
                stateTimer = onTime;
            else
                stateTimer = offTime;

			light.enabled = !(light.enabled);
        }
    }
}
