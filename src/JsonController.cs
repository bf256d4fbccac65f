using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LangText {
	public string id;
	public string text;
}

[Serializable]
public class LangTexts {
	public List<LangText> texts = new List<LangText>();
}

/// <summary>
/// Texts of the language in PlayerPrefs "actual_lang" ("EN" when unset), read from
/// Resources/lang_<code>.json; an id the language has no text for answers the caller's default.
/// </summary>
public static class JsonController {

	private static string _lang;
	private static Dictionary<string, string> _texts;

	public static string GetText(TextID id, string defaultText) {
		string lang = PlayerPrefs.HasKey("actual_lang") ? PlayerPrefs.GetString("actual_lang") : "EN";
		if (lang != _lang) {
			_lang = lang;
			_texts = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>("lang_" + lang);
			foreach (LangText t in JsonUtility.FromJson<LangTexts>(asset.text).texts) {
				_texts[t.id] = t.text;
			}
		}
		string text;
		return _texts.TryGetValue(id.ToString(), out text) ? text : defaultText;
	}
}
