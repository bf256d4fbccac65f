/*
 * Base for per-channel panels: Initialize stores the channel, then builds the UI and loads its
 * values; subclasses must override InitUIElements.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class InputChannelModifier : BaseChannelModifier
{
    protected InputChannel channel;

    public void Initialize(InputChannel inputChannel) {
        channel = inputChannel;
        InitUIElements();
        GetDefaultValues();
    }

    protected virtual void InitUIElements() {
        Debug.LogError("Function must be overwritten");
    }
}
