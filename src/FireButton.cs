using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The on-screen fire button (on "FireBtn"): isFiring is true while it is held.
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
}
