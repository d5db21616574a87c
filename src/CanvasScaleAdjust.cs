/*
 * Chooses a reference resolution for the CanvasScaler. It tries each candidate scale against the
 * current screen size and keeps one whose scaled width and height fall within the min and max
 * bounds. If none fit, it uses a fixed resolution and sets usingScale to 0. The selection reruns
 * whenever the screen size changes, in edit mode as well as in play.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0219

[ExecuteInEditMode]
public class CanvasScaleAdjust : MonoBehaviour {

	public float minWidth;
	public float maxWidth;
	public float minHeight;
	public float maxHeight;
	public float[] candidateScales;

	public enum e_editorSize {Mininum, Reference, Maximum};
	public e_editorSize editorSize;
	public float usingScale;

	CanvasScaler canvasScaler;

	bool lastWasEditor;
	int lastScreenWidth;
	int lastScreenHeight;
	e_editorSize lastEditorSize;

	void Start(){
		canvasScaler = GetComponent<CanvasScaler>();
	}
	
	// Update is called once per frame
	void Update () {

		// The stored sizes start at 0, so the first Update always runs the selection.
		if(lastWasEditor || lastScreenWidth != Screen.width || lastScreenHeight != Screen.height ){
			float ideaWidth = Screen.width;
			float ideaHeight = Screen.height;

			float works = 0;

			// Later fitting candidates overwrite earlier ones, so the last fit in array order
			// wins. For example, a 1080x1920 screen at scale 0.5 gives 540x960.
			for(int i = 0; i < candidateScales.Length; i++){
				float scale = candidateScales[i];

				float calcWidth = ideaWidth*scale;
				float calcHeight = ideaHeight*scale;

				if(calcWidth >= minWidth &&
				   calcWidth <= maxWidth &&
				   calcHeight >= minHeight &&
				   calcHeight <= maxHeight){

					Debug.Log("<color=green>Could use scale of " + scale + " giving UI size of " + calcWidth + " x " + calcHeight + "</color>");

					works = scale; 
				}
				else{
					Debug.Log("<color=green>Couldn't use scale of " + scale + ", because UI size would be " + calcWidth + " x " + calcHeight + "</color>");
				}
			}

			float uiWidth;
			float uiHeight;
			
			// A scale of 0 or below can never be chosen, because 0 marks that nothing fit.
			if(works > 0f){
				uiWidth = Mathf.RoundToInt(ideaWidth * works);
				uiHeight = Mathf.RoundToInt(ideaHeight * works);
				usingScale = works;
			}
			else{
				uiWidth = 640;
				uiHeight = 1136;
				usingScale = 0f;
			}

			Debug.Log("<color=cyan>Setting UI res in GAME to " + uiWidth + " x " + uiHeight + " (scale " + works + ")</color>");

			canvasScaler.referenceResolution = new Vector2(uiWidth, uiHeight);
			// Matches fully on height, so UI scale follows screen height.
			canvasScaler.matchWidthOrHeight = 1f;

			lastWasEditor = false; 
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
		}
	}
}
