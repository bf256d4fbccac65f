using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// About panel: the app's name and build date; its button closes it. HeaderPanel's Help menu opens
/// it with SetActive(true).
/// </summary>
public class AboutMenuModifier : MonoBehaviour
{
    public Text aboutText;
    public Button closeBtn;

    void Awake() {
        closeBtn.onClick.AddListener(() => {
            gameObject.SetActive(false);
        });
    }

    void OnEnable() {
        // The date as MM-dd-yyyy HH:mm (the update bucket's file names use the same date order).
        aboutText.text = "DSP Control\nBuild date: " + BuildDate.Date().ToString("MM-dd-yyyy HH:mm");
    }
}
