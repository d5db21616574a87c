/*
 * Runs the map screen, where a separate map camera slides along z over a row of map prefabs, each
 * holding three area ids, and a hand car marks the current area. _Start must run before show,
 * since it finds the cameras and sets the camera bounds. show swaps to the map camera, fills the
 * texts and builds the maps one per frame; close swaps back and destroys them. Swipes move the
 * camera and snap it to the nearest map, and the Start button shows only over a map with an
 * unlocked area. Exploring pays for the next area, saves it, then chains CloudCtrl's cloud and
 * lock animations, LockIconHideComplete and the unlock dialog, which ends the explore.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;
public class GameUI_Map : MonoBehaviour {
    public GameObject MapUI;

    public GameObject startButton;

	public GameObject exportButton;

    public Text titleNameText;
    public Text startText;
    public Text nextStationText;
    public Text explore;
    public Text exploreMapName;
    public Text exploreNextMapNeedCost;
    private int curAreaMapId;                       //当前地图id
    private int maxAreaMapId;                       //可解锁的最大地图id

	public MapMissionShow mission1;
	public MapMissionShow mission2;

    private MapUnlockData.MapUnlock mapUnlock;

	/// <summary>
	/// Number of maps built and of camera stops; area ids run from 0 to mapCount*3-1, so 0 to 23
	/// for 8 maps.
	/// </summary>
	public int mapCount=8;

	/// <summary>
	/// Number of maps with at least one unlocked area, computed as maxAreaMapId / 3 + 1; for
	/// example, max id 4 gives 2, so maps 0 and 1 are open.
	/// </summary>
	int openCount=1;

    private Game.e_gameState closeGameState;

    public AudioClip unlockAudio;
    //打开云朵声音
    public AudioClip openCloudAuido;

    Camera mainCamera;
    Camera mapCamera;
    private GameObject mapCameraObj;
    Transform mapParent;

    /// <summary>
    /// Built map clones in order, so mapList[i] is map i; CreateMap fills the list and close
    /// empties it.
    /// </summary>
    List<GameObject> mapList = new List<GameObject>(1);

	int mapSapce=13;

    GameObject handleCar;

    CLsaveData saveData;

    /// <summary>
    /// Set by an explore click and cleared when the unlock step ends or the screen closes; while it
    /// is set, moveEnd leaves the Start button alone.
    /// </summary>
    bool isExplor=false;

	public GameObject infoPanle;
	public GameObject qidaiPanle;
	public Text qidaiText;

    public void _Start() {
		saveData = CLsaveData.GetInstance();

		curAreaMapId = CLsaveData_tw.Instance.curGroundId;
		maxAreaMapId = CLsaveData_tw.Instance.unLockMaxGroundId;

		// Picks the map that holds the current area, since each map has three ids: id 7 gives 7 /
		// 3 + 1 - 1 = 2.
		curMapIndex = curAreaMapId / 3+1-1;

		openCount = maxAreaMapId / 3 + 1;

		//两头的最大移动距离
		albumMinX = -58;        
		// With 8 maps the stops are -58, -45, and so on up to -58 + 13 * 7 = 33.
		albumMaxX = albumMinX + mapSapce*(mapCount-1);

		albumCameraTargetX = albumMinX + curMapIndex*mapSapce;

		mainCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        mapCameraObj = GameObject.Find("/MapCamera");
        mapCamera = mapCameraObj.GetComponent<Camera>();

        mapParent = GameObject.Find("/Dynamic Objects/Map").transform;

		Vector3 camPos=mapCameraObj.transform.position;
		camPos.z=albumCameraTargetX;
		mapCameraObj.transform.position=camPos; 
    }

	void moveEnd()
	{
		if (!isExplor) {
			// A map index up to openCount - 1 has an unlocked area, so only then can Start be
			// pressed.
			if(GetCurMapIndex() <= (openCount - 1))
			{
				if(!startButton.activeSelf)
				{
					startButton.SetActive(true);
				}
			}
else
	{
				if(startButton.activeSelf)
				{
					startButton.SetActive(false);
				}
			}
		}
	}

	void cameraMove()
	{
		// Only z changes; the 0.4 second tween ends in moveEnd, which updates the Start button.
		Vector3 camPos=mapCameraObj.transform.position;
		camPos.z=albumCameraTargetX;
		Hashtable ht=new Hashtable();
		ht.Add("easeType", iTween.EaseType.easeInQuad);
		ht.Add("time",0.4f);
		ht.Add("position",camPos);
		ht.Add("oncomplete","moveEnd");
		ht.Add("oncompletetarget",gameObject);

		iTween.MoveTo(mapCameraObj,ht);
	}

    bool playerIsMovingAlbum = false;                        //小地图是否可移动
    Vector2 lastAlbumTouchPos;
    float lastAlbumTouchTime;
	float albumCameraTargetX;                           //小地图移动x距离
    public float albumCameraVelocityX;
    float lastAlbumPosX;                                //小地图最后滑动y坐标
    float albumMinX;                                    //小地图y最小距离
    float albumMaxX;                                    //小地图y最大距离
	float smoothTime=0.5f;
	int curMapIndex = 0;										//当前小地图下标
	public void _Update() {
    }

    IEnumerator CreateMap() {
        for (int i = 0; i < mapCount; i++) {
            GameObject mapRes = MapPrebabManage.getInstance().maps[i];
            GameObject mapClone = Instantiate(mapRes);
            Transform mapCloneTrans = mapClone.transform;
            mapCloneTrans.SetParent(this.mapParent, false);
            mapCloneTrans.localPosition = Vector3.zero;
            mapCloneTrans.localRotation = Quaternion.Euler(Vector3.zero);
            mapCloneTrans.localScale = Vector3.one;
            mapClone.layer = LayerMask.NameToLayer("Map");

			CloudCtrl cloudCtrl = mapClone.GetComponent<CloudCtrl>();

			// Visits this map's three ids, 3i to 3i+2, but stops past maxAreaMapId, hiding the
			// lock of each unlocked slot; with max id 4, map 1 hides lock1 and lock2 and keeps
			// lock3.
			for (int j = i * 3; j < (i + 1) * 3 && j <= maxAreaMapId; j++)
			{
				if(j%3==0)
				{
					cloudCtrl.SetLockModelActive_1(false);
				}
				else if(j%3==1)
				{
					cloudCtrl.SetLockModelActive_2(false);
				}
				else if(j%3==2)
				{
					cloudCtrl.SetLockModelActive_3(false);
				}
				// Only the map that holds the current area gets the hand car, placed in that
				// area's slot.
				if(j==curAreaMapId)
				{
					print("创建摇摇车 curAreaMapId = " + curAreaMapId + "i = " + i + " , j = " + j);
					handleCar = cloudCtrl.CreateHandlerCar(j%3);
				}
			}

		if(i>=openCount)
			{
				cloudCtrl.SetCloudActive(true);
			}

            // One map per frame; a map is added to mapList as it is made, so a close in the
            // middle destroys it.
            mapList.Add(mapClone);
            yield return 1;
        }
    }

    public void show() {
        // The ids are read again from the save because exploring and Start change them after
        // _Start.
        this.curAreaMapId = CLsaveData_tw.Instance.curGroundId;
        this.maxAreaMapId = CLsaveData_tw.Instance.unLockMaxGroundId;
		curMapIndex = curAreaMapId / 3+1-1;
		openCount = maxAreaMapId / 3 + 1;
		albumCameraTargetX = albumMinX + curMapIndex*mapSapce;


		mainCamera.enabled = false;
        mapCamera.enabled = true;

        this.MapUI.SetActive(true);
        
        initLocalLanguae();

        // The maps are built only when none exist; close empties the list, so each show builds
        // them afresh from the current ids.
        if (mapList.Count == 0) {
            StartCoroutine(CreateMap());
        }

		if(!mission1.isComplete||!mission2.isComplete)
		{
			exportButton.GetComponent<Image>().color=Color.gray;
		}
		else
		{
			exportButton.GetComponent<Image>().color=Color.red;
		}
	}

	/// <summary>
	/// 根据y坐标获得当前索引值
	/// </summary>
	int GetCurMapIndex()
	{
		// Rounds the offset from the first stop and divides it by the spacing; a target of -32
		// gives 26 / 13 = 2.
		return (int)Mathf.Round(albumCameraTargetX-albumMinX) / (mapSapce);
	}

    #region 相机控制

    void close() {
        MapUI.SetActive(false);

        Game.GetInstance().PlayDefaultButtonSound();
        // The next state is set first, so SwitchToNextState, which runs only while the game is in
        // the Map state, goes to the state given by SetCloseGameState.
        Game.GetInstance().SetNextGameState(this.closeGameState);

        if (Game.GetInstance().gameState == Game.e_gameState.Map) {
            Game.GetInstance().SwitchToNextState();
        } else {
            Debug.LogError("This shouldn't happen");
        }

        mainCamera.enabled = true;
        mapCamera.enabled = false;
        // Drops any pending ToNextMap or startShowUnlockDialog left by an explore that is still in
        // progress.
        CancelInvoke();
        StopAllCoroutines(); // maps still being created
        // The cancelled steps would have ended the explore: Start follows the camera's map again.
        isExplor = false;
        moveEnd();

        while (mapList.Count > 0) {
            Destroy(mapList[0]);
            mapList.RemoveAt(0);
        }
    }
    #endregion

    #region 解锁新地图
    void showUnlockDialog() {
      // Looks up the newly reached area; the dialog only shows when it unlocks passengers, and a
      // train unlock alone or nothing shows no dialog and gives Start back at once.
      MapUnlockData.MapUnlock mapUnlock = GameManager.GetInstance().mapUnlockData.mapunlockDatasDic[maxAreaMapId];

		bool isTrainUnlock=false;
		bool isPassengerUnlock=false;
		// A train unlock counts only when the list exists and its first entry is nonzero; it
		// changes only the dialog wording when passengers also unlock.
		if(mapUnlock.GetNextUnlockLocalTrains()!=null)
		{
			if(mapUnlock.GetNextUnlockLocalTrains()[0]!=0)
			{
				print("下一关有解析列车");
				isTrainUnlock=true;
			}
		}

		if(mapUnlock.GetNextUnlockLocalPassengers()!=null && mapUnlock.GetNextUnlockLocalPassengers().Length>0)
		{
			print("下一关有解析乘客");
			isPassengerUnlock=true;
		}

		if(isPassengerUnlock && isTrainUnlock)
		{
			Game.GetInstance ().gameUI_dialogManager.ShowStandardDialog (
				LanguageManager.Instance.GetTextValue ("map.unlocksomethingmore"),
				LanguageManager.Instance.GetTextValue ("Dialog.OK"),
				delegate() {
					startButton.SetActive(true);
					isExplor=false;
				}, false
			);
		}else if(isPassengerUnlock)
		{
			Game.GetInstance ().gameUI_dialogManager.ShowStandardDialog (
				LanguageManager.Instance.GetTextValue ("map.unlocksomething"),
				LanguageManager.Instance.GetTextValue ("Dialog.OK"),
				delegate() {
					startButton.SetActive(true);
					isExplor=false;
				}, false
				);
		}else
		{
			startButton.SetActive(true);
			isExplor=false;
		}
    }
    #endregion

    #region 页面按钮点击事件
	/// <summary>
	/// 关闭界面
	/// </summary>
    public void CloseButtonOnClick() {
        close();
    }

    /// <summary>
    /// 点击探索按钮
    /// </summary>
    public void ExploreButtonOnClick() {
		print ("点击了探索按钮");

		// Nothing more can be explored once every map is open and the max id is the last one,
		// which is 23 for 8 maps.
		if(mapCount==openCount && maxAreaMapId==(mapCount*3-1))
		{
			return;
		}

		if(!mission1.isComplete||!mission2.isComplete)
		{
			print("任务没有完成，不能进行下一关");
			return;
		}
       // The price is that of the next area, maxAreaMapId + 1, read from the unlock table.
       int explorCost = GameManager.GetInstance().mapUnlockData.mapunlockDatasDic[maxAreaMapId + 1].unlockCost;

      print("explorCost = " + explorCost + " , curCoin = " + saveData.money);

        if (saveData.money >= explorCost) {
            saveData.RemoveMoney(explorCost);
            saveData.Save();
        } else {
            print("金币不足");

            // Without enough money the store opens and no state changes.
            Game.GetInstance().gameUI_store.Show(1);
            return;
        }

        Game.GetInstance().uiAudioSource.PlayOneShot(unlockAudio);

        // The new area becomes both the max and the current area, and the save holds both before
        // MissionsManager clears the mission progress.
        maxAreaMapId++;
        openCount = maxAreaMapId / 3 + 1;

		print("maxAreaMapId == " + maxAreaMapId);
		print("openCount == " + openCount);

        curAreaMapId = maxAreaMapId;

        CLsaveData_tw.Instance.unLockMaxGroundId = maxAreaMapId;
        CLsaveData_tw.Instance.curGroundId = curAreaMapId;
        CLsaveData_tw.Instance.SaveToPlayerPrefs();
		MissionsManager.Instance.ClearProgressAndGetMapMissions();



        

        // The texts refresh for the new max id, so the name, cost and missions shown are those for
        // the area after it.
        initLocalLanguae();

		if(!mission1.isComplete||!mission2.isComplete)
		{
			exportButton.GetComponent<Image>().color=Color.gray;
		}
		else
		{
			exportButton.GetComponent<Image>().color=Color.red;
		}

		// The camera goes to the last open map, which holds the new area; for example, max id 6
		// gives openCount 3 and a target of -58 + 26 = -32.
		albumCameraTargetX=albumMinX+mapSapce*(openCount-1);
	
		playerIsMovingAlbum = false;
		cameraMove ();

		startButton.SetActive(false);

		isExplor = true;

        // The old car is removed here; LockIconHideComplete spawns a new one after the lock spin.
        if (handleCar != null)
		{
            GameObject.Destroy (this.handleCar);
            this.handleCar = null;
        }


		// An id where id % 3 == 0 is the first slot of a newly opened map: its clouds slide apart,
		// and 0.5 seconds later ToNextMap spins lock1. Remainders 1 and 2 spin lock2 or lock3 at
		// once. Each branch needs mapList[openCount - 1] to exist already.
		if(maxAreaMapId % 3 == 0)
		{
			Game.GetInstance().uiAudioSource.PlayOneShot(openCloudAuido);
			mapList[openCount-1].GetComponent<CloudCtrl>().OpenCloud();

			Invoke("ToNextMap", 0.5f);
		}else
		{
			print("还没有到新地图场景 ,"+ maxAreaMapId + " , " + mapList.Count);
			if(maxAreaMapId %3 == 1)
			{
				mapList[openCount-1].GetComponent<CloudCtrl>().HiedLock2();
			}else if(maxAreaMapId % 3 == 2)
			{
				mapList[openCount-1].GetComponent<CloudCtrl>().HiedLock3();
			}
		}

	}

	public void LockIconHideComplete()
	{
		// Called by the CloudCtrl lock callback; it uses the updated openCount and maxAreaMapId,
		// so the car lands on the newly unlocked slot. A spin that ends in the frame the map
		// closes finds the maps gone and does nothing.
		if (mapList.Count == 0) return;
		CloudCtrl cloudCtrl = mapList [openCount - 1].GetComponent<CloudCtrl>();
		handleCar = cloudCtrl.CreateHandlerCar (maxAreaMapId % 3);
		// The dialog waits 0.25 seconds; CancelInvoke in close drops it if the screen closes
		// first.
		Invoke ("startShowUnlockDialog", 0.25f);
	}

	void startShowUnlockDialog()
	{
		showUnlockDialog();
	}

	void ToNextMap()
	{
		mapList[openCount-1].GetComponent<CloudCtrl>().HiedLock1();
	}

    void starGame(int index) {
        // close runs first and already switches to closeGameState; the code after it then sets the
        // game state.
        Game.GetInstance().SetNextStartGroundType(index, false);

        close();
        // Loading is chosen when a next ground type is set and either it or the tutorial flag
        // differs from the current one. Otherwise it is Loading only when closeGameState is
        // Loading, and StartScreen in any other case.
        if ((Game.GetInstance().nextStartGroundType != -1) && (
                (Game.GetInstance().startGroundType != Game.GetInstance().nextStartGroundType) ||
                (Game.GetInstance().isTutorial != Game.GetInstance().nextTutorial)
        )) {
            Game.GetInstance().SetGameState(Game.e_gameState.Loading);
        } else {
            if (closeGameState == Game.e_gameState.Loading) {
                Game.GetInstance().SetGameState(Game.e_gameState.Loading);
            } else {
                Game.GetInstance().SetGameState(Game.e_gameState.StartScreen);
            }
        }
    }

    public void StartButtonOnClick() {
		// Takes the map under the camera, not the saved area, and stores that map's last slot,
		// index*3+2, clamped to maxAreaMapId: map 1 gives 5, and map 2 with max id 7 gives 7.
		curMapIndex = GetCurMapIndex();

		//最大索引不能超
		CLsaveData_tw.Instance.curGroundId = Mathf.Clamp(curMapIndex*3+2,0,maxAreaMapId);
        CLsaveData_tw.Instance.SaveToPlayerPrefs();
		CLsaveData saveData = CLsaveData.GetInstance();
		// The map index also indexes groundData.groundTypes, and that type is unlocked and
		// recorded in the save before the game starts.
		GroundData.GroundType groundType = GameManager.GetInstance().groundData.groundTypes[curMapIndex];
		saveData.Unlock (groundType.unlockID);
		saveData.RecordGroundUnlocked(groundType.unlockID);
		saveData.Save ();
		print("点击了开始按钮 curMapIndex = " + curMapIndex);


		starGame (curMapIndex);
    }

    public void SetCloseGameState(Game.e_gameState _closeGameState) {
        this.closeGameState = _closeGameState;
    }

    #endregion

    #region 本地化
    void initLocalLanguae() {
        titleNameText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Map.Name");
        startText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Map.Start");
        nextStationText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Map.NextStation");
        explore.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Map.Explore");
		qidaiText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Map.Nomoremap");

		int nextMapId=maxAreaMapId + 1;

		// Past the last area, the info panel swaps for qidaiPanle and the method returns before
		// any lookup of id mapCount*3, which is 24 for 8 maps.
		if(nextMapId==(mapCount*3))
		{
			infoPanle.SetActive(false);
			qidaiPanle.SetActive(true);
			return;
		}

        // The current max area's unlock entry feeds the two missions, and the next area's entry
        // gives the name and the cost.
        mapUnlock = GameManager.GetInstance().mapUnlockData.mapunlockDatasDic[maxAreaMapId];

        MapUnlockData.MapUnlock nextMapUnlock = GameManager.GetInstance().mapUnlockData.mapunlockDatasDic[nextMapId];
        GroundData.GroundType nextMapGroundData = GameManager.GetInstance().groundData.groundTypesDic[nextMapUnlock.mapId];

        // The label adds the slot number, 1 to 3: next id 7 gives the name plus "2".
        exploreMapName.text = SmartLocalization.LanguageManager.Instance.GetTextValue(nextMapGroundData.nameKey)+(nextMapId%3+1).ToString();

        int explorCost = GameManager.GetInstance().mapUnlockData.mapunlockDatasDic[maxAreaMapId + 1].unlockCost;
        exploreNextMapNeedCost.text = "" + explorCost;

		mission1.Show (mapUnlock, 0);
		mission2.Show (mapUnlock, 1);
	}
    #endregion
    #region 小地图移动
    public void HandleTouchBegan(Vector2 touchPos) {
        this.lastAlbumTouchPos = touchPos;
        this.lastAlbumTouchTime = Time.realtimeSinceStartup;

        this.playerIsMovingAlbum = true;
    }

    public void HandleTouchMoved(Vector2 touchPos) {
        if (this.playerIsMovingAlbum) {
            Vector2 delta = touchPos - this.lastAlbumTouchPos;
            float dTime = Time.realtimeSinceStartup - this.lastAlbumTouchTime;

            this.lastAlbumTouchPos = touchPos;
            this.lastAlbumTouchTime = Time.realtimeSinceStartup;


            Camera playerCamera = this.mapCamera;

            // The 12 scales the view size into world units for the swipe; vertical finger movement
            // (delta.y) moves the camera.
            float worldUnitsInViewWidth = playerCamera.orthographicSize * 12 * playerCamera.aspect;

            // Vertical finger travel, as a share of screen height, times the view size. For
            // example, orthographic size 5 and aspect 0.5 give 30 units, so 100 of 1000 pixels
            // gives 3 units.
            float worldXInTouchStartTime = worldUnitsInViewWidth * (delta.y / Screen.height);

            if (Mathf.Abs(worldXInTouchStartTime) > 0) {
                this.albumCameraVelocityX = -worldXInTouchStartTime / dTime;
            } else {
                this.albumCameraVelocityX = 0.0f;
            }

			Vector3 pos = mapCameraObj.transform.position;
			//z=摄像机z-手指偏差
			pos.z = Mathf.Clamp(pos.z - worldXInTouchStartTime, this.albumMinX, this.albumMaxX);
			mapCameraObj.transform.position = pos;
        }
    }

    public void HandleTouchEnded(Vector2 touchPos) {
        if (this.playerIsMovingAlbum) {
            playerIsMovingAlbum = false;

			Vector3 camPos=mapCameraObj.transform.position;

			// Snaps to the nearest stop. At z -38 the offset from the first stop is 20, and its
			// remainder of 7 exceeds 13 / 2 = 6, so the camera goes to stop 2 at -32. At z -40 the
			// offset is 18 with remainder 5, so it goes to stop 1 at -45.
			int lowerIndex=((int)(Mathf.Round(camPos.z))-(int)albumMinX);


			int curYu= lowerIndex % (mapSapce);

			int beiShu=lowerIndex / (mapSapce);

			if(curYu > (mapSapce / 2))
			{
				lowerIndex=(beiShu + 1) * mapSapce + (int)albumMinX;
			}else
			{
				lowerIndex=beiShu * mapSapce + (int)albumMinX;
			}

			albumCameraTargetX=Mathf.Clamp((float)lowerIndex,albumMinX,albumMaxX);
			smoothTime=0.2f;

			// The velocity is zeroed when the camera already sits on a stop, and the tween still
			// runs so moveEnd refreshes Start.
			if(camPos.z==albumCameraTargetX)
			{
				this.albumCameraVelocityX=0;
			}
			cameraMove();
        } else {
            Debug.Log("Ignoring (1)");
        }
    }
    public void HandleTouchCanceled(Vector2 touchPos) {
        HandleTouchEnded(touchPos);
    }
    #endregion
}
