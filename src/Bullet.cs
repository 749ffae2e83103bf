using UnityEngine;

public class Bullet : MonoBehaviour {
	private TrailRenderer rend; //poorly done
	private Vector3 dest; //in case I fix it
	private float speed = 400f; //how fast
	private float life = 0.2f; //used to destroy it, but doesn't
	private float timer = 0f; //updates said life
	private bool run = false; //if we're active

	void Start () {
		rend = GetComponent<TrailRenderer>();
		rend.enabled = false;
		rend.time = 0.15f;
		// The trail stays hidden until startBullet runs.
		end ();
	}

	void FixedUpdate () {
		//if we're not active, we're not doing anything
		if (!run) {
			return;
		}
		//see if we're dead yet... lol
		timer+=Time.fixedDeltaTime;
		if(timer>=life){
			end();
		}
		//moving on
		if (Vector3.Distance (transform.position, dest) > 0.1f) {
			transform.position = Vector3.MoveTowards(transform.position, dest, speed * Time.fixedDeltaTime);
		}else{
			//if we're there, end the bullet trail
			end();
		}
	}

	//what generates the bullet effect
	public void startBullet(Vector3 start, Vector3 dest, Quaternion rot){
		// Resetting timer and run lets the same bullet be fired again after it ends.
		transform.position = start;
		transform.rotation = rot;
		this.dest = dest;
		rend.enabled = true;
		timer = 0f;
		run = true; 
	}

	//when the bullet ends
	private void end(){
		rend.enabled = false;
		run = false;
	}
}
