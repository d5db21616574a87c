/*
 * Shows a floating text label pinned to a world point. Each frame it projects that point into
 * canvas space and raises the label from fromY to toY over its duration. It fades the outline and
 * shadow, then the text, and destroys the label when its time runs out. Setup must run before the
 * first Update, because it caches the Text, Outline, Shadow and canvas size that setPosition
 * reads.
 */
using UnityEngine;
using UnityEngine.UI;

public class CLtextRiser : MonoBehaviour {

	private Text text;
	private Vector3 referencePos;
	private Color color;
	private float fromY;
	private float toY;
	private float age;
	private float duration = 999f;
	private float screenWidth;
	private float screenHeight;
	private Outline outline;
	private Shadow shadow;

	public void Setup(Vector3 pos, string _text, Color _color, float _fromY, float _toY, float _duration){
		referencePos = pos;
		text = GetComponent<Text>();
		text.text = _text;
		text.color = _color;
		color = _color;
		fromY = _fromY;
		toY = _toY;
		duration = _duration;
		age = 0f;

		RectTransform parent = transform.parent.GetComponent<RectTransform>();

		// Walks up the parents until it reaches the Canvas. The canvas sizeDelta turns viewport
		// coordinates (0..1) into anchored positions.
		while(parent.GetComponent<Canvas>() == null){
			parent = parent.parent.GetComponent<RectTransform>();
		}

		screenWidth = parent.sizeDelta.x;
		screenHeight = parent.sizeDelta.y;

		outline = GetComponent<Outline>();
		shadow = GetComponent<Shadow>();

		setPosition();
	}
	
	// Update is called once per frame
	void Update () {
		// Age advances on game delta time, so the rise and fade follow the game clock rather than
		// real time.
		age += GameManager.GetInstance().GetGameDeltaTime();

		setPosition();

		if(age >= duration){
			Destroy(gameObject);
		}
	}

	void setPosition(){
		Vector3 screenPos = Camera.main.WorldToViewportPoint(referencePos);
		float height = CLutil.MapRange_clamp(age, 0f, duration, fromY, toY);

		// For example, viewport x 0.5 on a 640-wide canvas gives x 320. The rise offset is added
		// only to y.
		GetComponent<RectTransform>().anchoredPosition = new Vector2(screenPos.x * screenWidth, (screenPos.y * screenHeight) + height);
		
		Color effectColor = shadow.effectColor;
		// The effects fade between 65% and 85% of duration, so a 2-second label fades them from
		// age 1.3 to 1.7. The text fades later, from 75% to 100%.
		effectColor.a = CLutil.MapRange_clamp(age, duration * 0.65f, duration*0.85f, 1f, 0f);
		shadow.effectColor = effectColor;

		effectColor = outline.effectColor;
		effectColor.a = CLutil.MapRange_clamp(age, duration * 0.65f, duration*0.85f, 1f, 0f);
		outline.effectColor = effectColor;

		Color textColor = color;
		textColor.a = CLutil.MapRange_clamp(age, duration * 0.75f, duration*1f, 1f, 0f);
		text.color = textColor;
	}
}
