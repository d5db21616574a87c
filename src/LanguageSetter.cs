/*
 * Sets the SmartLocalization language on Awake: a code saved under the "Language" pref wins;
 * otherwise the system language maps to a two-letter code, with "zh" for any language not listed.
 * SelectLanguage saves a user's choice and applies it. setLanguage widens "en" to "en-GB" and "pt"
 * to "pt-BR" before ChangeLanguage, and passes every other code unchanged.
 */
using UnityEngine;

public class LanguageSetter : MonoBehaviour {
    void Awake() {
        string language = PlayerPrefs.GetString("Language", string.Empty);

        // An empty pref means no user choice. Awake never saves the detected code, so detection
        // runs again on each launch until SelectLanguage stores one.
        if (language == string.Empty) {
            /* Use the language specified by the user's system */
            switch (Application.systemLanguage) {
            case SystemLanguage.English:
                language = "en";
                break;
            case SystemLanguage.French:
                language = "fr";
                break;
            case SystemLanguage.Italian:
                language = "it";
                break;
            case SystemLanguage.German:
                language = "de";
                break;
            case SystemLanguage.Spanish:
                language = "es";
                break;
            case SystemLanguage.Portuguese:
                language = "pt";
                break;
            case SystemLanguage.Russian:
                language = "ru";
                break;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
                language = "zh";
                break;
            case SystemLanguage.Japanese:
                language = "ja";
                break;
            case SystemLanguage.Korean:
                language = "ko";
                break;
            default:
                language = "zh";
                break;
            }

            Debug.Log ("No language chosen by user - using language " + language + " (system language " + Application.systemLanguage + ")");
        } else {
            Debug.Log ("Using user-chosen language " + language);
        }

        setLanguage(language);
    }

    public void SelectLanguage(string shortLanguage) {
        // The pref is written and saved only when it changes, but the language is applied either
        // way.
        if (PlayerPrefs.GetString("Language", string.Empty) != shortLanguage) {
            PlayerPrefs.SetString("Language", shortLanguage);
            PlayerPrefs.Save();
        }

        setLanguage(shortLanguage);
    }

    void setLanguage(string shortLanguage) {
        if (shortLanguage == "en") {
            shortLanguage = "en-GB";
        }

        if (shortLanguage == "pt") {
            shortLanguage = "pt-BR";
        }

        SmartLocalization.LanguageManager.Instance.ChangeLanguage(shortLanguage);
    }
}
