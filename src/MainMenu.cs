using UnityEngine;

/// <summary>
/// Main menu extras, on the same object as Saving: the free-coins button shows only while
/// AdColony has a rewarded video for MyV4VC.zoneId.
/// </summary>
public class MainMenu : MonoBehaviour
{
	public GameObject freeCoinsBtn;

	public void freeCoinCheck()
	{
		freeCoinsBtn.SetActive(AdColony.IsV4VCAvailable(MyV4VC.zoneId));
	}
}
