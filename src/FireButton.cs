using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The on-screen fire button (on "FireBtn"): isFiring is true while it is held, and the local
/// player's weapon fires each frame meanwhile (WeaponControl fires remote copies itself).
/// </summary>
public class FireButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public bool isFiring;

	public void OnPointerDown(PointerEventData eventData)
	{
		isFiring = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		isFiring = false;
	}

	void Update()
	{
		if (isFiring && GameManager.gameShell != null && GameManager.gameShell.localPlayer != null)
			GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().fire();
	}
}
