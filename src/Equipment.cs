using UnityEngine;

/// <summary>
/// A thrown grenade (on each grenade prefab, loaded by its type name such as "FragGrenade").
/// Every client runs its own copy: after fuse seconds it explodes, and each client hurts only the
/// Health objects it owns within radius (less with distance), or, for a flashbang, flashes its
/// own player. Teammates of the owner are spared in team modes; the owner is not.
/// </summary>
public class Equipment : MonoBehaviour
{
	public string owner;
	public float timer;
	public float fuse = 3f;
	public float radius = 8f;
	public float damage = 120f;
	public bool flashbang;

	void Update()
	{
		timer += Time.deltaTime;
		if (timer < fuse)
		{
			return;
		}
		if (flashbang)
		{
			Transform player = GameManager.gameShell.localPlayer;
			if (player != null && Vector3.Distance(player.position, transform.position) <= radius)
			{
				player.GetComponent<WeaponControl>().handleFlashbang();
			}
		}
		else
		{
			foreach (Health health in FindObjectsOfType<Health>())
			{
				PhotonView view = health.GetComponent<PhotonView>();
				float distance = Vector3.Distance(health.transform.position, transform.position);
				if (view == null || !view.isMine || distance > radius)
				{
					continue;
				}
				if (GameManager.gameShell.isTeamMode() && !owner.Equals(PhotonNetwork.playerName) && health.team == GameManager.getPlayerTeam(owner))
				{
					continue;
				}
				health.GetComponent<WeaponControl>().equipment = transform;
				health.takeDamage(damage * (1f - distance / radius), owner, true);
			}
		}
		Destroy(gameObject);
	}
}
