using UnityEngine;

public class JukeBox : MonoBehaviour
{

    public AudioClip[] songs;
    private int lastSongIndex;
    // A singleton class!
    public static JukeBox Instance { get; private set; }

    // Use this for initialization
    void Awake()
    {
        // The latest instance becomes Instance and survives scene loads; an older one is removed.
        if (Instance)
            Destroy(Instance.gameObject);
        Instance = this;
        GameObject.DontDestroyOnLoad(this);

        // Ignores listener volume, so only the MusicVolume setting governs loudness.
        audio.ignoreListenerVolume = true;
    }
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (songs.Length == 0)
        {
            return;
        }

        // Volume is read every frame, so settings changes apply at once.
        audio.volume = SettingsHolder.Instance.saveData.MusicVolume;
        if (!audio.isPlaying)
        {
            Debug.Log("Randomizing new song..");
            int s = Random.Range(0, songs.Length);
            // Picks again until the track differs from the last one. With a single song it plays
            // that song, since the loop would never end.
            while (songs.Length > 1 && s == lastSongIndex)
            {
                s = Random.Range(0, songs.Length);
            }
            lastSongIndex = s;
            audio.clip = songs[s];
            Debug.Log("Playing song " + s);
            audio.Play();
        }
    }
}
