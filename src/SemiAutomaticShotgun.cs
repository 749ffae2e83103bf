/*
 * Fires five pellets per call for one round, tracing each from the camera with FindClosestHit.
 * Damage is summed per victim's root transform and sent after the loop, with one RPC for each
 * victim. Objects without Health get a bullet hole per pellet. The clip is reduced only after the
 * loop, so the early empty-clip returns cost nothing. reload's coroutine clears
 * WeaponControl.reloading after reloadLength.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Five-pellet shotgun. Pellets that hit players are summed into one damage RPC per player hit in
/// a trigger pull.
/// </summary>
public class SemiAutomaticShotgun : Weapon
{
    public override bool fire()
    {
        if (clipAmmo < 1 && ammo > 0 && melee == false)
        {
            GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reload();
            return false;
        }
        if (clipAmmo < 1)
        {
            return false;
        }
        // direction is set once outside the loop, so each pellet's offset is added to the previous
        // pellet's: the spread walks outward from the camera forward instead of scattering around
        // it.
        Vector3 direction = GameManager.gameShell.localCamera.forward;
        int bulletCount = 0;
        // Keying on the root transform means head and body pellets on one player add into the same
        // entry.
        Dictionary<Transform, float> targetDamage = new Dictionary<Transform, float>();
        for (int i = 0; i < 5; i++)
        {
            direction.x += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.y += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.z += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            // The crosshair gets recoil/2 per pellet, five times per pull, and each later pellet
            // reads factor after the earlier add calls.
            GameManager.crosshair.add(recoil / 2f);
            Ray ray = new Ray(GameManager.gameShell.localCamera.transform.position, direction);
            Transform target;
            Vector3 point;
            RaycastHit hit = FindClosestHit(ray, out point);
            target = hit.transform;
            // A pellet that hits nothing, or only the shooter, draws a full-range tracer and the
            // pull goes on with the next pellet.
            if (target == null || target.root.Equals(GameManager.gameShell.localPlayer))
            {
                bulletController.shoot(bulletPos.position, bulletPos.position + direction.normalized * range, GameManager.gameShell.localCamera.rotation);
                continue;
            }
            bulletController.shoot(bulletPos.position, point, bulletPos.rotation);
            if (target != null)
            {
                float factor = 1f;
                // Distance runs from the camera to the hit object's transform, not to the hit
                // point.
                float distance = Vector3.Distance(target.position, GameManager.gameShell.localCamera.position);
                if (distance > range)
                {
                    if (melee)
                    {
                        return true;
                    }
                    // An out-of-range pellet's factor falls to range/distance clamped to 0.5..1.
                    factor = Mathf.Clamp(range / distance, 0.5f, 1f);
                }
                float headMultiplication = 1f;
                // Head hits swap to the parent and earn 1.5×; lastHeadshot ends up describing the
                // last pellet that reached this check.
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
                    // A pellet that hits a teammate or yourself does no damage; the other pellets
                    // of the pull still count.
                    if (GameManager.gameShell.isTeamMode() && (GameManager.gameShell.playerTeam == target.root.GetComponent<Health>().team))
                    {
                        continue;
                    }
                    if (target.root.GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName) && !GameManager.survivalMode)
                    {
                        continue;
                    }
                    if (target.root.tag.Equals("Player"))
                    {
                        if (target.root.GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName) && !GameManager.survivalMode)
                        {
                            continue;
                        }
                        target.root.GetComponent<Health>().redTimer = 0f;
                        // Each player hit receives the summed damage of its own pellets.
                        float sum;
                        // TryGetValue leaves sum at 0 for a player not yet in the dictionary, so
                        // the first pellet starts the total.
                        targetDamage.TryGetValue(target.root, out sum);
                        targetDamage[target.root] = sum + damage * factor * (GameManager.hollow ? 1.1f : 1f) * headMultiplication;
                        // bulletCount is only tested for being above zero after the loop.
                        bulletCount++;
                    }
                }
                else if (!target.root.name.Equals("PickupBonus"))
                {
                    // The hole sits a quarter unit back along the pellet's ray from the hit point,
                    // facing along the surface normal.
                    Quaternion q = Quaternion.LookRotation(hit.normal);
                    BulletHoleManager.instance.handle(point - ray.direction / 4f, q);
                }
            }
        }
        if (bulletCount > 0)
        {
            // Each pellet does damage × factor × (1.1 with hollow) × head bonus. For example, 12
            // damage with 5 body hits gives 60. Each sum is sent to the owner of that target's view.
            foreach (KeyValuePair<Transform, float> pair in targetDamage)
            {
                pair.Key.GetComponent<PhotonView>().RPC("takeDamage", pair.Key.GetComponent<PhotonView>().owner, pair.Value, PhotonNetwork.playerName, false);
            }
            // shotsHit grows by one per pull with any player hit, not per pellet.
            if (GameManager.survivalMode)
            {
                ((WaveSurvival)GameManager.gameShell).shotsHit += 1;
            }
        }
        // A pull that reaches here costs one round whether its pellets hit or not.
        clipAmmo--;
        return true;
    }

    /// <summary>
    /// Clears WeaponControl.reloading once reloadLength seconds have passed after reload starts it.
    /// </summary>
    IEnumerator handleReload()
    {
        yield return new WaitForSeconds(reloadLength);
        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reloading = false;
    }

    /// <summary>
    /// Returns false with no reserve. Otherwise clipSize 6, clipAmmo 0 and ammo 4 need 6, so the
    /// else branch moves all 4, leaving clipAmmo 4 and ammo 0.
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
