// Stand-in for the Unity engine: AudioClip and AudioSource. Audio is a device: a clip has a name and a
// length, and a source plays for that long in game time.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, float length)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.length = length;
			return c;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool ignoreListenerVolume;

		[System.NonSerialized] bool playing;
		[System.NonSerialized] float playEnd, oneShotEnd;
		[System.NonSerialized] public AudioClip lastPlayedOneShot;

		float Length(AudioClip c) { return c.length / (pitch > 0f ? pitch : 1f); }

		public bool isPlaying
		{
			get { return playing && (loop || Time.time < playEnd) || Time.time < oneShotEnd; }
		}

		public void Play()
		{
			if (clip == null)
				return;
			playing = true;
			playEnd = Time.time + Length(clip);
		}

		public void Stop() { playing = false; oneShotEnd = 0f; }

		public void PlayOneShot(AudioClip c)
		{
			if (c == null)
				return;
			lastPlayedOneShot = c;
			oneShotEnd = Mathf.Max(oneShotEnd, Time.time + Length(c));
		}
	}
}
