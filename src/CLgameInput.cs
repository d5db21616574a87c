using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton-style component that turns touches, mouse, keys and on-screen buttons into Game
/// steering calls. It is the only place that decides swipe versus tap.
/// </summary>
public class CLgameInput : MonoBehaviour
{
#region Singleton

    /// <summary>
    /// Set in Awake, so whichever instance wakes last is the one returned.
    /// </summary>
    private static CLgameInput _instance;
    public static CLgameInput Instance
    {
        get
        {
            return _instance;
        }
    }
    
#endregion

    //These are now mostly defined in inches not pixels
    private float tapMaxDist;
    /// <summary>
    /// Pixel thresholds are derived in Start from the public inch values and Screen.dpi. They are
    /// zero until Start runs.
    /// </summary>
    private float swipeImmediateDist;   //Distance of a swipe before it's considered the start of a swipe; otherwise the first causes a direction only under that circumstance
    private float swipeStartDist;
    private float swipeMinDist;
    /// <summary>
    /// With the defaults, swipeImmediateDistInches is below swipeStartDistInches, so a moving touch
    /// always reaches the immediate-swipe branch first.
    /// </summary>
    public float tapMaxDistInches = 0.3f;
    public float swipeImmediateDistInches = 0.25f;
    public float swipeStartDistInches = 0.3f;
    public float swipeMinDistInches = 0.3f;

    /// <summary>
    /// Seconds since a debug path point was logged: full opacity until fadeStartTime, fully faded
    /// at fadeEndTime.
    /// </summary>
    public float fadeStartTime = 0.5f;
    public float fadeEndTime = 3.0f;

    [Header("Debugging")]
    //These should be false for a release, but are useful to see what's going on behind the scenes
    public bool enableTouchDebug;
    public Material lineMaterial;
    public Color handledCol;
    public Color notHandledCol;
    public Color swipeStartCol;
    public Color upCol;
    public Color rightCol;
    public Color downCol;
    public Color leftCol;

    /// <summary>
    /// Only one finger is tracked at a time; -1 means none. Moved, Ended and Canceled events from
    /// other fingers are ignored.
    /// </summary>
    private int handlingTouchFingerID;
    private bool swipeStarted;
    private Vector2 touchStartPos;
    private Vector2 swipeStartPos;

    private bool gestureHandled;
    private Color gestureHandledColor;

    public bool isTouchEnded = true;

    // Debugging touch history //
    enum TouchType { Start, SwipeStart, MoveOrEnd };

    struct TouchHistoryEntry
    {
        public float time;
        public TouchType touchType;
        /// <summary>
        /// Stored as a fraction of screen size so DebugRender can draw it with GL.LoadOrtho.
        /// </summary>
        public Vector2 touchPos;    //screen norm ([0..1])
        public Color color;
        public bool handled;
    }
    // Debugging touch history //

    private List<TouchHistoryEntry> _touchHistory;
    
	// Use this for initialization
	void Awake()
    {
        _instance = this;
	}
	
	// Use this for initialization
	void Start()
    {
        float dpi = Screen.dpi;
        if (dpi == 0)
            dpi = 160f;
        Debug.Log("Screen size " + Screen.width + "x" + Screen.height + " (dpi " + dpi + ") = " + Screen.width / dpi + "x" + Screen.height / dpi + "inches");
        // Example: 0.3 in at 326 dpi gives about 98 px. Screen.dpi can report 0 when unknown;
        // 160, the baseline density, stands in then, so no threshold is 0.
        tapMaxDist = tapMaxDistInches * dpi;
        swipeImmediateDist = swipeImmediateDistInches * dpi;
        swipeStartDist = swipeStartDistInches * dpi;
        swipeMinDist = swipeMinDistInches * dpi;
        Debug.Log("Tap is <" + tapMaxDist + " pixels");
        Debug.Log("Swipe is >" + swipeMinDist + " pixels");

        handlingTouchFingerID = -1;
	}


    private List<TouchHistoryEntry> getTouchHistory()
    {
        if (_touchHistory == null)
            _touchHistory = new List<TouchHistoryEntry>(1000);  //will keep 2-3s of history by my estimates
        return _touchHistory;
    }


	// Update is called once per frame
	void Update()
    {
        if (Input.touchCount > 0)
        {
            foreach (Touch touch in Input.touches)
            {
                // Any new finger takes over tracking, so with several touches the last to begin
                // wins.
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        {
                            handlingTouchFingerID = touch.fingerId;
                            handleTouchBegan(touch.position);
                        }
                        break;


                    case TouchPhase.Moved:
                        //check it's the event for the touch we care about
                        if (touch.fingerId == handlingTouchFingerID)
                        {
                            handleTouchMoved(touch.position);
                        }
                        break;


                    case TouchPhase.Ended:
                        //check it's the event for the touch we care about
                        if (touch.fingerId == handlingTouchFingerID)
                        {
                            handleTouchEnded(touch.position);
                            handlingTouchFingerID = -1;
                        }
                        break;


                    case TouchPhase.Canceled:
                        //check it's the event for the touch we care about
                        if (touch.fingerId == handlingTouchFingerID)
                        {
                            handleTouchCanceled(touch.position);
                            handlingTouchFingerID = -1;
                        }
                        break;
                }
            }
        }

        // Mouse emulation is for editor and desktop only. Down takes priority over Up, then held,
        // so a press and release in one frame only counts as a begin.
        if (Application.isMobilePlatform == false)
        {
            if (Input.GetMouseButtonDown(0) == true)
            {
                handleTouchBegan(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0) == true)
            {
                handleTouchEnded(Input.mousePosition);
            }
            else if (Input.GetMouseButton(0) == true)
            {
                handleTouchMoved(Input.mousePosition);
            }
        }

        CLsaveData saveData = CLsaveData.GetInstance();

        switch (saveData.controlMethod)
        {
            // Arrow keys are absolute directions in these modes, but relative turns in TurnButtons
            // mode, where up and down do nothing.
            case CLsaveData.e_controlMethod.ArrowButtons:
            case CLsaveData.e_controlMethod.Swipe:
                if(Input.GetKeyDown(KeyCode.LeftArrow) == true)
                {
                    Game.GetInstance().HandleInputLeft();
                }
                else if(Input.GetKeyDown(KeyCode.RightArrow) == true)
                {
                    Game.GetInstance().HandleInputRight();
                }
                else if(Input.GetKeyDown(KeyCode.UpArrow) == true)
                {
                    Game.GetInstance().HandleInputUp();
                }
                else if(Input.GetKeyDown(KeyCode.DownArrow) == true)
                {
                    Game.GetInstance().HandleInputDown();
                }
                break;

            case CLsaveData.e_controlMethod.TurnButtons:
                if(Input.GetKeyDown(KeyCode.LeftArrow) == true)
                {
                    OnTurnLeftButtonPressed();
                }
                else if(Input.GetKeyDown(KeyCode.RightArrow) == true)
                {
                    OnTurnRightButtonPressed();
                }
                break;
        }
        
        // Space and Escape work in every control method.
        if(Input.GetKeyDown(KeyCode.Space) == true)
        {
            Game.GetInstance().HandleInputTap();
        }
        else if(Input.GetKeyDown(KeyCode.Escape) == true)
        {
            Game.GetInstance().HandleBackButton();
        }
	}

    /// <summary>
    /// Turns 90 degrees anticlockwise relative to the current heading. For example, heading Up
    /// gives Left and heading Left gives Down.
    /// </summary>
    public void OnTurnLeftButtonPressed()
    {
        switch(Game.GetInstance().currentDirection)
        {
            case Game.e_direction.Left:
                Game.GetInstance().HandleInputDown();
                break;

            case Game.e_direction.Right:
                Game.GetInstance().HandleInputUp();
                break;

            case Game.e_direction.Up:
                Game.GetInstance().HandleInputLeft();
                break;

            case Game.e_direction.Down:
                Game.GetInstance().HandleInputRight();
                break;
        }
    }

    /// <summary>
    /// Turns 90 degrees clockwise relative to the current heading. For example, heading Up gives
    /// Right and heading Right gives Down.
    /// </summary>
    public void OnTurnRightButtonPressed()
    {
        switch(Game.GetInstance().currentDirection)
        {
            case Game.e_direction.Left:
                Game.GetInstance().HandleInputUp();
                break;
            
            case Game.e_direction.Right:
                Game.GetInstance().HandleInputDown();
                break;
            
            case Game.e_direction.Up:
                Game.GetInstance().HandleInputRight();
                break;
            
            case Game.e_direction.Down:
                Game.GetInstance().HandleInputLeft();
                break;
        }
    }

    /// <summary>
    /// Arrow buttons are absolute directions and ignore the current heading.
    /// </summary>
    public void OnArrowLeftButtonPressed()
    {
        Game.GetInstance().HandleInputLeft();
    }

    public void OnArrowRightButtonPressed()
    {
        Game.GetInstance().HandleInputRight();
    }

    public void OnArrowUpButtonPressed()
    {
        Game.GetInstance().HandleInputUp();
    }

    public void OnArrowDownButtonPressed()
    {
        Game.GetInstance().HandleInputDown();
    }

    /// <summary>
    /// Resets the per-touch gesture state. It must run before any Moved or Ended handling for the
    /// same touch.
    /// </summary>
    void handleTouchBegan(Vector2 pos)
    {
        touchStartPos = pos;
        swipeStarted = false;
        gestureHandled = false;
        gestureHandledColor = notHandledCol;

        logTouch(TouchType.Start, pos.x, pos.y, swipeStarted, gestureHandled, gestureHandledColor);
        Game.GetInstance().HandleTouchBegan(pos);
        isTouchEnded = false;
    }

    /// <summary>
    /// Maps a swipe vector to one direction. It only acts in Swipe mode, and at most once per
    /// touch.
    /// </summary>
    void handleGesture(Vector2 d)
    {
        if(CLsaveData.GetInstance().controlMethod != CLsaveData.e_controlMethod.Swipe)
        {
            return;
        }

        // Degrees in (-180, 180]: 0 is right and 90 is up, since screen y grows upward.
        float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        Game g = Game.GetInstance();
        // While Playing, the left and right sectors shrink by this margin when moving horizontally
        // and grow when moving vertically, which favours turning over carrying straight on.
        float marginOfError = 20.0f;
        if((g.gameState == Game.e_gameState.Playing) && (g.currentDirection == Game.e_direction.Left || g.currentDirection == Game.e_direction.Right))
        {
            // When heading horizontally, left needs over 145 or under -165 degrees, and right
            // needs between -35 and 15 degrees.
            if (angle > 125f + marginOfError || angle < -145f - marginOfError)
            {
                gestureHandledColor = leftCol;
                g.HandleInputLeft();
            }
			else if (angle < 35f - marginOfError && angle > -55f + marginOfError)
			{
				gestureHandledColor = rightCol;
				g.HandleInputRight();
			}
			else if (angle > 0)
			{
				gestureHandledColor = upCol;
				g.HandleInputUp();
			}
			else
			{
				gestureHandledColor = downCol;
				g.HandleInputDown();
			}
        }
        else if((g.gameState == Game.e_gameState.Playing) && (g.currentDirection == Game.e_direction.Up || g.currentDirection == Game.e_direction.Down))
        {
            // When heading vertically, left needs over 105 or under -125 degrees, and right needs
            // between -75 and 55 degrees.
            if (angle > 125f - marginOfError || angle < -145f + marginOfError)
            {
                gestureHandledColor = leftCol;
                g.HandleInputLeft();
            }
			else if (angle < 35f + marginOfError && angle > -55f - marginOfError)
			{
				gestureHandledColor = rightCol;
				g.HandleInputRight();
			}
			else if (angle > 0)
			{
				gestureHandledColor = upCol;
				g.HandleInputUp();
			}
			else
			{
				gestureHandledColor = downCol;
				g.HandleInputDown();
			}
        }
        else
        {
			// Outside Playing, the unbiased sectors apply: left over 125 or under -145, right
			// between -55 and 35, otherwise up or down by the sign of the angle.
			if(angle > 125f || angle < -145f)
			{
				gestureHandledColor = leftCol;
				g.HandleInputLeft();
			}
			else if(angle < 35f && angle > -55f)
			{
				gestureHandledColor = rightCol;
				g.HandleInputRight();
			}
			else if(angle > 0)
			{
				gestureHandledColor = upCol;
				g.HandleInputUp();
			}
			else
			{
				gestureHandledColor = downCol;
				g.HandleInputDown();
			}
        }
    }

    void handleTouchMoved(Vector2 pos)
    {
        //If not started, check distance to see
        if(!swipeStarted)
        {
            Vector2 d = pos - touchStartPos;

            //If over the swipe immediate distance it's both the start of a swipe and movement
            if(d.magnitude >= swipeImmediateDist)
            {
                // The swipe fires straight away, measured from the touch start. Marking it handled
                // stops a second gesture and the tap on release.
                swipeStarted = true;
                handleGesture(d);
                gestureHandled = true;
            }
            //If not over that immediate distance, but over the distance to register the start of a swipe, use the swipe start colour until the swipe registers a full distance
            else if(d.magnitude >= swipeStartDist)
            {
                // This branch is only reached if swipeImmediateDist exceeds swipeStartDist. The
                // later gesture is then measured from this point, not the touch start.
                swipeStarted = true;
                swipeStartPos = pos;
                gestureHandledColor = swipeStartCol;
            }

            logTouch(swipeStarted ? TouchType.SwipeStart : TouchType.MoveOrEnd, pos.x, pos.y, swipeStarted, gestureHandled, gestureHandledColor); //we log even if the swipe hasn't started
        }
        //else if not just starting a swipe, but already within a swipe, check distance from swipe start
        else
        {
            // Measured from swipeStartPos, which is only set by the swipe-start branch.
            Vector2 d = pos - swipeStartPos;

            //If we've moved a minimum distance, and haven't taken any action yet, the move is a gesture
            if(d.magnitude >= swipeMinDist && !gestureHandled)
            {
                handleGesture(d);
                gestureHandled = true;
            }

            logTouch(TouchType.MoveOrEnd, pos.x, pos.y, swipeStarted, gestureHandled, gestureHandledColor);
        }

        Game.GetInstance().HandleTouchMoved(pos);
        isTouchEnded = false;
    }

    void handleTouchEnded(Vector2 pos)
    {
        //For an ended event, test if a tap instead
        if((pos - touchStartPos).magnitude <= tapMaxDist && !gestureHandled)
        {
            Game.GetInstance().HandleInputTap();
        }

        logTouch(TouchType.MoveOrEnd, pos.x, pos.y, swipeStarted, gestureHandled, gestureHandledColor);

        Game.GetInstance().HandleTouchEnded(pos);
        isTouchEnded = true;
    }

    /// <summary>
    /// Unlike the ended path, this fires no tap.
    /// </summary>
    void handleTouchCanceled(Vector2 pos)
    {
        logTouch(TouchType.MoveOrEnd, pos.x, pos.y, swipeStarted, gestureHandled, gestureHandledColor);
        Game.GetInstance().HandleTouchCanceled(pos);
        isTouchEnded = true;
    }

    /////DEBUGGING/////
    public void DebugRender()
    {
        if(!enableTouchDebug)
            return;

        List<TouchHistoryEntry> touchHistory = getTouchHistory();

        if(touchHistory.Count <= 0)
            return;

        GL.PushMatrix();
        lineMaterial.SetPass(0);
        GL.LoadOrtho();
        GL.Begin(GL.LINES);

        TouchHistoryEntry lastEntry = touchHistory[0];
        bool first = true;
        foreach(TouchHistoryEntry t in touchHistory)
        {
            if(first)
            {
                first = false;  //not yet initialised values; skip
            }
            else if(t.touchType != TouchType.Start && t.touchPos != lastEntry.touchPos)
            {
                Color col = lastEntry.color;
                // Example: with defaults, a point 1.75 s old is drawn at 0.5 alpha.
                col.a = CLutil.MapRange_clamp(Time.time - lastEntry.time, fadeStartTime, fadeEndTime, 1, 0);
                GL.Color(col);

                Vector2 d = t.touchPos - lastEntry.touchPos;

                // This is a unit perpendicular in pixels, scaled back to normalised units, so the
                // side lines sit one pixel either side of the path.
                Vector2 e = new Vector2(d.y * Screen.height, -d.x * Screen.width).normalized;
                e.x /= Screen.width;
                e.y /= Screen.height;

                GL.Vertex(lastEntry.touchPos);
                GL.Vertex(t.touchPos);

                GL.Vertex(lastEntry.touchPos + e);
                GL.Vertex(t.touchPos + e);

                GL.Vertex(lastEntry.touchPos - e);
                GL.Vertex(t.touchPos - e);
            }

            lastEntry = t;
        }

        GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// Does nothing unless debugging is on, so the history only grows while enableTouchDebug is
    /// set.
    /// </summary>
    void logTouch(TouchType touchType, float x, float y, bool started, bool handled, Color c)
    {
        if(!enableTouchDebug)
            return;

        List<TouchHistoryEntry> touchHistory = getTouchHistory();

        // Once a gesture fires, entries back to the last SwipeStart, the touch's Start or the last
        // handled entry take the gesture colour, so the whole swipe path shows its result.
        if(handled && touchHistory.Count>0)
        {
            bool changedAll = false;
            for(int i=touchHistory.Count-1; !changedAll && i>=0; i--)
            {
                TouchHistoryEntry t = touchHistory[i];  //has to be copied out; doesn't work for editing the actual entry

                if(t.handled)
                    changedAll = true;  //don't change any before this one
                else
                {
                    if(t.touchType == TouchType.SwipeStart || t.touchType == TouchType.Start)
                        changedAll = true;  //don't change any before this one

                    t.color = c;
                    touchHistory[i] = t;    //deals with copied value above
                }
            }
        }

        TouchHistoryEntry newEntry = new TouchHistoryEntry();
        newEntry.touchType = touchType;
        newEntry.touchPos.x = x / Screen.width;
        newEntry.touchPos.y = y / Screen.height;
        newEntry.time = Time.time;    //for path fading
        newEntry.handled = handled;
        // Before a swipe starts, entries are always drawn as not handled.
        newEntry.color = started ? (handled ? handledCol : c) : notHandledCol;

        touchHistory.Add(newEntry);
    }
}
