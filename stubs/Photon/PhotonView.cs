// Stand-in for the network client library: PhotonView, the network identity of an object.
// Views made by PhotonNetwork.Instantiate get the instantiating player as owner and ids actorNumber*1000+n.
// Views placed in a scene have no owner (they belong to the master client) and get their id when they wake:
// 1, 2, 3... in wake order, counting again from 1 once no scene view of the previous scene is left (after a level
// load). Two clients that build the same scene the same way so agree on the ids. A start may also set viewID itself.
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    public int viewID;
    public int ownerId;

    public PhotonPlayer owner => ownerId == 0 ? PhotonNetwork.masterClient : PhotonNetwork.FindPlayer(ownerId);

    public bool isMine => PhotonNetwork.offlineMode || (ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID);

    void Awake()
    {
        if (viewID == 0 && !PhotonNetwork.instantiating) viewID = PhotonNetwork.NextSceneViewId();
        PhotonNetwork.Register(this);
    }

    /// <summary>All: runs here at once and on the others; Others: only on the others.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
        => PhotonNetwork.RPC(this, methodName, target == PhotonTargets.All, 1, 0, parameters);

    /// <summary>Runs on that one player (here at once when it is the local player).</summary>
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == null) { Debug.LogError("RPC " + methodName + " has no target player."); return; }
        PhotonNetwork.RPC(this, methodName, targetPlayer.isLocal, targetPlayer.isLocal ? 0 : 3, targetPlayer.ID, parameters);
    }
}
