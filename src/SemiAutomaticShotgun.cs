using UnityEngine;
using System.Collections;

/// <summary>
/// Five-pellet shotgun. Pellets that hit players are summed into one damage RPC per trigger pull.
/// </summary>
public class SemiAutomaticShotgun : Weapon
{
    public override bool fire()
    {
        // With an empty clip but reserve ammo left, a non-melee weapon starts a reload instead of
        // firing.
        if (clipAmmo < 1 && ammo > 0 && melee == false)
        {
            GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reload();
            return false;
        }
        if (clipAmmo < 1)
        {
            return false;
        }
        Vector3 direction = GameManager.gameShell.localCamera.forward;
        int bulletCount = 0;
        Transform targetPlayer = null;
        float factor = 1f;
        // The random offsets build up on one shared direction vector, so the spread widens with
        // each pellet.
        for (int i = 0; i < 5; i++)
        {
            // The offset per axis is up to crosshair.factor / 600. For example, a factor of 60
            // gives ±0.1.
            direction.x += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.y += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.z += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            GameManager.crosshair.add(recoil / 2f);
            Ray ray = new Ray(GameManager.gameShell.localCamera.transform.position, direction);
            Transform target;
            Vector3 point;
            RaycastHit hit = FindClosestHitObject2(ray, out point);
            target = hit.transform;
            // A self-hit draws a full-range tracer and ends the whole pull with no clip round
            // used.
            if (target.root.Equals(GameManager.gameShell.localPlayer))
            {
                bulletController.shoot(bulletPos.position, bulletPos.position + direction.normalized * range, GameManager.gameShell.localCamera.rotation);
                return true;
            }
            bulletController.shoot(bulletPos.position, point, bulletPos.rotation);
            if (target != null)
            {
                float distance = Vector3.Distance(target.position, GameManager.gameShell.localCamera.position);
                if (distance > range)
                {
                    if (melee)
                    {
                        return true;
                    }
                    // Factor is shared across pellets, and each out-of-range pellet subtracts
                    // range/distance clamped to 0.5..1 again, stopping at 0.
                    factor = Mathf.Max(0f, factor - Mathf.Clamp(range / distance, 0.5f, 1f));
                }
                float headMultiplication = 1f;
                if (target.name.Equals("Head"))
                {
                    target = target.parent;
                    headMultiplication = 1.5f;
                    GameManager.gameShell.lastHeadshot = true;
                }
                else
                {
                    GameManager.gameShell.lastHeadshot = false;
                }
                if (target.root.GetComponent<Health>() != null)
                {
                    // Hitting a teammate or yourself ends the whole pull with no damage sent and
                    // no ammo used.
                    if (GameManager.gameShell.isTeamMode() && (GameManager.gameShell.playerTeam == target.root.GetComponent<Health>().team))
                    {
                        return true;
                    }
                    if (target.root.GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName) && !GameManager.survivalMode)
                    {
                        return true;
                    }
                    if (target.root.tag.Equals("Player"))
                    {
                        if (target.root.GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName) && !GameManager.survivalMode)
                        {
                            return true;
                        }
                        target.root.GetComponent<Health>().redTimer = 0f;
                        // Only the last player hit receives the summed damage.
                        targetPlayer = target.root;
                        bulletCount++;
                    }
                }
                else if (!target.root.name.Equals("PickupBonus"))
                {
                    Quaternion q = Quaternion.LookRotation(hit.normal);
                    BulletHoleManager.instance.handle(point - ray.direction / 4f, q);
                }
            }
        }
        if (bulletCount > 0)
        {
            // Damage is damage × factor × (1.1 with hollow) × pellet hits. For example, 12 damage
            // with 5 hits gives 60. It is sent to the owner of the target's view.
            targetPlayer.GetComponent<PhotonView>().RPC("takeDamage", targetPlayer.GetComponent<PhotonView>().owner, damage * factor * (GameManager.hollow ? 1.1f : 1f) * bulletCount, PhotonNetwork.playerName, false);
            if (GameManager.survivalMode)
            {
                ((WaveSurvival)GameManager.gameShell).shotsHit += 1;
            }
        }
        // One clip round is used per pull.
        clipAmmo--;
        return true;
    }

    IEnumerator handleReload()
    {
        yield return new WaitForSeconds(reloadLength);
        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reloading = false;
    }

    /// <summary>
    /// Refills the clip from reserve, partly when the reserve is short. For example, clipSize 6,
    /// clipAmmo 0 and ammo 4 give clip 4 and ammo 0.
    /// </summary>
    public override bool reload()
    {
        if (ammo < 1)
        {
            return false;
        }
        int neededBullets = clipSize - clipAmmo;
        if (ammo - neededBullets >= 0)
        {
            ammo -= neededBullets;
            clipAmmo += neededBullets;
        }
        else
        {
            clipAmmo += ammo;
            ammo = 0;
        }
        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().updateSlots();
        StartCoroutine(handleReload());
        return true;
    }
}
