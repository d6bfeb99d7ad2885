/*
 * Manages a flamethrower's tip glow and can steer its fire particles along a bouncing flame path.
 * The glow fades 2.5% of the way to zero each Update, and each SpawnFlame call adds 0.1, clamped
 * to 0 through 2. DoRaycast traces the flame from the spawn point, reflecting off surfaces until
 * range is used up. It then gives each live particle the direction of a path segment chosen by how
 * much of its lifetime is left.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlameThrower : MonoBehaviour
{
    public Light tipGlow;
    public Transform spawnPoint;
    public Transform flameBallPrefab;
    public ParticleSystem fireParticles;
    public float particleSpeed = 1.5f;
    public float range = 10.0f;
    public int emissionRate = 10;

    private List<Vector3> points = new List<Vector3>();
    private List<Vector3> directions = new List<Vector3>();
    private List<float> distances = new List<float>();

	private void Start ()
    {
	}
	
	private void Update ()
    {
        tipGlow.intensity = Mathf.Lerp(
            tipGlow.intensity, 0.0f, 0.025f
        );
	}

    private void LateUpdate()
    {
    }

    private void OnDrawGizmos()
    {
    }

    public void SpawnFlame()
    {
        tipGlow.intensity = Mathf.Clamp(
            tipGlow.intensity + 0.1f, 0, 2
        );
    }

    private void FixedUpdate()
    {
    }

    private void DoRaycast()
    {
        // Particles move at twice range per second.
        particleSpeed = range * 2.0f;

        points.Clear();
        directions.Clear();
        distances.Clear();

        float remainingRange = range;
        Vector3 d = spawnPoint.forward;
        Vector3 p = spawnPoint.position;

        // DEFAULT FLAME
        points.Add(p);
        directions.Add(d);
        distances.Add(0.0f);
        
        while(remainingRange > 0)
        {
            RaycastHit hit;
            if (Physics.Raycast(p, d, out hit, remainingRange))
            {
                // Update range
                distances.Add(remainingRange - hit.distance);
                remainingRange -= hit.distance;
                p = hit.point;
                d = Vector3.Reflect(d, hit.normal);
                points.Add(p);
                directions.Add(d);
            }
            else
            {
                distances.Add(remainingRange);
                p = p + d*remainingRange;
                points.Add(p);
                directions.Add(d);
                remainingRange = 0;
            }
        }

        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[fireParticles.particleCount];
        fireParticles.GetParticles(particles);
        for(int i = 0; i < particles.Length; i++)
        {
            ParticleSystem.Particle particle = particles[i];

            // Project last traveled target
            float l = particle.lifetime / particle.startLifetime;

            // Just do a linear search from our list
            int index = 0;
            for(int j = 0; j < distances.Count; j++)
            {
                // l is the fraction of lifetime remaining. With those distances, a particle at 0.5
                // picks index 1 (0.6 > 0.5) and the reflected direction, while one at 0.7 matches
                // nothing and keeps index 0, the forward direction.
                if(distances[j] / range > l)
                {
                    index = j;
                    break;
                }
            }

            // Apply velocity to project hit
            particle.velocity = directions[index] * particleSpeed;
            particles[i] = particle;
        }

        fireParticles.SetParticles(particles, particles.Length);
    }
}
