/*
 * Fires one round per call with crosshair-based spread and sends player damage at once by a
 * takeDamage RPC with distance falloff. Melee weapons fire in two steps through usedMelee: the
 * first call only schedules fire again after meleeDelay, and the delayed call does the hit. In
 * infected mode, an infected player whose firstKill is false may fire with an empty clip. reload
 * refills from reserve, and its coroutine clears WeaponControl.reloading.
 */
using System.Collections;
using UnityEngine;

public class SemiAutomaticWeapon : Weapon
{
    public override bool fire()
    {
        // Invoke calls fire by name after meleeDelay. That call sees usedMelee set, clears it and
        // goes on to the hit, while this call reports true at once.
        if (melee && !usedMelee)
        {
            Invoke("fire", meleeDelay);
            usedMelee = true;
            return true;
        }
        usedMelee = false;
        if (clipAmmo < 1 && ammo > 0 && melee == false)
        {
            GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reload();
            return false;
        }
        // An empty non-melee clip stops the shot, except in infected mode for an infected player
        // whose firstKill is false.
        if (clipAmmo < 1 && !melee)
        {
            if (GameManager.gameMode.Equals("infected"))
            {
                if (!((Infected) GameManager.gameShell).infected)
                {
                    return false;
                }
                if (((Infected) GameManager.gameShell).infected && ((Infected) GameManager.gameShell).firstKill)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        // The decrement runs on every path that gets here, melee and the infected empty-clip case
        // included.
        clipAmmo--;
        Vector3 direction = GameManager.gameShell.localCamera.forward;
        // Half the recoil goes to the crosshair before its factor sets this shot's ±factor/600
        // spread per axis.
        GameManager.crosshair.add(recoil / 2f);
        direction.x += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
        direction.y += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
        direction.z += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
        Ray ray = new Ray(GameManager.gameShell.localCamera.transform.position, direction);
        Transform target;
        Vector3 point;
        RaycastHit hit = FindClosestHit(ray, out point);
        target = hit.transform;
        // Melee draws no tracer and skips the self-hit check. A shot that hits nothing, or only the
        // shooter, draws a full-range tracer.
        if (!melee)
        {
            if (target == null || target.root.Equals(GameManager.gameShell.localPlayer))
            {
                bulletController.shoot(bulletPos.position, bulletPos.position + direction.normalized * range, GameManager.gameShell.localCamera.rotation);
                return true;
            }
            bulletController.shoot(bulletPos.position, point, bulletPos.rotation);
        }

        float factor = 1f;
        if (target != null)
        {
            // Distance runs from the camera to the hit object's transform. A melee target beyond
            // range ends the call with no effect, so melee reaches only within range.
            var distance = Vector3.Distance(target.position, GameManager.gameShell.localCamera.position);
            if (distance > range)
            {
                if (melee)
                {
                    return true;
                }
                // Factor falls to range/distance clamped to 0.5..1. For example, range 10 at
                // distance 15 leaves factor 0.667.
                factor = Mathf.Clamp(range / distance, 0.5f, 1f);
            }
            var headMultiplication = 1f;
            // A child named Head swaps to its parent and earns 1.5×.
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
                if (target.root.tag.Equals("Player"))
                {
                    // Own players outside survival and teammates in team mode end the call with no
                    // damage.
                    if (target.root.GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName) && !GameManager.survivalMode)
                    {
                        return true;
                    }
                    if (GameManager.gameShell.isTeamMode() && (GameManager.gameShell.playerTeam == target.root.GetComponent<Health>().team))
                    {
                        return true;
                    }
                    target.root.GetComponent<Health>().redTimer = 0f;
                    // For example, damage 30 at factor 0.5 on a body hit without hollow sends 15.
                    target.root.GetComponent<PhotonView>().RPC("takeDamage", target.GetComponent<PhotonView>().owner, damage * factor * (GameManager.hollow ? 1.1f : 1f) * headMultiplication, PhotonNetwork.playerName, false);
                    if (GameManager.survivalMode)
                    {
                        ((WaveSurvival)GameManager.gameShell).shotsHit += 1;
                    }
                    // Only a melee hit on a player plays WeaponControl's sound, and melee leaves
                    // no bullet hole below.
                    if (melee)
                    {
                        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().playSound();
                    }
                }
            }
            else if (!target.root.name.Equals("PickupBonus"))
            {
                if (!melee)
                {
                    Quaternion q = Quaternion.LookRotation(hit.normal);
                    BulletHoleManager.instance.handle(point - ray.direction / 4f, q);
                }
            }
        }
        return true;
    }

    IEnumerator handleReload()
    {
        yield return new WaitForSeconds(reloadLength);
        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reloading = false;
    }

    /// <summary>
    /// Returns false with no reserve. Otherwise clipSize 12, clipAmmo 4 and ammo 30 need 8, leaving
    /// clipAmmo 12 and ammo 22.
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
