/*
 * Switches the menu panels and turns menu actions into network calls. Once hosting or joining
 * connects, a game node is network-instantiated and the lobby panel is shown. Starting a match and
 * going back to the lobby act only on the server, through the local game node. Starting a match
 * sends the lobby settings along with the level size.
 */
using UnityEngine;

public class MenuHandler : MonoBehaviour {

	/// <summary>
	/// Set by Awake, so the MenuHandler that woke last wins.
	/// </summary>
	public static MenuHandler Instance {get; private set;}
	
	public GameObject multiplayerMenu;
	public GameObject multiplayerLobby;
	public GameObject SpawnMenu;
	public GameObject pauseMenu;
	public GameObject postGameScreen;
	
	public ScoreList inGameScoreList;
	
	public Transform gameNodePrefab;
	
	// Lobby settings
	public MultiplayerGameMode gameMode = MultiplayerGameMode.Deathmatch;
	public int timeLimit = 300;
	public int scoreLimit = 10;
	public string weaponSetName = "Default";
	
	void Awake() {
		Instance = this;
	}
	
	void Start() {
		HideAll();
		Show(multiplayerMenu);
	}
	
	void Update() {
		// A node that left still shows the spawn menu in its last frame: without a node only the multiplayer menu
		if(!GameNode.LocalInstance && SpawnMenu && SpawnMenu.activeSelf) {
			HideAll();
			Show(multiplayerMenu);
		}
	}
	
	/// <summary>
	/// HideAll and the OnGUI labels both walk this list, so a new panel has to be added here.
	/// </summary>
	GameObject[] Menus() {
		return new GameObject[] {multiplayerMenu, multiplayerLobby, SpawnMenu, pauseMenu, postGameScreen};
	}
	
	public void HideAll() {
		foreach(GameObject menu in Menus()) {
			if(menu) {
				menu.SetActive(false);
			}
		}
	}
	
	public void Show(GameObject menu) {
		if(menu) {
			menu.SetActive(true);
		}
	}
	
	public void HostGame(string port) {
		// Allows up to 32 connections, without NAT. A port that is not a number makes int.Parse
		// throw.
		Network.InitializeServer(32, int.Parse(port), false);
	}
	
	public void JoinGame(string address) {
		// Splits at the last colon, so localhost:25000 gives host localhost and port 25000. With
		// no colon, Substring throws.
		int colon = address.LastIndexOf(':');
		Network.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
	}
	
	/// <summary>
	/// The server and each client create their own game node once connected.
	/// </summary>
	void OnServerInitialized() {
		CreateGameNode();
	}
	
	void OnConnectedToServer() {
		CreateGameNode();
	}
	
	void CreateGameNode() {
		Network.Instantiate(gameNodePrefab, Vector3.zero, Quaternion.identity, 0);
		HideAll();
		Show(multiplayerLobby);
	}
	
	public void StartMatch() {
		if(Network.peerType != NetworkPeerType.Server || !GameNode.LocalInstance || GameNode.LocalInstance.gameState != GameNode.GAMESTATE_LOBBY) {
			return;
		}
		// The level size is read from the scene object named Level.
		LevelIntermediaryData level = GameObject.Find("Level").GetComponent<LevelBuilder>().data;
		
		WeaponManager.Instance.SetWeaponLimiters(WeaponSet.Load(weaponSetName));
		GameNode.LocalInstance.SetGameModifiers(gameMode, timeLimit, scoreLimit, weaponSetName, level.width, level.height);
		GameNode.LocalInstance.CreateLevel();
	}
	
	public void Reclone() {
		if(GameNode.LocalInstance) {
			GameNode.LocalInstance.spawnMenu.Reclone();
		}
	}
	
	public void BackToLobby() {
		if(Network.peerType != NetworkPeerType.Server || !GameNode.LocalInstance) {
			return;
		}
		GameNode.LocalInstance.SetServerState(GameNode.GAMESTATE_LOBBY);
		// The lobby clears every peer's level: send the level data again
		GameObject.Find("Level").GetComponent<LevelBuilder>().hasServerSideModifications = true;
	}
	
	public void Leave() {
		if(GameNode.LocalInstance) {
			GameNode.LocalInstance.Disconnect();
		}
		// The node disconnects first, while the connection is still open.
		Network.Disconnect();
		HideAll();
		Show(multiplayerMenu);
	}
	
	void OnGUI() {
		foreach(GameObject menu in Menus()) {
			if(menu && menu.activeSelf) {
				// Debug label naming each active panel; all labels are drawn in the same top-right
				// rect.
				GUI.Label(new Rect(Screen.width - 310, 10, 300, 20), "[" + menu.name + "]");
			}
		}
	}
}
