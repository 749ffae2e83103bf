/*
 * A gun lying in the world. The owning client destroys it over the network after about 15 seconds,
 * and the drop RPC fills in its ammo and skin and repaints its child meshes from a matching
 * WeaponSkin component.
 */
using UnityEngine;

public class DroppedGun : MonoBehaviour
{
	public float timer = 0f;

	public int ammo;
	public int clipAmmo;
	public string skin;

	private PhotonView photonView;
    public WeaponSkin[] skins;

    
    private void Awake() {
        skins = GetComponents<WeaponSkin>();
    }

    // Use this for initialization
    void Start ()
	{
		photonView = GetComponent<PhotonView>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Only the owner counts time and destroys, so other clients just wait for the network
		// destroy to reach them.
		if (photonView.isMine)
		{
			if (timer > 15)
			{
				PhotonNetwork.Destroy(photonView);
			}
			else
			{
				timer += Time.deltaTime;
			}
		}
	}

	[PunRPC]
	public void remove()
	{
		if (GetComponent<PhotonView>().isMine)
		{
            PhotonNetwork.Destroy(gameObject);
		}
	}

    [PunRPC]
    public void drop(int ammo, int clipAmmo, string skin)
    {
        this.ammo = ammo;
        this.clipAmmo = clipAmmo;
        this.skin = skin;
        applySkin(skin);
    }

    public void applySkin(string skinName)
    {

        foreach (WeaponSkin skin in skins)
        {
            if (skin.name.Equals(skinName))
            {
                for (int i = 0; i < skin.textures.Length; i++)
                {
                    // Texture i goes on child i, so the object needs at least as many children as
                    // the skin has textures.
                    transform.GetChild(i).GetComponent<MeshRenderer>().material.mainTexture = skin.textures[i];
                    // White keeps the new texture from being tinted by any earlier colour.
                    transform.GetChild(i).GetComponent<MeshRenderer>().material.color = Color.white;
                }
            }
        }
    }
}
