/*
 * Runs the weapons of a player or AI in a networked match. It fills the four loadout slots from
 * saved settings or from infected-mode rules and shows the matching child model under the right
 * arm. It keeps the Animator, scope UI, crosshair and movement speed in step with the weapon in
 * hand. Shots, reloads and swaps share one countdown, timer, which Update lowers each frame. The
 * owning client starts sounds, muzzle flashes and HUD refreshes, while copies owned elsewhere
 * replay the effects from isFiring and RPCs. Damage is summed in damageOutput and sent to
 * lastShot's owner at most once per quarter second.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeaponControl : MonoBehaviour
{
    /// <summary>
    /// Child object names under the right-arm bone, in slot order primary, secondary, melee,
    /// equipment once Start or setWeapons fills them. Start strips spaces from these names so they
    /// match the child objects.
    /// </summary>
    public string[] weapons = new string[2];
    /// <summary>
    /// HUD labels for each slot; unlike weapons, these keep their spaces.
    /// </summary>
    public string[] displayNames = new string[2];
    /// <summary>
    /// Skin name per slot. Start fills only three entries, so for the equipment slot applySkin
    /// finds weaponIndex out of range and returns without changing textures.
    /// </summary>
    public string[] skins = new string[2];
    public string currentWeaponName;
    public Weapon currentWeapon;
    /// <summary>
    /// Index into weapons of the gun in hand. setWeapons sets it to -1 so that switchWeapon knows
    /// no gun is shown yet and skips hiding one.
    /// </summary>
    public int weaponIndex;
    public bool scoped;
    /// <summary>
    /// On the owning client it follows the mobile fire button while the clip has rounds; on a copy
    /// owned elsewhere, Update calls fire every frame it is true.
    /// </summary>
    public bool isFiring;
    public Texture[] muzzleFlashes;
    private Transform gunTransform;
    private AudioSource sound;
    private AudioSource sound2;
    /// <summary>
    /// Flips between 0 and 1 to choose sound or sound2, so a new shot or reload cue does not cut
    /// off the one just started on the other source.
    /// </summary>
    private int sIndex;
    /// <summary>
    /// Seconds until the next shot, reload or swap is allowed; below zero means ready. Update
    /// lowers it each frame, and actions set it to the cooldown, the reload length or 0.85 for a
    /// swap.
    /// </summary>
    private float timer;
    public bool reloading;
    private PhotonView photonView;
    private float rayTimer;
    private float rayRefresh = 0.5f;
    public bool nearWeapon;
    public Transform groundWeapon;
    /// <summary>
    /// When false, fire on the owning client returns before shooting.
    /// </summary>
    public bool canFire = true;
    public PhotonView lastShot;
    /// <summary>
    /// Damage summed against lastShot until Update sends it; damageTimer then holds 0.25 seconds
    /// before the next send.
    /// </summary>
    public float damageOutput;
    public float damageTimer;
    public bool AI;
    /// <summary>
    /// Count shown on the equipment slot; the Extra Equipment perk raises it to 2.
    /// </summary>
    public int equipmentAmmo = 1;
    public Transform equipment;
    public Transform flashbangHandler;
    /// <summary>
    /// Parsed from the saved quality setting; the value 1 turns light probes off on this player's
    /// renderers.
    /// </summary>
    public int quality;
    public bool hollow;
    private Transform head;
    public AudioClip dryFire;

	// Use this for initialization
	void Start ()
	{
		photonView = GetComponent<PhotonView>();
		// Int32.Parse throws on a non-numeric string, so the saved quality key must hold an
		// integer.
		quality = Int32.Parse (Saving.getValue ("quality"));
		
		// Local or AI player
		if(!AI) {
			// Local player
			if(photonView.isMine) {
		        // Infected instance
		        if(GameManager.gameMode.Equals("infected") && ((Infected)GameManager.gameShell).infected) {
		            // When firstKill is set, every slot is the axe; otherwise the first slot is a
		            // pistol and the rest are axes.
		            if((((Infected)GameManager.gameShell).firstKill)) {
		                weapons = new string[] { "Axe", "Axe", "Axe", "Axe" };
		                displayNames = new string[] { "Axe", "Axe", "Axe", "Axe" };
		                skins = new string[] { "Stock", "Stock", "Stock" };
		            }
		            else {
		                weapons = new string[] { "Pistol", "Axe", "Axe", "Axe" };
		                displayNames = new string[] { "Pistol", "Axe", "Axe", "Axe" };
		                skins = new string[] { "Stock", "Stock", "Stock" };
		            }
		        }
		        // Normal instance
		        else {
					// Spaces are removed so the saved names match child object names, while
					// displayNames keeps the saved text for the HUD.
					weapons = new string[] { Saving.getValue("primary").Replace(" ", string.Empty), Saving.getValue("secondary").Replace(" ", string.Empty), Saving.getValue("melee").Replace(" ", string.Empty), Saving.getValue("equipment").Replace(" ", string.Empty) };
					displayNames = new string[] { Saving.getValue("primary"), Saving.getValue("secondary"), Saving.getValue("melee"), Saving.getValue("equipment") };
					skins = new string[] { Saving.getValue("primarySkin"), Saving.getValue("secondarySkin"), Saving.getValue("meleeSkin") };
		        }
				
				// The first gun shown is the one in slot weaponIndex, which is 0 unless it was set
				// in the Inspector.
				currentWeaponName = weapons[weaponIndex];
				// Gun models sit under a fixed bone path ending in r_arm. getWeapon, setWeapons
				// and switchWeapon repeat this path, so a change to the rig hierarchy breaks all
				// of them.
				gunTransform = transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("r_arm").GetChild(0).GetChild(0).FindChild(currentWeaponName);
				gunTransform.gameObject.SetActive(true);
				currentWeapon = gunTransform.GetComponent<Weapon>();
                // The scope button is shown only for weapons that can scope; switchWeapon repeats
                // this check for each new gun.
                if(currentWeapon is SemiAutomaticSniper || currentWeapon.hasScope) {
                    GameManager.gameShell.scopeBtn.SetActive(true);
                }
                else {
                    GameManager.gameShell.scopeBtn.SetActive(false);
                }
				updateSlots();
				applySkin();

				// Notifies other players of this weapons position
				GameManager.gameShell.localPlayer.GetComponent<PhotonView>().RPC("setWeapons", PhotonTargets.Others, weapons, skins, weaponIndex);
                GetComponent<Animator>().runtimeAnimatorController = currentWeapon.controller;
                // Check for steady aim perk
                if(GameManager.perk.Equals("Steady Aim")) {
                    // Perks change the Weapon components of the primary and secondary models
                    // directly; for example, a recoil of 2.0 becomes 1.3.
                    getWeapon(weapons[0]).recoil *= 0.65f;
                    getWeapon(weapons[1]).recoil *= 0.65f;
                }
                // Check for extended mag perk
                if(GameManager.perk.Equals("Extended Mags")) {
                    // A clipSize of 30 becomes 45. A clipSize of 25 gives 37.5, which RoundToInt
                    // rounds to the even 38. This runs before reloadBothWeapons so the clips start
                    // full at the new size.
                    getWeapon(weapons[0]).clipSize = Mathf.RoundToInt(getWeapon(weapons[0]).clipSize * 1.5f);
                    getWeapon(weapons[1]).clipSize = Mathf.RoundToInt(getWeapon(weapons[1]).clipSize * 1.5f);
                }
                // Check for extra equipment perk
                if(GameManager.perk.Equals("Extra Equipment")) {
                    equipmentAmmo = 2;
                }
				
				if(quality == 1) {
					foreach(MeshRenderer render in transform.GetComponentsInChildren<MeshRenderer>()) {
						render.useLightProbes = false;
					}
				}

				// Fills both gun clips to clipSize and sets their reserve to clipSize too, after
				// the perks so an enlarged clip counts.
				reloadBothWeapons();
                // Crosshair minimum spread and movement speed follow the active weapon;
                // switchWeapon repeats these two calls after each swap.
                GameManager.crosshair.setMinimum(currentWeapon.recoil);
                GetComponent<TouchControl>().setSpeed(currentWeapon.movementModifier);
			}
			// Other player, so save head
			else {
				// Copies owned by other clients keep a reference to the head bone instead of
				// setting up a loadout here.
				head = transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetChild(0);
			}
			
			// Two AudioSources on the head let shot and reload sounds alternate through sIndex.
			// The AI path below takes only one, and AI firing uses only sound.
			AudioSource[] sounds = transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetComponents<AudioSource>();
			sound = sounds[0];
			sound2 = sounds[1];
		}
		// Load AI
		else {
			sound = transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("head").GetComponent<AudioSource>();
		}
		
		if(quality == 1) {
			transform.GetChild(0).GetChild(1).GetComponent<SkinnedMeshRenderer>().useLightProbes = false;
		}
		
		// Found by name in the scene; handleFlashbang drives its Animator and AudioSource.
		flashbangHandler = GameObject.Find("FlashbangHandler").transform;
	}

	// Update is called once per frame
	void Update ()
	{
        // Wait for the game to loaded
        if(GameManager.gameShell == null) {
            return;
        }

        // Can't fire after game ends
        if(GameManager.getGameState() == GameState.PostGame) {
            return;
        }

        // Reload
        if(Input.GetKeyDown(KeyCode.R) && isLocal()) {
            // reload checks timer again itself; this outer check only saves the call.
            if(timer < 0) {
                reload();
            }
        }

		// Shooting for PC
		if(Input.GetKey(KeyCode.F) && isLocal()) {
            if(timer < 0) {
                // Holding F fires again each time timer drops below zero, so the fire rate follows
                // the weapon's cooldown.
                fire();
            }
		}

		// Deliver damage
		if(photonView.isMine) {
            // After the wait, any built-up damage goes out in one takeDamage RPC to lastShot's
            // owner. For example, three hits of 20 inside the wait arrive as one 60.
            if(damageTimer < 0) {
                if(damageOutput > 0) {
                    lastShot.RPC("takeDamage", lastShot.owner, damageOutput, PhotonNetwork.player.name, false);
                    damageOutput = 0;
					damageTimer = 0.25f;
                }
            }
            else {
				damageTimer -= Time.deltaTime;
            }
		}

		// Check for Mobile firing
		if(photonView.isMine) {
            // The fire button is read only once timer falls under 20% of the cooldown. With a
            // cooldown of 0.5, it is read when less than 0.1 seconds remain, so isFiring keeps its
            // value through most of each shot.
            if(timer < currentWeapon.cooldown * 0.2f) {
				this.isFiring = GameManager.fireButton.isFiring && currentWeapon.clipAmmo > 0;
			}
		}

		// A copy owned elsewhere replays shots while isFiring is true; fire still waits on this
		// copy's own timer.
		if(!photonView.isMine && isFiring) {
			fire();
		}

		// Update timer
		timer -= Time.deltaTime;
	}

	public void playDryFire() {
		sound2.Stop();
		sound2.PlayOneShot(dryFire);
	}
    
    /// <summary>
    /// Spawns the named equipment prefab at position with its timer at 0 and the thrower as owner.
    /// It pushes the prefab along direction with 900 per unit plus 200 upward.
    /// </summary>
    [PunRPC]
    public void throwGrenade(String owner, String type, Vector3 position, Vector3 direction) {
        GameObject prefab = loadEquipment(type);
        if(prefab == null) {
            return;
        }
        GameObject grenade = (GameObject)Instantiate(prefab, position, Quaternion.identity);
        grenade.GetComponent<Equipment>().timer = 0;
        grenade.GetComponent<Rigidbody>().AddForce(direction * 900 + (Vector3.up * 200));
		grenade.GetComponent<Equipment>().owner = owner;
    }

    /// <summary>
    /// Works like throwGrenade, but with a push of only 50 along direction and no upward part.
    /// </summary>
    [PunRPC]
    public void dropGrenade(String owner, String type, Vector3 position, Vector3 direction) {
        GameObject prefab = loadEquipment(type);
        if(prefab == null) {
            return;
        }
        GameObject grenade = (GameObject)Instantiate(prefab, position, Quaternion.identity);
        grenade.GetComponent<Equipment>().timer = 0;
        grenade.GetComponent<Rigidbody>().AddForce(direction * 50);
		grenade.GetComponent<Equipment>().owner = owner;
    }

    /// <summary>
    /// Returns null for an empty name, a name with no resource, or a prefab without an Equipment
    /// component, so both grenade RPCs stop before Instantiate.
    /// </summary>
    private GameObject loadEquipment(String type) {
        if(string.IsNullOrEmpty(type)) {
            return null;
        }
        GameObject prefab = Resources.Load<GameObject>(type);
        if(prefab == null || prefab.GetComponent<Equipment>() == null) {
            return null;
        }
        return prefab;
    }
    
    /// <summary>
    /// Plays the flash overlay and its sound, and lowers look sensitivity for six seconds.
    /// </summary>
    public void handleFlashbang() {
		flashbangHandler.GetComponent<Animator>().SetTrigger("play");
		flashbangHandler.GetComponent<AudioSource>().Play();
		StartCoroutine(slowSensitivity());
    }
    
    /// <summary>
    /// Divides sensitivity by 1.5, then multiplies it back after six seconds. Scoping scales by a
    /// factor too, so the changes combine in any order: 12 with both applied becomes 2, and returns
    /// to 12 once both are undone.
    /// </summary>
    private IEnumerator slowSensitivity() {
        transform.GetComponent<TouchControl>().sensitivity = transform.GetComponent<TouchControl>().sensitivity / 1.5f;
        yield return new WaitForSeconds(6);
        transform.GetComponent<TouchControl>().sensitivity = transform.GetComponent<TouchControl>().sensitivity * 1.5f;
    }

    /// <summary>
    /// Sets clip and reserve of slots 0 and 1 to clipSize, then redraws the HUD slots.
    /// </summary>
    public void reloadBothWeapons() {
        getWeapon(weapons[0]).clipAmmo = Mathf.RoundToInt(getWeapon(weapons[0]).clipSize);
		getWeapon(weapons[0]).ammo = Mathf.RoundToInt(getWeapon(weapons[0]).clipSize);
        getWeapon(weapons[1]).clipAmmo = Mathf.RoundToInt(getWeapon(weapons[1]).clipSize);
		getWeapon(weapons[1]).ammo = Mathf.RoundToInt(getWeapon(weapons[1]).clipSize);
		updateSlots();
	}

	public void switchWeapon() {
		// Can't swap while reloading
		if(reloading) {
			return;
		}

		// Update current weapon to display
		if(weaponIndex == weapons.Length - 1) {
			weaponIndex = 0;
		}
		else {
			weaponIndex++;
		}
		switchWeapon(weaponIndex);
	}
	
	/// <summary>
	/// Receives the loadout RPC. It drops null arrays and out-of-range indexes, then hides every
	/// gun child. It sets weaponIndex to -1 so switchWeapon(index) hides no old gun and then shows
	/// the chosen one.
	/// </summary>
	[PunRPC]
	public void setWeapons(String[] newWeapons, String[] newSkins, int index) {
		if(newWeapons == null || newSkins == null || index < 0 || index >= newWeapons.Length) {
			return;
		}
		weapons = newWeapons;
		skins = newSkins;
		
		Transform weaponRoot = transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("r_arm").GetChild(0).GetChild(0);
		for(int i = 0; i < weaponRoot.childCount; i++) {
			weaponRoot.GetChild(i).gameObject.SetActive(false);
		}
		
		// Reads the saved quality again to apply the same light-probe setting that Start uses.
		int quality = Int32.Parse(Saving.getValue("quality"));
		if(quality == 1) {
			foreach(MeshRenderer render in transform.GetComponentsInChildren<MeshRenderer>()) {
				render.useLightProbes = false;
			}
		}
		
		weaponIndex = -1;
		switchWeapon(index);
	}

	[PunRPC]
	public void switchWeapon(int index) {
		// Prevent reloading through swap
		if(reloading) {
			return;
		}
		reloading = false;

		// Don't do anything if we already have this gun out
		if(weaponIndex == index) {
			return;
		}

		// Stops on an index outside the array or an empty slot, before any state changes.
		if(weapons == null || index < 0 || index >= weapons.Length || weapons[index] == null) {
			return;
		}
		// TrimEnd removes trailing spaces from the slot name before the child lookup; an unknown
		// name returns here, leaving the current gun in place.
		Transform nextGun = transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("r_arm").GetChild(0).GetChild(0).FindChild(weapons[index].TrimEnd());
		if(nextGun == null || nextGun.GetComponent<Weapon>() == null) {
			return;
		}

        // Unscope
        if(isLocal()) {
            // Unscoping must happen while currentWeapon is still the outgoing gun, because unscope
            // turns off that gun's own Camera child.
            if(currentWeapon is SemiAutomaticSniper || currentWeapon.hasScope) {
                unscope();
            }
        }

		// Disabled current gun
		if(weaponIndex != -1) {
			// The old gun is hidden after 0.3 seconds and the new one is shown after 0.5, so
			// neither is visible from 0.3 to 0.5.
			StartCoroutine(disableGun(gunTransform.gameObject));
		}

		weaponIndex = index;
		currentWeaponName = weapons[index].TrimEnd();
		gunTransform = nextGun;
		currentWeapon = gunTransform.GetComponent<Weapon>();
        if(isLocal()) {
            if(currentWeapon is SemiAutomaticSniper || currentWeapon.hasScope) {
                GameManager.gameShell.scopeBtn.SetActive(true);
            }
            else {
                GameManager.gameShell.scopeBtn.SetActive(false);
            }
        }
		GetComponent<Animator>().SetTrigger("swap");
        // The new weapon's animator controller replaces the old one right after the swap trigger
        // is set.
        GetComponent<Animator>().runtimeAnimatorController = currentWeapon.controller;
        StartCoroutine(enableGun());
		
		if(isLocal()) {
			GameObject slot1 = GameObject.Find("Slot1");
			GameObject slot2 = GameObject.Find("Slot2");
            // Slot1 turns yellow when slot 0 is held; any other index highlights Slot2 and greys
            // Slot1.
            if(weaponIndex == 0)
            {
                slot1.GetComponent<Image>().color = new Color(1.0f, 0.92f, 0.0f, 0.4f);
                slot2.GetComponent<Image>().color = new Color(0.8f, 0.8f, 0.8f, 0.4f);
            }
            else
            {
                slot2.GetComponent<Image>().color = new Color(1.0f, 0.92f, 0.0f, 0.4f);
                slot1.GetComponent<Image>().color = new Color(0.8f, 0.8f, 0.8f, 0.4f);
            }
            updateSlots();
			
            GameManager.crosshair.setMinimum(currentWeapon.recoil);
            GetComponent<TouchControl>().setSpeed(currentWeapon.movementModifier);
		}
		// A swap blocks shooting and reloading for 0.85 seconds.
		timer = 0.85f;
	}

	public bool isLocal() {
		return GetComponent<PhotonView>().isMine && !AI;
	}

	private IEnumerator disableGun(GameObject obj) {
		yield return new WaitForSeconds(0.3f);
		obj.SetActive(false);
	}

	private IEnumerator enableGun() {
		yield return new WaitForSeconds(0.5f);
		gunTransform.gameObject.SetActive(true);
		applySkin();
	}

	/// <summary>
	/// Finds the skin whose name matches this slot's entry and applies its texture. Children named
	/// or tagged Gun are retextured along with their direct children. Other children are retextured
	/// too, except MuzzleFlash and Camera.
	/// </summary>
	public void applySkin() {
		// Grenade has no skins
		if(currentWeapon is Grenade) {
			return;
		}
		if(skins == null || weaponIndex < 0 || weaponIndex >= skins.Length) {
			return;
		}
		// Check for blank skin
		if(skins[weaponIndex] != string.Empty) {
			foreach(WeaponSkin skin in currentWeapon.skins) {
				if(skin.name.Equals(skins[weaponIndex])) {
					for(int i = 0; i < gunTransform.childCount; i++) {
						if(gunTransform.GetChild(i).name.Equals("Gun") || gunTransform.GetChild(i).tag.Equals("Gun")) {
							Transform gun = gunTransform.GetChild(i);
							if(gun.GetComponent<MeshRenderer>() != null) {
								// The material property gives this renderer its own material copy,
								// so the texture change stays on this gun.
								gun.GetComponent<MeshRenderer>().material.mainTexture = skin.texture;
							}
							for(int j = 0; j < gun.childCount; j++) {
								if(gun.GetChild(j).GetComponent<MeshRenderer>() != null) {
									gun.GetChild(j).GetComponent<MeshRenderer>().material.mainTexture = skin.texture;
								}
							}
						}
						else if(!gunTransform.GetChild(i).name.Equals("MuzzleFlash") && !gunTransform.GetChild(i).name.Equals("Camera")) {
							if(gunTransform.GetChild(i).GetComponent<MeshRenderer>() != null) {
								gunTransform.GetChild(i).GetComponent<MeshRenderer>().material.mainTexture = skin.texture;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Acts as a toggle: when already scoped it unscopes. SemiAutomaticSniper uses the scope
	/// overlay and other scoped weapons use scope2. The weapon's Camera child replaces the head's
	/// Main Camera, and sensitivity is divided by 4, so 8 becomes 2.
	/// </summary>
	public void scope() {
        if(currentWeapon is SemiAutomaticSniper || currentWeapon.hasScope) {
            if(scoped) {
                unscope();
            }
            else {
				if(currentWeapon is SemiAutomaticSniper) {
					GameManager.gameShell.scope.SetActive(true);
				}
				else {
					GameManager.gameShell.scope2.SetActive(true);
				}
                GameManager.crosshair.obj.SetActive(false);
                currentWeapon.transform.FindChild("Camera").gameObject.SetActive(true);
                GetComponent<TouchControl>().cameraAnim = currentWeapon.transform.FindChild("Camera").gameObject.GetComponent<Animator>();
                GetComponent<TouchControl>().head.FindChild("Main Camera").gameObject.SetActive(false);
                scoped = true;
                GetComponent<TouchControl>().sensitivity = GetComponent<TouchControl>().sensitivity / 4;
            }
        }
	}

    /// <summary>
    /// Returns early when not scoped, so sensitivity is multiplied by 4 only after a matching
    /// divide in scope.
    /// </summary>
    public void unscope() {
        if(!scoped) {
            return;
        }
        GameManager.crosshair.obj.SetActive(true);
		GameManager.gameShell.scope.SetActive(false);
		GameManager.gameShell.scope2.SetActive(false);
        GetComponent<TouchControl>().head.FindChild("Main Camera").gameObject.SetActive(true);
        GetComponent<TouchControl>().cameraAnim = GetComponent<TouchControl>().head.FindChild("Main Camera").GetComponent<Animator>();
        currentWeapon.transform.FindChild("Camera").gameObject.SetActive(false);
        scoped = false;
        GetComponent<TouchControl>().sensitivity = GetComponent<TouchControl>().sensitivity * 4;
    }
    
    /// <summary>
    /// True once the shared countdown has run out.
    /// </summary>
    public bool readyToFire() {
        return timer < 0;
    }

	/// <summary>
	/// Fires up to three shots, cooldown/3 apart, and stops at the first shot currentWeapon.fire
	/// refuses. With a cooldown of 0.6, shots come at 0, 0.2 and 0.4, and fire has set timer to
	/// 1.1, so the next burst starts after all three.
	/// </summary>
	private IEnumerator burst() {
		for(int i = 0; i < 3; i++) {
			if(currentWeapon.fire()) {
				GetComponent<Animator>().SetTrigger("shoot");
				if(!currentWeapon.melee && !(currentWeapon is Grenade)) {
					if(sIndex == 0) {
						sound.Stop();
						sound.PlayOneShot(currentWeapon.soundEffect);
					}
					else {
						sound2.Stop();
						sound2.PlayOneShot(currentWeapon.soundEffect);
					}
					
					sIndex++;
					if(sIndex == 2) {
						sIndex = 0;
					}
					
					StartCoroutine(muzzleFlash());
					updateSlots();
				}
				yield return new WaitForSeconds(currentWeapon.cooldown / 3);
			}
			else {
				break;
			}
		}
	}

    /// <summary>
    /// Replays a burst's three animations, sounds and flashes without calling currentWeapon.fire,
    /// so no ammo is spent on this copy.
    /// </summary>
    private IEnumerator remoteBurst() {
		for(int i = 0; i < 3; i++) {
			if(!currentWeapon.melee && !(currentWeapon is Grenade)) {
				GetComponent<Animator>().SetTrigger("shoot");
				
                if(sIndex == 0) {
                    sound.Stop();
                    sound.PlayOneShot(currentWeapon.soundEffect);
                }
                else {
                    sound2.Stop();
                    sound2.PlayOneShot(currentWeapon.soundEffect);
                }
                
                sIndex++;
                if(sIndex == 2) {
                    sIndex = 0;
                }
				
				StartCoroutine(muzzleFlash());
			}
			yield return new WaitForSeconds(currentWeapon.cooldown / 3);
		}
	}

	/// <summary>
	/// Has three paths: AI copies play effects and reset the timer, the owning client spends ammo
	/// through currentWeapon.fire, and other copies only replay effects. None of them runs until
	/// timer is below zero.
	/// </summary>
	public void fire() {
        if(timer < 0) {
            if(AI) {
                GetComponent<Animator>().SetTrigger("shoot");
                if(!currentWeapon.melee) {
                    sound.Stop();
                    sound.PlayOneShot(currentWeapon.soundEffect);
                    StartCoroutine(muzzleFlash());
                }
                timer = currentWeapon.cooldown;
            }
            else {

				// Log stats
				if(GameManager.survivalMode && photonView.isMine && canFire) {
					((WaveSurvival)GameManager.gameShell).shotsFired++;
				}

                if(photonView.isMine) {
                    if(!canFire) {
                        return;
                    }
                    
                    // Burst weapons hand their shots to the coroutine. The extra 0.5 seconds on
                    // timer keeps a new burst from starting during the current one.
                    if(currentWeapon is BurstFireWeapon) {
                        StartCoroutine(burst());
                        timer = currentWeapon.cooldown + 0.5f;
                        isFiring = true;
                        return;
                    }
                    
    				// currentWeapon.fire decides whether a shot happens. On false, timer is not
    				// reset, so the next frame can try again.
    				if(currentWeapon.fire()) {
                        // The shoot animation is skipped while scoped.
                        if(!scoped) {
    					    GetComponent<Animator>().SetTrigger("shoot");
                        }
    					
    					if(!currentWeapon.melee && !(currentWeapon is Grenade)) {
        					if(sIndex == 0) {
    						    sound.Stop();
    						    sound.PlayOneShot(currentWeapon.soundEffect);
        					}
        					else {
            					sound2.Stop();
    						    sound2.PlayOneShot(currentWeapon.soundEffect);
        					}
        					
        					sIndex++;
        					if(sIndex == 2) {
        						sIndex = 0;
        					}
    						
    						StartCoroutine(muzzleFlash());
    					}
    					timer = currentWeapon.cooldown;
    					updateSlots();
    					isFiring = true;
    				}
                }
                else {
                    // Copies owned elsewhere replay a burst as effects only, with the same timer
                    // as the owning client.
                    if(currentWeapon is BurstFireWeapon) {
                        StartCoroutine(remoteBurst());
                        timer = currentWeapon.cooldown + 0.5f;
                        isFiring = true;
                        return;
                    }
                    GetComponent<Animator>().SetTrigger("shoot");
					if(!currentWeapon.melee && !(currentWeapon is Grenade)) {
    					if(sIndex == 0) {
							sound.Stop();
							sound.PlayOneShot(currentWeapon.soundEffect);
    					}
    					else {
        					sound2.Stop();
					        sound2.PlayOneShot(currentWeapon.soundEffect);
    					}
    					
    					sIndex++;
    					if(sIndex == 2) {
    						sIndex = 0;
    					}
    					
    					StartCoroutine(muzzleFlash());
					}
                    timer = currentWeapon.cooldown;
                }
            }
		}
	}

	public void playSound() {
		sound.Stop();
		sound.PlayOneShot(currentWeapon.soundEffect);
	}

	/// <summary>
	/// Plays only the reload animation on other clients; ammo is handled by the owning client.
	/// </summary>
	[PunRPC]
	public void remoteReload() {
		GetComponent<Animator>().SetTrigger("reload");
	}

	/// <summary>
	/// Needs the countdown over, a clip that is not full and no reload under way.
	/// currentWeapon.reload is checked last, so it runs only when the other conditions hold.
	/// </summary>
	public void reload() {
		if(timer < 0 && currentWeapon.clipAmmo != currentWeapon.clipSize && !reloading && currentWeapon.reload()) {
			reloading = true;
            if(currentWeapon is SemiAutomaticSniper || currentWeapon.hasScope) {
                unscope();
            }
			GetComponent<Animator>().SetTrigger("reload");
			StartCoroutine(reloadSounds());
			timer = currentWeapon.reloadLength;
			photonView.RPC("remoteReload", PhotonTargets.Others);
		}
	}

	/// <summary>
	/// Cue times count from the start of the reload, so each wait subtracts the time already spent.
	/// With clipOut 0.5, clipIn 1.2 and chamber 1.8, the waits are 0.5, 0.7 and 0.6. A time of -1
	/// or less skips that cue.
	/// </summary>
	private IEnumerator reloadSounds() {
		float timeSoFar = 0;
		AudioSource channel = null;
		
		// Stop previous sound, and alternate sound channels
		if(sIndex == 0) {
			sound.Stop();
			channel = sound;
		}
		else {
			sound2.Stop();
			channel = sound2;
		}
		
		sIndex++;
		if(sIndex == 2) {
			sIndex = 0;
		}
		
		if(currentWeapon.clipOutTime > -1) {
			yield return new WaitForSeconds(currentWeapon.clipOutTime);
			channel.Stop();
			channel.PlayOneShot(currentWeapon.clipOut);
			timeSoFar += currentWeapon.clipOutTime;
		}
		if(currentWeapon.clipInTime > -1) {
			yield return new WaitForSeconds(currentWeapon.clipInTime - timeSoFar);
			channel.Stop();
			channel.PlayOneShot(currentWeapon.clipIn);
			timeSoFar = currentWeapon.clipInTime;
		}
		if(currentWeapon.chamberTime > -1) {
			yield return new WaitForSeconds(currentWeapon.chamberTime - timeSoFar);
			channel.Stop();
			channel.PlayOneShot(currentWeapon.chamber);
		}
	}

	/// <summary>
	/// Looks up a gun child by exact name and returns its Weapon; callers must pass the name of an
	/// existing child.
	/// </summary>
	public Weapon getWeapon(string name) {
		return transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0).FindChild("r_arm").GetChild(0).GetChild(0).FindChild(name).GetComponent<Weapon>();
	}

	/// <summary>
	/// Infected players see dashes and None in every slot. Otherwise each gun slot shows
	/// clip/reserve, such as 12/30, in red when a non-melee clip is empty. Sprites load from
	/// Resources by the weapon object name without spaces.
	/// </summary>
	public void updateSlots() {
		if(GameManager.gameMode.Equals("infected") && ((Infected)GameManager.gameShell).infected) {
			GameObject slot = GameManager.gameShell.slots[0];
			slot.transform.GetChild(0).GetComponent<Text>().color = Color.white;
			slot.transform.GetChild(0).GetComponent<Text>().text = ("-");
			slot.transform.GetChild(1).GetComponent<Text>().text = "None";
			
			slot = GameManager.gameShell.slots[1];
			slot.transform.GetChild(0).GetComponent<Text>().color = Color.white;
			slot.transform.GetChild(0).GetComponent<Text>().text = ("-");
			slot.transform.GetChild(1).GetComponent<Text>().text = "None";
			
			slot = GameManager.gameShell.slots[2];
			slot.transform.GetChild(0).GetComponent<Text>().color = Color.white;
			slot.transform.GetChild(0).GetComponent<Text>().text = ("-");
			
			slot = GameManager.gameShell.slots[3];
			slot.transform.GetChild(0).GetComponent<Text>().color = Color.white;
			slot.transform.GetChild(0).GetComponent<Text>().text = ("-");
			slot.transform.GetChild(1).GetComponent<Text>().text = "None";
			return;
		}

		GameObject object1 = GameManager.gameShell.slots[0];
        Weapon w1 = getWeapon(weapons[0].TrimEnd());
		object1.transform.GetChild(0).GetComponent<Text>().color = Color.white;
		if(w1.clipAmmo == 0 && !w1.melee) {
			object1.transform.GetChild(0).GetComponent<Text>().color = Color.red;
		}
		object1.transform.GetChild(0).GetComponent<Text>().text = (!w1.melee ? (w1.clipAmmo + "/" + w1.ammo) : "-");
		object1.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>(w1.name.Replace(" ", string.Empty));
		object1.transform.GetChild(1).GetComponent<Text>().text = displayNames[0];

		GameObject object2 = GameManager.gameShell.slots[1];
        Weapon w2 = getWeapon(weapons[1].TrimEnd());
		object2.transform.GetChild(0).GetComponent<Text>().color = Color.white;
		if(w2.clipAmmo == 0 && !w2.melee) {
			object2.transform.GetChild(0).GetComponent<Text>().color = Color.red;
		}
		object2.transform.GetChild(0).GetComponent<Text>().text = (!w2.melee ? (w2.clipAmmo + "/" + w2.ammo) : "-");
		object2.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>(w2.name.Replace(" ", string.Empty));
		object2.transform.GetChild(1).GetComponent<Text>().text = displayNames[1];

		// The melee slot has no ammo text, so its children are ordered differently: child 1 holds
		// the image and child 0 the name.
		GameObject object3 = GameManager.gameShell.slots[2];
        Weapon w3 = getWeapon(weapons[2].TrimEnd());
		object3.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>(w3.name.Replace(" ", string.Empty));
		object3.transform.GetChild(0).GetComponent<Text>().text = displayNames[2];

		GameObject object4 = GameManager.gameShell.slots[3];
		Weapon w4 = getWeapon(weapons[3].TrimEnd());
		// The equipment slot shows the equipmentAmmo count instead of clip and reserve.
		object4.transform.GetChild(0).GetComponent<Text>().text = ("" + equipmentAmmo);
		object4.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>(w4.name.Replace(" ", string.Empty));
		object4.transform.GetChild(1).GetComponent<Text>().text = displayNames[3];
	}

	//Makes gun flash when fired
	private IEnumerator muzzleFlash() {
		// The integer Random.Range excludes its maximum, so the index runs from 0 to Length-1. The
		// flash renderer stays on for 0.07 seconds.
		gunTransform.FindChild("MuzzleFlash").FindChild("Cube").GetComponent<MeshRenderer>().material.mainTexture = muzzleFlashes[UnityEngine.Random.Range(0, muzzleFlashes.Length)];
		gunTransform.FindChild("MuzzleFlash").FindChild("Cube").GetComponent<MeshRenderer>().enabled = true;
		yield return new WaitForSeconds(0.07f);
		gunTransform.FindChild("MuzzleFlash").FindChild("Cube").GetComponent<MeshRenderer>().enabled = false;
	}
	
	/// <summary>
	/// Returns the nearest hit within dist whose transform is not this one, and outputs its point.
	/// With no such hit it returns null and Vector3.zero. RaycastAll returns hits in no set order,
	/// so each hit is compared by distance.
	/// </summary>
	public Transform FindClosestHitObject(Ray ray, out Vector3 hitPoint, int dist) {
		RaycastHit[] hits = Physics.RaycastAll (ray);
		Transform closestHit = null;
		float distance = 0;
		hitPoint = Vector3.zero;
		
		foreach (RaycastHit hit in hits) {
			if (hit.transform != transform) {
				if (closestHit == null || hit.distance < distance) {
					// Check for max range
					if (hit.distance > dist) {
						continue;
					}
					
					closestHit = hit.transform;
					distance = hit.distance;
					hitPoint = hit.point;
				}
			}
		}
		
		return closestHit;
	}

}
