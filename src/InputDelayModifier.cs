/*
 * Edits one input channel's delay and polarity inversion. Each delay is held on the channel as a
 * 0..1 fraction of the device's maximum delay and is shown in milliseconds. Sliders, typed
 * millisecond values and arrow-key nudges all write that fraction, mark the persisted parameters
 * as changed and send a five-byte packet to the hardware. UpdateChannelAndUI keeps the text fields
 * in step with the sliders. The updateInProgress flag holds back sending while GetDefaultValues
 * loads the sliders. A mono channel shows one delay and one inversion button; a stereo channel
 * shows left and right.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class InputDelayModifier : InputChannelModifier
{


    public GameObject mono;
    public GameObject stereo;
    public Slider monoDelaySlider;
    public Slider leftDelaySlider;
    public Slider rightDelaySlider;
    public InputField monoText;
    public InputField leftText;
    public InputField rightText;
    public Button mono180degBtn;
    public Button left180Btn;
    public Button right180Btn;

    /// <summary>
    /// These hold the focus state from the previous UpdateChannelAndUI call. If a flag is true and
    /// its field is now unfocused, editing has just ended.
    /// </summary>
    bool monoTextWasFocused;
    bool leftTextWasFocused;
    bool rightTextWasFocused;

    protected override void SetHandlers() {

        // Button click handlers

        mono180degBtn.onClick.AddListener(() => {
            channel.mono180degOn = !channel.mono180degOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                // A mono channel sends its single flag as both the left and the right inversion.
                sendInput180degToDSP(channel.mono180degOn, channel.mono180degOn);
            }

        });

        left180Btn.onClick.AddListener(() => {
            channel.left180DegOn = !channel.left180DegOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendInput180degToDSP(channel.left180DegOn,channel.right180DegOn);
            }

        });

        right180Btn.onClick.AddListener(() => {
            channel.right180DegOn = !channel.right180DegOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendInput180degToDSP(channel.left180DegOn, channel.right180DegOn);
            }
        });

        // Slider drag handlers

        monoDelaySlider.onValueChanged.AddListener(delegate (float a) {
            // Frames where an arrow key went down are left to the slider Move methods, which step
            // the value themselves. Their own assignment to slider.value fires this listener again
            // in the same frame, and this check stops a second write and send.
            if (!(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))) {
                channel.monoDelay = monoDelaySlider.value;
                if (!updateInProgress) {
                    Persister.instance.memParamChanged = true;
                    // The mono delay goes out on the left-delay command.
                    sendDelayLeftToDSP(channel.monoDelay);
                }
            }

        });

        leftDelaySlider.onValueChanged.AddListener(delegate (float a) {
            if (!(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))) {
                channel.leftDelay = leftDelaySlider.value;
                if (!updateInProgress) {
                    Persister.instance.memParamChanged = true;
                    sendDelayLeftToDSP(channel.leftDelay);
                }
            }

        });

        rightDelaySlider.onValueChanged.AddListener(delegate (float a) {
            if (!(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))) {
                channel.rightDelay = rightDelaySlider.value;
                if (!updateInProgress) {
                    Persister.instance.memParamChanged = true;
                    sendDelayRightToDSP(channel.rightDelay);
                }
            }

        });

    }



    protected override void InitUIElements() {
        mono.SetActive(channel.isChMono);
        stereo.SetActive(!channel.isChMono);
    }


    protected override void UpdateChannelAndUI() {

        if (channel == null) {
            return;
        }

        try {

            // Editing has just ended, so the typed milliseconds become a fraction of the device
            // maximum; typing half the maximum gives 0.5. Setting slider.value fires the slider
            // listener, which sends the value unless updateInProgress is set. A non-numeric entry,
            // including one still ending in mS, throws. The catch logs it and the slider keeps its
            // value. Because the focus flags are refreshed after the catch, the next call rewrites
            // the text from the slider.
            if (!monoText.isFocused && monoTextWasFocused) {    
                var delayMonoValue = 0.0f;
                // The D-4.800 model has its own maximum delay; every other device uses
                // cMaxDelay_mS.
                if (Persister.instance.currentDevice.name == "D-4.800") {
                    delayMonoValue = float.Parse(monoText.text) / StaticVars.cMaxDelay_mS_D4800;
                } else {
                    delayMonoValue = float.Parse(monoText.text) / StaticVars.cMaxDelay_mS;
                }
                
                channel.monoDelay = delayMonoValue;
                monoDelaySlider.value = delayMonoValue;
                monoText.text += "mS";
            } else if (!monoText.isFocused) {
                float monoDelayValue = 0.0f;
                if (Persister.instance.currentDevice.name == "D-4.800") {
                    monoDelayValue = monoDelaySlider.value * StaticVars.cMaxDelay_mS_D4800;
                } else {
                    monoDelayValue = monoDelaySlider.value * StaticVars.cMaxDelay_mS;
                }
                monoText.text = monoDelayValue.ToString("0.0") + "mS";
            }


            // Left and right follow the same steps as mono. An exception in an earlier block skips
            // them for this call.
            if (!leftText.isFocused && leftTextWasFocused) {
                var delayLeftValue = 0.0f;
                if (Persister.instance.currentDevice.name == "D-4.800") {
                    delayLeftValue = float.Parse(leftText.text) / StaticVars.cMaxDelay_mS_D4800;
                } else {
                    delayLeftValue = float.Parse(leftText.text) / StaticVars.cMaxDelay_mS;
                }
                channel.leftDelay = delayLeftValue;
                leftDelaySlider.value = delayLeftValue;
                leftText.text += "mS";
            } else if (!leftText.isFocused) {
                float leftDelayValue = 0.0f;
                if (Persister.instance.currentDevice.name == "D-4.800") {
                    leftDelayValue = leftDelaySlider.value * StaticVars.cMaxDelay_mS_D4800;
                } else {
                    leftDelayValue = leftDelaySlider.value * StaticVars.cMaxDelay_mS;
                }
                leftText.text = leftDelayValue.ToString("0.0") + "mS"; 
            }


            if (!rightText.isFocused && rightTextWasFocused) {
                var delayRightValue = 0.0f;
                if (Persister.instance.currentDevice.name == "D-4.800") {
                    delayRightValue = float.Parse(rightText.text) / StaticVars.cMaxDelay_mS_D4800;
                } else {
                    delayRightValue = float.Parse(rightText.text) / StaticVars.cMaxDelay_mS;
                }
                channel.rightDelay = delayRightValue;
                rightDelaySlider.value = delayRightValue;
                rightText.text += "mS";
            } else if (!rightText.isFocused) {
                float rightDelayValue = 0.0f;
                if (Persister.instance.currentDevice.name == "D-4.800") {
                    rightDelayValue = rightDelaySlider.value * StaticVars.cMaxDelay_mS_D4800;
                } else {
                    rightDelayValue = rightDelaySlider.value * StaticVars.cMaxDelay_mS;
                }
                rightText.text = rightDelayValue.ToString("0.0") + "mS";
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
        }


        monoTextWasFocused = monoText.isFocused;
        leftTextWasFocused = leftText.isFocused;
        rightTextWasFocused = rightText.isFocused;

        // Each button's colour shows its inversion state: UI_BLUE when on, black when off.
        mono180degBtn.image.color = (channel.mono180degOn ? StaticVars.UI_BLUE : Color.black);
        left180Btn.image.color = (channel.left180DegOn ? StaticVars.UI_BLUE : Color.black);
        right180Btn.image.color = (channel.right180DegOn ? StaticVars.UI_BLUE : Color.black);
    }

    protected override void GetDefaultValues() {

        bool updateAlreadyInProgress = false;

        // Sets updateInProgress while the sliders are loaded, so their listeners copy the values
        // into the channel without marking a change or sending. If a caller had already set the
        // flag, it stays set afterwards.
        if (updateInProgress) {           
            updateAlreadyInProgress = true;
        } else {
            updateInProgress = true;
        }


        monoDelaySlider.value = channel.monoDelay;
        leftDelaySlider.value = channel.leftDelay;
        rightDelaySlider.value = channel.rightDelay;

        if (!updateAlreadyInProgress) {
            updateInProgress = false;
        }
    }




    /// <summary>
    /// Arrow-key nudge of 0.005 per key press, clamped to 0..1. For example, 0.998 plus one step
    /// gives 1.003, which is stored as 1. With no arrow key down, it still marks a change and
    /// resends the current value, and it sends regardless of updateInProgress.
    /// </summary>
    public void sliderDelayLeftMove() {

        Persister.instance.memParamChanged = true;
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            channel.leftDelay += 0.005f;
            if (channel.leftDelay > 1) {
                channel.leftDelay = 1;
            }
        } else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            channel.leftDelay -= 0.005f;
            if (channel.leftDelay < 0) {
                channel.leftDelay = 0;
            }
        }
        leftDelaySlider.value = channel.leftDelay;

        sendDelayLeftToDSP(channel.leftDelay);

    }



    /// <summary>
    /// Same step and clamping as sliderDelayLeftMove, applied to the right delay.
    /// </summary>
    public void sliderDelayRightMove() {
        Persister.instance.memParamChanged = true;
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            channel.rightDelay += 0.005f;
            if (channel.rightDelay > 1) {
                channel.rightDelay = 1;
            }
        } else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            channel.rightDelay -= 0.005f;
            if (channel.rightDelay < 0) {
                channel.rightDelay = 0;
            }
        }
        rightDelaySlider.value = channel.rightDelay;

        sendDelayRightToDSP(channel.rightDelay);
    }


    /// <summary>
    /// Same step and clamping, applied to the mono delay, which is sent with the left-delay
    /// command.
    /// </summary>
    public void sliderDelayMonoMove() {
        Persister.instance.memParamChanged = true;
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            channel.monoDelay += 0.005f;
            if (channel.monoDelay > 1) {
                channel.monoDelay = 1;
            }
        } else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            channel.monoDelay -= 0.005f;
            if (channel.monoDelay < 0) {
                channel.monoDelay = 0;
            }
        }
        monoDelaySlider.value = channel.monoDelay;

        sendDelayLeftToDSP(channel.monoDelay);

    }


    private void sendInput180degToDSP(bool _180degLeft, bool _180degRight) {
        sendInput180degToDSP(channel.chNumber, _180degLeft, _180degRight);
    }


    static public void sendInput180degToDSP(byte chNumber, bool _180degLeft, bool _180degRight) {
        // Packet: command, a zero byte from Convert.ToByte(false), channel number, then the left
        // and right flags as 0 or 1.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_180_DEG, Convert.ToByte(false), chNumber, Convert.ToByte(_180degLeft),
            Convert.ToByte(_180degRight) });

    }



    private void sendDelayLeftToDSP(float delayLeft) {
        sendDelayLeftToDSP(channel.chNumber, delayLeft);
    }


    static public void sendDelayLeftToDSP(byte chNumber, float delayLeft) {

        // Scales 0..1 to the full 16-bit range and truncates: 0.5 gives 32767.5, which is cast to
        // 32767 (0x7FFF).
        var newDelayValue = new ushort[] { (ushort) (delayLeft * 65535d) };

        byte[] newDelayValueBytes = new byte[2];
        // BlockCopy copies the ushort's bytes in memory order, so on a little-endian host 0x7FFF
        // becomes FF then 7F, low byte first.
        Buffer.BlockCopy(newDelayValue, 0, newDelayValueBytes, 0, 2);




        // Packet: command, a zero byte, channel number, then the two delay bytes.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_DELAY_LEFT, Convert.ToByte(false),
            chNumber, newDelayValueBytes[0], newDelayValueBytes[1] });
    }


    private void sendDelayRightToDSP(float delayRight) {
        sendDelayRightToDSP(channel.chNumber, delayRight);
    }

    static public void sendDelayRightToDSP(byte chNumber, float delayRight) {

        // Same scaling and byte order as the left delay, sent under the right-delay command.
        var newDelayValue = new ushort[] { (ushort)(delayRight * 65535d) };

        byte[] newDelayValueBytes = new byte[2];
        Buffer.BlockCopy(newDelayValue, 0, newDelayValueBytes, 0, 2);

        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_DELAY_RIGHT, Convert.ToByte(false),
            chNumber ,newDelayValueBytes[0], newDelayValueBytes[1] });
    }



}
