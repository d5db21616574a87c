/*
 * Runs a train-station sequence of iTween moves whose completion callbacks chain by name. run3
 * moves the station away and hides the train, then shows the train and drives it to its stop,
 * which calls run1. run1 moves the station to its stop and starts the passenger coroutine. Each
 * passenger tweens along z, then gets physics and launches a coin. When all have finished, a
 * dialog shows the total score, and its callback calls run2. run2 moves the station off and sends
 * the train out, which closes the start UI. While isSteam is set, Update spawns steam tied to the
 * station's motion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StationObjCtrl : MonoBehaviour {

	public GameObject trainStation;//火车站对象
	public GameObject train;//火车对象

	public AudioSource audioSource1;//声音音源
	public AudioSource audioSource2;//声音音源

	private int alredyDrop = 0;//已经掉落现金的人数
	private bool isSteam = false;//是否喷蒸汽
	private Vector3 targetPos1 = new Vector3 (0f, 0f, 0f);//火车站第一次停下的位置
	private Vector3 targetPos2 = new Vector3 (-30f, 0f, 0f);//火车站第2次停下的位置
	private Vector3 targetPos3 = new Vector3 (40f, 0f, 0f);//火车站第3次移动的位置
	private Vector3 trainTarget = new Vector3 (9.55f, 0.2f, -3.178f);//火车站开门时火车第一次停下的位置
	private Vector3 trainTarget2 = new Vector3 (40f, 0.2f, -3.178f);//火车第二次移动的位置
	private float speed1 = 8f;//火车站第一次运动的速度
	private float speed2 = 15f;//火车站第2次运动的速度
	private float speed3 = 15f;//火车站第3次运动的速度
	/// <summary>
	/// PassangersMoveEnd clears this list once completions reach its count, so it must be filled
	/// again before the next run1.
	/// </summary>
	public List<GameObject> passangersObj = new List<GameObject>(1);//要掉钱的随机人对象
	/// <summary>
	/// Vector3.zero means "not yet recorded". It is never reset when steam stops, so later steam
	/// offsets are measured from the first nonzero station position recorded.
	/// </summary>
	private Vector3 lastPos = Vector3.zero;//蒸汽的上一位置
	void Update()
	{
		if (isSteam) {//车站有蒸汽的时候
			if (lastPos == Vector3.zero) {//第一次的时候就把天窗的高度上传
				lastPos = trainStation.transform.position;
			} else {//第一次上传了第后就创建了蒸汽
				// Passes the station's displacement from lastPos and its transform to the game's
				// steam spawner every frame.
				Game.GetInstance ().CreateStationTrainSteam (trainStation.transform.position - lastPos, trainStation.transform, true);
			}
		}
	}
	/// <summary>
	/// Each tween names its callback as a string, and oncompletetarget sends it to this object, so
	/// renaming run1End or any other callback breaks the chain.
	/// </summary>
	public void run1()//火车站第一次的动画
	{
		Hashtable args = new Hashtable ();
		args.Add ("easeType", iTween.EaseType.easeOutSine);
		args.Add ("speed", speed1);//移动速度
		args.Add ("position", targetPos1);//移动的位置
		args.Add ("oncomplete", "run1End");//移动完成后所调用的方法
		args.Add ("oncompletetarget", gameObject);//调用方法的对象
		//让火车站移动,实现火车站第一次弹开仓库门动画
		iTween.MoveTo (trainStation, args);
	}

	void run1End()//火车站第一次动画完成后所调用的方法
	{
		print ("到站了 ");
		audioSource2.Pause ();//暂停火车站的声音
		audioSource1.PlayOneShot (Game.GetInstance ().train.soundStopForDropoff);//火车站的音源播放trainDropOff中定义的声音

		// Steam turns off at the stop, while the passenger coroutine runs over the frames that
		// follow.
		StartCoroutine (PassangersDrop ());//开启协程，实现火车站给乘客掉钱
		isSteam = false;//不发射蒸汽
	}
		
	IEnumerator PassangersDrop()//火车站给乘客掉钱的协程
	{
		//掉钱的动画
		for (int i = 0; i < passangersObj.Count; i++) {
			PassangersMove (passangersObj [i]);//调用乘客移动到天窗的方法
			//每十个乘客等待一帧
			if (i % 10 == 0) {
				// Yields after passengers 0, 10, 20 and so on: the first starts alone in its
				// frame, and later frames each start ten.
				yield return 1;
			}

		}
	}




	/// <summary>
	/// Once the station has moved aside, sends the train out toward trainTarget2.
	/// </summary>
	void run2End()//火车站第二次移动所调用的方法
	{
		print ("run2End 火车要驶出屏幕");

		trainRun2 ();//车可以就可以移动火车displan
	}

	public void run2()//火车站第二次移动
	{
		Hashtable args = new Hashtable ();
		args.Add ("easeType", iTween.EaseType.easeInQuad);
		// The station waits one second before moving, but the sounds and steam start at once.
		args.Add ("delay", 1.0f);
		args.Add ("speed", speed2);//火车站移动的速度
		args.Add ("position", targetPos2);//火车站移动的位置
		args.Add ("oncomplete", "run2End"); //火车站移动完成所调用的方法
		args.Add ("oncompletetarget", gameObject);//调用该方法的对象
		//播放火车站的声音
		audioSource1.PlayOneShot (Game.GetInstance ().train.soundStartAfterPickup);
		audioSource1.PlayOneShot (Game.GetInstance ().train.unlock_something);
		audioSource2.Play ();
		//让火车站移动
		iTween.MoveTo (trainStation, args);
		isSteam = true;//开启发射蒸汽
	}

	public void run3()//火车站第三次移动的动画
	{
		audioSource1.PlayOneShot (Game.GetInstance ().train.military_boat_horn);
		// Only sets the clip; nothing in this method starts audioSource2.
		audioSource2.clip = Game.GetInstance ().train.steam_train_loop_fast;

		Hashtable args = new Hashtable ();
		args.Add ("easeType", iTween.EaseType.easeInOutSine);//移动的加速类型
		args.Add ("speed", speed3);//移动的速度
		args.Add ("position", targetPos3);//移动的位置
		args.Add ("oncomplete", "run3End");//移动完成后所调用的方法
		args.Add ("oncompletetarget", gameObject);//方法的对象
		//让火车站移动,实现火车站离开，出去的动画
		iTween.MoveTo (trainStation, args);
		isSteam = false;//不发射蒸汽
		
	}

	void run3End()//火车站第3次那个移动完后所调用的方法
	{
		print ("run3End");
		train.SetActive (false);//把火车Hide掉
		trainRun ();//调用显示火车的方法
	}
	
	void trainRunEnd()//火车站第2次移动后其中火车显示移动完后调用的方法
	{
		//火车已经停下了
		run1 ();//调用添加乘客的方法，不过会先及时车下乘客

	}

	void trainRun()//火车显示的移动方法
	{
		train.SetActive (true);//显示火车

		Hashtable args = new Hashtable ();
		args.Add ("delay", 0);//移动的延迟时间，单位秒
		args.Add ("easeType", iTween.EaseType.linear);//移动的加速类型
		// 16 units per second with the default speed1 of 8.
		args.Add ("speed", speed1*2f);//移动的速度
		args.Add ("position", trainTarget);//移动的位置
		args.Add ("oncomplete", "trainRunEnd");//移动完成后调用的方法
		args.Add ("oncompletetarget", gameObject);//调用方法的对象
		//执行移动
		iTween.MoveTo (train, args);
		//播放声音
		audioSource2.PlayOneShot (Game.GetInstance ().train.steam_train_loop_fast);
		isSteam = true;//发射蒸汽

	}

	void trainRunEnd2()
	{
		print ("火车开走了，看不到了");
		// Ends the sequence by calling the start-open UI's CloseButton.
		Game.GetInstance().gameUI_startOpen.CloseButton();

	}

    void trainRun2()
    {
        train.SetActive (true);

        Hashtable args = new Hashtable ();
        args.Add ("delay", 0);
        args.Add ("easeType", iTween.EaseType.linear);
        args.Add ("speed", speed1*2f);
        args.Add ("position", trainTarget2);
        args.Add ("oncomplete", "trainRunEnd2");
        args.Add ("oncompletetarget", gameObject);
        iTween.MoveTo (train, args);
    }
		
	void PassangersMoveEnd(GameObject passanger)//一个乘客到天窗动画移动完调用的方法
	{
		audioSource1.PlayOneShot (Game.GetInstance ().dropOffPassengerSound);//播放声音
		// Each finished tween hands over its own passenger; alredyDrop counts the completions.
		BoxCollider boxCollider = passanger.AddComponent <BoxCollider> ();//添加盒子碰撞器
		Rigidbody passangerBody = passanger.AddComponent <Rigidbody> ();//添加刚体
		GameObject coin = Instantiate (Game.GetInstance ().prefab_PassangerCoin);//创建要掉落的现金
		coin.transform.parent = transform;//设置父对象为火车站控制对象
		Rigidbody coinBody = coin.AddComponent <Rigidbody> ();//添加一个刚体
		coin.layer = LayerMask.NameToLayer ("Station");//设置对象的层级为Station层
		// Example: a passenger at z -2.0 gives -2.9, one at -3.0 gives -3.9 clamped to -3.36, and
		// one at -1.0 gives -1.9 clamped to -2.9.
		float playerZ = Mathf.Clamp(passanger.transform.position.z-0.9f,-3.36f,-2.9f);
		coin.transform.position = new Vector3 (passanger.transform.position.x, passanger.transform.position.y, playerZ);//设置物体出现的位置
        System.Random mRandom1 = new System.Random (alredyDrop);//产生一个相对独立的伪随机数生产器，保证产生的伪随机数可以预测.
        // An upward speed in [5.5, 7.5). The seed is the completion count, so the nth passenger to
        // finish gets the same power on every run.
        float power = mRandom1.Next(550,750)/100f;
		// TransformDirection turns the local up vector into world space using the coin's own
		// rotation.
		coinBody.velocity = coin.transform.TransformDirection(Vector3.up* power);//给掉出的现金一个速度
        System.Random mRandom2 = new System.Random (alredyDrop+100);
        // Drawn from the same seeded generator as power, so this speed in [1.4, 2.0) is also fixed
        // by completion order.
        float z = mRandom1.Next (140, 200) / 100f;
        // The velocity is given in this controller's local axes, pushing the passenger up and
        // toward negative z.
        passangerBody.velocity = transform.TransformDirection (new Vector3(0,power,-z));//给掉出的乘客一个速度
		alredyDrop++;//已经掉落现金的数量增加一
		// The count follows completion order, not list order.
		if (alredyDrop == passangersObj.Count) {//当已经掉落的人数等于全部乘客资深
			print("乘客已经全部上车");
			passangersObj.Clear();//清空已经掉落的玩家数量
			alredyDrop = 0;//初始化设置为0

			//弹出提示框
			Game.GetInstance().gameUI_dialogManager.ShowStandardDialog (string.Format( SmartLocalization.LanguageManager.Instance.GetTextValue("Station.givemoney"),Game.GetInstance ().gameUI_startOpen.getTotalScore()), SmartLocalization.LanguageManager.Instance.GetTextValue("Dialog.OK"), PassenagersDropUp, false);

		}

	}


	/// <summary>
	/// Passed to the score dialog as its callback, and continues the sequence with run2.
	/// </summary>
	void PassenagersDropUp ()//乘客上车后调用的方法
	{
		run2();
	}

	void PassangersMove(GameObject passanger )//随机乘客列表移动
	{
		Transform objPos = passanger.transform;//得到坐标
		Vector3 targetPassPos = objPos.position;//得到乘客图片的坐标
		// The seed is the sum of the coordinates times 100, so passengers at the same position
		// pick the same z.
		System.Random rand = new System.Random ((int)((targetPassPos.x+targetPassPos.y+targetPassPos.z)*100));//创建一个随机对象
		float z = rand.Next (100, 300) / 100f;//产生一个[1,3)之间的随机浮点数
		// Only z changes, so the passenger slides straight to a z between -3 and -1.
		Vector3 targetPos = new Vector3 (targetPassPos.x, targetPassPos.y, 0 - z);//产生一个位置

		Hashtable args = new Hashtable ();
		args.Add ("delay", 0);
		args.Add ("easeType", iTween.EaseType.linear);
		args.Add ("speed", 1f);
		args.Add ("position", targetPos);
		// oncompleteparams hands this passenger to PassangersMoveEnd.
		args.Add ("oncomplete", "PassangersMoveEnd");//移动完成后调用的方法
		args.Add ("oncompletetarget", gameObject);//调用方法的对象
		args.Add ("oncompleteparams", passanger);
		iTween.MoveTo (passanger, args);
	}
}
