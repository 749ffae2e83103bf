using UnityEngine;

public class DeletePrefs : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // These two social keys are cleared every time this object starts, before anything else
        // can read them.
        PlayerPrefs.DeleteKey("socialHash");
        PlayerPrefs.DeleteKey("socialID");
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
