using UnityEngine;

public class CLswitch : MonoBehaviour {
  
	public Animator animator;
	private bool switched;

	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator>();
		if(animator == null){
			Debug.LogError("Switch " + name + " has no Animator");
		}
	}

	void OnTriggerEnter(Collider other){
		// Each switch opens only the nearest pending doors, removing them from the list so a later
		// switch opens the next set. Only its first entry does: a carriage or a second entry opens none.
		GameObject doors = switched ? null : GameManager.GetInstance().GetComponent<CLtriggerableList>().PopNext(CLtriggerableList.e_type.Doors );
		switched = true;
		if(doors != null){
			doors.GetComponent<CLdoors>().Open();	
		}


		if(animator != null){
			animator.SetTrigger("on");
		}
	}}
