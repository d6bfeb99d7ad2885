/*
 * Casts a ray forward from this object up to maxRange every frame and draws the laser to the hit
 * point or to full range. On a hit it also shows a pointer effect at the hit point. The colours
 * ease toward the target colours while a PlayerController is hit and toward the idle colours
 * otherwise. On a miss the pointer is hidden and the colours stay at their last value.
 */
using UnityEngine;

public class LaserPointer : MonoBehaviour
{
    public Transform laserRayTransform;
    public float maxRange;
    public Transform pointerEffect;
    public LineRenderer lineRenderer;
    public Color idleStartColor;
    public Color targetStartColor;
    public Color idleEndColor;
    public Color targetEndColor;

    Color currentStartColor;
    Color currentEndColor;

    void Start()
    {
        // Starting from the idle colours means the first easing step begins from idle.
        currentStartColor = idleStartColor;
        currentEndColor = idleEndColor;
    }

    void Update()
    {
        RaycastHit info;
        if (Physics.Raycast(transform.position, transform.forward, out info, maxRange))
        {
            // Only the hit collider's own GameObject is checked; a PlayerController on a parent
            // does not count as a target.
            bool targeted = info.collider.gameObject.GetComponent<PlayerController>();

            // Each frame moves a quarter of the remaining gap, so after 4 frames about 68% of the
            // change is done (1 - 0.75^4).
            currentStartColor = Color.Lerp(currentStartColor, targeted ? targetStartColor : idleStartColor, 0.25f);
            currentEndColor = Color.Lerp(currentEndColor, targeted ? targetEndColor : idleEndColor, 0.25f);

            if (laserRayTransform)
            {
                Vector3 scale = laserRayTransform.localScale;
                // The ray's z scale equals the hit distance; for example, a hit 3.2 units away
                // gives a scale of 3.2.
                scale.z = info.distance;
                laserRayTransform.localScale = scale;
            }

            if (pointerEffect)
            {
                pointerEffect.gameObject.SetActive(true);
                pointerEffect.transform.position = info.point;
            }

            if (lineRenderer)
            {
                lineRenderer.SetPosition(0, transform.position);
                lineRenderer.SetPosition(1, info.point);
                lineRenderer.SetColors(currentStartColor, currentEndColor);
            }
        }
        else
        {
            if (laserRayTransform)
            {
                Vector3 scale = laserRayTransform.localScale;
                scale.z = maxRange;
                laserRayTransform.localScale = scale;
            }
            if (pointerEffect)
            {
                pointerEffect.gameObject.SetActive(false);
            }

            if (lineRenderer)
            {
                lineRenderer.SetPosition(0, transform.position);
                lineRenderer.SetPosition(1, transform.position + transform.forward * maxRange);
            }
        }
        // This runs on both branches, so on a miss the line keeps the colours it last eased to.
        if (lineRenderer)
        {
            lineRenderer.SetColors(currentStartColor, currentEndColor);
        }

        if (pointerEffect)
        {
            // The pointer light follows the start colour, even while the pointer is hidden.
            pointerEffect.light.color = currentStartColor;
        }
    }
}
