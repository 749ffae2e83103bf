using UnityEngine;

public class SurvivalAI : MonoBehaviour {
	
	private NavMeshAgent agent; //the enemy ai owner
	private WeaponControl control; //used to fire
	private Animator anim; //the enemy animator
	private float timer = 0f; //used to operate checks
	private Transform player; //who to look for
	private bool canSee = false; //if the player is in sight
	public string skin = ""; //their skin
	
	void Start () {
		//set basic variables
		agent = this.GetComponent<NavMeshAgent>();
		control = this.GetComponent<WeaponControl>();
		anim = this.GetComponent<Animator>();
		//set basic AI settings
		control.AI = true;
		string[] names = new string[] {getWeapon(), "Pistol"};
		string[] mods = new string[] {"Stock", "Stock"};
		control.setWeapons (names, mods, 0);
		Weapon gun = control.getWeapon(names[0]);
		// Cooldown scales by ten over the wave: wave 5 doubles it and wave 20 halves it. Only the
		// primary gun is scaled.
		gun.cooldown = gun.cooldown / (((WaveSurvival)GameManager.gameShell).wave/10f);
		gun.damage = 1;
		// Wave 7 gives 2 + 3 = 5 health.
		GetComponent<Health>().health = Mathf.FloorToInt(2+((WaveSurvival)GameManager.gameShell).wave/2);
		skin = getSkin ();
		// The texture is loaded from Resources under the skin name followed by "Skin".
		transform.GetChild (0).GetChild (1).GetComponent<SkinnedMeshRenderer>().material.mainTexture = Resources.Load ((skin+"Skin")) as Texture;
		player = GameManager.gameShell.localPlayer;
	}
	
	void Update () {
		//validity checks
		if(GameManager.gameShell==null){
			return;
		}
		if(GameManager.getGameState()!=GameState.InProgress){
			return;
		}
		//chase the player or fire at him
		if (canSee) {
			agent.Stop();
			if(control.readyToFire()){
				control.fire();
				player.GetComponent<Health>().takeDamage(1, "Enemy", false);
				bl_IndicatorUtils.SetIndicator(this.gameObject);
			}
		}else if(timer<0f){
			agent.Resume();
			agent.SetDestination(player.position);
			canSee = canSeePlayer();
			this.timer = 1.2f;
			anim.SetBool("walking", !canSee);
		}
		//update the ai
		if(timer<0f){
			canSee = canSeePlayer();
			transform.LookAt(player); //this is a bit hacky
			this.timer = 1.2f;
			anim.SetBool("walking", !canSee);
		}
		this.timer-=Time.deltaTime;
	}

	//choose a random skin
	public string getSkin(){
		return StoreManager.randomOfType ("Skins2").name; //find a skin of type Skins2 randomly
	}	

	//when we get a weapon, determine what weapon
	public string getWeapon(){
		WaveSurvival surv = (WaveSurvival)GameManager.gameShell; //the game mode
		int chance = 0;
		// Random.Range with ints excludes the top, so chance is 1 to 99. "<25" hits 24 of 99
		// values and "<60" hits 59 of 99.
		if(surv.wave<4){
			chance = Random.Range(1,100);
			if(chance<25){
				return "BattleRifle";
			}else{
				return "TrainingRifle";
			}
		}else if(surv.wave<8){
			chance = Random.Range(1,100);
			if(chance<60){
				return "BattleRifle";
			}else{
				return "TrainingRifle";
			}
		}else if(surv.wave<10){
			chance = Random.Range(1,100);
			if(chance<25){
				return "MarksmanRifle";
			}else{
				return "BattleRifle";
			}
		}else if(surv.wave<12){
			chance = Random.Range(1,100);
			if(chance<60){
				return "MarksmanRifle";
			}else{
				return "BattleRifle";
			}
		}else if(surv.wave>=12){
			return "MarksmanRifle";
		}else{
			return "TrainingRifle";
		}
	}

	bool canSeePlayer(){
		Vector3 dir = transform.forward;
		Ray enemyRay = new Ray(transform.position, dir);
		Vector3 point;
		Transform t = Util.FindClosestHitObjectAI(enemyRay, out point, 50);
		if(t!=null){
			// Sight holds only when the hit belongs to the local player's hierarchy. No hit means
			// out of sight.
			return t.root.Equals(GameManager.gameShell.localPlayer);
		}else{
			return false;
		}
	}
}
