/*
 * A pickup that hides its first child when used and shows it again once respawnTime seconds have
 * passed. Every client hides it, but only the client whose passed PhotonView is its own applies
 * the ammo or health effect to its local player.
 */
using UnityEngine;


public class PickupBonus : MonoBehaviour
{
    public PickupType type;
    public float timer = 0f;
    public float respawnTime = 5f;
    public bool used;

    // Update is called once per frame
    void Update ()
	{
		if (used)
		{
			if (timer >= respawnTime)
			{
				used = false;
				transform.GetChild(0).gameObject.SetActive(true);
				timer = 0f;
			}
			else
			{
				timer += Time.deltaTime;
			}
		}
	}

    public void use(PhotonView photonView)
	{
		if (!used)
		{
			used = true;
            transform.GetChild(0).gameObject.SetActive(false);
			// A null view still marks the pickup used, so the pickup respawns everywhere on the
			// same timer.
			if (photonView != null && photonView.isMine)
			{
				if (type == PickupType.Ammo)
				{
					GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().equipmentAmmo = 1;
					GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reloadBothWeapons();
				}
				else
				{
					GameManager.gameShell.localPlayer.GetComponent<Health>().fullyHeal();
				}
			}
		}
        
	}

	public enum PickupType
	{
		Ammo,
		Health,
		
	}

}
