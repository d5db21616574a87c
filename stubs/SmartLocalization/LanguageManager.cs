// Stands in for SmartLocalization's LanguageManager: ChangeLanguage reads Resources/Localization/<code>
// (one flat JSON object, key -> text) and GetTextValue answers from the language loaded last.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
	public class LanguageManager
	{
		static LanguageManager instance;
		Dictionary<string, string> texts = new Dictionary<string, string>();

		public static LanguageManager Instance
		{
			get
			{
				if (instance == null) instance = new LanguageManager();
				return instance;
			}
		}

		public string LoadedLanguage { get; private set; }

		// A code without a language file keeps the language that is loaded.
		public void ChangeLanguage(string languageCode)
		{
			TextAsset file = Resources.Load<TextAsset>("Localization/" + languageCode);
			if (file == null)
			{
				Debug.LogError("LanguageManager: no language file for " + languageCode);
				return;
			}
			texts = JsonSerializer.Deserialize<Dictionary<string, string>>(file.text);
			LoadedLanguage = languageCode;
		}

		// A missing key answers the key itself (logged unless empty): callers use the answer as a format string.
		public string GetTextValue(string key)
		{
			string text;
			if (texts.TryGetValue(key, out text) || key == "") return text ?? key;
			Debug.LogError("LanguageManager: no text for key " + key);
			return key;
		}
	}
}
