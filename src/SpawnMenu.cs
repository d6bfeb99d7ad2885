/*
 * Creates or revives the owner's character during a game. The first call network-instantiates the
 * chosen skin and makes it the node's player; later calls reactivate the player only while it is
 * dead. Every accepted call hides all menus.
 */
using UnityEngine;

public class SpawnMenu : MonoBehaviour {

	public GameObject respawnMenu;
	
	public bool isVisible {
		get { return respawnMenu && respawnMenu.activeSelf; }
	}
	
	void Awake() {
		if(!respawnMenu) {
			respawnMenu = MenuHandler.Instance.SpawnMenu;
		}
	}
	
	public void Reclone() {
		GameNode node = GetComponent<GameNode>();
		if(!node.networkView.isMine || node.gameState != GameNode.GAMESTATE_GAME) {
			return;
		}
		
		bool firstTime = !node.currentPlayer;
		if(firstTime) {
			// A skin index past the end of the array falls back to 0.
			int index = node.playerSkinIndex < node.characterArray.Length ? node.playerSkinIndex : 0;
			Transform character = Network.Instantiate(CharacterManager.Instance.characters[index], Vector3.zero, Quaternion.identity, 0) as Transform;
			node.characterArray[index] = character.GetComponent<PlayerController>();
			node.SetPlayer(node.characterArray[index]);
		}
		
		if(firstTime || node.currentPlayer.isDead) {
			node.ActivatePlayer();
		}
		MenuHandler.Instance.HideAll();
	}
}
