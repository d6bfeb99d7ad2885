/*
 * Loads the player settings from settings.xml in the persistent data folder on Awake. If loading
 * gives null, it writes a default file instead. The holder survives scene loads.
 */
using UnityEngine;
using System.IO;

[System.Serializable]
public class SaveData {
	public string PlayerName = "Player";
	public int MaterialIndex = 0;
	public float MusicVolume = 0.5f;
	public string StatsServerAddress = "127.0.0.1";
	public int StatsServerPort = 5000;
}

public class SettingsHolder : MonoBehaviour {

	public static SettingsHolder Instance {get; private set;}
	
	public SaveData saveData;
	
	void Awake() {
		DontDestroyOnLoad(this);
		Instance = this;
		
		string path = Path.Combine(Application.persistentDataPath, "settings.xml");
		saveData = Serializer<SaveData>.Deserialize(path);
		if(saveData == null) {
			saveData = new SaveData();
			Serializer<SaveData>.Serialize(saveData, path);
		}
	}
}
