/*
 * Spawns the networked GameManager through Photon when the scene starts, adds PhotonCallbacks to
 * it, and enables the GameManager component.
 */
using UnityEngine;

public class GameSetup : MonoBehaviour
{
    void Start()
    {
        GameObject gObject = PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
        gObject.AddComponent<PhotonCallbacks>();
        gObject.GetComponent<GameManager>().enabled = true;
        Debug.Log("Created Game Manager instance");

    }
}
