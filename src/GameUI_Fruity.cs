using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using SmartLocalization;

/// <summary>
/// A three-reel prize spinner. The spin is decided before the reels start: a win puts one symbol on
/// all three reels, and a loss puts three different symbols. Update then drives the reels, plays
/// the sounds and pays out over time.
/// </summary>
public class GameUI_Fruity : MonoBehaviour
{
  [Header("Constants")]
  public float winChance = 0.1f;

  [Header("Reel Contents")]
  public ReelSymbol[] reel_symbols;

  [Header("Prefabs")]
  public GameObject prefab_fruity_payout_coin;
  public GameObject prefab_fruity_payout_description;

  [Header("Sounds")]
  public AudioSource spinAudioSource;
  public AudioClip loseSound;
  public AudioClip payoutSound;
  public AudioClip coinMultiplierWinSound;
  public AudioClip carriageWinSound;
  public AudioClip otherWinSound;

  [Header("UI")]
  public GameObject _fruityUI;
  public Animator fruityAnimator;

  [Header("Fruity UI")]
  public GameObject fruityUI;
  public Text statusText_1line;
  public Text statusText_2line_1;
  public Text statusText_2line_2;
  public FruityReel[] reels;
  public Button closeButton;
  public Button spinButton;
  public Button payoutsButton;
  public GameObject payoutContainer;

  [Header("Payouts UI")]
  public GameObject payoutsUI;
  public GameObject payoutsContainer;

  private State state;
  private float stateAge;
  private Result result;
  private int matchSymbol;
  private int statusLines;
  private int coinsRemaining;
  private bool closing;

  public void _Start ()
  {
    state = State.Stopped_WaitingToSpin;
    stateAge = 0.0f;

    {
      // Checks the inspector data. A symbol with probability but no occurances could be chosen as
      // a win yet never shown on a reel, so its probability is set to 0. A loss needs at least
      // three distinct symbols that occur, or the do-while loops in startSpin never end.
      int occurances = 0;
      int randomizable = 0;
      for (int i = 0; i < reel_symbols.Length; ++i) {
        if (reel_symbols [i].occurances > 0) {
          occurances++;
        }

        if (reel_symbols [i].probability > 0) {
          if (reel_symbols [i].occurances > 0) {
            randomizable++;
          } else {
            Debug.LogError ("Symbol " + i + " has >0 probability but no occurances");
            reel_symbols [i].probability = 0;
          }
        }
      }

      if (occurances < 3) {
        Debug.LogError ("Only " + occurances + " symbols occur on the reels");
      }

      if (randomizable < 3) {
        Debug.LogError ("Only " + randomizable + " symbols will ever be selected");
      }
    }

    for (int i = 0; i < reels.Length; ++i) {
      reels [i].Initialise (reel_symbols);
    }

    Hide ();
  }

  public void Show ()
  {
    _fruityUI.SetActive (true);

    fruityUI.SetActive (true);
    payoutsUI.SetActive (false);

    setInitialStatusText ();
    spinButton.interactable = true;

    // play in animation
    fruityAnimator.SetBool ("onscreen", true);
  }

  public void Hide ()
  {
    _fruityUI.SetActive (false);
  }

  /// <summary>
  /// Returns the first symbol with this prize that has probability. An extra carriage becomes coins
  /// when the train is full. If nothing matches, any symbol that occurs is returned, and it may
  /// carry a different prize.
  /// </summary>
  int findActiveSymbol (Prize prizeType)
  {
    bool canAddCarriage = CLsaveData.GetInstance ().currentTrain.CanAddCarriage ();

    if (prizeType == Prize.ExtraCarriage && !canAddCarriage) {
      prizeType = Prize.Coins;
    }

    for (int i = 0; i < reel_symbols.Length; ++i) {
      if (reel_symbols [i].prizeType == prizeType && reel_symbols [i].probability > 0) {
        return i;
      }
    }

    // just return any symbol if we couldn't match
    return chooseRandomSymbol ();
  }

  /// <summary>
  /// Weighted pick. Weights 5, 3, 2 give a total of 10; r 0–4 picks symbol 0, r 5–7 symbol 1, r 8–9
  /// symbol 2. Carriage weights count as 0 when the train is full. If the total is 0, Random.Range
  /// returns 0 and the method falls through to return 0.
  /// </summary>
  int chooseRandomActiveSymbol ()
  {
    bool canAddCarriage = CLsaveData.GetInstance ().currentTrain.CanAddCarriage ();

    int probabilityTotal = 0;
    for (int i = 0; i < reel_symbols.Length; ++i) {
      int p = reel_symbols [i].probability;
      if (reel_symbols [i].prizeType == Prize.ExtraCarriage && !canAddCarriage) {
        p = 0;
      }
      probabilityTotal += p;
    }

    int r = Random.Range (0, probabilityTotal);
    int accumulator = 0;
    for (int i = 0; i < reel_symbols.Length; ++i) {
      int p = reel_symbols [i].probability;
      if (reel_symbols [i].prizeType == Prize.ExtraCarriage && !canAddCarriage) {
        p = 0;
      }
      accumulator += p;
      if (r < accumulator) {
        return i;
      }
    }

    // should never get here
    return 0;
  }

  /// <summary>
  /// Picks uniformly among symbols that occur on the reels. It never ends if no symbol has
  /// occurances above 0.
  /// </summary>
  int chooseRandomSymbol ()
  {
    int maybeNextSymbol;
    do {
      maybeNextSymbol = Random.Range (0, reel_symbols.Length);
    } while (reel_symbols [maybeNextSymbol].occurances <= 0);
    return maybeNextSymbol;
  }

  void setStatusText (string s)
  {
    statusText_1line.text = s;

    statusText_1line.enabled = true;
    statusText_2line_1.enabled = false;
    statusText_2line_2.enabled = false;

    statusLines = 1;
  }

  void setStatusText (string s1, string s2)
  {
    statusText_1line.enabled = false;

    statusText_2line_1.text = s1;
    statusText_2line_2.text = s2;

    statusText_2line_1.enabled = true;
    statusText_2line_2.enabled = true;

    statusLines = 2;
  }

  void setInitialStatusText ()
  {
    int spinsLeft = CLsaveData.GetInstance ().spinsRemaining;

    string s = LanguageManager.Instance.GetTextValue (spinsLeft == 1 ? "Fruity.X_Spin" : "Fruity.X_Spins");
    setStatusText (string.Format (s, spinsLeft)); // "2 Spins Left");
  }

  public void HandleBackButton ()
  {
    // must be on an active screen for lee-way
    if (Game.GetInstance ().gameStateAge > 0.5f) {
      if (payoutsUI.activeInHierarchy) {
        // go back to fruity menu
        OnPayoutsCloseButtonPressed ();
      } else if (closeButton.interactable) {
        // close button is false when spinning
        OnCloseButtonPressed ();
      }
    }
  }

  public void OnCloseButtonPressed ()
  {
    // Guards repeated presses until onDisappearAnimationCompleted clears the flag.
    if (closing) {
      return;
    }

    Game.GetInstance ().PlayDefaultButtonSound ();
    fruityAnimator.SetBool ("onscreen", false);
    // this puts it to it's initial starting state, i.e. the start of this state. all subsequent calls
    // will call there updates individually, and not get _Update repeatedly, and hence won't do anything.
    startState (State.Stopped_WaitingToSpin);
    // this flag prevents start of coming in animation ('disappearAnimationCompleted'), getting interupted by the start of another one ('appearAnimationCompleted')
    closing = true;
  }

  public void OnSpinButtonPressed ()
  {
    Game.GetInstance ().PlayDefaultButtonSound ();
    // The spin is used up and saved before the result is chosen, so quitting mid-spin does not
    // give it back.
    CLsaveData.GetInstance ().IncrementSpinsUsedAndRemoveSpin ();
    CLsaveData.GetInstance ().Save ();
    setStatusText (LanguageManager.Instance.GetTextValue ("Fruity.SpinStartText")); // "Good Luck!");
    startSpin ();

    closeButton.interactable = false;
    spinButton.interactable = false;
    payoutsButton.interactable = false;
  }

  public void OnPayoutsButtonPressed ()
  {
    Game.GetInstance ().PlayDefaultButtonSound ();

    // remove any previous payout objects
    {
      int childCount = payoutsContainer.transform.childCount;
      for (int i = childCount - 1; i >= 0; --i) {
        Object.Destroy (payoutsContainer.transform.GetChild (i).gameObject);
      }
    }
    int index = 0;
    foreach (ReelSymbol s in reel_symbols.OrderBy(x => x.sortOrder)) {
      GameObject payoutDescriptionObj = Instantiate (prefab_fruity_payout_description) as GameObject;

      RectTransform payoutDescriptionRectTranss = payoutDescriptionObj.GetComponent<RectTransform>();
      payoutDescriptionRectTranss.anchoredPosition = new Vector2 (0.0f, -100.0f - index * 90.0f);
      payoutDescriptionRectTranss.SetParent (payoutsContainer.transform, false);

      CLfruityPayoutDescription payoutDescription = payoutDescriptionObj.GetComponent<CLfruityPayoutDescription>();

      string prizeName;
      if (s.prizeType == Prize.Coins) {
        // special case where we pass the parameter (number of coins) into the string
        prizeName = string.Format (LanguageManager.Instance.GetTextValue (s.nameKey), CLutil.FormatInteger (s.parameter));
      } else {
        prizeName = LanguageManager.Instance.GetTextValue (s.nameKey);
      }

      string prizeSubtitle;
      if (s.subtitleKey != string.Empty) {
        prizeSubtitle = LanguageManager.Instance.GetTextValue (s.subtitleKey);
      } else {
        prizeSubtitle = string.Empty;
      }

      payoutDescription.Setup (s.prefab, prizeName, prizeSubtitle);
      index++;
    }

    fruityUI.SetActive (false);
    payoutsUI.SetActive (true);
  }

  public void OnPayoutsCloseButtonPressed ()
  {
    Game.GetInstance ().PlayDefaultButtonSound ();

    // close back to the spin UI, so we don't play the full hide anim
    fruityUI.SetActive (true);
    payoutsUI.SetActive (false);
  }

  void startState (State newState)
  {
    state = newState;
    stateAge = 0.0f; // reset the time this state has been running
    if (newState == State.Stopped_WaitingToSpin) {
      closeButton.interactable = true;
      spinButton.interactable = true;
      payoutsButton.interactable = true;
    }
  }

  void startSpin ()
  {
    float chance = Random.Range (0.0f, 1.0f);

    // spinsUsed already counts this spin, so the value 1 here means the first spin.
    int spinsUsed = CLsaveData.GetInstance ().spinsUsed; // at this point this is the index of the current spin (0-based index)
    Debug.Log ("Spins used so far: " + spinsUsed);

    if (spinsUsed == 1) {
      // force first spin to increase carriages - better UX in quick start mode
      matchSymbol = findActiveSymbol (Prize.ExtraCarriage);
    } else if (spinsUsed == 2) {
      // force second spin to give some money - better UX in quick start mode
      matchSymbol = findActiveSymbol (Prize.Coins);
    } else if (spinsUsed == 3) {
      // temp force no match, we haven't got a 'car disappears' anim yet to match the Sprite reveal anim on the normal spins.
      matchSymbol = -1;
    } else if (spinsUsed == 10 && CLsaveData.GetInstance ().GetTemporaryCoinMultiplierTimeLeft () <= 0) {
      // special case - give a coin multiplier on one of the spins. There may be rare cases where the player gets multiple
      // spins on first level up screen - ignore that case for now to avoid complexity, 'cos we would then have to decide
      // whether to start the one hour timer from the first spin or last spin, etc.
      matchSymbol = findActiveSymbol (Prize.TimedCoinMultiplier);
    } else if (chance <= winChance) {
      matchSymbol = chooseRandomActiveSymbol ();
    } else {
      matchSymbol = -1;
    }

    // matchSymbol -1 means a loss. A win puts the same symbol on all reels.
    if (matchSymbol >= 0) {
      result = Result.Win;

      reels [0].SetTargetSymbol (matchSymbol);
      reels [1].SetTargetSymbol (matchSymbol);
      reels [2].SetTargetSymbol (matchSymbol);

    } else {
      result = Result.Lose;

      int symbolA = chooseRandomSymbol ();
      int symbolB;
      int symbolC;

      // The losing symbols are made distinct, so a loss never shows any pair.
      do {
        symbolB = chooseRandomSymbol ();
      } while (symbolB == symbolA);

      do {
        symbolC = chooseRandomSymbol ();
      } while (symbolC == symbolA || symbolC == symbolB);

      reels [0].SetTargetSymbol (symbolA);
      reels [1].SetTargetSymbol (symbolB);
      reels [2].SetTargetSymbol (symbolC);

    }

    spinAudioSource.Play ();
    startState (State.Starting);
  }

  public void Update ()
  {
    // Use UI delta time so gameplay time doesn't affect it
    float deltaTime = GameManager.GetInstance ().GetUIDeltaTime ();
    // The age from before the delta lets the payout beep detect crossing a 0.3s boundary.
    float lastStateAge = stateAge; // remember the age BEFORE we add the delta, for comparison below !
    stateAge += deltaTime;

    switch (state) {

      default:
      case State.Stopped_WaitingToSpin:
        break;

      case State.Starting:
        {
          // Starting lasts one frame: it starts all reels and moves on.
          for (int i = 0; i < 3; ++i) {
            reels [i].StartState (FruityReel.State.Starting);
          }

          startState (State.Spinning);
        }
        break;

      case State.Spinning:
        {
          bool allSpinning = true;
          for (int i = 0; i < 3; ++i) {
            if (reels [i].GetState () != FruityReel.State.Spinning) {
              allSpinning = false;
            }
          }

          // Waits until every reel is spinning and at least 1s has passed.
          if (allSpinning && stateAge > 1.0f) { // NB a minimum amount of time to spin. could spin longer? - I think it's better if not too slow
            startState (State.Stopping);
          }
        }
        break;

      case State.Stopping:
        {
          // Reels stop left to right; each asks to stop only once the one before it is stopping or
          // stopped.
          if (reels [0].IsSpinning ()) {
            reels [0].StartState (FruityReel.State.WantToStop);
          }
          if (reels [0].IsStoppingOrStopped () && reels [1].IsSpinning ()) {
            reels [1].StartState (FruityReel.State.WantToStop);
          }
          if (reels [1].IsStoppingOrStopped () && reels[2].IsSpinning ()) {
            reels [2].StartState (FruityReel.State.WantToStop);
          }

          if (reels [0].IsStopped () && reels [1].IsStopped () && reels [2].IsStopped ()) {
            switch (result) {

              case Result.Lose:
                setStatusText (LanguageManager.Instance.GetTextValue ("Fruity.LoseText")); // "Better Luck Next Time!");
                Game.GetInstance ().uiAudioSource.PlayOneShot (loseSound);
                startState (State.Stopped_Lose);
                break;

              case Result.Win:
                ReelSymbol symbol = reel_symbols [matchSymbol];
                string name;
                if (symbol.prizeType == Prize.Coins) {
                  // special case where we pass the parameter (number of coins) into the string
                  name = string.Format (LanguageManager.Instance.GetTextValue (symbol.nameKey), CLutil.FormatInteger (symbol.parameter));
                } else {
                  name = LanguageManager.Instance.GetTextValue (symbol.nameKey);
                }

                string subtitle;
                if (symbol.subtitleKey != string.Empty) {
                  subtitle = LanguageManager.Instance.GetTextValue (symbol.subtitleKey);
                } else {
                  subtitle = string.Empty;
                }
                
                if (symbol.prizeType == Prize.TimedCoinMultiplier) {
                  Game.GetInstance().uiAudioSource.PlayOneShot (coinMultiplierWinSound);
                } else if (symbol.prizeType == Prize.ExtraCarriage) {
                  Game.GetInstance().uiAudioSource.PlayOneShot (carriageWinSound);
                } else if (symbol.prizeType != Prize.Coins) {
                  Game.GetInstance().uiAudioSource.PlayOneShot (otherWinSound);
                }

                if (subtitle != string.Empty) {
                  setStatusText (name, subtitle);
                } else {
                  setStatusText (name);
                }

                // setup payout amount
                switch (symbol.prizeType) {

                  case Prize.Coins:
                    coinsRemaining = symbol.parameter;
                    break;

                  case Prize.ExtraCarriage:
                    // Unlike findActiveSymbol, this does not check CanAddCarriage; the picks only
                    // avoid carriage symbols when the train is full.
                    CLsaveData.GetInstance ().AddCarriage (CLsaveData.GetInstance ().currentTrain);
                    break;

                  case Prize.TimedCoinMultiplier:
                    CLsaveData.GetInstance ().SetTemporaryCoinMultiplier (symbol.parameter2, symbol.parameter); // boost, hours
                    break;

                  case Prize.TrainRefuel:
                    CLsaveData.GetInstance ().Refuel (CLsaveData.GetInstance ().currentTrain);
                    break;

                  case Prize.TrainRepair:
                    CLsaveData.GetInstance ().Repair (CLsaveData.GetInstance ().currentTrain);
                    break;
                }
                CLsaveData.GetInstance ().IncrementPrizesWon ();
                startState (State.Stopped_Payout);
                break;
            }
          }
        }
        break;

      case State.Stopped_Lose:
        {
          if (stateAge >= 1.0f) {
            if (CLsaveData.GetInstance().spinsRemaining > 0) {
              setInitialStatusText ();
              // go back to starting state
              startState (State.Stopped_WaitingToSpin);
            } else {
              fruityAnimator.SetBool ("onscreen", false);
              startState (State.Stopped_WaitingToSpin);
              spinButton.interactable = false; // no spin is left while it hides
            }
          }
        }
        break;

      case State.Stopped_Payout:
        {
          if (coinsRemaining > 0) {
            // play audio every fraction of a second so it doesn't play too often
            int lastAppliedBeepSegment = Mathf.RoundToInt(lastStateAge / 0.3f);
            int thisAppliedBeepSegment = Mathf.RoundToInt (stateAge / 0.3f);
            if (lastAppliedBeepSegment != thisAppliedBeepSegment) {
              Game.GetInstance ().uiAudioSource.PlayOneShot (payoutSound);
            }

            // pay out larger amounts in bigger steps
            int coinsPerPayout;
            // Step sizes by amount left, e.g. 500 pays 50 twice, then 20 per frame from 400 down
            // to 200 — all steps divide evenly, so it reaches exactly 0.
            if (coinsRemaining >= 400) {
              coinsPerPayout = 50;
            } else if (coinsRemaining >= 200) {
              coinsPerPayout = 20;
            } else if (coinsRemaining >= 100) {
              coinsPerPayout = 5;
            } else if (coinsRemaining >= 50) {
              coinsPerPayout = 2;
            } else {
              coinsPerPayout = 1;
            }
            CLsaveData.GetInstance ().AddMoney (coinsPerPayout, true, false);

            // Counts down a local total, not save data, which other spins can change.
            coinsRemaining -= coinsPerPayout; // use this instead of from save data, since it can be changed by other spins

            const int MAX_PAYOUT_OBJECTS = 8;
            // At most 8 coin effects per step, e.g. a step of 50 spawns 8.
            int objectsToAdd = Mathf.Min (coinsPerPayout, MAX_PAYOUT_OBJECTS);

            for (int i = 0; i < objectsToAdd; ++i) {
              GameObject coin = Instantiate (prefab_fruity_payout_coin) as GameObject;
              coin.transform.SetParent (payoutContainer.transform, false);
            }

            if (coinsRemaining == 0) {
              // restart the timing from a half-second boundary once the last coin has been paid
              stateAge -= Mathf.CeilToInt (stateAge / 0.5f) * 0.5f;
            }
          }

          // flash the text, and move on once it has had time to fade out
          ReelSymbol symbol = reel_symbols [matchSymbol];
          float fadeOutTime = (symbol.prizeType == Prize.Coins) ? 2.0f : 3.0f; // NB these must match the sych'ed fade time in the anim !
          bool visible = true;
          if (stateAge < 1.5f) {
            // Flashes on and off every 0.25s for the first 1.5s.
            visible = (Mathf.FloorToInt (stateAge / 0.25f) & 1) == 0;
          }
          if (statusLines == 1) {
            statusText_1line.enabled = visible;
          } else {
            statusText_2line_1.enabled = visible;
            statusText_2line_2.enabled = visible;
          }
          // Waits until the coins are paid and the fade time has passed, then saves and either
          // waits for the next spin or plays the hide animation.
          if (coinsRemaining <= 0 && stateAge > fadeOutTime) {
            CLsaveData.GetInstance ().Save ();
            // go back to starting state
            if (CLsaveData.GetInstance().spinsRemaining > 0) {
              setInitialStatusText ();
              startState (State.Stopped_WaitingToSpin);
            } else {
              fruityAnimator.SetBool ("onscreen", false);
              startState (State.Stopped_WaitingToSpin);
              spinButton.interactable = false; // no spin is left while it hides
            }
          }
        }
        break;

    }

    // stop spin audio once all reels have stopped
    if (spinAudioSource.isPlaying) {
      if (reels [0].IsStoppingOrStopped () &&
        reels [1].IsStoppingOrStopped () &&
        reels [2].IsStoppingOrStopped ()) {
        spinAudioSource.Stop ();
      }
    }
  }

  /// <summary>
  /// Name suggests it is the hide animation's event. It resets closing and ends the screen.
  /// </summary>
  void onDisappearAnimationCompleted ()
  {
    closing = false;
    if (Game.GetInstance ().gameState == Game.e_gameState.Fruity) {
      Game.GetInstance ().SetGameState (Game.e_gameState.GameOver_End);
    } else {
      Debug.LogError ("This shouldn't happen");
    }
  }

  [System.Serializable]
  public class ReelSymbol
  {
    public string editorLabel;
    public string nameKey;
    public string subtitleKey;
    public GameObject prefab;
    public Prize prizeType;
    public int parameter;
    public int parameter2;
    /// <summary>
    /// occurances counts as present on the reels when above 0, and probability is the weight of a
    /// random win.
    /// </summary>
    public int occurances;
    public int probability;
    public int sortOrder;
  }

  public enum Result
  {
    Lose,
    Win
  }

  public enum State
  {
    Stopped_WaitingToSpin,
    Starting,
    Spinning,
    Stopping,
    Stopped_Lose,
    Stopped_Payout
  }

  public enum Prize
  {
    Coins,
    ExtraCarriage,
    TimedCoinMultiplier,
    TrainRefuel,
    TrainRepair
  }
}
