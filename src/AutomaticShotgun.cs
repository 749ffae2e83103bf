using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Five-pellet shotgun. Pellets that hit players are added up and sent as one damage call per
/// player hit in a trigger pull.
/// </summary>
public class AutomaticShotgun : Weapon
{
    public override bool fire()
    {
        // With an empty clip but reserve ammo left, a non-melee weapon starts a reload instead of
        // firing, and the pull reports false.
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
        Dictionary<Transform, float> targetDamage = new Dictionary<Transform, float>();
        // Each pellet adds its own random offset to the same direction vector, so the spread
        // builds up from pellet to pellet instead of being centred on the crosshair.
        for (int i = 0; i < 5; i++)
        {
            // The offset on each axis is at most crosshair.factor / 600. For example, a factor of
            // 30 gives up to ±0.05 per component.
            direction.x += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.y += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            direction.z += Random.Range(-GameManager.crosshair.factor / 600f, GameManager.crosshair.factor / 600f);
            // Recoil is added per pellet, so later pellets in the same pull already see a wider
            // crosshair.
            GameManager.crosshair.add(recoil / 2f);
            Ray ray = new Ray(GameManager.gameShell.localCamera.transform.position, direction);
            Transform target;
            Vector3 point;
            RaycastHit hit = FindClosestHit(ray, out point);
            target = hit.transform;
            // A pellet that hits nothing, or only the shooter's own body, draws a full-range tracer
            // and the pull goes on with the next pellet.
            if (target == null || target.root.Equals(GameManager.gameShell.localPlayer))
            {
                bulletController.shoot(bulletPos.position, bulletPos.position + direction.normalized * range, GameManager.gameShell.localCamera.rotation);
                continue;
            }
            bulletController.shoot(bulletPos.position, point, bulletPos.rotation);
            if (target != null)
            {
                float factor = 1f;
                float distance = Vector3.Distance(target.position, GameManager.gameShell.localCamera.position);
                if (distance > range)
                {
                    if (melee)
                    {
                        return true;
                    }
                    // Beyond range, the pellet's factor falls to range/distance clamped to 0.5..1.
                    // For example, range 20 at distance 30 leaves 0.667.
                    factor = Mathf.Clamp(range / distance, 0.5f, 1f);
                }
                float headMultiplication = 1f;
                if (target.name.Equals("Head"))
                {
                    // Head colliders sit under a parent, so stepping up one level keeps the
                    // following checks on the body.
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
                        // Each player hit adds up the damage of its own pellets, head bonus included.
                        float sum;
                        targetDamage.TryGetValue(target.root, out sum);
                        targetDamage[target.root] = sum + damage * factor * (GameManager.hollow ? 1.1f : 1f) * headMultiplication;
                        bulletCount++;
                    }
                }
                else if (!target.root.name.Equals("PickupBonus"))
                {
                    Quaternion q = Quaternion.LookRotation(hit.normal);
                    // The hole is placed a quarter of the ray direction back from the hit point,
                    // on the shooter's side of the surface.
                    BulletHoleManager.instance.handle(point - ray.direction / 4f, q);
                }
            }
        }
        if (bulletCount > 0)
        {
            // Each pellet does damage × factor × (1.1 with hollow) × head bonus. For example, 10
            // damage with 4 body hits at factor 1 gives 40. Each RPC goes only to the owner of
            // that target's view.
            foreach (KeyValuePair<Transform, float> pair in targetDamage)
            {
                pair.Key.GetComponent<PhotonView>().RPC("takeDamage", pair.Key.GetComponent<PhotonView>().owner, pair.Value, PhotonNetwork.playerName, false);
            }
            if (GameManager.survivalMode)
            {
                ((WaveSurvival)GameManager.gameShell).shotsHit += 1;
            }
        }
        // One clip round is used per pull, whatever the pellet count.
        clipAmmo--;
        return true;
    }

    /// <summary>
    /// Clears WeaponControl.reloading after reloadLength. The clip itself was already refilled in
    /// reload().
    /// </summary>
    IEnumerator handleReload()
    {
        yield return new WaitForSeconds(reloadLength);
        GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().reloading = false;
    }

    /// <summary>
    /// Refills the clip from reserve, or partly when the reserve is short. For example, clipSize 8,
    /// clipAmmo 3 and ammo 2 give clip 5 and ammo 0. Returns false with no reserve.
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
