/*
 * Drives the output-channel summing panel: level sliders and text fields, the mute, mono,
 * 180-degree, ACR3 level and link buttons, the input-summing toggles and the routing dropdowns.
 * Each edit updates outputChannel and sends a short command array through CommManager. SetHandlers
 * wires the buttons, InitUIElements rebuilds the panel, and UpdateChannelAndUI is the repeated
 * refresh that applies typed levels, recolours buttons and, while the channel pair is linked,
 * mirrors every parameter onto the partner in Persister.instance.currentDevice.outputChannels.
 * Mirroring is debounced per parameter with float countdowns driven by Time.deltaTime. Confirming
 * a link instead starts copyParamsToLinkedCh, which sends the whole parameter set one command at a
 * time.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Works on the inherited outputChannel. Its static send methods are also called with the partner's
/// channel number during link mirroring, so they take the channel as an argument instead of reading
/// the field.
/// </summary>
public class SummingModifier : OutputChannelModifier {
	/// <summary>
	/// Prefab instantiated once per input channel in CreateChannelsForContainer; it must carry a
	/// Button and a child Text.
	/// </summary>
	public GameObject channelPref;
    /// <summary>
    /// This panel and the next are toggled by UpdateChannelAndUI: the left/right pair shows in the
    /// Odd and Even EQ link states, and the single stereo panel shows otherwise.
    /// </summary>
    public GameObject leftRightLevel;
    public GameObject stereoLevel;
    
	/// <summary>
	/// Holds the input-channel toggle buttons. InitUIElements empties and refills it, and it is
	/// hidden while the routing dropdowns are shown.
	/// </summary>
	public HorizontalLayoutGroup inputChannelsCont;
	/// <summary>
	/// Template for the confirmation dialog below, which SetHandlers creates once and whose No and
	/// Yes buttons both end in changeLinkState.
	/// </summary>
	public MessageBox messageBoxPrefab;
    public MessageBox linkChMessageBox;

    public Slider levelStereoSlider;
    public Slider levelLeftSlider;
    public Slider levelRightSlider;

    /// <summary>
    /// Typed level entry. A value is applied only when its field loses focus, which is detected
    /// with the flags below.
    /// </summary>
    public InputField levelStereoText;
    public InputField levelLeftText;
    public InputField levelRightText;

    public Button muteStereoBtn;
	public Button muteLeftBtn;
	public Button muteRightBtn;
    public Button ACR3LevelBtn;
    public Button monoBtn;
	public Button degBtn;
    public Button linkBtn;

    public Dropdown ADSRoutingLeft;
    public Dropdown ADSRoutingRight;

    public Text outputSummingLabel;

    /// <summary>
    /// Focus state from the previous UpdateChannelAndUI call. A true here while the field is now
    /// unfocused marks the moment editing ended.
    /// </summary>
    bool _levelStereoTextWasFocused;
    bool _levelLeftTextWasFocused;
    bool _levelRightTextWasFocused;

    /// <summary>
    /// Static, so shared by every instance: true while copyParamsToLinkedCh is stepping through its
    /// send sequence.
    /// </summary>
    public static bool sendingLinkedParamsInProgress = false;
    /// <summary>
    /// Countdown between steps of the copy sequence; -1 means idle.
    /// </summary>
    float _timeoutLinkCopyingParams = -1;

    /// <summary>
    /// Debounce countdowns, one per mirrored parameter. Each is set to 0.1 s (0.8 s for EQ values)
    /// when a change is copied to the partner, reduced by Time.deltaTime while no new change
    /// arrives, and once at or below zero but above -0.5 the command is sent and the value set to
    /// -1. No branch acts on that idle value.
    /// </summary>
    float _timeoutLinkOutputLevel = -1; 
    float _timeoutLink180deg = -1; 
    float _timeoutLinkMono = -1; 
    float _timeoutLinkInputSumming = -1; 
    float _timeoutLinkACR3Level = -1; 
    float _timeoutLinkMute = -1; 

    float _timeoutLinkAccubassLevel = -1; 
    float _timeoutLinkAccubassThres = -1; 
    float _timeoutLinkAccubassBypass = -1; 

    float _timeoutLinkDelayLeft = -1;
    float _timeoutLinkDelayRight = -1;  
    float _timeoutLinkDelayMono = -1;  

    float _timeoutLinkXOverLowFreq = -1;
    float _timeoutLinkXOverHighFreq = -1;
    float _timeoutLinkXOverLowSlope = -1; 
    float _timeoutLinkXOverHighSlope = -1; 
    /// <summary>
    /// Last seen crossover frequencies of each partner, indexed by its channel number. They start
    /// at 0, and a change away from 0 is only recorded, not sent.
    /// </summary>
    float[] _prevLinkedChXOverLowFreq = new float[StaticVars.cMaxNumOutputs];
    float[] _prevLinkedChXOverHighFreq = new float[StaticVars.cMaxNumOutputs];

    float _timeoutLinkEQValues = -1; 
    float _timeoutLinkEQBypass = -1; 

    /// <summary>
    /// Current step of the copy sequence. It is -1 before the first step, so the first increment
    /// selects case 0.
    /// </summary>
    int _linkParamIndex = -1; 
    
    /// <summary>
    /// Seconds since the user last changed a level here. Hardware-reported levels are not loaded
    /// into the sliders until this reaches 0.5.
    /// </summary>
    float _ignoreLevelFromHWTimeout = 0;
    /// <summary>
    /// Static flag that, together with ACR3LevelOn and the timer above, lets UpdateChannelAndUI
    /// load reported levels into the sliders. It is cleared once it has been used, and also while
    /// the timer runs.
    /// </summary>
    public static bool updateLevelFromACR3 = false;
    /// <summary>
    /// Static request to reload all three sliders from outputChannel on the next UpdateChannelAndUI
    /// call, which clears it.
    /// </summary>
    public static bool updateLevelSliders = false;

    /// <summary>
    /// Each toggle flips a field on outputChannel first and sends only outside updateInProgress, so
    /// programmatic refreshes neither mark the memory as changed nor resend.
    /// </summary>
    protected override void SetHandlers() {
        // The stereo mute follows the left state: both sides are set to the inverse of muteOnLeft,
        // so left on and right off becomes both off.
        muteStereoBtn.onClick.AddListener(() => {
            var muteOn = !outputChannel.muteOnLeft;
            outputChannel.muteOnLeft = muteOn;
            outputChannel.muteOnRight = muteOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendOutputMuteToDSP(outputChannel.chNumber, outputChannel.muteOnLeft, outputChannel.muteOnRight);
            }
        });

		// The left and right buttons each toggle one side but send both flags, because the mute
		// command always carries the pair.
		muteLeftBtn.onClick.AddListener(() => {
			outputChannel.muteOnLeft = !outputChannel.muteOnLeft;
			if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendOutputMuteToDSP(outputChannel.chNumber, outputChannel.muteOnLeft, outputChannel.muteOnRight);
            }
		});

		muteRightBtn.onClick.AddListener(() => {
			outputChannel.muteOnRight = !outputChannel.muteOnRight;
			if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendOutputMuteToDSP(outputChannel.chNumber, outputChannel.muteOnLeft, outputChannel.muteOnRight);
            }
		});

		// ACR3 level has its own command, sent through sendACR3LevelToHardware rather than a DSP
		// send method.
		ACR3LevelBtn.onClick.AddListener(() => {
            outputChannel.ACR3LevelOn = !outputChannel.ACR3LevelOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendACR3LevelToHardware(outputChannel.chNumber, outputChannel.ACR3LevelOn);
            }
		});

		// Toggles the mono flag and sends it on its own; the mono button is disabled for mono
		// channels in UpdateChannelAndUI.
		monoBtn.onClick.AddListener(() => {
            outputChannel.monoOn = !outputChannel.monoOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                sendOutputMonoToDSPs(outputChannel.chNumber, outputChannel.monoOn);
            }
		});

		degBtn.onClick.AddListener(() => {
            outputChannel._180degOn = !outputChannel._180degOn;
            if (!updateInProgress) {
                Persister.instance.memParamChanged = true;
                // Phase has a single flag, so it is sent for both sides.
                sendOutput180degToDSP(outputChannel.chNumber, outputChannel._180degOn, outputChannel._180degOn);
            }
		});

        // Linking goes through enquireChLinking, which may only open the dialog; the link state
        // changes later in changeLinkState.
        linkBtn.onClick.AddListener(() => {
            enquireChLinking();
        });

        // The dialog is parented to the root of this hierarchy; passing false keeps its layout
        // values relative to that parent.
        linkChMessageBox = Instantiate(messageBoxPrefab);
        linkChMessageBox.gameObject.transform.SetParent(transform.root, false);
        setMessageBoxHandlers();
    }

    /// <summary>
    /// Applies a stereo slider drag only in the Linked EQ state, copying the value to both sides
    /// and to the left and right sliders. Arrow-key presses in this frame are left to the OnMove
    /// handlers.
    /// </summary>
    public void sliderOutputLevelStereoOnDrag() {
        if (!Input.GetKeyDown(KeyCode.RightArrow) && !Input.GetKeyDown(KeyCode.LeftArrow)) {
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                // Restarts the window in which hardware-reported levels are ignored, so the slider
                // is not pulled back while it is being dragged.
                _ignoreLevelFromHWTimeout = 0;

                updateLevelFromACR3 = false;
                var levelTemp = levelStereoSlider.value;
                outputChannel.levelLeft = levelTemp;
                outputChannel.levelRight = levelTemp;

                levelLeftSlider.value = levelTemp;
                levelRightSlider.value = levelTemp;

                // The memory flag respects updateInProgress, but the level is sent in any case.
                if (!updateInProgress) Persister.instance.memParamChanged = true;
                sendOutputLevelToDSPs();
            }
        }
    }

    /// <summary>
    /// Left and right drags apply only in the Odd or Even states, where the two sides are edited
    /// separately.
    /// </summary>
    public void sliderOutputLevelLeftOnDrag() {
        if (!Input.GetKeyDown(KeyCode.RightArrow) && !Input.GetKeyDown(KeyCode.LeftArrow)) {
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven) {
                _ignoreLevelFromHWTimeout = 0;

                updateLevelFromACR3 = false;
                outputChannel.levelLeft = levelLeftSlider.value;
                if (!updateInProgress) Persister.instance.memParamChanged = true;
                sendOutputLevelToDSPs();
            }
        }
    }

    /// <summary>
    /// Right-side counterpart; it sends both levels, with the left one taken unchanged from the
    /// model.
    /// </summary>
    public void sliderOutputLevelRightOnDrag() {
        if (!Input.GetKeyDown(KeyCode.RightArrow) && !Input.GetKeyDown(KeyCode.LeftArrow)) {
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven) {
                _ignoreLevelFromHWTimeout = 0;

                updateLevelFromACR3 = true;
                outputChannel.levelRight = levelRightSlider.value;
                if (!updateInProgress) Persister.instance.memParamChanged = true;
                sendOutputLevelToDSPs();
            }
        }
    }

    /// <summary>
    /// Steps the left level by 0.5 per call while an arrow key is down and clamps it to the output
    /// range; in the Linked state both sides step together. Example: at cMaxOutputLevel minus 0.2,
    /// a right arrow gives cMaxOutputLevel, not cMaxOutputLevel plus 0.3.
    /// </summary>
    public void sliderOutputLevelLeftOnMove() {
        _ignoreLevelFromHWTimeout = 0;
        // Checking GetKey as well as GetKeyDown keeps stepping while the key is held, once per
        // call.
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow)) {
            Debug.Log("sliderOutputLevelLeftOnMove() - RightArrow - called!");

            Persister.instance.memParamChanged = true;
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                outputChannel.levelLeft += 0.5f;
                outputChannel.levelRight += 0.5f;
            } else {
                outputChannel.levelLeft += 0.5f;
            }

            // Clamping follows the step and covers both sides, even when only the left side moved.
            if (outputChannel.levelLeft > StaticVars.cMaxOutputLevel) outputChannel.levelLeft = StaticVars.cMaxOutputLevel;
            if (outputChannel.levelRight > StaticVars.cMaxOutputLevel) outputChannel.levelRight = StaticVars.cMaxOutputLevel;

            // The stereo slider is also set from the left level, because stereo edits keep both
            // sides equal.
            levelStereoSlider.value = outputChannel.levelLeft;
            levelLeftSlider.value = outputChannel.levelLeft;

            // In the Linked state the stereo slider value is sent for both sides; otherwise each
            // side's own slider value goes out.
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
                sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
            else
                sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);

        } else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow)) {
            Debug.Log("sliderOutputLevelLeftOnMove() - LeftArrow - called!");

            Persister.instance.memParamChanged = true;
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                outputChannel.levelLeft -= 0.5f;
                outputChannel.levelRight -= 0.5f;
            } else {
                outputChannel.levelLeft -= 0.5f;
            }

            if (outputChannel.levelLeft < StaticVars.cMinOutputLevel) outputChannel.levelLeft = StaticVars.cMinOutputLevel;
            if (outputChannel.levelRight < StaticVars.cMinOutputLevel) outputChannel.levelRight = StaticVars.cMinOutputLevel;

            levelStereoSlider.value = outputChannel.levelLeft;
            levelLeftSlider.value = outputChannel.levelLeft;

            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
                sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
            else
                sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);
        }
    }

    /// <summary>
    /// Right-side counterpart that only ever moves levelRight and the right slider.
    /// </summary>
    public void sliderOutputLevelRightOnMove() {
        _ignoreLevelFromHWTimeout = 0;
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow)) {
            Debug.Log("sliderOutputLevelRightOnMove() - RightArrow - called!");

            Persister.instance.memParamChanged = true;
            outputChannel.levelRight += 0.5f;

            if (outputChannel.levelRight > StaticVars.cMaxOutputLevel) outputChannel.levelRight = StaticVars.cMaxOutputLevel;

            levelRightSlider.value = outputChannel.levelRight;

            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
                sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
            else
                sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);

        } else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow)) {
            Debug.Log("sliderOutputLevelRightOnMove() - LeftArrow - called!");

            Persister.instance.memParamChanged = true;
            outputChannel.levelRight -= 0.5f;

            if (outputChannel.levelRight < StaticVars.cMinOutputLevel) outputChannel.levelRight = StaticVars.cMinOutputLevel;

            levelRightSlider.value = outputChannel.levelRight;

            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked)
                sendOutputLevelToDSPs(outputChannel.chNumber, levelStereoSlider.value, levelStereoSlider.value);
            else
                sendOutputLevelToDSPs(outputChannel.chNumber, levelLeftSlider.value, levelRightSlider.value);
        }
    }
    #region Link
    /// <summary>
    /// Channels are linked in fixed pairs, one flag each in MemoriesModifier.currentChLinking,
    /// chosen by the partner index linkTo and the device name. An unlinked pair asks for
    /// confirmation first, because linking copies this channel's settings over the partner; a
    /// linked pair is unlinked at once and the hardware is told.
    /// </summary>
    private void enquireChLinking() {
        // Marked changed before any branch, so even a linkTo that matches no pair sets the flag.
        Persister.instance.memParamChanged = true;
        var linkTo = outputChannel.linkTo;
        // For this one device name the pairs are indices 1-2 and 3-4; every other device uses 0-1,
        // 2-3 and 4-5.
        if (Persister.instance.currentDevice.name == "DM-608") {
            
            if (linkTo == 1 ||
                linkTo == 2) {
                if (!MemoriesModifier.currentChLinking.link34_56) {
                    if (linkTo == 1) {
                        // The message is built from a localized prefix and suffix, with English
                        // fallbacks, around the names of the partner's channels.
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "3-4" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    } else if (linkTo == 2) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "5-6" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    }
                } else {
                    // Unlinking skips the dialog: the flag is cleared and the new state is sent
                    // immediately.
                    MemoriesModifier.currentChLinking.link34_56 = false;
                    sendChLinkToHardware(StaticVars.cLink34_56Index, false);
                }
            
            } else if (linkTo == 3 ||
                       linkTo == 4) {
                if (!MemoriesModifier.currentChLinking.link7_8) {
                    if (linkTo == 3) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "7" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    } else if (linkTo == 4) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "8" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    }
                } else {
                    MemoriesModifier.currentChLinking.link7_8 = false;
                    sendChLinkToHardware(StaticVars.cLink7_8Index, false);
                }
            }
        } else {
            // Same pattern for three pairs on all other devices, with the partner labels in the
            // dialog text matching each index.
            if (linkTo == 0 ||
                linkTo == 1) {
                if (!MemoriesModifier.currentChLinking.link12_34) {
                    if (linkTo == 0) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "1-2" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    } else if (linkTo == 1) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "3-4" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    }
                } else {
                    MemoriesModifier.currentChLinking.link12_34 = false;
                    sendChLinkToHardware(StaticVars.cLink12_34Index, false);
                }
            
            } else if (linkTo == 2 ||
                       linkTo == 3) {
                if (!MemoriesModifier.currentChLinking.link56_78) {
                    if (linkTo == 2) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "5-6" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    } else if (linkTo == 3) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "7-8" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    }
                } else {
                    MemoriesModifier.currentChLinking.link56_78 = false;
                    sendChLinkToHardware(StaticVars.cLink56_78Index, false);
                }
            
            } else if (linkTo == 4 ||
                       linkTo == 5) {
        		if (!MemoriesModifier.currentChLinking.link9_10) {
                    if (linkTo == 4) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "9" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    } else if (linkTo == 5) {
                        linkChMessageBox.Show(JsonController.GetText(TextID.override_channel_1, "This will overwrite ch ") + "10" + JsonController.GetText(TextID.override_channel_2, " settings.\nAre you sure?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    }
                } else {
                    MemoriesModifier.currentChLinking.link9_10 = false;
                    sendChLinkToHardware(StaticVars.cLink9_10Index, false);
                }
            }
        }
    }

    /// <summary>
    /// The left button is No and the right one is Yes, matching the argument order passed to Show.
    /// </summary>
    private void setMessageBoxHandlers() {
        linkChMessageBox.setLeftBtnDelegate(linkChMessageBoxNoButton);
        linkChMessageBox.setRightBtnDelegate(linkChMessageBoxYesButton);
    }

    /// <summary>
    /// Declining still calls changeLinkState(false), so the hardware is sent an unlinked state for
    /// the pair.
    /// </summary>
    private void linkChMessageBoxNoButton() {
        changeLinkState(false);
    }

    /// <summary>
    /// Yes links the pair and starts the copy sequence; 0.1 s is the delay before its first send.
    /// </summary>
    private void linkChMessageBoxYesButton() {
        changeLinkState(true);
        sendingLinkedParamsInProgress = true;
        _timeoutLinkCopyingParams = 0.1f;
    }

    /// <summary>
    /// Maps linkTo to the same pair flag as enquireChLinking, stores the state and sends it. A
    /// linkTo outside the listed values changes nothing.
    /// </summary>
    private void changeLinkState(bool linkState) {
        var linkTo = outputChannel.linkTo;
        if (Persister.instance.currentDevice.name == "DM-608") {
            
            if (linkTo == 1 ||
                linkTo == 2) {
                MemoriesModifier.currentChLinking.link34_56 = linkState;
                sendChLinkToHardware(StaticVars.cLink34_56Index, linkState);
            
            } else if (linkTo == 3 ||
                       linkTo == 4) {
                MemoriesModifier.currentChLinking.link7_8 = linkState;
                sendChLinkToHardware(StaticVars.cLink7_8Index, linkState);
            }
        } else {
            if (linkTo == 0 ||
                linkTo == 1) {
                MemoriesModifier.currentChLinking.link12_34 = linkState;
                sendChLinkToHardware(StaticVars.cLink12_34Index, linkState);
            
            } else if (linkTo == 2 ||
                       linkTo == 3) {
                MemoriesModifier.currentChLinking.link56_78 = linkState;
                sendChLinkToHardware(StaticVars.cLink56_78Index, linkState);
            
            } else if (linkTo == 4 ||
                       linkTo == 5) {
                MemoriesModifier.currentChLinking.link9_10 = linkState;
                sendChLinkToHardware(StaticVars.cLink9_10Index, linkState);
            }
        }
    }
    #endregion
    /// <summary>
    /// Rebuilds the panel: the input buttons, the link button caption, the dialog delegates and the
    /// routing dropdowns.
    /// </summary>
    protected override void InitUIElements() {
		//destroy prev layout
		inputChannelsCont.enabled = false;
		inputChannelsCont.transform.DestroyAllChildren();
		CreateChannelsForContainer(Persister.instance.currentDevice.inputChannels, inputChannelsCont.transform);
		inputChannelsCont.enabled = true;

        // A linkTo of -1 means there is no partner. The button then shows N/A in a dark colour,
        // and outputChannels is never indexed with -1.
        if (outputChannel.linkTo != -1) {
            linkBtn.GetComponentInChildren<Text>().text = JsonController.GetText(TextID.link, "Link") + ": " + Persister.instance.currentDevice.outputChannels[outputChannel.linkTo].chTitle;
        } else {
            linkBtn.GetComponentInChildren<Text>().text = JsonController.GetText(TextID.link, "Link") + " N/A ";
            linkBtn.image.color = new Color32(35, 35, 35, 255);
        }

        setMessageBoxHandlers();

        // Option order must match the case numbers in getADSOutputRoutingCode, because the
        // dropdown index is what gets stored and later translated: index 0 is the not-used entry
        // and 22 is the last subwoofer entry.
        var values = new List<string>();
        values.Add("< Channel not used >");
        values.Add("Front Left Full Range");
        values.Add("Front Right Full Range");
        values.Add("Front Left Tweeter");
        values.Add("Front Right Tweeter");
        values.Add("Front Left Mid");
        values.Add("Front Right Mid");
        values.Add("Front Left Mid-Hi");
        values.Add("Front Right Mid-Hi");
        values.Add("Front Left Woofer");
        values.Add("Front Right Woofer");
        values.Add("Rear Left Full Range ");
        values.Add("Rear Right Full Range");
        values.Add("Rear Left Tweeter");
        values.Add("Rear Right Tweeter");
        values.Add("Rear Left Woofer");
        values.Add("Rear Right  Woofer");
        values.Add("Center Full Range");
        values.Add("Center Tweeter");
        values.Add("Center Woofer");
        values.Add("Sub-Woofer");
        values.Add("Left sub-Woofer");
        values.Add("Right  Sub-Woofer");

        ADSRoutingLeft.ClearOptions();
        ADSRoutingRight.ClearOptions();
        ADSRoutingLeft.AddOptions(values);
        ADSRoutingRight.AddOptions(values);

        // The dropdowns show only when one of the two routing flags on Persister is set, and a
        // mono channel gets only the left one.
        if (Persister.instance.isADSMaestroHWOnline || Persister.instance.isADSMaestroOfflineEditingOn) {
            ADSRoutingLeft.gameObject.SetActive(true);
            if (!outputChannel.isChMono) {
                ADSRoutingRight.gameObject.SetActive(true);
            } else {
                ADSRoutingRight.gameObject.SetActive(false);
            }
        } else {
            ADSRoutingLeft.gameObject.SetActive(false);
            ADSRoutingRight.gameObject.SetActive(false);
        }
        // Set after the options exist, so the stored indices select valid entries.
        ADSRoutingLeft.value = outputChannel.ADSOutputRoutingLeft;
        ADSRoutingRight.value = outputChannel.ADSOutputRoutingRight;
    }

    /// <summary>
    /// Stores the raw dropdown index on the channel and sends the translated code with isRightCh
    /// false, which goes out as byte 0.
    /// </summary>
    public void OnValueChangedADSRoutingLeftDropdown(){
        outputChannel.ADSOutputRoutingLeft = (byte)ADSRoutingLeft.value;
        byte adsRouting = getADSOutputRoutingCode((byte)ADSRoutingLeft.value);
        sendADSOutputRoutingToHardware(outputChannel.chNumber, adsRouting, false);
    }

    /// <summary>
    /// Same for the right side, sent with isRightCh true, which goes out as byte 1.
    /// </summary>
    public void OnValueChangedADSRoutingRightDropdown(){
        outputChannel.ADSOutputRoutingRight = (byte)ADSRoutingRight.value;
        byte adsRouting = getADSOutputRoutingCode((byte)ADSRoutingRight.value);
        sendADSOutputRoutingToHardware(outputChannel.chNumber, adsRouting, true);
    }

    /// <summary>
    /// Keeps updateInProgress set while model levels are pushed into the sliders, and clears it
    /// only if this call set it, so a caller already inside an update keeps its flag. Handlers that
    /// check the flag then treat these assignments as a refresh, not an edit.
    /// </summary>
    protected override void GetDefaultValues() {
        var updateAlreadyInProgress = false;
        if (updateInProgress) updateAlreadyInProgress = true;
        else
            updateInProgress = true;

		levelLeftSlider.value = outputChannel.levelLeft;
		levelRightSlider.value = outputChannel.levelRight;
        // The stereo slider takes the left level.
        levelStereoSlider.value = outputChannel.levelLeft;

        if (!updateAlreadyInProgress) updateInProgress = false;
    }

    /// <summary>
    /// Creates one button per input channel, coloured by whether that channel is in
    /// outputChannel.inputSummingChannels.
    /// </summary>
    private void CreateChannelsForContainer(List<InputChannel> channels, Transform container) {
        for(var i = 0; i < channels.Count; i++)
        {
			var newChannel = Instantiate(channelPref);
			newChannel.GetComponentInChildren<Text>().text = channels[i].chTitle;
			newChannel.transform.SetParent(container);
			newChannel.transform.localScale = Vector3.one;
			//add button handler
			var btn = newChannel.GetComponent<Button>();
			// A per-iteration copy is needed because a lambda capturing i itself would see the
			// loop's final value, so every button would report the same index.
			var idx = i;
			btn.onClick.AddListener(() => OnInputChannelSelected(btn, idx));
			btn.image.color = OutputChannel.IsInputChannelEnabled(idx, outputChannel.inputSummingChannels) ? StaticVars.UI_BLUE : Color.black;
		}
	}

    /// <summary>
    /// Toggles one input's membership, recolours its button and sends the whole summing set, not
    /// just the changed input.
    /// </summary>
    private void OnInputChannelSelected(Button btn, int channelIdx) {
        var isEnabled = OutputChannel.IsInputChannelEnabled(channelIdx, outputChannel.inputSummingChannels);
        isEnabled = !isEnabled;

        btn.image.color = isEnabled ? StaticVars.UI_BLUE : Color.black;
        
        outputChannel.modifyInputSummingChannels(channelIdx, isEnabled);

        sendChannelSummingToDSPs(outputChannel.chNumber, outputChannel.inputSummingChannels);
	}

    /// <summary>
    /// Refresh pass. Its countdowns add or subtract Time.deltaTime, so they measure seconds when it
    /// runs once per frame. Nothing happens until outputChannel is set.
    /// </summary>
    protected override void UpdateChannelAndUI() {
        if (outputChannel == null) return;

        // The routing dropdowns and the input-summing buttons with their label are shown
        // alternately, never together.
        if (Persister.instance.isADSMaestroHWOnline || Persister.instance.isADSMaestroOfflineEditingOn) {
            ADSRoutingLeft.gameObject.SetActive(true);
            ADSRoutingRight.gameObject.SetActive(!outputChannel.isChMono);
            inputChannelsCont.gameObject.SetActive(false);
            outputSummingLabel.gameObject.SetActive(false);
        } else {
            ADSRoutingLeft.gameObject.SetActive(false);
            ADSRoutingRight.gameObject.SetActive(false);
            inputChannelsCont.gameObject.SetActive(true);
            outputSummingLabel.gameObject.SetActive(true);
        }

        // Consumes the static request in one call; since every instance reads the same flag, the
        // first to run clears it for all.
        if (updateLevelSliders) {
			updateLevelSliders = false;
			levelStereoSlider.value = outputChannel.levelLeft;
			levelLeftSlider.value = outputChannel.levelLeft;
			levelRightSlider.value = outputChannel.levelRight;
        }

        // Advances the confirm-time copy sequence by at most one step per call.
        if (sendingLinkedParamsInProgress) copyParamsToLinkedCh();

		//set slider values
        try {
            // Focus was lost since the last call, so the text is parsed, clamped to the output
            // range, stored and sent. Example: a typed value above cMaxOutputLevel stores
            // cMaxOutputLevel.
            if (levelStereoText.isFocused == false && _levelStereoTextWasFocused) {
                float levelValue = Mathf.Clamp(float.Parse(levelStereoText.text), StaticVars.cMinOutputLevel, StaticVars.cMaxOutputLevel);
                outputChannel.levelLeft = levelValue;
                outputChannel.levelRight = levelValue;
                levelStereoSlider.value = levelValue;
                // Only the unit is appended to the typed text here; the next call reformats the
                // field from the slider.
                levelStereoText.text += JsonController.GetText(TextID.db, "dB");
                sendOutputLevelToDSPs(outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
            } else if (levelStereoText.isFocused == false) {
                // While not being edited, the field mirrors the slider with one decimal, so -6
                // shows as -6.0 followed by the unit.
                levelStereoText.text = levelStereoSlider.value.ToString("0.0") + JsonController.GetText(TextID.db, "dB");
            }

            // Left field: sets only levelLeft but sends both levels.
            if (levelLeftText.isFocused == false && _levelLeftTextWasFocused) {
                float levelValue = Mathf.Clamp(float.Parse(levelLeftText.text), StaticVars.cMinOutputLevel, StaticVars.cMaxOutputLevel);
                outputChannel.levelLeft = levelValue;
                levelLeftSlider.value = levelValue;
                levelLeftText.text += JsonController.GetText(TextID.db, "dB");
                sendOutputLevelToDSPs(outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
            } else if (levelLeftText.isFocused == false) {
                levelLeftText.text = levelLeftSlider.value.ToString("0.0") + JsonController.GetText(TextID.db, "dB");
            }

            // Right field: sets only levelRight but sends both levels.
            if (levelRightText.isFocused == false && _levelRightTextWasFocused) {
                float levelValue = Mathf.Clamp(float.Parse(levelRightText.text), StaticVars.cMinOutputLevel, StaticVars.cMaxOutputLevel);
                outputChannel.levelRight = levelValue;
                levelRightSlider.value = levelValue;
                levelRightText.text += JsonController.GetText(TextID.db, "dB");
                sendOutputLevelToDSPs(outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
            } else if (levelRightText.isFocused == false) {
                levelRightText.text = levelRightSlider.value.ToString("0.0") + JsonController.GetText(TextID.db, "dB");
            }
        } catch (Exception e) {
            Debug.Log(e);
        }
		// Must run after the checks above, so those checks compare against the previous call's
		// focus.
		_levelStereoTextWasFocused = levelStereoText.isFocused;
		_levelLeftTextWasFocused = levelLeftText.isFocused;
		_levelRightTextWasFocused = levelRightText.isFocused;

        // In the split states each side's mute button shows its own flag; otherwise the stereo
        // button shows the left flag.
        if (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven) {
            muteLeftBtn.image.color = outputChannel.muteOnLeft ? StaticVars.UI_BLUE : Color.black;
            muteRightBtn.image.color = outputChannel.muteOnRight ? StaticVars.UI_BLUE : Color.black;
        } else {
            muteStereoBtn.image.color = outputChannel.muteOnLeft ? StaticVars.UI_BLUE : Color.black;
        }

        // Toggle buttons are blue when on and black when off, the same convention the input
        // buttons use.
        ACR3LevelBtn.image.color = outputChannel.ACR3LevelOn ? StaticVars.UI_BLUE : Color.black;
        monoBtn.image.color = outputChannel.monoOn ? StaticVars.UI_BLUE : Color.black;
		degBtn.image.color = outputChannel._180degOn ? StaticVars.UI_BLUE : Color.black;

        // A mono channel disables the mono button and greys it, overriding the colour set just
        // above.
        if (outputChannel.isChMono) {
            monoBtn.enabled = false;
            monoBtn.image.color = new Color32(35, 35, 35, 255);
            monoBtn.GetComponentInChildren<Text>().color = new Color32(100, 100, 100, 255);
        } else {
            monoBtn.enabled = true;
            monoBtn.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
        }

        // Colours the link button from the pair flag and, while the pair is linked, mirrors
        // parameters to the partner. The pair selection matches enquireChLinking.
        int linkTo = outputChannel.linkTo;
        if (Persister.instance.currentDevice.name == "DM-608") {
            if (linkTo == 1 ||
                linkTo == 2) {
                var linkState = MemoriesModifier.currentChLinking.link34_56;
                linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
                if (linkState) updateLinkedCh();
            }
            else if (linkTo == 3 ||
                     linkTo == 4) {
                var linkState = MemoriesModifier.currentChLinking.link7_8;
                linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
                if (linkState) updateLinkedCh();
            }
        } else {
            if (linkTo == 0 ||
                linkTo == 1) {
                var linkState = MemoriesModifier.currentChLinking.link12_34;
                linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
                if (linkState) updateLinkedCh();
            }
            else if (linkTo == 2 ||
                     linkTo == 3) {
                var linkState = MemoriesModifier.currentChLinking.link56_78;
                linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
                if (linkState) updateLinkedCh();
            }
            else if (linkTo == 4 ||
                     linkTo == 5) {
                var linkState = MemoriesModifier.currentChLinking.link9_10;
                linkBtn.image.color = linkState ? StaticVars.UI_BLUE : Color.black;
                if (linkState) updateLinkedCh();
            }
        }

        // A reported level is loaded into the sliders only when ACR3 level is on, the flag is set
        // and at least 0.5 s has passed since the last local level edit. During that window the
        // flag is cleared, so a report arriving then is dropped; at 60 calls per second the window
        // lasts about 30 calls.
        if (outputChannel.ACR3LevelOn && updateLevelFromACR3 && _ignoreLevelFromHWTimeout >= 0.5f) {
            updateLevelFromACR3 = false;
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                levelStereoSlider.value = outputChannel.levelLeft;
            } else {
                levelLeftSlider.value = outputChannel.levelLeft;
                levelRightSlider.value = outputChannel.levelRight;
            }
        } else if (_ignoreLevelFromHWTimeout < 0.5f) {
            updateLevelFromACR3 = false;
            _ignoreLevelFromHWTimeout += Time.deltaTime;
        }
        // The split states show the left/right panel, and all other states show the stereo one.
        if (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateEven) {
            leftRightLevel.SetActive(true);
            stereoLevel.SetActive(false);
        } else {
            leftRightLevel.SetActive(false);
            stereoLevel.SetActive(true);
        }
    }

    /// <summary>
    /// Skipped when there is no partner; otherwise runs each group of mirroring with the partner
    /// index as a byte.
    /// </summary>
    private void updateLinkedCh() {
        if (outputChannel.linkTo != -1) {
            var linkingTo = (byte)outputChannel.linkTo;
            
            updateSummingBlockLinking(linkingTo);
            updateAccubassLinking(linkingTo);
            updateDelayLinking(linkingTo);
            updateXOverLinking(linkingTo);
            updateEQLinking(linkingTo);
        }
    }

    /// <summary>
    /// Compares partner fields with this channel's, copies any difference into the partner's model
    /// and debounces the hardware send. Left level is checked before right in one else-if chain, so
    /// when both differ the right one is copied on the following call and the countdown restarts.
    /// Example: a drag that changes the level on every call keeps resetting the countdown, so the
    /// level goes out once, about 0.1 s after the drag stops.
    /// </summary>
    private void updateSummingBlockLinking(byte linkingTo) {      
        if (Persister.instance.currentDevice.outputChannels[linkingTo].levelLeft != outputChannel.levelLeft) {
            Persister.instance.currentDevice.outputChannels[linkingTo].levelLeft = outputChannel.levelLeft;
            _timeoutLinkOutputLevel = 0.1f;
        } else if (Persister.instance.currentDevice.outputChannels[linkingTo].levelRight != outputChannel.levelRight) {
            Persister.instance.currentDevice.outputChannels[linkingTo].levelRight = outputChannel.levelRight;
            _timeoutLinkOutputLevel = 0.1f;
        } else if (_timeoutLinkOutputLevel > 0) {
            _timeoutLinkOutputLevel -= Time.deltaTime;
        } else if (_timeoutLinkOutputLevel > -0.5f) {
            // Sent on the partner's channel number with this channel's levels, which the partner's
            // model now also holds.
            sendOutputLevelToDSPs((byte)outputChannel.linkTo, outputChannel.levelLeft, outputChannel.levelRight);
            _timeoutLinkOutputLevel = -1f;
        }

        // set output to 180
        if (Persister.instance.currentDevice.outputChannels[linkingTo]._180degOn != outputChannel._180degOn) {
            // The single phase flag is mirrored and later sent for both sides, as in the button
            // handler.
            Persister.instance.currentDevice.outputChannels[linkingTo]._180degOn = outputChannel._180degOn;
            _timeoutLink180deg = 0.1f;
        } else if (_timeoutLink180deg > 0) {
            _timeoutLink180deg -= Time.deltaTime;
        } else if (_timeoutLink180deg > -0.5f) {
            sendOutput180degToDSP((byte)outputChannel.linkTo, outputChannel._180degOn, outputChannel._180degOn);
            _timeoutLink180deg = -1f;
        }

        // set MONO output states
        if (Persister.instance.currentDevice.outputChannels[linkingTo].monoOn != outputChannel.monoOn) {
            Persister.instance.currentDevice.outputChannels[linkingTo].monoOn = outputChannel.monoOn;
            _timeoutLinkMono = 0.1f;
        } else if (_timeoutLinkMono > 0) {
            _timeoutLinkMono -= Time.deltaTime;
        } else if (_timeoutLinkMono > -0.5f) {
            sendOutputMonoToDSPs((byte)outputChannel.linkTo, outputChannel.monoOn);
            _timeoutLinkMono = -1f;
        }

        // inputSummingChannels is a string, so != compares its content, not the reference.
        if (Persister.instance.currentDevice.outputChannels[linkingTo].inputSummingChannels != outputChannel.inputSummingChannels) {
            Persister.instance.currentDevice.outputChannels[linkingTo].inputSummingChannels = outputChannel.inputSummingChannels;
            _timeoutLinkInputSumming = 0.1f;
        } else if (_timeoutLinkInputSumming > 0) {
            _timeoutLinkInputSumming -= Time.deltaTime;
        } else if (_timeoutLinkInputSumming > -0.5f) {
            sendChannelSummingToDSPs((byte)outputChannel.linkTo, outputChannel.inputSummingChannels);
            _timeoutLinkInputSumming = -1f;
        }

        // set ACR3level
        if (Persister.instance.currentDevice.outputChannels[linkingTo].ACR3LevelOn != outputChannel.ACR3LevelOn) {
            Persister.instance.currentDevice.outputChannels[linkingTo].ACR3LevelOn = outputChannel.ACR3LevelOn;
            _timeoutLinkACR3Level = 0.1f;
        } else if (_timeoutLinkACR3Level > 0) {
            _timeoutLinkACR3Level -= Time.deltaTime;
        } else if (_timeoutLinkACR3Level > -0.5f) {
            sendACR3LevelToHardware((byte)outputChannel.linkTo, outputChannel.ACR3LevelOn);
            _timeoutLinkACR3Level = -1f;
        }

        // set mute
        if (Persister.instance.currentDevice.outputChannels[linkingTo].muteOnLeft != outputChannel.muteOnLeft) {
            Persister.instance.currentDevice.outputChannels[linkingTo].muteOnLeft = outputChannel.muteOnLeft;
            _timeoutLinkMute = 0.1f;
        } else if (Persister.instance.currentDevice.outputChannels[linkingTo].muteOnRight != outputChannel.muteOnRight) {
            Persister.instance.currentDevice.outputChannels[linkingTo].muteOnRight = outputChannel.muteOnRight;
            _timeoutLinkMute = 0.1f;
        } else if (_timeoutLinkMute > 0) {
            _timeoutLinkMute -= Time.deltaTime;
        } else if (_timeoutLinkMute > -0.5f) {
            sendOutputMuteToDSP((byte)outputChannel.linkTo, outputChannel.muteOnLeft, outputChannel.muteOnRight);
            _timeoutLinkMute = -1f;
        }
    }

    /// <summary>
    /// Same debounce for the three Accubass values, sent through AccuBassModifier's static methods.
    /// </summary>
    private void updateAccubassLinking(byte linkingTo) {
        if (outputChannel.accubassLevel != Persister.instance.currentDevice.outputChannels[linkingTo].accubassLevel) {
            Persister.instance.currentDevice.outputChannels[linkingTo].accubassLevel = outputChannel.accubassLevel;
            _timeoutLinkAccubassLevel = 0.1f;
        } else if (_timeoutLinkAccubassLevel > 0) {
            _timeoutLinkAccubassLevel -= Time.deltaTime;
        } else if (_timeoutLinkAccubassLevel > -0.5f) {
            AccuBassModifier.sendAccubassLevelToDSPs(linkingTo, outputChannel.accubassLevel);
            _timeoutLinkAccubassLevel = -1f;
        }

        if (outputChannel.accubassThres != Persister.instance.currentDevice.outputChannels[linkingTo].accubassThres) {
            Persister.instance.currentDevice.outputChannels[linkingTo].accubassThres = outputChannel.accubassThres;
            _timeoutLinkAccubassThres = 0.1f;
        } else if (_timeoutLinkAccubassThres > 0) {
            _timeoutLinkAccubassThres -= Time.deltaTime;
        } else if (_timeoutLinkAccubassThres > -0.5f) {
            AccuBassModifier.sendAccubassThresholdToDSPs(linkingTo, outputChannel.accubassThres);
            _timeoutLinkAccubassThres = -1f;
        }

        if (outputChannel.accubassBypassOn != Persister.instance.currentDevice.outputChannels[linkingTo].accubassBypassOn) {
            Persister.instance.currentDevice.outputChannels[linkingTo].accubassBypassOn = outputChannel.accubassBypassOn;
            _timeoutLinkAccubassBypass = 0.1f;
        } else if (_timeoutLinkAccubassBypass > 0) {
            _timeoutLinkAccubassBypass -= Time.deltaTime;
        } else if (_timeoutLinkAccubassBypass > -0.5f) {
            AccuBassModifier.sendAccubassBypassToDSPs(linkingTo, outputChannel.accubassBypassOn);
            _timeoutLinkAccubassBypass = -1f;
        }
    }

    /// <summary>
    /// A mono channel mirrors only monoDelay, sent through the same call as the left delay;
    /// otherwise the left and right delays are mirrored separately.
    /// </summary>
    private void updateDelayLinking(byte linkingTo) {
        if (outputChannel.isChMono) {
            if (Persister.instance.currentDevice.outputChannels[linkingTo].monoDelay != outputChannel.monoDelay) {
                Persister.instance.currentDevice.outputChannels[linkingTo].monoDelay = outputChannel.monoDelay;
                _timeoutLinkDelayMono = 0.1f;
            } else if (_timeoutLinkDelayMono > 0) {
                _timeoutLinkDelayMono -= Time.deltaTime;
            } else if (_timeoutLinkDelayMono > -0.5f) {
                CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(linkingTo, outputChannel.monoDelay);
                _timeoutLinkDelayMono = -1f;
            }
        } else {
            if (Persister.instance.currentDevice.outputChannels[linkingTo].leftDelay != outputChannel.leftDelay) {
                Persister.instance.currentDevice.outputChannels[linkingTo].leftDelay = outputChannel.leftDelay;
                _timeoutLinkDelayLeft = 0.1f;
            } else if (_timeoutLinkDelayLeft > 0) {
                _timeoutLinkDelayLeft -= Time.deltaTime;
            } else if (_timeoutLinkDelayLeft > -0.5f) {
                CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(linkingTo, outputChannel.leftDelay);
                _timeoutLinkDelayLeft = -1f;
            }

            if (Persister.instance.currentDevice.outputChannels[linkingTo].rightDelay != outputChannel.rightDelay) {
                Persister.instance.currentDevice.outputChannels[linkingTo].rightDelay = outputChannel.rightDelay;
                _timeoutLinkDelayRight = 0.1f;
            } else if (_timeoutLinkDelayRight > 0) {
                _timeoutLinkDelayRight -= Time.deltaTime;
            } else if (_timeoutLinkDelayRight > -0.5f) {
                CrossoverOutDelayModifier.sendOutputDelayRightToDSPs(linkingTo, outputChannel.rightDelay);
                _timeoutLinkDelayRight = -1f;
            }
        }
    }

    /// <summary>
    /// First derives the partner's crossover frequencies from this channel's, then debounces
    /// sending them. The frequencies are tracked against the _prevLinkedCh arrays rather than
    /// against this channel, because in derived pairs the partner's values differ from this
    /// channel's by design of the copy methods.
    /// </summary>
    private void updateXOverLinking(byte linkingTo) {
        // On the first name tested, pairs 12_34 and 56_78 get derived bands and 9_10 copies the
        // frequencies directly. On the second name, 34_56 is derived and 7_8 is copied. Any other
        // device derives only for 12_34. In each derived pair the partner at the lower index gets
        // Lo2Hi and the partner at the higher index gets Hi2Lo.
        if (Persister.instance.currentDevice.name == "DM-810") {
            if (MemoriesModifier.currentChLinking.link12_34 && linkingTo == 0)
                copyXOverLinkParamsLo2Hi(linkingTo);
            else if (MemoriesModifier.currentChLinking.link12_34 && linkingTo == 1) {
                copyXOverLinkParamsHi2Lo(linkingTo);
            }
            if (MemoriesModifier.currentChLinking.link56_78 && linkingTo == 2)
                copyXOverLinkParamsLo2Hi(linkingTo);
            else if (MemoriesModifier.currentChLinking.link56_78 && linkingTo == 3) {
                copyXOverLinkParamsHi2Lo(linkingTo);
            }
            if (MemoriesModifier.currentChLinking.link9_10 && (linkingTo == 4 || linkingTo == 5)) {
                Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq = outputChannel.xoverLowFreq;
                Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq = outputChannel.xoverHighFreq;
            }
        } else if (Persister.instance.currentDevice.name == "DM-608") {
            if (MemoriesModifier.currentChLinking.link34_56 && linkingTo == 1)
                copyXOverLinkParamsLo2Hi(linkingTo);
            else if (MemoriesModifier.currentChLinking.link34_56 && linkingTo == 2) {
                copyXOverLinkParamsHi2Lo(linkingTo);
            }
            if (MemoriesModifier.currentChLinking.link7_8 && (linkingTo == 3 || linkingTo == 4)) {
                Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq = outputChannel.xoverLowFreq;
                Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq = outputChannel.xoverHighFreq;
            }
        } else {
            if (MemoriesModifier.currentChLinking.link12_34 && linkingTo == 0)
                copyXOverLinkParamsLo2Hi(linkingTo);
            else if (MemoriesModifier.currentChLinking.link12_34 && linkingTo == 1) {
                copyXOverLinkParamsHi2Lo(linkingTo);
            }
        }

        // The first non-zero value recorded for a partner only seeds the array and does not arm
        // the send.
        if (Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq != _prevLinkedChXOverLowFreq[linkingTo]) {
            if (_prevLinkedChXOverLowFreq[linkingTo] != 0) _timeoutLinkXOverLowFreq = 0.1f;
            _prevLinkedChXOverLowFreq[linkingTo] = Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq;
        } else if (_timeoutLinkXOverLowFreq > 0) {
            _timeoutLinkXOverLowFreq -= Time.deltaTime;
        } else if (_timeoutLinkXOverLowFreq > -0.5f) {
            // The frequency is truncated to an int for the command.
            var lowFreq = (int)Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq;
            CrossoverOutDelayModifier.sendXOverLowFreqToDSPs(linkingTo, lowFreq);
            _timeoutLinkXOverLowFreq = -1f;
        }

        if (Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq != _prevLinkedChXOverHighFreq[linkingTo]) {
            if (_prevLinkedChXOverHighFreq[linkingTo] != 0) _timeoutLinkXOverHighFreq = 0.1f;
            _prevLinkedChXOverHighFreq[linkingTo] = Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq;
        } else if (_timeoutLinkXOverHighFreq > 0) {
            _timeoutLinkXOverHighFreq -= Time.deltaTime;
        } else if (_timeoutLinkXOverHighFreq > -0.5f) {
            var highFreq = (int)Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq;
            CrossoverOutDelayModifier.sendXOverHighFreqToDSPs(linkingTo, highFreq);
            _timeoutLinkXOverHighFreq = -1f;
        }

        // Either slope change sends both slopes, because the command takes them together.
        if (Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowSlope12dB != outputChannel.xoverLowSlope12dB) {
            Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowSlope12dB = outputChannel.xoverLowSlope12dB;
            _timeoutLinkXOverLowSlope = 0.1f;
        } else if (_timeoutLinkXOverLowSlope > 0) {
            _timeoutLinkXOverLowSlope -= Time.deltaTime;
        } else if (_timeoutLinkXOverLowSlope > -0.5f) {
            CrossoverOutDelayModifier.sendXOverSlopeToDSPs(linkingTo, outputChannel.xoverLowSlope12dB, outputChannel.xoverHighSlope12dB);
            _timeoutLinkXOverLowSlope = -1f;
        }

        if (Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighSlope12dB != outputChannel.xoverHighSlope12dB) {
            Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighSlope12dB = outputChannel.xoverHighSlope12dB;
            _timeoutLinkXOverHighSlope = 0.1f;
        } else if (_timeoutLinkXOverHighSlope > 0) {
            _timeoutLinkXOverHighSlope -= Time.deltaTime;
        } else if (_timeoutLinkXOverHighSlope > -0.5f) {
            CrossoverOutDelayModifier.sendXOverSlopeToDSPs(linkingTo, outputChannel.xoverLowSlope12dB, outputChannel.xoverHighSlope12dB);
            _timeoutLinkXOverHighSlope = -1f;
        }
    }

    /// <summary>
    /// Places the partner's band above this channel's. Its low edge becomes this channel's high
    /// edge, and when its high edge is less than double that, it is raised to double, capped at
    /// cXOverMaxFreq; above 17000 the low edge is held at 17000. Example: this high is 3000 and the
    /// partner's high is 5000; 3000 is above 2500, so the partner's high becomes 6000 and its low
    /// becomes 3000.
    /// </summary>
    private void copyXOverLinkParamsHi2Lo(byte linkingTo) {
        Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq = outputChannel.xoverHighFreq;

        if (outputChannel.xoverHighFreq > (Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq / 2f)) {
            Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq = 2f * outputChannel.xoverHighFreq;
            if (Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq > StaticVars.cXOverMaxFreq) Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq = StaticVars.cXOverMaxFreq;
        }
        // keep on same side
        if (outputChannel.xoverHighFreq > 17000f) Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq = 17000f;

    }

    /// <summary>
    /// Mirror image that places the partner's band below this one. Its high edge becomes this
    /// channel's low edge, and its low edge drops to half that when closer than double, floored at
    /// cXOverMinFreq; below 100 the high edge is held at 100. Example: this low is 80 and the
    /// partner's low is 50; 80 is below 100, so the partner's low becomes 40 unless that is under
    /// the minimum, and its high becomes 100.
    /// </summary>
    private void copyXOverLinkParamsLo2Hi(byte linkingTo) {
        Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq = outputChannel.xoverLowFreq;

        if (outputChannel.xoverLowFreq < (2f * Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq)) {
            Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq = outputChannel.xoverLowFreq / 2f;
            if (Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq < StaticVars.cXOverMinFreq) Persister.instance.currentDevice.outputChannels[linkingTo].xoverLowFreq = StaticVars.cXOverMinFreq;
        }
        // keep on same side
        if (outputChannel.xoverLowFreq < 100f) Persister.instance.currentDevice.outputChannels[linkingTo].xoverHighFreq = 100f;
    }

    /// <summary>
    /// EQ bands are compared one by one, left before right in each band, so a band where both sides
    /// differ takes a second call to copy fully. The 0.8 s countdown is decremented in the same
    /// call that set it.
    /// </summary>
    private void updateEQLinking(byte linkingTo) {
        for (int i = 0; i < StaticVars.cMaxNumEQBands; i++) {
            if (Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesLeft[i] != outputChannel.EQValuesLeft[i]) {
                Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesLeft[i] = outputChannel.EQValuesLeft[i];
                _timeoutLinkEQValues = 0.8f;
            } else if (Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesRight[i] != outputChannel.EQValuesRight[i]) {
                Persister.instance.currentDevice.outputChannels[linkingTo].EQValuesRight[i] = outputChannel.EQValuesRight[i];
                _timeoutLinkEQValues = 0.8f;
            }
        }

        // A change in the EQ link state also rearms the send.
        if (Persister.instance.currentDevice.outputChannels[linkingTo].EQLinkState != outputChannel.EQLinkState) {
            Persister.instance.currentDevice.outputChannels[linkingTo].EQLinkState = outputChannel.EQLinkState;
            _timeoutLinkEQValues = 0.8f;
        }

        if (_timeoutLinkEQValues > 0) {
            _timeoutLinkEQValues -= Time.deltaTime;
        } else if (_timeoutLinkEQValues > -0.5f) {
            // The Odd and Linked states send the left band values, and the Even state and any
            // other state send the right ones, each tagged with the current state.
            if (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                EQBaseController.sendEQAllBandsToDSP(linkingTo, outputChannel.EQValuesLeft, outputChannel.EQLinkState);
            } else {
                EQBaseController.sendEQAllBandsToDSP(linkingTo, outputChannel.EQValuesRight, outputChannel.EQLinkState);
            }
            _timeoutLinkEQValues = -1f;
        }

        // Bypass has its own 0.1 s countdown, independent of the band values.
        if (Persister.instance.currentDevice.outputChannels[linkingTo].EQBypass != outputChannel.EQBypass) {
            Persister.instance.currentDevice.outputChannels[linkingTo].EQBypass = outputChannel.EQBypass;
            _timeoutLinkEQBypass = 0.1f;
        } else if (_timeoutLinkEQBypass > 0) {
            _timeoutLinkEQBypass -= Time.deltaTime;
        } else if (_timeoutLinkEQBypass > -0.5f) {
            EQBaseController.sendEQBypassToDSP(linkingTo, outputChannel.EQBypass);
            _timeoutLinkEQBypass = -1f;
        }
    }

    /// <summary>
    /// Sends the full parameter set to the partner one command per step, with a new step every 0.1
    /// s. Cases 0 to 16 each send one item, and the eighteenth step reaches the default case, which
    /// ends the run and resets the flag, the timer and the index. The partner's model values come
    /// from updateLinkedCh, which runs in the same refresh while the pair is linked.
    /// </summary>
    private void copyParamsToLinkedCh() {
        if (_timeoutLinkCopyingParams > 0) {
            _timeoutLinkCopyingParams -= Time.deltaTime;
        } else if (_timeoutLinkCopyingParams > -0.5f) {
            // Rearming before the switch gives every step the same spacing; the default case then
            // overwrites the timer with -1.
            _timeoutLinkCopyingParams = 0.1f;
            _linkParamIndex++;
            switch (_linkParamIndex) {
                case 0: // outLevel                                                                                 
                    sendOutputLevelToDSPs((byte)outputChannel.linkTo, outputChannel.levelLeft, outputChannel.levelRight);
                    break;
                case 1: // out180                                                                            
                    sendOutput180degToDSP((byte)outputChannel.linkTo, outputChannel._180degOn, outputChannel._180degOn);
                    break;
                case 2: // outMono
                    sendOutputMonoToDSPs((byte)outputChannel.linkTo, outputChannel.monoOn);
                    break;
                case 3: // channelSumming
                    sendChannelSummingToDSPs((byte)outputChannel.linkTo, outputChannel.inputSummingChannels);
                    break;
                case 4: // outputACR3LevelOn
                    sendACR3LevelToHardware((byte)outputChannel.linkTo, outputChannel.ACR3LevelOn);
                    break;
                case 5: // outMute
                    sendOutputMuteToDSP((byte)outputChannel.linkTo, outputChannel.muteOnLeft, outputChannel.muteOnRight);
                    break;
                case 6: // accubassThreshold
                    AccuBassModifier.sendAccubassThresholdToDSPs((byte)outputChannel.linkTo, outputChannel.accubassThres);
                    break;
                case 7: // accubassLevel
                    AccuBassModifier.sendAccubassLevelToDSPs((byte)outputChannel.linkTo, outputChannel.accubassLevel);
                    break;
                case 8: // accubassBypass
                    AccuBassModifier.sendAccubassBypassToDSPs((byte)outputChannel.linkTo, outputChannel.accubassBypassOn);
                    break;
                case 9: // delayLeft
                    CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs((byte)outputChannel.linkTo, outputChannel.leftDelay);
                    break;
                case 10: // delayRight
                    CrossoverOutDelayModifier.sendOutputDelayRightToDSPs((byte)outputChannel.linkTo, outputChannel.rightDelay);
                    break;
                case 11: // xoverLowFreq
                    var linkTo = (byte)outputChannel.linkTo;
                    // Crossover frequencies are read from the partner's model, because for derived
                    // pairs updateXOverLinking computes them there.
                    var freq = (int)Persister.instance.currentDevice.outputChannels[linkTo].xoverLowFreq;
                    CrossoverOutDelayModifier.sendXOverLowFreqToDSPs(linkTo, freq);
                    break;
                case 12: // xoverHighFreq
                    linkTo = (byte)outputChannel.linkTo;
                    freq = (int)Persister.instance.currentDevice.outputChannels[linkTo].xoverHighFreq;
                    CrossoverOutDelayModifier.sendXOverHighFreqToDSPs(linkTo, freq);
                    break;
                case 13: // xoverSlope
                    CrossoverOutDelayModifier.sendXOverSlopeToDSPs((byte)outputChannel.linkTo, outputChannel.xoverLowSlope12dB, outputChannel.xoverHighSlope12dB);
                    break;
                case 14: // eqLeft
                    // Both EQ sides are sent with fixed states, and case 16 then sends the side
                    // and state selected in the same way as updateEQLinking.
                    EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesLeft, StaticVars.cEQLinkStateOdd);
                    break;
                case 15: // eqRight
                    EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesRight, StaticVars.cEQLinkStateEven);
                    break;
                case 16: // eqCurrentState
                    if (outputChannel.EQLinkState == StaticVars.cEQLinkStateOdd || outputChannel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                        EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesLeft, outputChannel.EQLinkState);
                    } else {
                        EQBaseController.sendEQAllBandsToDSP((byte)outputChannel.linkTo, outputChannel.EQValuesRight, outputChannel.EQLinkState);
                    }
                    break;
                default: 
                    _timeoutLinkCopyingParams = -1f;
                    sendingLinkedParamsInProgress = false;
                    _linkParamIndex = -1;
                    break;
            }
        }
    }
    #region ADSMaestroRouting
    /// <summary>
    /// Translates a dropdown index into the hardware routing code; any index outside 0-22 gives the
    /// invalid code.
    /// </summary>
    private byte getADSOutputRoutingCode(byte outputIndex) {
        switch (outputIndex) {
            case 0: return StaticVars.ADS_OUTPUT_ROUTING_CHANNEL_NOT_USED;
            case 1: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_FULL_RANGE;
            case 2: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_FULL_RANGE;
            case 3: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_TWEETER;
            case 4: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_TWEETER;
            case 5: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_MID;
            case 6: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID;
            case 7: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_MID_HI;
            case 8: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID_HI;
            case 9: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_WOOFER;
            case 10: return StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_WOOFER;

            case 11: return StaticVars.ADS_OUTPUT_ROUTING_REAR_LEFT_FULL_RANGE;
            case 12: return StaticVars.ADS_OUTPUT_ROUTING_REAR_RIGHT_FULL_RANGE;
            case 13: return StaticVars.ADS_OUTPUT_ROUTING_REAR_LEFT_TWEETER;
            case 14: return StaticVars.ADS_OUTPUT_ROUTING_REAR_RIGHT_TWEETER;
            case 15: return StaticVars.ADS_OUTPUT_ROUTING_REAR_LEFT_WOOFER;
            case 16: return StaticVars.ADS_OUTPUT_ROUTING_REAR_RIGHT_WOOFER;

            case 17: return StaticVars.ADS_OUTPUT_ROUTING_CENTER_FULL_RANGE;
            case 18: return StaticVars.ADS_OUTPUT_ROUTING_CENTER_TWEETER;
            case 19: return StaticVars.ADS_OUTPUT_ROUTING_CENTER_WOOFER;

            case 20: return StaticVars.ADS_OUTPUT_ROUTING_SUBWOOFER;
            case 21: return StaticVars.ADS_OUTPUT_ROUTING_LEFT_SUBWOOFER;
            case 22: return StaticVars.ADS_OUTPUT_ROUTING_RIGHT_SUBWOOFER;
            
            default: return StaticVars.ADS_OUTPUT_ROUTING_INVALID_UNKNOWN;
        }
    }
    #endregion
    #region Messages To Hardware
    /// <summary>
    /// Command layout: the command byte, the channel, then 1 or 0 for left and right mute, since
    /// Convert.ToByte maps true to 1.
    /// </summary>
    public static void sendOutputMuteToDSP(byte chNumber, bool muteLeft, bool muteRight) {
        byte[] data = new[] { StaticVars.CMD_APP_OUTPUT_MUTE, chNumber, System.Convert.ToByte(muteLeft), System.Convert.ToByte(muteRight) };
        CommManager.sendDataToHardware(data);
    }
    /// <summary>
    /// Layout: command, channel, then 1 or 0 for the ACR3 level state.
    /// </summary>
    public static void sendACR3LevelToHardware(byte chNumber, bool ACR3Level) {
        byte[] data = new[] { StaticVars.CMD_APP_ACR3_LEVEL, chNumber, System.Convert.ToByte(ACR3Level) };
        CommManager.sendDataToHardware(data);
    }
    /// <summary>
    /// Layout: command, channel, then 1 or 0 for the mono state.
    /// </summary>
    public static void sendOutputMonoToDSPs(byte chNumber, bool isChMono) {
        byte[] data = new[] { StaticVars.CMD_APP_OUTPUT_MONO, chNumber, System.Convert.ToByte(isChMono)};
        CommManager.sendDataToHardware(data);
    }
    /// <summary>
    /// Carries an extra constant byte 1 between the command and the channel.
    /// </summary>
    public static void sendOutput180degToDSP(byte chNumber, bool _180degLeft, bool _180degRight) {
        byte[] data = new[] { StaticVars.CMD_APP_180_DEG, (byte)1, chNumber, System.Convert.ToByte(_180degLeft), System.Convert.ToByte(_180degRight) };
        CommManager.sendDataToHardware(data);
    }
    /// <summary>
    /// Sends this channel's current model levels.
    /// </summary>
    private void sendOutputLevelToDSPs() {
        sendOutputLevelToDSPs(outputChannel.chNumber, outputChannel.levelLeft, outputChannel.levelRight);
    }
    public static void sendOutputLevelToDSPs(byte chNumber, float levelLeft, float levelRight) {
        // Each level is mapped linearly onto 0-255 as (level - cMinOutputLevel) /
        // cOutputLevelRange times 255, truncated by the cast. Example: the minimum gives 0, the
        // minimum plus the full range gives 255, and the midpoint gives 127.5, which is sent as
        // 127.
        byte[] data = new[] { StaticVars.CMD_APP_OUTPUT_LEVEL, chNumber, (byte)(255.0 * ((levelLeft - StaticVars.cMinOutputLevel) / StaticVars.cOutputLevelRange)), (byte)(255.0 * ((levelRight - StaticVars.cMinOutputLevel) / StaticVars.cOutputLevelRange)) };
        CommManager.sendDataToHardware(data);
    }
    /// <summary>
    /// Encodes membership of input channels 0 to 4 as 255 or 0; inputs beyond the fifth are not
    /// part of this command.
    /// </summary>
    public static void sendChannelSummingToDSPs(byte chNumber, string inputSumming) {
        byte[] values = new byte[5];
        for (byte i = 0; i < 5; i++) {
            if (OutputChannel.IsInputChannelEnabled(i, inputSumming)) {
                values[i] = 255;
            } else {
                values[i] = 0;
            }
        }
        byte[] data = new[] { StaticVars.CMD_APP_INPUT_SUMMING, chNumber, values[0], values[1], values[2], values[3], values[4] };
        CommManager.sendDataToHardware(data);
    }
    /// <summary>
    /// Layout: command, one of the StaticVars pair indices, then the state as 1 or 0.
    /// </summary>
    public static void sendChLinkToHardware(byte linkIndex, bool linkState) {
        byte[] data = new[] { StaticVars.CMD_APP_SET_CH_LINKING, linkIndex, System.Convert.ToByte(linkState) };
        CommManager.sendDataToHardware(data);
    }
    /// <summary>
    /// Layout: command, output channel, 1 for the right side or 0 for the left, then the routing
    /// code.
    /// </summary>
    private void sendADSOutputRoutingToHardware(byte outCh, byte outputRoutingCode, bool isRightCh) {
        byte[] data = new[] { StaticVars.CMD_APP_SET_ADS_OUTPUT_ROUTING, outCh, System.Convert.ToByte(isRightCh), outputRoutingCode };
        CommManager.sendDataToHardware(data);
    }
    #endregion
}
