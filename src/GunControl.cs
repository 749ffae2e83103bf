using UnityEngine;

public class GunControl : MonoBehaviour {
	public AudioClip reloadSound; //its own Reload Sound
	public AudioClip sound; //Sound Drop


	private float timer = 0f; //reload timer
	private bool shoot; //if the shot button is pressed

	void Start () {
	
	}
	

	void Update () {
		//reloading
		if(Input.GetKeyDown (KeyCode.R)){
			GetComponent<Animator>().SetTrigger("reload");
			GetComponent<AudioSource>().PlayOneShot(reloadSound);
			timer = 1.6f;
		}
		//shooting
		GetComponent<Animator>().SetBool("shooting", Input.GetKey (KeyCode.Space));
		timer-=Time.deltaTime;
	}
}
