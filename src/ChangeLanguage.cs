using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeLanguage : MonoBehaviour {

	private static ChangeLanguage _instance;

	public static ChangeLanguage instance {
		get { return _instance; }
	}

	void Awake() {
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if (_instance != this) {
			Destroy(this);
		}
	}

	/// <summary>
	/// Stores the language code ("EN", "ES", "CH"), which JsonController reads on its next call,
	/// and loads Level2 again so every text is built anew.
	/// </summary>
	public void ChangeSelectedLanguage(string code) {
		PlayerPrefs.SetString("actual_lang", code);
		PlayerPrefs.Save();
		SceneManager.LoadScene("Level2");
	}
}
