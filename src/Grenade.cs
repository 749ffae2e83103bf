/*
 * Throws grenades drawn from WeaponControl's equipmentAmmo rather than the weapon's clip. fire
 * takes one at once, and a coroutine sends the throw RPC to all clients after throwDelay. 0.2
 * seconds later, if no grenades remain, it tells all clients to switch to weapon 0.
 */
using UnityEngine;
using System.Collections;

public class Grenade : Weapon
{
    public string type;
    public float throwDelay = 0.5f;

    public override bool fire()
    {
        WeaponControl wc = GameManager.gameShell.localPlayer.GetComponent<WeaponControl>();
        if (wc.equipmentAmmo < 1)
        {
            return false;
        }
        wc.equipmentAmmo--;
        StartCoroutine(throwGrenade());
        return true;
    }

    IEnumerator throwGrenade()
    {
        yield return new WaitForSeconds(throwDelay);
        // The grenade starts at the current weapon's position and heads along the camera's
        // forward.
        GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("throwGrenade", PhotonTargets.All, PhotonNetwork.playerName, type, GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().currentWeapon.transform.position, GameManager.gameShell.localCamera.forward);
        yield return new WaitForSeconds(0.2f);
        if (GameManager.gameShell.localPlayer.GetComponent<WeaponControl>().equipmentAmmo < 1)
        {
            GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("switchWeapon", PhotonTargets.All, 0);
        }
    }


    public override bool reload()
    {
        return true;
    }
}
