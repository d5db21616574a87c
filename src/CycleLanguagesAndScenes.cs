/*
 * On each finished touch or left mouse release, the loaded language advances one step through a
 * fixed ring of nine language codes. Wrapping from "ru" back to "de" also loads the next scene, so
 * every scene is shown in each language in turn.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SmartLocalization;

public class CycleLanguagesAndScenes : MonoBehaviour
{
	// Update is called once per frame
	void Update ()
	{
		var tapped = false;

		foreach(Touch t in Input.touches)
		{
			if (t.phase == TouchPhase.Ended)
			{
				tapped = true;
			}
		}

		if (Input.GetMouseButtonUp(0))
		{
			tapped = true;
		}

		if (tapped)
		{
			// A language outside the ring only gets logged and never advances, so cycling stays on
			// it.
			switch(LanguageManager.Instance.LoadedLanguage)
			{
			case "de":
				LanguageManager.Instance.ChangeLanguage("en-GB");
				break;
				
			case "en-GB":
				LanguageManager.Instance.ChangeLanguage("es");
				break;
				
			case "es":
				LanguageManager.Instance.ChangeLanguage("fr");
				break;

			case "fr":
				LanguageManager.Instance.ChangeLanguage("it");
				break;

			case "it":
				LanguageManager.Instance.ChangeLanguage("ja");
				break;

			case "ja":
				LanguageManager.Instance.ChangeLanguage("ko");
				break;

			case "ko":
				LanguageManager.Instance.ChangeLanguage("pt-BR");
				break;

			case "pt-BR":
				LanguageManager.Instance.ChangeLanguage("ru");
				break;

				case "ru":
				LanguageManager.Instance.ChangeLanguage("de");
				nextScene ();
				break;

			default:
				Debug.Log ("Language is " + LanguageManager.Instance.LoadedLanguage);
				break;
			}
		}
	}

	private void nextScene()
	{
		// The modulo wraps the last scene back to build index 0; for example, with 5 scenes, index
		// 4 goes to 0.
		SceneManager.LoadScene((SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings);
	}
}
