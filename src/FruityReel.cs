/*
 * Animates one slot reel in the UI. Initialise builds a shuffled, weighted symbol strip and lays
 * out its prefabs, and it must run before Update, which indexes that strip. Callers drive a state
 * machine through StartState, and Update advances it with UI delta time: Starting accelerates to
 * full speed and Spinning slowly slows down. WantToStop waits for a symbol boundary whose next
 * symbol is the target, then Stopping eases elastically onto it over one second. The offset counts
 * symbols along the strip, and GetResult reads it only once Stopped.
 */
using UnityEngine;
using System.Linq;
using System;

public class FruityReel : MonoBehaviour {
	public const float reelMaxSpeed = 32.0f;
	public const float reelAcceleration = 64.0f;
	public const float reelSpinDeceleration = 0.32f * 0.0001f;	// (we scale this with time, so we save ourselves a multiplication)	
																// Must be ^ to be Fair if we only check once a frame (assuming running at 60fps)
	public const float reelStopDeceleration = 64.0f;
	public const float reelStopTime = 1.0f;
	public const float symbolSize = 104.0f;
	public const float symbolSpacing = 124.0f;

	public RectTransform content;
	public AudioClip stopSound;

	public enum State
	{
		Stopped,
		Starting,
		Spinning,
		WantToStop,
		Stopping,
	}

	int[] symbols;
	int targetSymbol = 0;

	public bool IsSpinning()
	{
		return state == State.Spinning;
	}

	public bool IsStoppingOrStopped()
	{
		return state == State.Stopping || state == State.Stopped;
	}

	public bool IsStopped()
	{
		return state == State.Stopped;
	}

	public void SetTargetSymbol(int s)
	{
		targetSymbol = s;
	}

	public void Initialise(GameUI_Fruity.ReelSymbol[] reel_symbols)
	{
		int numSymbols = 0;
		for (int i = 0; i < reel_symbols.Length; i++)
			numSymbols += reel_symbols[i].occurances;

		int[] unshuffled_symbols = new int[numSymbols];
		int p = 0;
		for (int i = 0; i < reel_symbols.Length; i++)
			for (int j = 0; j < reel_symbols[i].occurances; j++)
				unshuffled_symbols[p++] = i;
				
		// Ordering by a random key shuffles the strip while keeping each symbol's occurrence
		// count.
		symbols = unshuffled_symbols.OrderBy(x => UnityEngine.Random.value).ToArray();
		targetSymbol = 0;

		// Instantiate symbols
		content.sizeDelta = new Vector2(0, -symbolSpacing * (symbols.Length + 3));
		var len = symbols.Length;
		// Three extra prefabs repeat the first three symbols through i % len, so the strip
		// continues seamlessly past its end.
		for (int i = 0; i < symbols.Length + 3; i ++)
		{
			GameObject go = GameObject.Instantiate(reel_symbols[symbols[i % len]].prefab);
			RectTransform goRT = go.GetComponent< RectTransform >();
			
			goRT.anchoredPosition = new Vector2(0.0f, -symbolSpacing * i);
			goRT.SetParent(content, false);
		}
	
		state = State.Stopped;
		stateAge = 0;
		speed = 0;
		offset = UnityEngine.Random.Range(0, 19);
	}
	
	public State GetState()
	{
		return state;
	}
	
	public void StartState(State newState)
	{
		state = newState;
		if (newState == State.WantToStop)
			stateAge = UnityEngine.Random.Range(-0.4f, -0.1f);
		else
			stateAge = 0;
	}
	
	public int GetResult()
	{
		if (state != State.Stopped)
			return 0;
		
		// Adding the length before the modulo keeps the index non-negative; for example, offset
		// 7.9 truncates to symbols[7].
		return symbols[((int)offset + symbols.Length) % symbols.Length];
	}
	
	State state = State.Stopped;
	float stateAge = 0;
	float speed = 0;
	float offset = 0;
	float stop_startOffset = 0;
	float stop_targetOffset = 0;

	public void Update()
	{
		var dt = GameManager.GetInstance().GetUIDeltaTime();
		stateAge += dt;
		
		switch (state)
		{
			case State.Stopped:
				// Do nothing
				break;
			
			case State.Starting:
				speed += reelAcceleration * dt;
				if (speed >= reelMaxSpeed)
				{
					speed = reelMaxSpeed;
					StartState(State.Spinning);
				}
				break;
				
			case State.Spinning:
				speed -= reelSpinDeceleration * dt;
				break;
			
			case State.WantToStop:
				// This is the distance to the nearest whole symbol. For example, offset 7.15 gives
				// floor(7.65) = 7, a distance of 0.15, which passes, so the target offset becomes
				// 8.
				var safelyPastZero = Mathf.Abs(offset - Mathf.Floor(offset + 0.5f));
				if (stateAge >= 0 && safelyPastZero < 0.2f)
				{
					stop_startOffset = offset;
					stop_targetOffset = Mathf.Floor(offset + 0.5f) + 1;
					var result = symbols[((int)stop_targetOffset + symbols.Length) % symbols.Length];
					// A miss leaves the reel spinning, and the check repeats at the next boundary.
					if (result == targetSymbol)	// else wait for next, or next next symbol
					{
						Game.GetInstance().uiAudioSource.PlayOneShot(stopSound);
						StartState(State.Stopping);
					}
					

				}
				break;
				
			case State.Stopping:
				// Eases from the start offset to the target offset as stateAge runs from 0 to 1.
				offset = CLutil.MapRange_clamp_easeOutElastic(stateAge, 0, 1, stop_startOffset, stop_targetOffset, 0.3f);
				if (stateAge >= 1)
				{
					speed = 0;	// we really should get here at just about exactly zero
					StartState(State.Stopped);
				}
				break;				
		}
		
		// While Stopping, offset is set directly by the easing, so speed must not move it as well.
		if (state != State.Stopping)
			offset += speed * dt;
		
		// One subtraction or addition is enough while a single frame moves the reel by less than
		// the strip length.
		if (offset >= symbols.Length) offset -= symbols.Length;
		if (offset < 0) offset += symbols.Length;
		
		// Drawing one symbol behind means offset 0 is drawn at length − 1, where the duplicated
		// tail prefabs continue the strip.
		var drawOffset = offset - 1;
		if (drawOffset < 0) drawOffset += symbols.Length;
		
		content.anchoredPosition = new Vector2(0.0f, drawOffset * symbolSpacing);
	}
}
