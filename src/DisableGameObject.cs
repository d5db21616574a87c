using UnityEngine;

public class DisableGameObject : MonoBehaviour {

	public bool enableGameObject = true;

	// Use this for initialization
	void Start () {
        // Applies the inspector flag at start; leaving it false hides the object immediately.
        OffObject(enableGameObject);
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	public void DisableObject(){
		gameObject.SetActive (false);
	}


	public void EnableObject(){
		gameObject.SetActive (true);
	}


    public void OffObject (bool active) {
		gameObject.SetActive (active);
	}
}
