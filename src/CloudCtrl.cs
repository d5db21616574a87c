/*
 * Drives one map prefab on the map screen: two cloud objects that cover a locked map, three lock
 * models for the map's three area slots, and the spawning of the hand car. GameUI_Map shows the
 * clouds on locked maps and calls OpenCloud to slide them apart when a map opens. It calls a
 * HiedLock method to spin a lock; the spin's callback hides that lock and calls
 * GameUI_Map.LockIconHideComplete, which in turn calls CreateHandlerCar for the new slot. iTween
 * finds each callback here by its method name, so renaming one breaks the chain without a compile
 * error.
 */
using UnityEngine;
using System.Collections;

public class CloudCtrl : MonoBehaviour {
	public GameObject cound1;
	public GameObject cound2;

	/// <summary>
	/// One lock per area slot of this map, where the slot is the area id % 3, so lock1 belongs to
	/// ids 0, 3, 6 and so on.
	/// </summary>
	public GameObject lock1;
	public GameObject lock2;
	public GameObject lock3;

	float Cloud_1_targetX;
	float Cloud_2_targetX;

	float velocity = 3;

	public Transform mapTran;

	/// <summary>
	/// Spawn markers for the hand car, indexed by the same slot 0 to 2 as the locks.
	/// </summary>
	public Transform[] handlerCarTransform;

	bool flag=false;

	public void SetCloudActive(bool active)
	{
		cound1.SetActive (active);
		cound2.SetActive (active);
	}

	void cloud1RotateEnd()
	{
		lock1.SetActive (false);

		Game.GetInstance ().gameUI_map.LockIconHideComplete ();
	}

	void cloud2RotateEnd()
	{
		lock2.SetActive (false);
		Game.GetInstance ().gameUI_map.LockIconHideComplete ();
	}

	void cloud3RotateEnd()
	{
		lock3.SetActive (false);
		Game.GetInstance ().gameUI_map.LockIconHideComplete ();
	}


	public void HiedLock1()
	{
		
		// "cloud1RotateEnd" must match a method on this object, because oncompletetarget sends the
		// callback here rather than to lock1.
		iTween.RotateTo(lock1,iTween.Hash("y",1800,"easeType","linear","delay",0,"oncomplete","cloud1RotateEnd","oncompletetarget",gameObject));
	}

	public void HiedLock2()
	{
		iTween.RotateTo(lock2,iTween.Hash("y",1800,"easeType","linear","delay",0,"oncomplete","cloud2RotateEnd","oncompletetarget",gameObject));
	}

	public void HiedLock3()
	{
		iTween.RotateTo(lock3,iTween.Hash("y",1800,"easeType","linear","delay",0,"oncomplete","cloud3RotateEnd","oncompletetarget",gameObject));
	}

	public void SetLockModelActive_1(bool active)
	{
		lock1.SetActive (active);
	}

	public void SetLockModelActive_2(bool active)
	{
		lock2.SetActive (active);
	}

	public void SetLockModelActive_3(bool active)
	{
		lock3.SetActive (active);
	}

	public GameObject CreateHandlerCar(int index)
	{
		// The car goes under mapTran, at the marker's world position and with the marker's local
		// rotation, and its scale is reset to 1; GameUI_Map keeps the returned car in its
		// handleCar field.
		GameObject handler = Instantiate (Game.GetInstance().trackList.prefab_buffer_mapHandcar);

		handler.transform.parent = mapTran;
		handler.transform.position = handlerCarTransform [index].position;
		handler.transform.localRotation = handlerCarTransform [index].localRotation;
		handler.transform.localScale = Vector3.one;

		HandCar car = handler.GetComponent<HandCar>();
		CharacterTypes characterTypes = GameManager.GetInstance().characterTypes;

		// Characters are added only when both the HandCar component and the character table exist.
		// SetParent with false keeps each character's local pose relative to its locator.
		if (car != null && characterTypes != null) {
			GameObject characterPrefab1;
			GameObject characterPrefab2;

			characterTypes.ChooseHandCarCharacterPair(out characterPrefab1, out characterPrefab2, CLsaveData.GetInstance().trySelectCharaterId);

			GameObject characterObj = Instantiate(characterPrefab1);
			characterObj.layer=LayerMask.NameToLayer("Map");
			characterObj.transform.SetParent(car.characterLocator1, false);

			characterObj = Instantiate(characterPrefab2);
			characterObj.layer=LayerMask.NameToLayer("Map");
			characterObj.transform.SetParent(car.characterLocator2, false);
		}

		Animator animator = handler.GetComponent<Animator> ();
		if (animator != null) {
			animator.SetBool ("moving", true);
		}

		return handler;
	}


	void cloud1MoveEnd()
	{
		print ("cloud1MoveEnd");
	}
	void cloud2MoveEnd()
	{
		print ("cloud2MoveEnd");
	}

	public void OpenCloud()
	{
		Vector3 curCloud_1_pos = cound1.transform.position;
		Vector3 curCloud_2_pos = cound2.transform.position;

		// Each cloud moves 15 units from where it is now: cloud 1 toward +x and cloud 2 toward -x.
		// At iTween speed 5 the move takes 3 seconds.
		Cloud_1_targetX = curCloud_1_pos.x + 15;
		Cloud_2_targetX = curCloud_2_pos.x -15;

		Hashtable ht=new Hashtable();

		ht.Add("delay", 0);
		ht.Add("easeType", iTween.EaseType.linear);
		ht.Add("speed",5);
		ht.Add("position",new Vector3(Cloud_1_targetX,curCloud_1_pos.y,curCloud_1_pos.z));
		ht.Add("oncomplete","cloud1MoveEnd");
		ht.Add("oncompletetarget",gameObject);

		iTween.MoveTo(cound1,ht);

		Hashtable ht2=new Hashtable();
		ht2.Add("delay", 0);
		ht2.Add("easeType", iTween.EaseType.linear);
		ht2.Add("speed",5);
		ht2.Add("position",new Vector3(Cloud_2_targetX,curCloud_2_pos.y,curCloud_2_pos.z));

		ht2.Add("oncomplete","cloud2MoveEnd");
		ht2.Add("oncompletetarget",gameObject);

		iTween.MoveTo(cound2,ht2);
	}
}
