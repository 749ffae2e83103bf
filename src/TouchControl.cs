/*
 * Drives the local player's first-person movement on touch screens: each frame it applies jump and
 * gravity, moves by the on-screen joystick relative to facing, and turns touches right of the
 * screen middle into yaw and body pitch. Start must run first to cache components, screen sizes,
 * the camera and body transforms and the joystick; setSpeed and doJump are called from outside and
 * change state that Update reads.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TouchControl : MonoBehaviour {

	CharacterController cc;
	Footsteps footsteps;
	PhotonView photonView;
	Animator anim;
	public Animator cameraAnim;

	Transform camera;

	public Transform head;
	Transform body;

	bool isMoving = false;
	bool isLooking = false;

	Vector2 lastMove = Vector2.zero;
	Vector2 lastLook = Vector2.zero;

	Vector2 curMove = Vector2.zero;
	Vector2 curLook = Vector2.zero;

	float curDif = 0;
	int mid;
	public float moveSpeed = 4f;

	public float sensitivity = 1f;

	public float Speed = 2.4f;
	float baseSpeed = 2.7f;

	public float jump = 0f;

	public float down = 0f;
	float gravity = 20f;
	float factor;
	float height;
	float width;

	public bool grounded = false;

	float jumpTimer = 0;

	//Var
	bl_Joystick Joystick;
	// Use this for initialization
	void Start () {
		mid = Screen.width /2;
		height = Screen.height;
		width = Screen.width;
		factor = (Screen.width/20);
		photonView = GetComponent<PhotonView>();
		cc = GetComponent<CharacterController>();
		footsteps = GetComponent<Footsteps>();
		anim = GetComponent<Animator>();
		camera = transform.FindChild("Body").GetChild(0).GetChild(0)
						.GetChild(0).GetChild(0).FindChild("head").GetChild(0);
		body = transform.FindChild("Body").GetChild(0).GetChild(0).GetChild(0).GetChild(0);
		cameraAnim = camera.GetComponent<Animator>();

		// A missing sensitivity preference is created with the default 1, so later reads find it.
		if(PlayerPrefs.HasKey("sensitivity")){
		    sensitivity = PlayerPrefs.GetFloat("sensitivity");
		}else{
		    sensitivity = 1f;
		    PlayerPrefs.SetFloat("sensitivity",sensitivity);
		}

		if(PlayerPrefs.HasKey("music")){
			if(PlayerPrefs.GetInt("music") == 0){
				GameObject m = GameObject.Find("Music");
				if(m != null)
				{
					m.GetComponent<AudioSource>().Pause();
				}
			}
		}else{
			PlayerPrefs.SetInt("music",1);
		}

		//UI
		Joystick = GameObject.Find("Joystick").GetComponent<bl_Joystick>();
	}

	/// <summary>
	/// Speed is baseSpeed × modifier × a perk and infection bonus; with modifier 1, Lightweight and
	/// an infected player, 2.7 × 1.35 = 3.645.
	/// </summary>
	public void setSpeed(float modifier){
		float mod = 1f;
		if(GameManager.perk.Equals("Lightweight")){
			mod = 1.25f;
		}
		if(GameManager.gameMode.Equals("infected") && ((Infected)GameManager.gameShell).infected){
			mod += .1f;
		}
		Speed = baseSpeed * modifier * mod;
	}

	void OnTriggerEnter(Collider other){
		if(other.transform.name.Equals("PickupBonus")){
			other.GetComponent<PickupBonus>().use(photonView);
		}
	}

    public void doJump()
    {
        // jumpTimer blocks another jump for 0.3 seconds and also makes isGrounded report false
        // meanwhile, so a jump can't retrigger while still leaving the ground.
        if (jumpTimer > 0)
			return;
        if (cc.isGrounded || isGrounded())
        {
            down = 1f;
            jumpTimer = .3f;
            jump += 0.45f;
            grounded = false;
        }
    }

	public bool isGrounded(){
		if(jumpTimer > 0)
			return false;

		Vector3 dir = -transform.up;
		Ray r = new Ray(transform.position,dir );
		Vector3 p;
		Transform x = Util.FindClosestHitObject(r,out p,2);
		// Ground counts only when the ray hits something whose root is neither the local player
		// nor tagged Player.
		if(x != null)
			if(!x.root.Equals(GameManager.gameShell.localPlayer) && !x.root.tag.Equals("Player"))
			{ 
				return true;
			}
		return false;
	}

	// Update is called once per frame
	void Update () {
		if(GameManager.gameShell == null){
            return;
        }
        if(GameManager.getGameState() == GameState.PostGame)
            return;
		if(jumpTimer > 0)
			jumpTimer -= Time.deltaTime;

		if(Input.GetKeyDown(KeyCode.Space))
		{
			doJump();
		}
		if(cc.isGrounded){
			grounded = true;
		}
		float smoothDelta = Time.smoothDeltaTime;


		isLooking = false;
		isMoving = false;

		Vector3 gravDir = Vector3.zero;
		// While jump is positive the player rises by jump × deltaTime × 16 and jump drains one
		// unit per second, so a 0.45 jump lasts about 0.45 seconds.
		if(jump > 0)
		{
			gravDir.y += (jump) * Time.deltaTime *16;
			jump -= Time.deltaTime;
			down = 1f;
		}
		else
		{
			// Falling speed grows by gravity each second until it reaches 20, and resets to 1 on
			// landing.
			if(down < gravity)
			{
				down += (gravity)* Time.deltaTime;
			}
			gravDir.y -= (down)*smoothDelta;
            if(!cc.isGrounded){

			}else{
				down = 1f;
			}
		}
        cc.Move(gravDir);
        
         // grab from joystick
        float curY = Joystick.Vertical;
        float curX = Joystick.Horizontal;
		Vector3 moveV = new Vector3(curX,0,curY) * Time.deltaTime*Speed;
		cameraAnim.SetBool("walking", Joystick.active);
         anim.SetBool("walking", Joystick.active);
		// Converts joystick input from local to world space so forward follows the player's
		// facing.
		moveV = transform.TransformDirection(moveV);
		cc.Move(moveV);

		if(!isLooking){
			for(int i = 0; i < Input.touchCount; i++){
				Touch t = Input.GetTouch(i);
				// Only touches right of the screen middle that moved this frame turn the view,
				// using the same pitch limits as TouchCamera.
				if(t.position.x > mid){
					Vector2 posF = t.deltaPosition;
					if(t.phase == TouchPhase.Moved){
						float x = posF.x / factor * 2000 * Time.deltaTime*sensitivity;
						float y = posF.y / factor * 2000 * Time.deltaTime*sensitivity;
						isLooking = true;
						transform.Rotate(0, x, 0);
						if(y > 0 && curDif < 43){
						    body.Rotate(0,-y,0);
						    curDif+=y;
						}
						if(y < 0 && curDif > -60){
						    body.Rotate(0,-y,0);
						    curDif+=y;
						}
					}
				}
			}
		}
        
		if(!isLooking){
			curLook = Vector2.zero;
			lastLook = Vector2.zero;
		}
	} 
}
