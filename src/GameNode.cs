/*
 * Keeps one networked session object per connected peer under Unity's legacy networking, and
 * tracks each player's kills, deaths, name, skin and match state. The copy whose networkView is
 * owned locally becomes LocalInstance, and the server peer's node becomes Server. Each frame,
 * Update makes the local node follow the server node from lobby to game and postgame, runs the
 * spawn menu and the surveillance camera rotation, checks win conditions, and disconnects when no
 * server node is left. State changes, announcements, kills, level tiles and cleanup travel as RPCs
 * on each node's networkView, and OnSerializeNetworkView streams the per-player fields on every
 * sync. The shared static node array is rebuilt from objects tagged "GameNode" before most loops
 * over nodes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameNode : MonoBehaviour {

	public Transform HUDPrefab;
	
	
	/// <summary>
	/// Counts down after SetPlayer resets it to timeToShowSpawnMenu; once it reaches zero while the
	/// player is missing or dead, the spawn menu and surveillance cameras appear. It starts at
	/// zero, so before any SetPlayer they appear at once.
	/// </summary>
	private float spawnMenuTimer;
	public float timeToShowSpawnMenu = 2.0f;
	
	/// <summary>
	/// Cast to int by SendTeamScore and used as the index into teamScores, so it must map to 0 or
	/// 1.
	/// </summary>
	public Team currentTeam;
	
	public string playerName;	
	public int kills;
	public int deaths;
	
	
	public LevelMetadata levelData;

	public PlayerController[] characterArray;
	public PlayerController currentPlayer;
	
	public SpawnMenu spawnMenu;
	public HUDController HUD;
	

	public int playerSkinIndex = 0;
	
	/// <summary>
	/// Static, so every GameNode on this peer shares one array; UpdateNodes replaces it and
	/// GetLeader reorders it.
	/// </summary>
	private static GameNode[] nodes;
	
	/// <summary>
	/// Created only on the locally owned node in Awake, so on other copies it stays null and
	/// AnnounceMessageRPC ignores incoming messages there.
	/// </summary>
	private List<MessageEntry> messages;
	public int maxMessages = 20;
	
	// Surveillance cameras viewed after a certain time when
	// this node is dead		
	private Camera[] surveillanceCameras;
	/// <summary>
	/// Index into surveillanceCameras of the one camera left enabled.
	/// </summary>
	private int currentCamera;
	/// <summary>
	/// Accumulates frame time while cameras are shown; when it reaches cameraChangeTimeout, a
	/// random camera is chosen and the timer restarts at zero.
	/// </summary>
	private float cameraChangeTimer = 5.0f;
	public float cameraChangeTimeout;
	
	/// <summary>
	/// Assigned in Awake to the node this peer owns.
	/// </summary>
	public static GameNode LocalInstance {get; private set;}
	/// <summary>
	/// Set on the server peer in Awake and Start, on other peers through the buffered SetServerRPC,
	/// and on clients again by the server search in Start.
	/// </summary>
	public static GameNode Server {get; private set;}
	
	/// <summary>
	/// Recomputed every Update as kills minus deaths, e.g. 7 kills and 3 deaths give 4; it is
	/// compared against Server.matchScoreLimit and used to rank the leader.
	/// </summary>
	public int score {get; private set;}
	
	public bool isServer {get; set;}
	
	/// <summary>
	/// Holds one of the three GAMESTATE constants; it starts as lobby and changes through
	/// SetGameStateRPC or through received sync data.
	/// </summary>
	public int gameState;
	public const int GAMESTATE_LOBBY = 1;
	public const int GAMESTATE_GAME = 2;
	public const int GAMESTATE_POSTGAME = 3;
	
	// Game setting related fields
	public float matchTimeLimit = 300;
	/// <summary>
	/// The score limit is only checked when greater than zero, and the time limit above it is in
	/// seconds and is counted down only while greater than zero.
	/// </summary>
	public int matchScoreLimit = 100;
	private LevelBuilder levelBuilder;
	
	public MultiplayerGameMode currentGameMode;
	public string weaponSetName;
	
	/// <summary>
	/// Set true on entering postgame and false by ResetForNewGame; while a living player exists,
	/// cursor visibility follows it, and a true value keeps the spawn menu from being shown.
	/// </summary>
	public bool paused {get; set;}
	
	// Disconnecting dead or abandoned objects
	private float deadTime = 5.0f;
	/// <summary>
	/// Stamped by the owner on each sync write and copied by receivers on each read;
	/// UpdateDeadClientStatus compares it against deadTime.
	/// </summary>
	private float lastTimeAlive;
	
	/// <summary>
	/// Holds level data built up across UpdateLevelData, UpdateLevelTiles and LevelUpdateDone.
	/// </summary>
	private LevelIntermediaryData tempData;
	
	public int LevelWidth, LevelHeight;
	
	
	/// <summary>
	/// Two counters indexed by team number; each SendScoreRPC adds one on every peer's copy of the
	/// sending node.
	/// </summary>
	public int[] teamScores = new int[2];
	
	void Awake () {

		// Sized to the number of characters CharacterManager holds.
		characterArray = new PlayerController[CharacterManager.Instance.characters.Length];

		lastTimeAlive = Time.time + deadTime;
		

		
		// Marks the score list for a refresh now that a new node exists.
		ScoreList.updateNeeded = true;

		lastTimeAlive = Time.time;
		// Only the node this peer owns takes on local identity, the saved name and skin, and a
		// message list.
		if(networkView.isMine) {
			LocalInstance = this;
			playerName = SettingsHolder.Instance.saveData.PlayerName;
			playerSkinIndex = SettingsHolder.Instance.saveData.MaterialIndex;
			
			kills = 0;
			deaths = 0;
			
			
			messages = new List<MessageEntry>();
			
			
			spawnMenu = gameObject.GetComponent<SpawnMenu>();
			
			if(Network.peerType == NetworkPeerType.Server) {
				isServer = true;
				Server = this;

				// Buffered, so peers that connect later also run SetServerRPC and mark this node
				// as the server's.
				networkView.RPC("SetServerRPC", RPCMode.AllBuffered);

			}
		}
		
		levelData = GetComponent<LevelMetadata>();
		
		
		gameState = GAMESTATE_LOBBY;


		// Requires a scene object named "Level" that carries a LevelBuilder.
		levelBuilder = GameObject.Find("Level").GetComponent<LevelBuilder>();
	
	}
	
	[RPC]
	private void SetServerRPC()
	{
		// Runs on every peer's copy of the server's node.
		isServer = true;
		Server = this;
	}
	
	void Start()
	{
		// Only the owner sets up weapon tracking and bullet pools. On a client it then finds the
		// server node, copies its state and asks for the level to be resent.
		if(networkView.isMine) {
			// Init fire event data tracking
            WeaponDataTracking.OnSessionStart();

			WeaponManager.Instance.CreateBulletPools();

			if(Network.peerType == NetworkPeerType.Server) {
				isServer = true;
				Server = this;
			} else {
				AnnounceMessage(playerName + " joined the game");
				// Look for the server
				foreach(GameNode node in GetAllNodes()) {
					if(node.isServer) {
						Debug.Log("Found server. setting state to " + node.gameState);
						
						// Broadcasts the server's current state on this node, so a client that
						// joins mid-match switches straight into it.
						SetGameState(node.gameState);

						// Runs on every peer's copy of the server node and raises
						// hasServerSideModifications; the server's lobby branch in Update then
						// pushes the level.
						node.networkView.RPC("UpdateLevelDataToNewClient", RPCMode.All);
						
                        Server = node;
					}
				}
			}
			UpdateNodes();
		}
	}
	
	void Update () {
		// Runs on every non-server copy: once the server's node is gone, this peer leaves the
		// session and goes back to the multiplayer menu.
		if(!isServer && (!Server))
		{
			Disconnect();
			
			MenuHandler.Instance.HideAll();
			MenuHandler.Instance.Show(MenuHandler.Instance.multiplayerMenu);
			Screen.showCursor = true;
		}
		
		score = kills - deaths;
		
		if(networkView.isMine) {
			for(int i = messages.Count-1; i > -1; i--) {
				// Every entry is updated each frame; OnGUI draws only entries whose timer is still
				// above zero.
				messages[i].update();
			}
			
			if(!Server) {
				Disconnect();
				MenuHandler.Instance.HideAll();
				MenuHandler.Instance.Show(MenuHandler.Instance.multiplayerMenu);
				Screen.showCursor = true;
			} else {
				
				// Only the move into game is copied from the server here; other transitions reach
				// this node through SetGameStateRPC.
				if(gameState != Server.gameState) {
					if(Server.gameState == GAMESTATE_GAME) {
						
						SetGameState(GAMESTATE_GAME);
						
					}
				}
				
				// Clears leftover match objects when this node is already back in the lobby while
				// the server still reports postgame.
				if(Server.gameState == GAMESTATE_POSTGAME && gameState == GAMESTATE_LOBBY) {
					Debug.Log("In lobby, server in postgame");
					CleanUpForLobby();
				}
			}
		}
		
		
		switch(gameState)
		{
			case GAMESTATE_GAME:

				// Runs for every copy, but UpdateWinConditions does nothing unless this peer owns
				// the node.
				UpdateWinConditions();
				
				if(networkView.isMine) {
		             if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Alpha0)) {
						MenuHandler.Instance.HideAll();
						MenuHandler.Instance.Show(MenuHandler.Instance.pauseMenu);
					}
					
					if(Input.GetKey(KeyCode.Tab)) {
						if(!MenuHandler.Instance.inGameScoreList.gameObject.activeInHierarchy) {
							MenuHandler.Instance.inGameScoreList.gameObject.SetActive(true);
						}
						MenuHandler.Instance.inGameScoreList.isEnabled = true;
					} else {
						MenuHandler.Instance.inGameScoreList.isEnabled = false;
					}
					
					playerName = SettingsHolder.Instance.saveData.PlayerName;
	
					// Applies only while the player is missing, or dead while still connected; the
					// spawn menu is shown once spawnMenuTimer has run out.
					if(!currentPlayer || (currentPlayer.isDead && Network.peerType != NetworkPeerType.Disconnected)) {
						Screen.showCursor = true;
					
						spawnMenuTimer -= Time.deltaTime;
						
						if(spawnMenuTimer <= 0.0f) {
							if(!spawnMenu.isVisible && !paused) {
								MenuHandler.Instance.Show(MenuHandler.Instance.SpawnMenu);
							}
							
							// Cameras are gathered once per death. SetPlayer sets the array back
							// to null, so the next death gathers them again.
							if(surveillanceCameras == null) {
								GameObject[] cameras = GameObject.FindGameObjectsWithTag("SurveillanceCamera");
								
								surveillanceCameras = new Camera[cameras.Length];
								
								Debug.Log(cameras.Length + " surveillance cameras found");
								
								for(int i = 0; i < cameras.Length; i++) {
									surveillanceCameras[i] = cameras[i].camera;
									cameras[i].camera.enabled = false;
								}
								
								// Random.Range with int arguments excludes the upper bound, so 3
								// cameras give an index from 0 to 2; with no cameras the index is
								// 0 and nothing is enabled.
								currentCamera = Random.Range(0, surveillanceCameras.Length);
								if(surveillanceCameras.Length > 0)
									surveillanceCameras[currentCamera].camera.enabled = true;								
							}
							
							cameraChangeTimer += Time.deltaTime;
							// With an empty array the rotation never fires, which also keeps the
							// index in range.
							if(cameraChangeTimer >= cameraChangeTimeout && surveillanceCameras.Length > 0) {
								surveillanceCameras[currentCamera].camera.enabled = false;
								cameraChangeTimer = 0.0f;
								currentCamera = Random.Range(0, surveillanceCameras.Length);
								surveillanceCameras[currentCamera].camera.enabled = true;
							}
						}
					} else {
						Screen.showCursor = paused;
					}
				}
				
				break;
			case GAMESTATE_LOBBY:
				Screen.showCursor = true;

				// Only the server's own node pushes the level to clients, and only after
				// OnPlayerConnected or UpdateLevelDataToNewClient has raised the flag.
				if(Network.peerType == NetworkPeerType.Server && this == LocalInstance && networkView.isMine) {
					if(levelBuilder.hasServerSideModifications) {
						SendUpdatedLevelData();
						
						// Cleared after the send, so the level is pushed once for each raise of
						// the flag.
						levelBuilder.hasServerSideModifications = false;	// Clear out this flag..				
					}
				}
				
				break;
			case GAMESTATE_POSTGAME:
				if(networkView.isMine) {
	                Screen.showCursor = true;
					spawnMenuTimer -= Time.deltaTime;
							
					if(spawnMenuTimer <= 0.0f) {
						if(surveillanceCameras == null) {
							GameObject[] cameras = GameObject.FindGameObjectsWithTag("SurveillanceCamera");
							
							surveillanceCameras = new Camera[cameras.Length];

							Debug.Log(cameras.Length + " surveillance cameras found");
							
							for(int i = 0; i < cameras.Length; i++) {
								surveillanceCameras[i] = cameras[i].camera;
								cameras[i].camera.enabled = false;
							}
							
							currentCamera = Random.Range(0, surveillanceCameras.Length);

							if (surveillanceCameras.Length > 0 && surveillanceCameras[currentCamera] == null)
							{
								surveillanceCameras = null;
							}
							else if (surveillanceCameras.Length > 0)
							{
								surveillanceCameras[currentCamera].camera.enabled = true;
							}
						}
						
						cameraChangeTimer += Time.deltaTime;
						if(cameraChangeTimer >= cameraChangeTimeout && surveillanceCameras.Length > 0) {				
							surveillanceCameras[currentCamera].camera.enabled = false;
							cameraChangeTimer = 0.0f;

							currentCamera = Random.Range(0, surveillanceCameras.Length);
							surveillanceCameras[currentCamera].camera.enabled = true;
						}
					}
				}
				break;
		}
		
	}
	
	/// <summary>
	/// Removes every non-server node whose last synced timestamp is more than deadTime old, along
	/// with its player object and its buffered RPCs.
	/// </summary>
	void UpdateDeadClientStatus()
	{
		UpdateNodes();
		foreach(GameNode node in nodes) {
			if(!node.isServer) {
				if((Network.time > node.lastTimeAlive + deadTime)) {
					Network.Destroy(node.gameObject);
					if(node.currentPlayer) {
						Network.Destroy(node.currentPlayer.gameObject);
					}
					
					Network.RemoveRPCs(node.networkView.owner);
				}
			}
		}
	}
	
	void UpdateWinConditions()
	{
		if(networkView.isMine) {
			if(gameState == GAMESTATE_GAME) {
				if(Network.peerType == NetworkPeerType.Server) {
					// The server counts its own limit down. Because the countdown stops once the
					// value is no longer positive, TimeUpRPC fires on one frame only; e.g. 0.01 s
					// left minus a 0.016 s frame gives -0.006, and the broadcast is sent that
					// frame.
					if(matchTimeLimit > 0.0f) {
						matchTimeLimit -= Time.deltaTime;
						if(matchTimeLimit <= 0.0f) {
							UpdateNodes();
							foreach(GameNode node in nodes) {
								node.networkView.RPC("TimeUpRPC", RPCMode.All);								
							}
						}
					}
				} else {
					// Clients keep copies of the server's limits instead of running their own
					// clock.
					matchScoreLimit = Server.matchScoreLimit;
					matchTimeLimit = Server.matchTimeLimit;
				}
				if(Server.matchScoreLimit > 0) {
					if(score >= Server.matchScoreLimit) {
						// Sent every frame while the score is at or over the limit, until the
						// server leaves the game state; the gameState check in ScoreLimitMetRPC
						// ignores the repeats.
						Server.networkView.RPC("ScoreLimitMetRPC", RPCMode.All, LocalInstance.playerName);
					}
				}
			}
		}
	}
	
	[RPC]
	void TimeUpRPC()
	{
		// Acts only on the owning copy. Only the server moves the match to postgame, while the
		// other peers just refresh their score list.
		if(networkView.isMine) {
			if(gameState == GAMESTATE_GAME) {
				if(Network.peerType == NetworkPeerType.Server) {
					AnnounceMessage("Time up. Experiment is over.");
					SetServerState(GAMESTATE_POSTGAME);
				}
				
				ScoreList.updateNeeded = true;
			}
		}
	}
	
	[RPC]
	void ScoreLimitMetRPC(string name)
	{
		// Sent on the server node, so only the server peer, which owns it, ends the match.
		if(networkView.isMine) {
			if(gameState == GAMESTATE_GAME) {
				Debug.Log("Score limit met!");
				AnnounceMessage(name + " hit the score limit!");
				SetServerState(GAMESTATE_POSTGAME);
			}
		}
	}
	
	
	public void SetPlayer(PlayerController player) {
	
		// Owner only: it links the HUD and the player, turns off any shown surveillance cameras,
		// restarts the spawn-menu countdown and hands ownership to the player.
		if(networkView.isMine) {
			
			player.materialIndex = SettingsHolder.Instance.saveData.MaterialIndex;
			
			// Create a HUD Controller if needed
			if(!HUD) {
				// The HUD is created once from HUDPrefab and reused for later players.
				HUD = ((Transform)Instantiate(HUDPrefab)).GetComponent<HUDController>();
			}			
			HUD.currentPlayer = player;		
			
			currentPlayer = player;
			
			if(surveillanceCameras != null) {
				for(int i = 0; i < surveillanceCameras.Length; i++) {
					surveillanceCameras[i].enabled = false;
				}
				
				surveillanceCameras = null;
			}
			
			spawnMenuTimer = timeToShowSpawnMenu;
			
			currentPlayer.SetOwner(this);
		}
	}
	
	public void SetWeaponSetName(string name) {
		// Sent on every node with RPCMode.All, so each peer's copy of every node stores the name.
		foreach(GameNode node in GetAllNodes()) {
			node.networkView.RPC("SetWeaponSetNameRPC", RPCMode.All, name);
		}
	}
	
	[RPC]
	void SetWeaponSetNameRPC(string name) {
		weaponSetName = name;
	}
	
	void OnDrawGizmos() {
	}
	
	public void ActivatePlayer()
	{
		if(networkView.isMine) {
			// Requires currentPlayer to be set already; it re-links the existing player before
			// respawning it.
			SetPlayer(currentPlayer);
			
			currentPlayer.HandleRespawn();
		}
	}
	
	
	/// <summary>
	/// Runs on the victim's peer. It counts the death on LocalInstance, finds the killer node by
	/// its view ID, announces a kill or a suicide, fills in the respawn popup, and asks every node
	/// to refresh its score list.
	/// </summary>
	public void ReportDeath(NetworkViewID killer, NetworkViewID victim, int weaponTypeID) {
		GameObject[] gameNodes = GameObject.FindGameObjectsWithTag("GameNode");
		
		LocalInstance.deaths += 1;
		
		KillStreak.ResetStreak();
		
		Debug.Log("Reporting death to " + gameNodes.Length + " nodes");
		
		SpawnPopup popup = spawnMenu.respawnMenu.GetComponent<SpawnPopup>();
				
		for(int i = 0; i < gameNodes.Length; i++) {
			GameNode gameNode = gameNodes[i].GetComponent<GameNode>();
			if(gameNode.networkView.viewID == killer) {
				// When the killer and victim IDs match, the death counts as suicide and no kill is
				// awarded.
				if(killer != victim) {
					Debug.Log("GameNode::Reporting death");
					// Casting the ID to WeaponType prints the enum member's name in the message.
					AnnounceMessage(gameNode.playerName + " killed " + LocalInstance.playerName + " with " + (WeaponType)weaponTypeID);
					// Uses the victim's player position as the corpse position that KillStreak
					// records on the killer's peer.
					gameNode.AddKill(currentPlayer.transform.position, killer);
					
					popup.caption.text = "KILLED";
					popup.killerName.text = "Killed by " + gameNode.playerName;
				}
				else {
					AnnounceMessage(gameNode.playerName + " committed suicide with " + (WeaponType)weaponTypeID);
					
					popup.caption.text = "SUICIDE";
					popup.killerName.text = "IS AN OPTION, TOO..";
				}
			}
			
			gameNode.networkView.RPC("UpdateScoreListNeeded", RPCMode.All);
		}
	}
	
	[RPC]
	void UpdateScoreListNeeded() {
		if(networkView.isMine) {
			ScoreList.updateNeeded = true;
		}
	}
	
	public void AnnounceMessage(string msg) {
		
			Debug.Log("Network message: " + msg);
			
			GameObject[] gameNodes = GameObject.FindGameObjectsWithTag("GameNode");
			
			for(int i = 0; i < gameNodes.Length; i++) {
				// Each peer receives this on every node copy, but only the owned copy has a
				// message list, so each peer stores the message once.
				gameNodes[i].networkView.RPC("AnnounceMessageRPC", RPCMode.All, msg);
			}
	}
	
	[RPC]
	void AnnounceMessageRPC(string msg) {
		if(messages != null) {
			messages.Add(new MessageEntry(msg));
			
			// Keeps at most maxMessages entries; with the default of 20, adding a 21st removes the
			// oldest at index 0.
			if(messages.Count > maxMessages) {
				messages.RemoveAt(0);
			}
		}
	}
	
	public void SetGameModifiers(MultiplayerGameMode gameMode, int timeLimit, int fragLimit, string weaponSetName, int mapWidth, int mapHeight) {
		// Server only. The settings are stored locally and then sent buffered on every node, so
		// peers that join later receive them too.
		if(Network.peerType == NetworkPeerType.Server) {
			currentGameMode = gameMode;
			matchTimeLimit = timeLimit;
			matchScoreLimit = fragLimit;
			this.weaponSetName = weaponSetName;
		
			
			foreach(GameNode node in GetAllNodes()) {
				node.networkView.RPC("SetGameModifiersRPC", RPCMode.AllBuffered, (int)gameMode, timeLimit, fragLimit, weaponSetName, mapWidth, mapHeight);
			}
		}
	}
	
	// Used when connection server, sends server settings to client
	[RPC]
	void SetGameModifiersRPC(int gameMode, int timeLimit, int fragLimit, string weaponSetName, int mapWidth, int mapHeight) {
		currentGameMode = (MultiplayerGameMode)gameMode;
		matchTimeLimit = timeLimit;
		matchScoreLimit = fragLimit;
		this.weaponSetName = weaponSetName;
		// The map size is stored on the LevelMetadata, and CreateLevel later broadcasts it through
		// SetLevelDimensions.
		levelData.width = mapWidth;
		levelData.height = mapHeight;
	}
	
	void OnApplicationQuit() {
		// Runs on every node, but Disconnect only proceeds for LocalInstance.
		if(LocalInstance) {
			LocalInstance.Disconnect();
		}
	}
	
	public void Disconnect() {
		Debug.Log("Disconnecting..");
		// Only the local owned node tears down the session; calls on other copies only log.
		if(this == LocalInstance && networkView.isMine) {
            WeaponDataTracking.OnSessionEnd();
			KillStreak.ResetStreak();
			
			// Disconnect objects..
			if(!isServer) { // Client
				if(Server) {
					// RPCMode.Server, so only the server peer runs ClientDisconnected.
					Server.networkView.RPC("ClientDisconnected", RPCMode.Server, Network.player, playerName);
				}
			} else {	// Server
				foreach(GameNode node in GetAllNodes()) {
					if(this != node) {
						// Runs on every peer's copy of each other node; only client peers that own
						// one act on it.
						node.networkView.RPC("ServerDisconnectedRPC", RPCMode.All);
					}
				}
			}

			// Removes this peer's networked objects and buffered RPCs before destroying the local
			// scene objects.
			Network.Destroy(networkView.viewID);
			Network.RemoveRPCs(Network.player);
			Network.DestroyPlayerObjects(Network.player);				

			CleanUp();
			
			
			// Requires a scene object named "Pools"; its children are the bullet pools set up in
			// Start.
			GameObject pools = GameObject.Find("Pools");
			foreach(Transform pool in pools.transform) {
				Destroy(pool.gameObject);
			}

			foreach(GameNode node in GetAllNodes()) {
				Destroy(node.gameObject);
			}
		}
	}
	
	[RPC]
	void ServerDisconnectedRPC()
	{
		// Only client owners leave; the server's own copy ignores it.
		if(networkView.isMine && Network.peerType != NetworkPeerType.Server) {
			Debug.Log("RPC: Disconnecting..");
			Disconnect();
			
			MenuHandler.Instance.HideAll();
			MenuHandler.Instance.Show(MenuHandler.Instance.multiplayerMenu);
				
		}
	}
	
	[RPC]
	void ClientDisconnected(NetworkPlayer sender, string name) {
		// Only the server's owned copy relays the departure and announces it.
		if(isServer && networkView.isMine) {
			networkView.RPC("ClientDisconnectedRPC", RPCMode.All, sender, name);
			AnnounceMessage(name + " left the game");

		}
	}
	
	[RPC]
	void ClientDisconnectedRPC(NetworkPlayer sender, string name) {	
		if(isServer && networkView.isMine) {
		}
	}

	void OnConnectedToServer() {
	}
	
	void OnServerInitialized() {
		AnnounceMessage("Server up");
	}
	
	void OnPlayerConnected() {
		// Makes the next lobby frame on the server push the level to the new client.
		levelBuilder.hasServerSideModifications = true;
		// A new player connected. Reload score lists..
		UpdateNodes();
		foreach(GameNode node in nodes) {
			node.networkView.RPC("UpdateScoreListNeeded", RPCMode.All);
		}
	}
	
	void OnPlayerDisconnected(NetworkPlayer sender) {
		UpdateNodes();
	}
	
	// Deletes a bunch of objects on end
	public void CleanUp()
	{
		// Full teardown: on LocalInstance it destroys every CleanUpOnDisconnect object, then this
		// node's object, then the level contents and the combined mesh components on the
		// LevelBuilder. Unity defers Destroy until the end of the frame, so the steps after it
		// still run.
		Debug.Log("Cleaning up scene after game..");
		if(LocalInstance == this) {
			var cleanupObjects = FindObjectsOfType(typeof(CleanUpOnDisconnect));
			
			foreach(CleanUpOnDisconnect o in cleanupObjects) {
				Destroy(o.gameObject);
			}
		}
		Destroy(gameObject);
		
		levelBuilder.Clear();
		
		var comb = levelBuilder.GetComponent<CombineChildren>();
		if(comb) {
			Destroy(comb);
		}
		
		var filt = levelBuilder.GetComponent<MeshFilter>();
		if(filt) {
			Destroy(filt);
		}
		
		var rend = levelBuilder.GetComponent<MeshRenderer>();
		if(rend) {
			Destroy(rend);
		}
	}
	
	// round/game cleanup
	public void CleanUpForLobby()
	{
		// Like CleanUp, but it keeps GameNode objects, this node and the level tiles, and removes
		// only the combined mesh components.
		Debug.Log("Cleaning up scene after game..");
		if(LocalInstance == this) {
			var cleanupObjects = FindObjectsOfType(typeof(CleanUpOnDisconnect));
			
			foreach(CleanUpOnDisconnect o in cleanupObjects) {
				if(!o.GetComponent<GameNode>()) {
					Destroy(o.gameObject);
				}
			}
		}
		
		var comb = levelBuilder.GetComponent<CombineChildren>();
		if(comb) {
			Destroy(comb);
		}
			
		
		var filt = levelBuilder.GetComponent<MeshFilter>();
		if(filt) {
			Destroy(filt);
		}
		
		var rend = levelBuilder.GetComponent<MeshRenderer>();
		if(rend) {
			Destroy(rend);
		}
	}
	
	public void CleanUpForNewGame()
	{
		// Also keeps pooled objects that carry ObjectPoolItem, so the bullet pools survive into
		// the next match.
		Debug.Log("Cleaning up scene after game..");
		if(LocalInstance == this) {
			var cleanupObjects = FindObjectsOfType(typeof(CleanUpOnDisconnect));
			
			foreach(CleanUpOnDisconnect o in cleanupObjects) {
                
				if(!o.GetComponent<GameNode>() && !o.GetComponent<ObjectPoolItem>()) {
					Destroy(o.gameObject);
				}
			}
		}
		
		var comb = levelBuilder.GetComponent<CombineChildren>();
		if(comb) {
			Destroy(comb);
		}
			
		
		var filt = levelBuilder.GetComponent<MeshFilter>();
		if(filt) {
			Destroy(filt);
		}
		
		var rend = levelBuilder.GetComponent<MeshRenderer>();
		if(rend) {
			Destroy(rend);
		}
	}
	
	public void CleanSceneObjects()
	{
		// Sent on every node; each peer acts only on its owned copy.
		foreach(GameNode node in GetAllNodes()) {
			node.networkView.RPC("CleanUpGameObjects", RPCMode.All);
		}
	}
	
	[RPC]
	public void CleanUpGameObjects()
	{
		if(networkView.isMine) {
			
			Debug.Log("Cleaning up scene for lobby");
			if(LocalInstance == this) {
				var cleanupObjects = FindObjectsOfType(typeof(CleanUpOnDisconnect));
				
				foreach(CleanUpOnDisconnect o in cleanupObjects) {
					if(!o.GetComponent<GameNode>()) {
						Destroy(o.gameObject);
					}
				}
			}
			
			levelBuilder.Clear();
			
			
			var comb = levelBuilder.GetComponent<CombineChildren>();
			if(comb) {
				Destroy(comb);
			}
			
			
			var filt = levelBuilder.GetComponent<MeshFilter>();
			if(filt) {
				Destroy(filt);
			}
			
			var rend = levelBuilder.GetComponent<MeshRenderer>();
			if(rend) {
				Destroy(rend);
			}
		}
	}
	
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		
		// The read branch must consume the fields in exactly the write order: kills, deaths, name
		// length, name chars, server flag, state, time limit, score limit, timestamp, skin, then
		// level metadata.
		if(stream.isWriting) {

			// The owner stamps its own time at each send, and receivers adopt it as this node's
			// last sign of life.
			lastTimeAlive = Time.time;
			
			int kills = this.kills;
			int deaths = this.deaths;
			string name = playerName;
			int nameLength = playerName.Length;
			bool isServer = this.isServer;
			int gameState = this.gameState;
			float time = lastTimeAlive;
			
			float timeLimit = matchTimeLimit;
			int scoreLimit = matchScoreLimit;
			
			stream.Serialize(ref kills);
			stream.Serialize(ref deaths);
			stream.Serialize(ref nameLength);
			
			// The name is sent as a length followed by one char each, e.g. "abc" becomes 3, 'a',
			// 'b', 'c'.
			for(int i = 0; i < nameLength; i++) {
				char character = name[i];
				stream.Serialize(ref character);
			}

			stream.Serialize(ref isServer);
			
			stream.Serialize(ref gameState);
		
			stream.Serialize(ref timeLimit);
			stream.Serialize(ref scoreLimit);
			stream.Serialize(ref time);
			
			int skinIndex = playerSkinIndex;
			stream.Serialize(ref skinIndex);
			
			levelData.Serialize(stream, ref info);
		} else {
			int receivedKills = 0;
			int receivedDeaths = 0;
			int nameLength = 0;
			bool receivedServerStatus = false;
			int receivedGameState = 0;
			
			float receivedTimeLimit = 0;
			int receivedScoreLimit = 0;
			
			int receivedSkinIndex = 0;
			
			float time = 0;

			stream.Serialize(ref receivedKills);
			stream.Serialize(ref receivedDeaths);
			stream.Serialize(ref nameLength);
			
			var nameCharacters = new char[nameLength];
			
			for(int i = 0; i < nameLength; i++) {
				char character = '0';
				stream.Serialize(ref character);
				nameCharacters[i] = character;
			}
			
			stream.Serialize(ref receivedServerStatus);
			stream.Serialize(ref receivedGameState);
			
			
			stream.Serialize(ref receivedTimeLimit);
			stream.Serialize(ref receivedScoreLimit);
			
			stream.Serialize(ref time);
			
			kills = receivedKills;
			deaths = receivedDeaths;
			playerName = new string(nameCharacters);
			isServer = receivedServerStatus;
			gameState = receivedGameState;
			matchTimeLimit = receivedTimeLimit;
			matchScoreLimit = receivedScoreLimit;
			
			lastTimeAlive = time;
			
			// Read after the timestamp to match the write order, where the skin follows the time.
			stream.Serialize(ref receivedSkinIndex);
			
			playerSkinIndex = receivedSkinIndex;
			
			levelData.Serialize(stream, ref info);			
		}
	}
	
	public GameNode[] GetAllNodes()
	{
		// UpdateNodes always assigns a new array, so the result reflects the tagged objects
		// present right now.
		UpdateNodes();
		if(nodes != null) {
			return nodes;
		}
		
		return null;
	}
	
	private void UpdateNodes() {
		GameObject[] nodeObjects = GameObject.FindGameObjectsWithTag("GameNode");
		
		// Each entry comes from GetComponent, so a tagged object without a GameNode leaves a null
		// slot.
		nodes = new GameNode[nodeObjects.Length];
		
		for(int i = 0; i < nodes.Length; i++) {
			
			nodes[i] = nodeObjects[i].GetComponent<GameNode>();
		}
	}
	
	// Sends level data
	public void SendUpdatedLevelData()
	{
		// Server only. For each remote node not in postgame, it sends the size, then one RPC per
		// tile, then a completion call; e.g. a 16 by 16 map takes 256 tile RPCs for each node.
		if(Network.peerType == NetworkPeerType.Server) {
			// Send level data..
			GameNode[] nodes = GetAllNodes();
			for(int j = 0; j < nodes.Length; j++) {
				if(nodes[j] != LocalInstance) {
					if(nodes[j].gameState != GAMESTATE_POSTGAME) {
						LevelIntermediaryData data = levelBuilder.data;			
						// Sent with RPCMode.All, so every peer's copy of that node runs the
						// handlers; they act only on client peers that are not in postgame.
						nodes[j].networkView.RPC("UpdateLevelData", RPCMode.All, data.width, data.height);
						
						for(int i = 0; i < data.width * data.height; i++) {
							nodes[j].networkView.RPC("UpdateLevelTiles", RPCMode.All, i, data.tiles[i], data.tileRotations[i]);
						}
						nodes[j].networkView.RPC("LevelUpdateDone", RPCMode.All);
					}
				}
			}
		}
	}
	
	[RPC]
	void UpdateLevelDataToNewClient()
	{
		// Runs on every copy; on the server, the lobby branch of Update then resends the level.
		levelBuilder.hasServerSideModifications = true;
	}
	
	[RPC]
	void UpdateLevelData(int width, int height) {
		// Starts a fresh tile buffer of width times height on clients; UpdateLevelTiles and
		// LevelUpdateDone depend on this call coming first.
		if(Network.peerType == NetworkPeerType.Client) {
			if(gameState != GAMESTATE_POSTGAME) {
				tempData = levelBuilder.data;
				tempData.width = width;
				tempData.height = height;
				
				int totalArraySize = width*height;
				
				tempData.tileRotations = new int[totalArraySize];
				tempData.tiles = new int[totalArraySize];
			}
		}
	}
	
	[RPC]
	void UpdateLevelTiles(int index, int id, int rot) {
		// The index must lie in the range set by the preceding UpdateLevelData, from 0 up to width
		// times height minus one.
		if(Network.peerType == NetworkPeerType.Client) {
			if(gameState != GAMESTATE_POSTGAME) {
				tempData.tiles[index] = id;
				tempData.tileRotations[index] = rot;
			}
		}
	}
	
	[RPC]
	void LevelUpdateDone()
	{
		if(Network.peerType == NetworkPeerType.Client) {
			if(gameState != GAMESTATE_POSTGAME) {
				// Swaps in the received data and rebuilds the level only after every tile has
				// arrived.
				levelBuilder.data = tempData;
				
				levelBuilder.Rebuild();
			}
		}
	}
	
	void OnGUI() {
		// Draws the live messages of the local node as stacked labels 20 pixels apart from y = 10,
		// so the third visible message sits at y = 50.
		if(LocalInstance == this && gameState == GAMESTATE_GAME) {
			
			int acc = 0;
			
			for(int i = 0; i < messages.Count; i++) {
				if(messages[i].timer > 0) {
					GUI.Label(new Rect(10, 10 + (acc * 20), 400, 20), messages[i].message);
					acc++;
				}
			}
		}
	}
	
	public void AddKill(Vector3 corpsePosition, NetworkViewID owner) {
		// Runs on the killer's node; AddKillRPC reaches every copy, but only the killer's own peer
		// counts the kill.
		networkView.RPC("AddKillRPC", RPCMode.All, corpsePosition, owner);
		if(currentGameMode == MultiplayerGameMode.TeamDeathmatch) {
			// In team deathmatch, each kill also adds a point for this node's team on every peer.
			SendTeamScore();
		}
	}
	
	[RPC]
	void AddKillRPC(Vector3 corpsePosition, NetworkViewID owner) {
		// The view ID and LocalInstance checks together limit the kill to the killer's own peer.
		if(networkView.viewID == owner && this == LocalInstance) {
			
			
			KillStreak.RegisterKill(corpsePosition);
			
			kills += 1;
			// Asks the server to rerank players now that a score changed.
			Server.networkView.RPC("NotifyLeadChanges", RPCMode.All);
		}
	}
	
	/*
	 * Server functions below
	 */

	public void AddScore() {
		SendTeamScore();
	}
	
	
	private void SendTeamScore() {
		networkView.RPC("SendScoreRPC", RPCMode.All, (int)currentTeam);
	}
	
	[RPC]
	void SendScoreRPC(int team) {
		// team is the int value of currentTeam and must be 0 or 1 to index the two-slot array.
		teamScores[team] += 1;
	}
	
	
	public void SetServerState(int state)
	{
			// Server only. It sets its own state, then sends SetGameState to every other node
			// object, which broadcasts SetGameStateRPC on that node's view.
			if(Network.peerType == NetworkPeerType.Server) {
				SetGameState(state);
				
				GameObject[] nodes = GameObject.FindGameObjectsWithTag("GameNode");
				for(int i = 0; i < nodes.Length; i++) {
					if(nodes[i] != gameObject)
						nodes[i].SendMessage("SetGameState", gameState);
				}
				
			}
	}

	public void SetGameState(int state)
	{
		// RPCMode.All, so every peer's copy of this node updates gameState, while the UI reactions
		// in SetGameStateRPC run only on the owner.
		networkView.RPC("SetGameStateRPC", RPCMode.All, state);
	}
	
	[RPC]
	void SetGameStateRPC(int state)
	{
		gameState = state;
		
		// Only the owner resets its streak and switches menus, level visibility and cleanup to fit
		// the new state.
		if(networkView.isMine) {
			KillStreak.ResetStreak();
			switch(state) {
			case GAMESTATE_GAME:
				
				GameObject.Find("Level").SendMessage("Hide");
				GameObject.Find("Menu").SendMessage("HideAll");
				
				MatchAnnouncer.OnMatchStarting();
				
				break;
			case GAMESTATE_POSTGAME:
				Debug.Log("Showing post game screen..");
				
				MenuHandler.Instance.HideAll();
				MenuHandler.Instance.Show(MenuHandler.Instance.postGameScreen);
				
				paused = true;
				
				Screen.showCursor = true;
				
				if(isServer) {
					// Only the server's node asks the level builder to run its post-game cleanup.
					levelBuilder.SendMessage("PostGameCleanup");
				}
				
				break;
			case GAMESTATE_LOBBY:
				
				CleanUpGameObjects();
				
				levelBuilder.isActive = true;
				
				MenuHandler.Instance.HideAll();
				MenuHandler.Instance.Show(MenuHandler.Instance.multiplayerLobby);
				
				break;
			}
		}
	}
	
	[RPC]
	void ResetForNewGame()
	{
		// The owner clears leftover match objects but keeps the pools, and resets the respawn
		// popup; every copy then zeroes its counters, drops its cameras and unpauses.
		if(networkView.isMine) {
			CleanUpForNewGame();
			
			SpawnPopup popup = spawnMenu.respawnMenu.GetComponent<SpawnPopup>();
				
			popup.caption.text = "WELCOME";
			popup.killerName.text = "HIT RECLONE TO START";
		}
		
		surveillanceCameras = null;
		kills = 0;
		deaths = 0;
		
		paused = false;
	}
	
	[RPC]
	void SetLevelDimensions(int w, int h) {
		LevelWidth = w;
		LevelHeight = h;
	}
	
	public void CreateLevel() {
	
		// Only the server is allowed to do this..
		if(networkView.isMine && Network.peerType == NetworkPeerType.Server) {
			
			foreach(GameNode node in GetAllNodes()) {
				node.networkView.RPC("ResetForNewGame", RPCMode.All);
			}
			
			
			LevelController levelController = GameObject.Find("Level").GetComponent<LevelController>();
			levelController.CreateLevel();
			

			SetServerState(GAMESTATE_GAME);
			
			
			AnnounceMessage("Starting experiment..");
		
			if(matchScoreLimit > 0) {
				AnnounceMessage("Score limit is " + matchScoreLimit);
			}
			if(matchTimeLimit > 0.0f) {
				// The limit is shown in whole minutes, e.g. 300 s shows "5" and 90 s rounds 1.5 to
				// "2".
				AnnounceMessage("Experiment time limit is " + (matchTimeLimit/60.0f).ToString("0") + " minutes.");	
			}
			
			AnnounceMessage("Have a good learning session.");
			
			
			// Buffered, so clients that join later still learn the level size.
			networkView.RPC("SetLevelDimensions", RPCMode.AllBuffered, levelData.width, levelData.height);
		}
	}
	
	public List<MessageEntry> Messages {
		get {
			return messages;
		}
	}
	
	/// <summary>
	/// Only used on the server peer to detect when the lead passes to another node.
	/// </summary>
	GameNode previousLeader;
	
	
	private GameNode GetLeader()
	{
		// Sorts the shared node array by score from high to low and stores the result, e.g. scores
		// 2, 5 and -1 become 5, 2, -1; LINQ ordering is stable, so tied nodes keep their earlier
		// order. The array must not be empty.
		var tempNodes = from node in nodes
			orderby node.score descending
				select node;
		
		nodes = tempNodes.ToArray();
		
		return nodes[0];
	}
	
	[RPC]
	void NotifyLeadChanges()
	{
		// Sent on the server node with RPCMode.All, but only the server peer ranks players and
		// announces lead changes.
		if(Network.peerType == NetworkPeerType.Server) {
			
			// Best Player
			GameNode leader = GetLeader();
			// Fires on the first ranking and whenever a different node comes first; the old leader
			// is told it lost the lead.
			if(null == previousLeader || leader != previousLeader) {
			
				leader.networkView.RPC("TakenTheLeadRPC", RPCMode.All);
				
				if(previousLeader != null) {
					previousLeader.networkView.RPC("LostTheLeadRPC", RPCMode.All);
				}
				
				previousLeader = leader;
			}
		}
	}
	
	[RPC]
	void LostTheLeadRPC()
	{
		// Only the owning peer hears that it lost the lead.
		if(networkView.isMine) {
			MatchAnnouncer.OnLostTheLead();
		}
	}
	
	[RPC]
	void TakenTheLeadRPC()
	{
		// Only the owning peer hears that it took the lead.
		if(networkView.isMine) {
			MatchAnnouncer.OnTakenTheLead();
		}
	}
}
