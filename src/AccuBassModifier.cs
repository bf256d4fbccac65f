/*
 * Ties one output channel's AccuBass settings to its widgets. The slider and button handlers write
 * into outputChannel. Unless a whole update is being pushed, they also flag the memory as changed
 * and send a three-byte command (command, channel, value) to the hardware. GetDefaultValues loads
 * the channel's stored values into the sliders with updateInProgress set, so those handlers store
 * the values but send nothing. Every frame, the bypass button's colour and the LED sprite are
 * refreshed from the channel and Persister.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// AccuBass panel for one output: threshold and level sliders (0..1, as the channel and the site
/// file hold them), a bypass button and the AccuBass LED whose sprite follows Persister state.
/// </summary>
public class AccuBassModifier : OutputChannelModifier
{
    public Slider thresholdSlider;
    public Slider levelSlider;
    public Button bypassBtn;
    public Image accuBassLED;

    protected override void SetHandlers() {

        bypassBtn.onClick.AddListener(() => {
            // The toggle is stored even during an update; only the memory flag and the hardware
            // send are held back.
            outputChannel.accubassBypassOn = !outputChannel.accubassBypassOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendAccubassBypassToDSPs(outputChannel.chNumber, outputChannel.accubassBypassOn);
            }
        });

        thresholdSlider.onValueChanged.AddListener(delegate (float a) {
            // The handler reads slider.value rather than its argument; both hold the new value.
            outputChannel.accubassThres = thresholdSlider.value;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendAccubassThresholdToDSPs(outputChannel.chNumber, outputChannel.accubassThres);
            }
        });

        levelSlider.onValueChanged.AddListener(delegate (float a) {
            outputChannel.accubassLevel = levelSlider.value;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendAccubassLevelToDSPs(outputChannel.chNumber, outputChannel.accubassLevel);
            }
        });
    }

    protected override void InitUIElements() {
        // Same layout for every output; nothing to switch.
    }

    protected override void UpdateChannelAndUI() {

        if (outputChannel == null) {
            return;
        }

        // Blue marks bypass on, black marks it off.
        bypassBtn.image.color = (outputChannel.accubassBypassOn ? StaticVars.UI_BLUE : Color.black);

        // Persister's accubassLEDStatus is indexed by the channel number. The texture is loaded
        // and a new sprite built on every frame.
        Texture2D tex = Resources.Load(Persister.instance.accubassLEDStatus[outputChannel.chNumber] ? "ledAccuBassActive" : "ledAccuBassInactive") as Texture2D;
        accuBassLED.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.zero);
    }

    protected override void GetDefaultValues() {

        // If a caller already set updateInProgress (pushing a whole device or preset), the flag is
        // left for that caller to clear. Otherwise it is set here and cleared after both sliders
        // are loaded.
        bool updateAlreadyInProgress = false;

        if (updateInProgress) {
            updateAlreadyInProgress = true;
        } else {
            updateInProgress = true;
        }

        thresholdSlider.value = outputChannel.accubassThres;
        levelSlider.value = outputChannel.accubassLevel;

        if (!updateAlreadyInProgress) {
            updateInProgress = false;
        }
    }

    // The hardware takes 0..255 where the channel holds 0..1: 0.5 is sent as 127.
    public static void sendAccubassThresholdToDSPs(byte chNumber, float accubassThres) {
        // The cast truncates: 1.0 gives 255, and 0.3 gives 76.5, sent as 76.
        byte[] data = new[] { StaticVars.CMD_APP_ACCUBASS_THRES, chNumber, (byte)(255.0 * accubassThres) };
        CommManager.sendDataToHardware(data);
    }

    public static void sendAccubassLevelToDSPs(byte chNumber, float accubassLevel) {
        byte[] data = new[] { StaticVars.CMD_APP_ACCUBASS_LEVEL, chNumber, (byte)(255.0 * accubassLevel) };
        CommManager.sendDataToHardware(data);
    }

    public static void sendAccubassBypassToDSPs(byte chNumber, bool accubassBypassOn) {
        // Convert.ToByte sends true as 1 and false as 0.
        byte[] data = new[] { StaticVars.CMD_APP_ACCUBASS_BYPASS, chNumber, Convert.ToByte(accubassBypassOn) };
        CommManager.sendDataToHardware(data);
    }
}
