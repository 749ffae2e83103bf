/*
 * Fires one hitscan round per call. The ray comes from the camera through FindClosestHit, and the
 * tracer is drawn from bulletPos. A player hit sends no damage from here: it adds to the local
 * WeaponControl's damageOutput and sets lastShot to the victim's PhotonView. Objects without
 * Health get a bullet hole. fire and reload share clipAmmo and ammo, and reload's coroutine clears
 * WeaponControl.reloading after reloadLength.
 */
using UnityEngine;
using System.Collections;

public class AutomaticWeapon : Weapon
{
    /// <summary>
    /// Returns false only when the clip is empty; every other path has spent a round and returns
    /// true, hit or miss.
    /// </summary>
    public override bool fire()
    {
        // With an empty clip but reserve left, a non-melee weapon asks WeaponControl to reload
        // instead of firing.
        if (clipAmmo < 1 && ammo > 0 && melee == false)
        {
            GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reload();
            return false;
        }
        if (clipAmmo < 1)
        {
            return false;
        }
        // The round is taken before tracing, so misses, self hits and rejected teammates all cost
        // one.
        clipAmmo--;
        Vector3 direction = GameManager.gameShell.localCamera.forward;
        // Half the recoil goes to the crosshair before its factor is read for this shot's spread.
        GameManager.crosshair.add(recoil / 2f);
        if (!GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().scoped)
        {
            // Each axis moves by up to ±factor/600; a factor of 30 allows ±0.05 on the unit
            // forward vector.
            direction.x += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.y += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.z += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
        }
        else
        {
            // Scoped shots take the main camera's forward exactly, with no random offset.
            direction = Camera.main.transform.forward;
        }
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
        if (target == null)
        {
            print("hit NULL");
        }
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
                // Beyond range, factor falls to range/distance clamped to 0.5..1. For example,
                // range 20 at distance 30 leaves factor 0.667, and at distance 40 or more 0.5.
                factor = Mathf.Clamp(range / distance, 0.5f, 1f);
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
                if (target.root.tag.Equals("Player"))
                {
                    // Own players outside survival and teammates in team mode end the call with no
                    // damage added.
                    if (target.root.GetComponent<PhotonView>().owner.name.Equals(PhotonNetwork.playerName) && !GameManager.survivalMode)
                    {
                        return true;
                    }
                    if (GameManager.gameShell.isTeamMode() && (GameManager.gameShell.playerTeam == target.root.GetComponent<Health>().team))
                    {
                        return true;
                    }
                    // For example, damage 20, factor 0.667, hollow on and a head hit add 20 ×
                    // 0.667 × 1.1 × 1.5 ≈ 22 to damageOutput.
                    WeaponControl weaponControl = GameManager.gameShell.localPlayer.GetComponent<WeaponControl>();
                    weaponControl.lastShot = target.root.GetComponent<PhotonView>();
                    weaponControl.damageOutput += damage * factor * (GameManager.hollow ? 1.1f : 1f) * headMultiplication;
                    target.root.GetComponent<Health>().redTimer = 0f;
                    if (GameManager.survivalMode)
                    {
                        ((WaveSurvival)GameManager.gameShell).shotsHit += 1;
                    }
                }
            }
            else if (!target.name.Equals("PickupBonus"))
            {
                // The hole sits a quarter unit back along the ray from the hit point and faces
                // along the surface normal.
                Quaternion q = Quaternion.LookRotation(hit.normal);
                BulletHoleManager.instance.handle(point - ray.direction / 4f, q);
            }
        }
        return true;
    }

    /// <summary>
    /// Runs for reloadLength seconds after reload starts it, then clears WeaponControl.reloading.
    /// </summary>
    IEnumerator handleReload()
    {
        yield return new WaitForSeconds(reloadLength);
        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reloading = false;
    }

    /// <summary>
    /// Returns false with no reserve. Otherwise it fills the clip as far as reserve allows:
    /// clipSize 30, clipAmmo 12 and ammo 10 need 18, so all 10 move, leaving clipAmmo 22 and ammo
    /// 0.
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
