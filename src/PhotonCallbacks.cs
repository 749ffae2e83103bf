/*
 * Reacts to Photon network events for the local client. On disconnect it moves session XP into
 * saved XP and returns to the first scene. When a player joins, it sends the local player's
 * weapons and skin and, on the master client, the game state. When player properties change, it
 * refreshes team tags and lets the master check for a win. After a player leaves, every client
 * runs that win check. Join and leave notices go straight to the local NetworkPlayer.sendMessage,
 * so they show only on this client, passed through the same word filter.
 */
using UnityEngine;
using System.Collections;

public class PhotonCallbacks : MonoBehaviour {


	private void OnDisconnectedFromPhoton() {
		// tempXP is added to the saved "xp" value and saved, then zeroed so it is not added twice,
		// before level 0 is loaded.
		print("xp: " + GameManager.gameShell.tempXP);
		Saving.incrementValue("xp", GameManager.gameShell.tempXP);
		print("new xp: " + Saving.getValue("xp"));
		Saving.saveGame(false);
		GameManager.gameShell.tempXP = 0;
		Application.LoadLevel(0);
	}

	private void OnMasterClientSwitched (PhotonPlayer newMasterClient) {

		// Only the client that just became master broadcasts its game state, as an int, to
		// everyone.
		if (newMasterClient.name.Equals(PhotonNetwork.playerName)) {
			GameManager.instance.photonView.RPC("verifyGameState", PhotonTargets.All, (int)GameManager.getGameState());
		}
	}

	/// <summary>
	/// Does nothing while there is no game shell or local player.
	/// </summary>
	public static void sendMessage(string message) {
		if (GameManager.gameShell != null && GameManager.gameShell.localPlayer != null)
			GameManager.gameShell.localPlayer.GetComponent<NetworkPlayer>().sendMessage(message);
	}

	private void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) {
		// Acts when the string form of the second element contains "team". The player name is
		// taken as the text between the first two single quotes in the first element's string
		// form, so x'Sam'y gives Sam.
		if (playerAndUpdatedProps[1].ToString().Contains("team")) {
			string player = playerAndUpdatedProps[0].ToString();
			player = player.Split("'".ToCharArray())[1];

			Transform p = GameManager.getPlayerTransformByName(player);
			if (p != null)
				p.GetComponent<NetworkPlayer>().updateTeam();
		}


		//Check for Game End
		if (PhotonNetwork.isMasterClient) {
			if (GameManager.gameShell.hasWon() && GameManager.getGameState() == GameState.InProgress) {
				GameManager.gameShell.endGame();
			}
		}
	}

	private void OnPhotonPlayerConnected (PhotonPlayer newPlayer) {
		sendMessage(newPlayer.name + " connected.");

		if (GameManager.gameShell != null) {
			if (GameManager.gameShell.localPlayer != null) {
				print ("send new player");
				
				WeaponControl w = GameManager.gameShell.localPlayer.GetComponent<WeaponControl>();
				// Weapons go only to the newcomer, while the skin call goes to everyone.
				GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("setWeapons", newPlayer, w.weapons, w.skins, w.weaponIndex);
				
				// An infected player in infected mode shows the "Zombie" skin. Otherwise the
				// custom skin data is sent if enabled, else the saved "character" skin name.
				if (GameManager.gameMode.Equals("infected")) {
					if (((Infected)GameManager.gameShell).infected) {
						GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("setSkin", PhotonTargets.All, "Zombie");
					} else {
						if (GameManager.useCustomSkin) {
							GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("setCustomSkin", PhotonTargets.All, GameManager.customSkin.data);
						} else {
							GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("setSkin", PhotonTargets.All, Saving.getValue("character"));
						}
					}
				} else {
					if (GameManager.useCustomSkin) {
						GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("setCustomSkin", PhotonTargets.All, GameManager.customSkin.data);
					} else {
						GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("setSkin", PhotonTargets.All, Saving.getValue("character"));
					}
				}
			}
			// The master sends the state only to the newcomer. During pre-game with the infect
			// countdown running and more than 2 seconds left, the timer restarts for all at now
			// plus infectDelay: time 100 and delay 10 gives 110.
			if (PhotonNetwork.isMasterClient) {
				Debug.LogWarning("SENT GAME STATE");
				GameManager.instance.photonView.RPC("updateGameState", newPlayer, (int)GameManager.getGameState());
				if (GameManager.getGameState() == GameState.PreGame)
				if (GameManager.gameMode.ToLower().Equals("infected") && ((Infected)GameManager.gameShell).infectCountdown) {
					float time = ((Infected)GameManager.gameShell).infectTime - (float)(PhotonNetwork.time);
					if (time > 2) {
						GameManager.instance.photonView.RPC("setInfectTimer", PhotonTargets.All, (float)PhotonNetwork.time + ((Infected)GameManager.gameShell).infectDelay);
					}

				}
			}

		}
	}

	void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged){
		// setTime runs on every room property change, and again after a "start" value, which must
		// be a float, is copied into gameStart.
		GameManager.gameShell.setTime();

		object startObj;
		if (propertiesThatChanged.TryGetValue("start", out startObj)){
			GameManager.gameShell.gameStart = (float)(startObj);
			GameManager.gameShell.setTime();
		}
	}

	private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		// An event for the local player itself is ignored.
		if (otherPlayer == PhotonNetwork.player) 
			return;
		
		sendMessage(otherPlayer.name + " disconnected.");
		
		//Check for Game End
		if (GameManager.gameShell.hasWon() && GameManager.getGameState() == GameState.InProgress) {
			GameManager.gameShell.endGame();
		}
	}
}
