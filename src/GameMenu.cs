using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match scene's add-friend window (addFriendWindow: child 0 a Text naming the player, child 1
/// the confirm Button, child 2 the cancel Button). Confirming sends the friend request.
/// </summary>
public class GameMenu : MonoBehaviour
{
	public GameObject addFriendWindow;
	private int friendId;

	public void openAddFriend(string name, int uid)
	{
		friendId = uid;
		addFriendWindow.SetActive(true);
		Transform window = addFriendWindow.transform;
		window.GetChild(0).GetComponent<Text>().text = "Add " + name + " as a friend?";
		// Wired here rather than in Start, since GameShell.Start clears every button listener.
		window.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
		window.GetChild(1).GetComponent<Button>().onClick.AddListener(confirmAddFriend);
		window.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
		window.GetChild(2).GetComponent<Button>().onClick.AddListener(closeAddFriend);
	}

	public void confirmAddFriend()
	{
		addFriendWindow.SetActive(false);
		SocialControl.instance.addFriend(friendId);
	}

	public void closeAddFriend()
	{
		addFriendWindow.SetActive(false);
	}
}
