/*
 * Receives Photon RPCs on a networked object and hands each one to the game manager, the current
 * game shell, the event manager or an on-screen message, so remote calls drive local game state.
 */
using UnityEngine;

public class RPCExecuter : MonoBehaviour {
	
    [PunRPC]
    public void newFriend(string sender)
    {
        Util.showMessage(sender + " sent you a friend request.");
    }

    /// <summary>
    /// Casts the game shell to Infected, so this RPC and onInfection only work while that mode's
    /// shell is active; any other shell makes the cast throw.
    /// </summary>
    [PunRPC]
    public void setInfectTimer(float time){
        ((Infected)GameManager.gameShell).setInfectTimer(time);
    }

    [PunRPC]
    public void onInfection(string infectPlayer){
        ((Infected)GameManager.gameShell).onInfection(infectPlayer);
    }

    [PunRPC]
    public void callEvent(string key){
        EventManager.call(key);
    }

    [PunRPC]
    public void updateGameState(int state){
        Debug.LogError("RPC Updating game state to "+state+" by "+GetComponent<PhotonView>().owner.name);
        GameManager.instance.updateGameState(state);
    }

    [PunRPC]
    public void verifyGameState(int state){
        GameManager.instance.verifyGameState(state);
    }

    [PunRPC]
    public void wonCase(string player){
        GameManager.instance.wonCase(player);
    }

    [PunRPC]
    public void endGame(int winner){
        GameManager.instance.endGame(winner);
    }
}
