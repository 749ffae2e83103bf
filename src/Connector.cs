/*
 * Connects to Photon with a random player name, joins the default lobby automatically, then joins
 * or creates one shared room named test. Only after the room is joined does it switch on the
 * canvas and the GameManager, HUDFPS and ChatManager components on the same object.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using LitJson;
using UnityEngine;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Connector : MonoBehaviour
{
    public GameObject canvas;

	private void Start()
	{
        // Random.Range with ints excludes the upper bound, so names run from Player1 to Player999.
        PhotonNetwork.playerName = "Player" + Random.Range(1, 1000);
		PhotonNetwork.autoJoinLobby = true;
        // Clients only meet others that connect with the same Settings.VERSION, since it is part
        // of the game version string.
        PhotonNetwork.ConnectUsingSettings("pixel-gun-" + Settings.VERSION);
	}

    private void OnJoinedLobby()
    {
        string map = "test";
        Hashtable roomProps = new Hashtable
        {
            { "map", map }
        };
        print("join map: " + map);
        var roomOptions = new RoomOptions()
        {
            customRoomProperties = roomProps,
            isVisible = true,
            maxPlayers = 10,
        };
        PhotonNetwork.JoinOrCreateRoom("test", roomOptions, TypedLobby.Default);
    }

    private void OnJoinedRoom()
    {
        canvas.SetActive(true);
        transform.GetComponent<GameManager>().enabled = true;
        transform.GetComponent<HUDFPS>().enabled = true;
        transform.GetComponent<ChatManager>().enabled = true;
    }

    // Update is called once per frame
    private void Update ()
	{
		
	}
}
