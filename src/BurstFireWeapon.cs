/*
 * Fires one hitscan round per call, with a fixed spread taken from the weapon's recoil value and
 * no crosshair change, and also serves melee weapons. A player hit adds to the local
 * WeaponControl's damageOutput and sets lastShot. A melee hit on a player plays WeaponControl's
 * sound, and melee leaves no bullet hole. burst spaces three shoot calls over the cooldown. reload
 * refills the clip from reserve, and its coroutine clears WeaponControl.reloading after
 * reloadLength.
 */
using UnityEngine;
using System.Collections;

public class BurstFireWeapon : Weapon
{
    public override bool fire()
    {
        if (clipAmmo < 1 && ammo > 0 && melee == false)
        {
            GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reload();
            return false;
        }
        // A melee weapon passes this check whatever its clip count, and the decrement below still
        // runs for it.
        if (clipAmmo < 1 && !melee)
        {
            return false;
        }
        clipAmmo--;
        Vector3 direction = GameManager.gameShell.localCamera.forward;
        // Each axis moves by up to ±recoil/400; for example, recoil 8 gives ±0.02.
        direction.x += Random.Range(-recoil / 400f, recoil / 400f);
        direction.y += Random.Range(-recoil / 400f, recoil / 400f);
        direction.z += Random.Range(-recoil / 400f, recoil / 400f);
        Ray ray = new Ray(GameManager.gameShell.localCamera.transform.position, direction);
        Transform target;
        Vector3 point;
        RaycastHit hit = FindClosestHit(ray, out point);
        target = hit.transform;
        // A ray that hits nothing, or only the shooter's own body, draws a full-range tracer and stops
        // processing.
        if (target == null || target.root.Equals(GameManager.gameShell.localPlayer))
        {
            bulletController.shoot(bulletPos.position, bulletPos.position + direction.normalized * range, GameManager.gameShell.localCamera.rotation);
            return true;
        }
        bulletController.shoot(bulletPos.position, point, bulletPos.rotation);
        float factor = 1f;
        if (target != null)
        {
            // Distance runs from the camera to the hit object's transform, not to the hit point.
            float distance = Vector3.Distance(target.position, GameManager.gameShell.localCamera.position);
            if (distance > range)
            {
                if (melee)
                {
                    return true;
                }
                // Beyond range, factor falls to range/distance clamped to 0.5..1. Melee returned
                // just above, so this applies to ranged shots only.
                factor = Mathf.Clamp(range / distance, 0.5f, 1f);
            }
            float headMultiplication = 1f;
            // A child named Head is swapped for its parent before the player checks and earns
            // 1.5×; lastHeadshot is set on every hit that gets this far.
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
                    // Own players outside survival, then teammates in team mode, end the call
                    // without damage.
                    if (target.root.GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName) && !GameManager.survivalMode)
                    {
                        return true;
                    }
                    if (GameManager.gameShell.isTeamMode() && (GameManager.gameShell.playerTeam == target.root.GetComponent<Health>().team))
                    {
                        return true;
                    }
                    target.root.GetComponent<Health>().redTimer = 0f;
                    // Damage is accumulated, not sent: damage 25 at factor 0.5 on a body hit
                    // without hollow adds 12.5.
                    WeaponControl weaponControl = GameManager.gameShell.localPlayer.GetComponent<WeaponControl>();
                    weaponControl.lastShot = target.root.GetComponent<PhotonView>();
                    weaponControl.damageOutput += damage * factor * (GameManager.hollow ? 1.1f : 1f) * headMultiplication;
                    if (GameManager.survivalMode)
                    {
                        ((WaveSurvival)GameManager.gameShell).shotsHit += 1;
                    }
                    // Only a melee hit on a player plays the sound; melee misses and object hits
                    // stay silent.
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

    /// <summary>
    /// Calls shoot three times, cooldown/3 seconds apart, and stops at the first call that returns
    /// false; a cooldown of 0.6 spaces them 0.2 seconds apart.
    /// </summary>
    IEnumerator burst()
    {
        if (!shoot())
        {
            yield break;
        }
        yield return new WaitForSeconds(cooldown / 3f);
        if (!shoot())
        {
            yield break;
        }
        yield return new WaitForSeconds(cooldown / 3f);
        if (!shoot())
        {
            yield break;
        }
    }

    public bool shoot()
    {
        return true;
    }

    /// <summary>
    /// Clears WeaponControl.reloading once reloadLength seconds have passed.
    /// </summary>
    IEnumerator handleReload()
    {
        yield return new WaitForSeconds(reloadLength);
        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reloading = false;
    }

    /// <summary>
    /// Returns false with no reserve. Otherwise clipSize 8, clipAmmo 3 and ammo 20 need 5, leaving
    /// clipAmmo 8 and ammo 15; updateSlots runs after the counts change.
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
