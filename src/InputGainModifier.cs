/*
 * Edits one input channel's gain and mute and shows its MILC clip LED. Gain is held on the channel
 * in the same units shown in the text field. It is sent to the hardware as one byte scaled across
 * cMinInputGain to cMinInputGain plus cInputGainRange. As in the delay panel, slider drags, typed
 * values and arrow-key nudges all update the channel, and updateInProgress holds back sending
 * while GetDefaultValues loads the slider.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class InputGainModifier : InputChannelModifier
{


    public Text ADSDisabled;
    public Slider inputGainSlider;
    public InputField gainText;
    public Button muteBtn;
    public Image milcLED;

    bool gainTextWasFocused;

    protected override void SetHandlers() {
        
        // Button click handlers

        muteBtn.onClick.AddListener(() => {            
            // The mute state is flipped on the channel even during a load. The packet carries the
            // channel's new mute state.
            channel.muteOn = !channel.muteOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendInputMuteToDSP(channel.muteOn);
            }

        });


        inputGainSlider.onValueChanged.AddListener(delegate (float a) {
            if (!(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))) {
                channel.inputGain = inputGainSlider.value;
                if (!updateInProgress) {
                    Persister.instance.memParamChanged = true;
                    sendInputGainToDSP();
                }
            }
        });

    }



    protected override void InitUIElements() {

        // The LED is shown only when the channel has milcClipLED set. The gain controls are always
        // shown and the ADSDisabled text is hidden.
        milcLED.gameObject.SetActive(channel.milcClipLED);
        inputGainSlider.gameObject.SetActive(true);
        gainText.gameObject.SetActive(true);
        ADSDisabled.gameObject.SetActive(false);

    }


    protected override void UpdateChannelAndUI() {

        if (channel == null) {
            return;
        }

        try {

            // Editing has just ended, so the typed number is used directly as gain; 3.5 sets 3.5
            // and shows 3.5dB. Setting the slider fires its listener, which sends the value unless
            // updateInProgress is set. Unparseable text is logged and rewritten from the slider on
            // the next call.
            if (!gainText.isFocused && gainTextWasFocused) {
                var inputGainValue = float.Parse(gainText.text);
                channel.inputGain = inputGainValue;
                inputGainSlider.value = inputGainValue;
                gainText.text += "dB";
            } else if (!gainText.isFocused) {
                gainText.text = inputGainSlider.value.ToString("0.0") + "dB";
            }

        } catch (Exception e) {
            Debug.Log(e.Message);
        }

        gainTextWasFocused = gainText.isFocused;

        muteBtn.image.color = (channel.muteOn ? StaticVars.UI_BLUE : Color.black);


        // The LED sprite is rebuilt from a Resources texture on every call, chosen by
        // Persister.instance.milcClipStatus.
        if (Persister.instance.milcClipStatus) {
            Texture2D tex = Resources.Load("ledMILCInactive") as Texture2D;                       
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.zero);
            milcLED.sprite = sprite;
        } else {
            Texture2D tex = Resources.Load("ledMILCActive") as Texture2D;
            Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.zero);
            milcLED.sprite = sprite;
        }

    }

    protected override void GetDefaultValues() {

        bool updateAlreadyInProgress = false;

        if (updateInProgress) {
            updateAlreadyInProgress = true;
        } else {
            updateInProgress = true;
        }

        inputGainSlider.value = channel.inputGain;      

        if (!updateAlreadyInProgress) {
            updateInProgress = false;
        }
    }




    /// <summary>
    /// Arrow keys step the gain by 0.5, clamped to the min and max constants. Its slider assignment
    /// is ignored by the listener because an arrow key went down this frame.
    /// </summary>
    public void sliderMove() {
        Persister.instance.memParamChanged = true;
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            channel.inputGain += 0.5f;
            if (channel.inputGain > StaticVars.cMaxInputGain) {
                channel.inputGain = StaticVars.cMaxInputGain;
            }
        } else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            channel.inputGain -= 0.5f;
            if (channel.inputGain < StaticVars.cMinInputGain) {
                channel.inputGain = StaticVars.cMinInputGain;
            }
        }
        inputGainSlider.value = channel.inputGain;

        sendInputGainToDSP();

    }


    private void sendInputGainToDSP() {
        sendInputGainToDSP(channel.chNumber, channel.inputGain);
    }


    static public void sendInputGainToDSP(byte chNumber, float inputGain) {

        // Maps gain linearly onto 0..255 and truncates. The minimum gives 0 and the minimum plus
        // the full range gives 255; the midpoint gives 127.5 and sends 127.
        var newGain = (byte)(255d * ((inputGain - StaticVars.cMinInputGain) / StaticVars.cInputGainRange));

        Debug.Log("Gain value=" + newGain);
        // Packet: command, channel number, gain byte, with no zero byte, unlike the delay
        // commands.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_INPUT_GAIN, chNumber ,newGain });
    }


    private void sendInputMuteToDSP(bool mute) {
        sendInputMuteToDSP(channel.chNumber, channel.muteOn);
    }

    static public void getInputGainsFromHW() {
        CommManager.sendDataToHardware(new byte[] { StaticVars.GET_APP_INPUT_GAIN });
    }


    static public void sendInputMuteToDSP(byte chNumber, bool mute) {      
        // Packet: command, channel number, then the mute flag as 0 or 1.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_INPUT_MUTE,chNumber, Convert.ToByte(mute) });       
    }



}
