using UnityEngine;

/// <summary>
/// Base of the channel panels: sets the handlers once, then refreshes the channel and its UI every
/// frame.
/// </summary>
public class BaseChannelModifier : MonoBehaviour
{
    /// <summary>
    /// Shared by every modifier and CommManager: set while a whole device or preset is being
    /// pushed to the UI, so handlers don't send each change to the hardware.
    /// </summary>
    public static bool updateInProgress = false;

    void Start() {
        SetHandlers();
    }

    void Update() {
        UpdateChannelAndUI();
    }

    protected virtual void SetHandlers() {
    }

    protected virtual void UpdateChannelAndUI() {
    }

    protected virtual void GetDefaultValues() {
    }
}
