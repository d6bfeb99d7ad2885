// Stand-in for the Unity engine: ParticleSystem. Particles are emitted by Emit only and age with game time
// (worked out when they are read).
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public float lifetime, startLifetime, size;
			public Color color;
		}

		public float duration = 5f;
		public bool loop = true;
		public float startLifetime = 5f;
		public float startSize = 1f;

		[System.NonSerialized] bool playing;
		[System.NonSerialized] float playStart, lastAged;
		[System.NonSerialized] List<Particle> live = new List<Particle>();

		public bool isPlaying { get { return playing && (loop || Time.time < playStart + duration); } }

		public void Play()
		{
			if (!isPlaying)
				playStart = Time.time;
			playing = true;
		}

		public void Stop() { playing = false; }

		public void Emit(int count)
		{
			Age();
			// Particles start at the object's position with zero velocity and white colour;
			// Unity's Emit applies the shape module, start speed and start colour.
			for (int i = 0; i < count; i++)
				live.Add(new Particle { position = transform.position, lifetime = startLifetime, startLifetime = startLifetime, size = startSize, color = Color.white });
		}

		public int particleCount { get { Age(); return live.Count; } }

		public int GetParticles(Particle[] particles)
		{
			Age();
			int n = Mathf.Min(particles.Length, live.Count);
			live.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			Age();
			live.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
				if (particles[i].lifetime > 0f)
					live.Add(particles[i]);
		}

		void Age()
		{
			if (live == null)
				live = new List<Particle>();
			float dt = Time.time - lastAged;
			lastAged = Time.time;
			if (dt <= 0f)
				return;
			for (int i = live.Count - 1; i >= 0; i--)
			{
				Particle p = live[i];
				p.lifetime -= dt;
				p.position += p.velocity * dt;
				if (p.lifetime <= 0f)
					live.RemoveAt(i);
				else
					live[i] = p;
			}
		}
	}
}
