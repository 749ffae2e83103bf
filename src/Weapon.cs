/*
 * Base for every weapon, holding its tunable stats and the hit-scan logic shared by subclasses.
 * Subclasses supply fire and reload. shoot scatters the camera's forward direction by the
 * crosshair spread, raycasts, and sends a takeDamage RPC to the owner of any Player-tagged object
 * hit. Both closest-hit helpers skip the local player's own colliders and the Ignore Raycast
 * layer.
 */
using UnityEngine;

public abstract class Weapon : MonoBehaviour{

    public bool melee;
    public float meleeDelay;
    public bool usedMelee = false;
    public float damage;
    public float cooldown;
    public int clipSize;
    public int ammo;
    public int clipAmmo;
    public int accuracy;
    public float range;
    public float reloadLength;
    public float recoil;
    public bool hasScope;
    public AudioClip soundEffect;
    public AudioClip reloadEffect;
    public float movementModifier = 1;
    public AnimatorOverrideController controller;
    public WeaponSkin[] skins;
    public AudioClip clipOut;
    public AudioClip clipIn;
    public AudioClip chamber;
    public float clipOutTime;
    public float clipInTime;
    public float chamberTime;
    public BulletController bulletController;
    public Transform bulletPos;
    void Awake()
    {
        // Collects every WeaponSkin component on the same object.
        skins = GetComponents<WeaponSkin>();
        bulletController = FindObjectOfType<BulletController>();
        // Only non-melee, non-grenade weapons look up the muzzle-flash child as the bullet spawn
        // point.
        if(!melee && !(this is Grenade))
        {
            bulletPos = transform.FindChild("MuzzleFlash").GetChild(0);
        }
    }

    public abstract bool fire();
    public abstract bool reload();

    public void shoot()
    {
        Vector3 dir = GameManager.gameShell.localCamera.forward;
        // Each axis is jittered by up to factor/200. For example, a factor of 20 gives offsets
        // within ±0.1; Unity's Ray normalizes the direction.
        dir.x += Random.Range(-GameManager.crosshair.factor / 200, GameManager.crosshair.factor / 200); 
        dir.y += Random.Range(-GameManager.crosshair.factor / 200, GameManager.crosshair.factor / 200);
        dir.z += Random.Range(-GameManager.crosshair.factor / 200, GameManager.crosshair.factor / 200);
        Ray cameraRay = new Ray(GameManager.gameShell.localCamera.transform.position, dir);
        Vector3 ignorePoint;
        Transform point = FindClosestHitObject(cameraRay, out ignorePoint);
        if (point != null)
        {
            if (point.tag.Equals("Player"))
            {
                // The RPC goes only to the victim's owner, who applies the damage, and always
                // passes explosive as false.
                point.GetComponent<PhotonView>().RPC("takeDamage", point.GetComponent<PhotonView>().owner, damage, PhotonNetwork.player.name, false);
            }
        }
    }

    //finds the closest object hit by the ray, ignoring the local player
    //Also how we know what the player is shooting
    public Transform FindClosestHitObject(Ray ray, out Vector3 hitPoint)
    {
        // RaycastAll returns hits in no guaranteed order, so the loop finds the nearest one
        // itself.
        RaycastHit[] hits = Physics.RaycastAll(ray);

        Transform closestHit = null;
        float distance = 0;
        hitPoint = Vector3.zero;

        foreach (RaycastHit hit in hits)
        {
            // Skips any collider under the local player's root so shots cannot hit the shooter.
            if (!hit.transform.root.Equals(GameManager.gameShell.localPlayer))
            {
                if (closestHit == null || hit.distance < distance)
                {
                    // Skips layer 2, Unity's built-in Ignore Raycast layer. Returns null when
                    // nothing qualifies.
                    if (hit.transform.gameObject.layer != 2)
                    {
                        closestHit = hit.transform;
                        distance = hit.distance;
                        hitPoint = hit.point;
                    }
                }
            }
        }

        return closestHit;
    }
    /// <summary>
    /// Same search as FindClosestHitObject, but returns the whole RaycastHit. With no hits it
    /// returns a default RaycastHit whose transform is null.
    /// </summary>
    public RaycastHit FindClosestHit(Ray ray, out Vector3 hitPoint)
    {
        RaycastHit[] hits = Physics.RaycastAll(ray);

        RaycastHit closestHit = hits.Length > 0 ? hits[0] : new RaycastHit();
        // -1 marks that no qualifying hit has been taken yet.
        float distance = -1;
        hitPoint = Vector3.zero;

        foreach (RaycastHit hit in hits)
        {
            if (!hit.transform.root.Equals(GameManager.gameShell.localPlayer))
            {
                if (distance == -1 || hit.distance < distance)
                {
                    if (hit.transform.gameObject.layer != 2)
                    {
                        closestHit = hit;
                        distance = hit.distance;
                        hitPoint = hit.point;
                    }
                }
            }
        }

        return closestHit;
    }
}
