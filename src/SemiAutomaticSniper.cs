/*
 * Fires one round per call and sends damage at once through a takeDamage RPC, with a 2× headshot
 * bonus and no distance falloff. Spread comes from recoil/400 per axis, only when not scoped, and
 * the crosshair takes the full recoil. reload refills the clip from reserve, and its coroutine
 * clears WeaponControl.reloading after reloadLength.
 */
using UnityEngine;
using System.Collections;

public class SemiAutomaticSniper : Weapon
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
        // The round is taken before tracing, so misses and rejected targets still cost one.
        clipAmmo--;
        Vector3 direction = GameManager.gameShell.localCamera.forward;
        // The full recoil goes to the crosshair here, where AutomaticWeapon and
        // SemiAutomaticWeapon add half.
        GameManager.crosshair.add(recoil);
        if (!GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().scoped)
        {
            // Unscoped shots move each axis by up to ±recoil/400, so recoil 20 gives ±0.05; scoped
            // shots keep the camera forward.
            direction.x += Random.Range(-recoil / 400f, recoil / 400f);
            direction.y += Random.Range(-recoil / 400f, recoil / 400f);
            direction.z += Random.Range(-recoil / 400f, recoil / 400f);
        }
        Ray ray = new Ray(GameManager.gameShell.localCamera.transform.position, direction);
        Transform target;
        Vector3 point;
        RaycastHit hit = FindClosestHit(ray, out point);
        target = hit.transform;
        // A shot that hits nothing or only the shooter draws a full-range tracer. The round was already
        // used.
        if (target == null || target.root.Equals(GameManager.gameShell.localPlayer))
        {
            bulletController.shoot(bulletPos.position, bulletPos.position + direction.normalized * range, GameManager.gameShell.localCamera.rotation);
            return true;
        }
        bulletController.shoot(bulletPos.position, point, bulletPos.rotation);
        if (target != null)
        {
            float headMultiplication = 1f;
            // A child named Head swaps to its parent and doubles the damage.
            if (target.name.Equals("Head"))
            {
                target = target.parent;
                headMultiplication = 2f;
                GameManager.gameShell.lastHeadshot = true;
            }
            else
            {
                GameManager.gameShell.lastHeadshot = false;
            }
            if (target.root.GetComponent<Health>() != null)
            {
                // The team check runs for any Health root before the Player tag test, so any
                // object whose Health team matches the player's ends the call.
                if (GameManager.gameShell.isTeamMode() && (GameManager.gameShell.playerTeam == target.root.GetComponent<Health>().team))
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
                    // Damage is damage × (1.1 with hollow) × head bonus, so 80 damage with hollow
                    // on a head hit sends 176.
                    target.root.GetComponent<PhotonView>().RPC("takeDamage", target.GetComponent<PhotonView>().owner, damage * (GameManager.hollow ? 1.1f : 1f) * headMultiplication, PhotonNetwork.playerName, false);
                    if (GameManager.survivalMode)
                    {
                        ((WaveSurvival)GameManager.gameShell).shotsHit += 1;
                    }
                }
            }
            else if (!target.root.name.Equals("PickupBonus"))
            {
                // The hole sits a quarter unit back along the ray from the hit point, facing along
                // the surface normal.
                Quaternion q = Quaternion.LookRotation(hit.normal);
                BulletHoleManager.instance.handle(point - ray.direction / 4f, q);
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
    /// Returns false with no reserve. Otherwise clipSize 5, clipAmmo 1 and ammo 10 need 4, leaving
    /// clipAmmo 5 and ammo 6.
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
