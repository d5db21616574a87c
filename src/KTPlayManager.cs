/*
 * Bridges the game to the KTPlay community SDK. Awake records the singleton and the two save-data
 * objects, and Init, which runs once, wires the entry button and registers the KTPlay callbacks.
 * After Init, callbacks drive the game from outside: availability and new-activity events toggle
 * the entry button and the badge objects, view and sound events reach the pause button and the
 * audio, reward dispatches write items into the save data, and deep links switch screens. Init
 * also requests the advertising identifier and uses it to log in. Init must follow Awake, because
 * the reward callback uses the save-data fields that Awake fills.
 */
using kout;
using UnityEngine;
using UnityEngine.UI;

public class KTPlayManager :  MonoBehaviour
{       
    /// <summary>
    /// The link_to_ constants are the schemes matched exactly, case included, by the switch in the
    /// deep-link callback; any other scheme is ignored.
    /// </summary>
    private const string link_to_station = "link_to_station";
    private const string link_to_missions = "link_to_missions";
    private const string link_to_map = "link_to_map";

    private const string link_to_character = "link_to_character";
    private const string link_to_train = "link_to_train";
    private const string link_to_gift = "link_to_gift";
    private const string link_to_coin = "link_to_coin";
    
    private static KTPlayManager _instance;
    [SerializeField]
    private Button _ktPlayEntry;
    [SerializeField]
    private GameObject _newMessageObject;
    [SerializeField]
    private GameObject _newMessageObject2;

    private bool isInit;
    private CLsaveData saveData;
    private CLsaveData_tw saveDataTw;

    /// <summary>
    /// Returns the instance whose Awake ran last, or null before any Awake has run.
    /// </summary>
    public static KTPlayManager Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        isInit = false;

        saveData = CLsaveData.GetInstance();
        saveDataTw = CLsaveData_tw.Instance;
        Debug.LogError("----------------------Awake KTPlay.IsEnabled():" + KTPlay.IsEnabled());
    }

    public void Init()
    {
        // Repeat calls return here, so the click listener and the KTPlay delegates are registered
        // only once.
        if (isInit) return;
		_newMessageObject.SetActive(false);
		_newMessageObject2.SetActive(false);

        //根据可用性设置社区按钮是否可用
        _ktPlayEntry.gameObject.SetActive(KTPlay.IsEnabled());
        _ktPlayEntry.onClick.AddListener(()=>{Show();});
        isInit = true;

        // This callback runs asynchronously after Init returns. When the identifier equals the
        // constant compared below, the login view is shown; any other identifier is passed to
        // LoginWithGameUser as the game user id. Both paths only log the result.
        Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) => {
            Debug.LogError("advertisingId " + trackingEnabled + " " + error);
            if (advertisingId =="00000000-0000-0000-0000-000000000000" ) {
                KTAccountManager.ShowLoginView(true, (user, err) => {
                    if (err == null)
                    {
                        Debug.LogError("----------------------ShowLoginView user:" + user.userId);
                    }
                    else
                    {
                        Debug.LogError("----------------------ShowLoginView user:" + err.description);
                    }
                });
            }
            else {
                KTAccountManager.LoginWithGameUser(advertisingId, (user, err) => {
                    if (err == null)
                    {
                        Debug.LogError("----------------------LoginWithGameUser user:" + user.userId);
                    }
                    else
                    {
                        Debug.LogError("----------------------LoginWithGameUser user:" + err.description);
                    }
                });
            }


        });


        KTPlay.SetAvailabilityChangedDelegate(delegate(bool isEnabled)
        {
            
            Debug.LogError("----------------------ktplay is enabled :" + isEnabled);
            _ktPlayEntry.gameObject.SetActive(isEnabled);;
        }
     );
        KTPlay.SetActivityStatusChangedDelegate(delegate(bool hasNew)
        {
            Debug.LogError("----------------------ktplay new message :" + hasNew);
            _newMessageObject.SetActive(hasNew);
            _newMessageObject2.SetActive(hasNew);
            // A new activity also forces the entry button visible, even if availability had hidden
            // it. When hasNew is false, the badges are hidden but the button is left as it is.
            if (hasNew)
            {
                _ktPlayEntry.gameObject.SetActive(true);
            }
        }
     );
        // The appear and disappear callbacks both make the same HandlePauseButton call.
        KTPlay.SetViewDidAppearDelegate(delegate()
        {
            Game.GetInstance().HandlePauseButton();
           
        }
     );
        KTPlay.SetViewDidDisappearDelegate(delegate()
        {
            Game.GetInstance().HandlePauseButton();
        }
     );
        KTPlay.SetSoundStartDelegate(delegate()
        {
                    
            // Game audio is silenced while KTPlay plays its own sound and restored by the stop
            // callback below; the two callbacks set the same two flags in opposite directions.
            GameManager.GetInstance().Audio_SetAdShowing(true);
            AudioListener.pause = true;
            Debug.LogError("------KTPlay.SetSoundStartDelegate----------关闭游戏音效");
        }
     );
        KTPlay.SetSoundStopDelegate(delegate()
        {
            GameManager.GetInstance().Audio_SetAdShowing(false);
            AudioListener.pause = false;
            Debug.LogError("------KTPlay.SetSoundStopDelegate----------打开游戏音效");
        }
     );
        KTPlay.SetDidDispatchRewardsDelegate(delegate(KTPlayReward reward)
        {
            for (int i = 0; i < reward.items.Count; ++i)
            {
                KTPlayRewardsItem item = (KTPlayRewardsItem)reward.items[i];
                
                // typeId arrives as text, and int.Parse throws on non-numeric text. A number that
                // matches no listed ItemsType falls to default and is skipped.
                switch ((ItemsType)(int.Parse(item.typeId)))
                {
                    case ItemsType.Coin:

                        saveData.AddMoney((int)(item.value),true,false);
                        break;
                    case ItemsType.Character:

                        saveData.AddCharacter((int)(item.value));//人
                        break;
                    case ItemsType.Train:
                        saveData.AddOwnedTrain((int)(item.value));
                        break;
                    case ItemsType.Ground:
                        saveData.Unlock((int)(item.value));
                        break;
                    case ItemsType.Feature:

                        // Feature value 1 turns on missionWuxian and value 2 sets openDoorDouble;
                        // any other value changes nothing.
                        if ((int)(item.value) == 1)
                        {
                            saveData.missionWuxian = true;
                        }
                        else if ((int)(item.value) == 2)
                        {
                            saveDataTw.openDoorDouble = (int)FlagState.Yes;
                        }
                        break;
                    default:


                        break;
                }
            }

            // Save runs once, after every item in the reward has been applied.
            CLsaveData.GetInstance().Save();
        }
     );
        KTPlay.SetDeepLinkDelegate(delegate(string linkScheme)
        {
            Debug.LogError("------------KTPlay.SetDeepLinkDelegate" + linkScheme);
            // Every screen case passes Loading to that screen's SetCloseGameState before calling
            // SetGameState for it.
            Game.e_gameState closeGameState = Game.e_gameState.Loading; //：默认加载中
            switch (linkScheme)
            {
                case link_to_station:
                    //控件按钮音效
                    Game.GetInstance().PlayDefaultButtonSound();
                    Game.GetInstance().gameUI_startOpen.SetCloseGameState(closeGameState);
                    Game.GetInstance().SetGameState(Game.e_gameState.StartOpen);
                    break;

                case link_to_missions:
                    //控件按钮音效
                    Game.GetInstance().PlayDefaultButtonSound();
                    Game.GetInstance().gameui_mission.SetCloseGameState(closeGameState);
                    Game.GetInstance().SetGameState(Game.e_gameState.Missions);
                    break;

                case link_to_character:
                    //控件按钮音效
                    Game.GetInstance().PlayDefaultButtonSound();
                    Game.GetInstance().gameUI_album.SetCloseGameState(closeGameState);
                    Game.GetInstance().SetGameState(Game.e_gameState.Album);
                    break;

                case link_to_train:
                    //控件按钮音效
                    Debug.LogError("-----1-------jump to train ui view" + linkScheme);
                    Game.GetInstance().PlayDefaultButtonSound();
                    Game.GetInstance().gameUI_trainScreen.SetCloseGameState(closeGameState);
                    Game.GetInstance().SetGameState(Game.e_gameState.TrainScreen);
                    Debug.LogError("-----2-------jump to train ui view" + linkScheme);
                    break;

                case link_to_map:
                    //控件按钮音效
                    Game.GetInstance().PlayDefaultButtonSound();
                    Game.GetInstance().gameUI_map.SetCloseGameState(closeGameState);
                    Game.GetInstance().SetGameState(Game.e_gameState.Map);
                    break;
                // The two store links open the store directly, with Show(1) for coin and Show(0)
                // for gift, without the button sound or a game state change.
                case link_to_coin:
                    Game.GetInstance().gameUI_store.Show(1);
                    break;

                case link_to_gift:
                    Game.GetInstance().gameUI_store.Show(0);
                    break;
                default:
                    break;
            }
        }
     );
    }

    public void Show()
    {
        KTPlay.Show();
    }


    void OnInterstialNotificationEvent(string location_id, KTPlay.KTInterstialNotificationEvent interstialNotificationEvent)
    {

    }
}
