/*
 * Drives an equalizer panel for one output channel: a row of gain sliders, a smoothed curve drawn
 * through their handles, and buttons for flat, bypass, band count, odd/even/linked sides, draw
 * mode and an automatic EQ run. The sliders are the live edit surface; a timed tick in Update
 * copies their values into the channel's left/right gain lists, redraws the curve and shows only
 * the bands the current band count allows. Gains reach the hardware as byte packets through
 * CommManager, one band per slider move or all bands at once. Initialize must run after Awake and
 * before any button is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EQBaseController : MonoBehaviour {
    public RTABaseController outputRTA;
    public PopupEQ_RTA popupPanel;

    public Transform SlidersContainer;
    public Transform LinesContainer;
    public Text tapToExpand;

    /// <summary>
    /// Only drawEQBtn, autoEQBtn, bands10Btn, oddEQBtn, DrawEQArea, tapToExpand and dB_Text are
    /// null-checked; bands14Btn and bands30Btn are used whenever bands10Btn is set, and linkEQBtn
    /// and evenEQBtn whenever oddEQBtn is set.
    /// </summary>
    public Button flatBtn;

    public Button drawEQBtn;
    public Button bypassBtn;
    public Button autoEQBtn;
    public Button bands10Btn;
    public Button bands14Btn;
    public Button bands30Btn;
    public Button DrawEQArea;
    public Button oddEQBtn;
    public Button linkEQBtn;
    public Button evenEQBtn;
    public Text dB_Text;
    
    /// <summary>
    /// Index in this list is the EQ band index used everywhere else (gain lists, packets,
    /// ISOBands[2*i]); filled once in Awake in the child order of SlidersContainer.
    /// </summary>
    private List<Slider> sliders = new List<Slider>();
    /// <summary>
    /// Seconds between ticks that sync sliders to the channel, redraw the curve and refresh band
    /// visibility.
    /// </summary>
    public float slidersUpdateTime = 0.1f;
    /// <summary>
    /// Passed to the Catmull-Rom interpolation as the number of segments generated between
    /// neighbouring handle points.
    /// </summary>
    public int curveSegments = 4;

    [HideInInspector]
    public EQObject eq;
    [HideInInspector]
    public OutputChannel channel;

    /// <summary>
    /// Accumulates frame time; a tick fires when it passes slidersUpdateTime.
    /// </summary>
    private float timer;

    /// <summary>
    /// Set after the first tick, once handle scales are fixed and the value-changed listeners are
    /// attached.
    /// </summary>
    private bool handlersResized;

    /// <summary>
    /// Starts true so the first draw session can send; cleared after the last send that follows a
    /// pointer release.
    /// </summary>
    private bool _sendingDrawEQToHW = true;

    /// <summary>
    /// Zero means not measured yet; the first slider found in ResizeSlidersHandlers sets it, and it
    /// is then reused for every handle.
    /// </summary>
    private Vector3 originalHandleScale = Vector3.zero;

    private UnityEngine.UI.Extensions.UILineRenderer lineRend;

    public MessageBox messageBoxPrefab;
    private MessageBox flatEQMessage;
    private MessageBox autoEQMessage;
    private MessageBox acceptAutoEQMessage;
    private MessageBox errorAutoEQMessage;
    private MessageBox enquireLinkedEQMessage;

    /// <summary>
    /// Grows by slidersUpdateTime on each tick in draw mode and is reset after each bulk send,
    /// limiting draw-mode packets to about one per half second.
    /// </summary>
    private float _drawEQParametersTimeout;
    private bool _pointerDownOnDrawEQArea;
    private bool _isEQSelected;
    private bool _autoEQSamplingRunning;
    private bool _autoEQAborted;
    private bool _runAutoEQ;
    private float _autoEQSamplingTime;
    /// <summary>
    /// Left-side gains saved when an auto EQ run starts, written back to both sides if the user
    /// declines the result.
    /// </summary>
    private float[] _prevEQValues;
    /// <summary>
    /// Holds running sums of RTA readings while sampling, then the per-band averages after dividing
    /// by _numRTASamples.
    /// </summary>
    private float[] _outputRTAAverage;
    private float _autoEQStateMachineTimeout;
    private int _numRTASamples;
    /// <summary>
    /// Auto EQ step, 0 to 8; see processAutoEQ.
    /// </summary>
    private int _autoEQStateMachine;

    /// <summary>
    /// 59 frequencies in Hz; the even entries (index 2*i) are the 30 EQ band centres from 25 Hz to
    /// 20000 Hz, and the odd entries lie between them.
    /// </summary>
    public static double[] ISOBands = new double[] {
    25,
    28,
    31.5,
    35.5,
    40,
    45,
    50,
    56,
    63,
    71,
    80,
    89,
    100,
    112,
    125,
    141.5,
    160,
    180,
    200,
    225,
    250,
    283,
    315,
    350,
    400,
    450,
    500,
    565,
    630,
    710,
    800,
    900,
    1000,
    1130,
    1250,
    1425,
    1600,
    1800,
    2000,
    2260,
    2500,
    2850,
    3150,
    3600,
    4000,
    4500,
    5000,
    5700,
    6300,
    7200,
    8000,
    9000,
    10000,
    11400,
    12500,
    14400,
    16000,
    18100,
    20000
};

    /// <summary>
    /// Nulling eq and channel makes Update return at once until Initialize supplies a new pair.
    /// </summary>
    private void OnDisable() {
        eq = null;
        channel = null;
        //Disable Layout Group on disable for performance
        SlidersContainer.GetComponent<LayoutGroup>().enabled = false;
    }

    /// <summary>
    /// Binds the panel to a channel and its EQ state, pulls the stored gains into the sliders and
    /// creates the message boxes that Awake's button listeners open.
    /// </summary>
    public void Initialize(OutputChannel outputChannel, EQObject eqObject) {
        eq = eqObject;
        channel = outputChannel;

        //Enable Layout Group for updating the panel
        SlidersContainer.GetComponent<LayoutGroup>().enabled = true;

        UpdateEQSliders();
        UpdateBands();

        //Initialize messagebox
        flatEQMessage = Instantiate(messageBoxPrefab);
        // Each box is parented to the scene root, keeping its local transform, so it is not
        // clipped by this panel; errorAutoEQMessage gets no delegates because its only button just
        // closes it.
        flatEQMessage.gameObject.transform.SetParent(transform.root, false);
        flatEQMessage.setRightBtnDelegate(yesBtnflatEQMessage);

        autoEQMessage = Instantiate(messageBoxPrefab);
        autoEQMessage.gameObject.transform.SetParent(transform.root, false);
        autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
        autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);

        acceptAutoEQMessage = Instantiate(messageBoxPrefab);
        acceptAutoEQMessage.gameObject.transform.SetParent(transform.root, false);
        acceptAutoEQMessage.setRightBtnDelegate(yesBtnAcceptAutoEQMessage);
        acceptAutoEQMessage.setLeftBtnDelegate(noBtnAcceptAutoEQMessage);

        errorAutoEQMessage = Instantiate(messageBoxPrefab);
        errorAutoEQMessage.gameObject.transform.SetParent(transform.root, false);

        enquireLinkedEQMessage = Instantiate(messageBoxPrefab);
        enquireLinkedEQMessage.gameObject.transform.SetParent(transform.root, false);
        enquireLinkedEQMessage.setRightBtnDelegate(yesBtnEnquireLinkedEQMessage);
    }

    /// <summary>
    /// The RTA is stored before the main overload runs, so auto EQ and Maximize see it.
    /// </summary>
    public void Initialize(OutputChannel outputChannel, EQObject eqObject, RTABaseController outputRTA) {
        this.outputRTA = outputRTA;
        Initialize(outputChannel, eqObject);
    }
    
    /// <summary>
    /// Builds the slider list and registers every button listener once per object; the listeners
    /// read eq, channel and the message boxes lazily, so those only need to exist when a button is
    /// pressed.
    /// </summary>
    private void Awake() {
        // Both buffers are allocated once and then reused by every auto EQ run.
        if(_outputRTAAverage == null) {
            _outputRTAAverage = new float[StaticVars.cMaxNumRTABands];
            _prevEQValues = new float[StaticVars.cMaxNumEQBands];
        }

        lineRend = LinesContainer.gameObject.GetComponent<UnityEngine.UI.Extensions.UILineRenderer>();
        
        // Must come before any listener fires, since the handlers index into sliders.
        GetSliders();

        // Only asks for confirmation; the reset itself happens in yesBtnflatEQMessage.
        flatBtn.onClick.AddListener(delegate {
            flatEQMessage.Show(
                JsonController.GetText(TextID.reset_eq_settings, "Are you sure you'd like to reset the current EQ settings?"),
                JsonController.GetText(TextID.no, "No"),
                JsonController.GetText(TextID.yes, "Yes")
            );
        });

        if(drawEQBtn != null)
            drawEQBtn.onClick.AddListener(delegate {
                // Turning draw mode on also marks the EQ as selected, so the dB label can show
                // while drawing.
                eq.drawEQEnabled = !eq.drawEQEnabled;
                if(eq.drawEQEnabled) _isEQSelected = true;
            });

        bypassBtn.onClick.AddListener(delegate {
            // Toggles the bypass flag, marks the memory parameters as changed and sends the new
            // state; the button colour follows in Update.
            channel.EQBypass = !channel.EQBypass;
            Persister.instance.memParamChanged = true;
            sendEQBypassToDSP();
        });

        if(autoEQBtn != null) autoEQBtn.onClick.AddListener(delegate {
            // The toggle turns on before the user answers; noBtnAutoEQMessage turns it back off on
            // decline.
            eq.autoEQOn = !eq.autoEQOn;
            if(eq.autoEQOn) {
                autoEQMessage.Show(
                    JsonController.GetText(TextID.auto_eq_message, "Optimal results are obtained when:\n- Pink noise is played through the speakers.\n- Output RTA is NOT clipping.\n- RTA shows sufficient level.\nAlso, EQ will be changed to 30-band mode and Linked mode.\n\nWould you like to continue?"),
                    JsonController.GetText(TextID.no, "No"),
                    JsonController.GetText(TextID.yes, "Yes")
                );
                // Re-set on every open because yesBtnAutoEQMessage clears both delegates to turn
                // the box into a button-less wait notice.
                autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
                autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);
            }
        });

        if(bands10Btn != null) {
            bands10Btn.onClick.AddListener(delegate {
                // eqType is static on EQObject, so the band count is shared by every panel, not
                // kept per channel.
                EQObject.eqType = (int)EQObject.EQType._10Bands;
                UpdateBands();
                sendEQTypeToDSP((byte)EQObject.eqType, channel.chNumber);
            });

            bands14Btn.onClick.AddListener(delegate {
                EQObject.eqType = (int)EQObject.EQType._14Bands;
                UpdateBands();
                sendEQTypeToDSP((byte)EQObject.eqType, channel.chNumber);
            });

            bands30Btn.onClick.AddListener(delegate {
                EQObject.eqType = (int)EQObject.EQType._30Bands;
                UpdateBands();
                sendEQTypeToDSP((byte)EQObject.eqType, channel.chNumber);
            });
        }

        if(oddEQBtn != null) {
            oddEQBtn.onClick.AddListener(delegate {
                // Selecting the odd side reloads the sliders from the left list and sends band 0
                // with the new link state.
                channel.EQLinkState = StaticVars.cEQLinkStateOdd;
                Persister.instance.memParamChanged = true;
                UpdateEQSliders();
                sendEQBandToDSP(0);
            });

            linkEQBtn.onClick.AddListener(delegate {
                // Odd EQ chosen already
                if(channel.EQLinkState == StaticVars.cEQLinkStateOdd) {
                    enquireLinkedEQMessage.Show(
                        JsonController.GetText(TextID.copy_settings_odd_channel, "Would you like to copy settings from the odd channel? Also the lowest odd/even output level will be assigned to the stereo level."),
                        JsonController.GetText(TextID.no, "No"),
                        JsonController.GetText(TextID.yes, "Yes")
                    );
                }
                // Even EQ chosen already
                else if(channel.EQLinkState == StaticVars.cEQLinkStateEven) {
                    enquireLinkedEQMessage.Show(
                        JsonController.GetText(TextID.copy_settings_even_channel, "Would you like to copy settings from the even channel? Also the lowest odd/even output level will be assigned to the stereo level."),
                        JsonController.GetText(TextID.no, "No"),
                        JsonController.GetText(TextID.yes, "Yes")
                    );
                }
            });

            evenEQBtn.onClick.AddListener(delegate {
                channel.EQLinkState = StaticVars.cEQLinkStateEven;
                Persister.instance.memParamChanged = true;
                UpdateEQSliders();
                sendEQBandToDSP(0);
            });
            
        }

        if(tapToExpand != null) {
            tapToExpand.text = JsonController.GetText(TextID.tap_to_expand, "Click to expand");
        }

        if(dB_Text != null) {
            dB_Text.gameObject.SetActive(false);
        }
    }

    private void Update() {
        if(channel == null || eq == null) {
            return;
        }

        // Up/Down arrows move the last used band by 0.5 dB, clamped to the gain range; odd and
        // linked edit the left list, even edits the right list.
        if(_isEQSelected) {
            float value = 0;
            if(Input.GetKeyDown(KeyCode.UpArrow)) {
                int bandIdx = eq.lastSliderUsedIdx;
                if(channel.EQLinkState == StaticVars.cEQLinkStateOdd || channel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                    value = channel.EQValuesLeft[bandIdx];
                    value += 0.5f;
                    if(value > StaticVars.cMaxEQGain) value = StaticVars.cMaxEQGain;
                    channel.EQValuesLeft[bandIdx] = value;
                } else {
                    value = channel.EQValuesRight[bandIdx];
                    value += 0.5f;
                    if(value > StaticVars.cMaxEQGain) value = StaticVars.cMaxEQGain;
                    channel.EQValuesRight[bandIdx] = value;
                }

                // Moving the slider as well keeps the next tick's UpdateValues from overwriting
                // the list with the old slider value.
                sliders[bandIdx].value = value;
            } else if(Input.GetKeyDown(KeyCode.DownArrow)) {
                int bandIdx = eq.lastSliderUsedIdx;
                if(channel.EQLinkState == StaticVars.cEQLinkStateOdd || channel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                    value = channel.EQValuesLeft[bandIdx];
                    value -= 0.5f;
                    if(value < StaticVars.cMinEQGain) value = StaticVars.cMinEQGain;
                    channel.EQValuesLeft[bandIdx] = value;
                } else {
                    value = channel.EQValuesRight[bandIdx];
                    value -= 0.5f;
                    if(value < StaticVars.cMinEQGain) value = StaticVars.cMinEQGain;
                    channel.EQValuesRight[bandIdx] = value;
                }

                sliders[bandIdx].value = value;
            }
        }

        // Subtracting the period instead of zeroing keeps the remainder, so with a 0.1 s period
        // and 0.016 s frames a tick lands about every 7 frames without drifting; at most one tick
        // runs per frame.
        timer += Time.deltaTime;
        if(timer > slidersUpdateTime) {
            // Deferred to the first tick rather than Awake, so the handle rects have been laid out
            // before their sizes are read.
            if(!handlersResized) {
                ResizeSlidersHandlers();
                handlersResized = true;
            }

            UpdateCurve();

            UpdateValues();

            UpdateBands();
            
            timer -= slidersUpdateTime;
        }

        // While the pointer is held on the draw area, the slider under the pointer's x is set from
        // the pointer's height.
        if(_pointerDownOnDrawEQArea && DrawEQArea != null) {
            RectTransform canvasRt = DrawEQArea.GetComponent<RectTransform>();
            float yAxisHeight = canvasRt.rect.height;
            float xPointerPos = Input.mousePosition.x;
            // Height relative to the area's position, scaled so half the area height maps to 1;
            // with height 200 and the pointer 50 above, this gives 0.5, which becomes 6 dB below.
            float yPointerPos = 2f * (Input.mousePosition.y - DrawEQArea.transform.position.y) / yAxisHeight;

            // Each slider's hit zone runs from its own x to one thirtieth of the area width to the
            // right of it.
            float deltaX = DrawEQArea.GetComponent<RectTransform>().rect.width / 30f;

            // Visible sliders start at band 1 in the 10- and 14-band modes, since band 0 is hidden
            // there.
            int bandIdx = 0;
            if(EQObject.eqType == (int)EQObject.EQType._10Bands || EQObject.eqType == (int)EQObject.EQType._14Bands) bandIdx = 1;

            // GetComponentsInChildren skips inactive objects, so only visible sliders are walked,
            // and bandIdx is stepped to the band each one represents.
            foreach(Slider sliderItem in SlidersContainer.GetComponentsInChildren<Slider>()) {
                float sliderXMinPos = sliderItem.transform.position.x;
                float sliderXMaxPos = sliderItem.transform.position.x + deltaX;

                if(xPointerPos > sliderXMinPos && xPointerPos < sliderXMaxPos)
                    if(IsBandEnabled(bandIdx, EQObject.eqType)) sliders[bandIdx].value = 12f * yPointerPos;

                // The steps match IsBandEnabled: 10 bands give 1,4,...,28; 14 bands give 1 to 7
                // then 10,13,...,28; 30 bands give 0 to 29.
                if(EQObject.eqType == (int)EQObject.EQType._10Bands) {
                    bandIdx += 3;
                } else if(EQObject.eqType == (int)EQObject.EQType._14Bands) {
                    if(bandIdx < 7) {
                        bandIdx++;
                    } else {
                        bandIdx += 3;
                    }
                } else {
                    bandIdx++;
                }
            }
        }
        if(DrawEQArea != null) {
            if(eq.drawEQEnabled) {
                DrawEQArea.gameObject.SetActive(true);
            } else {
                DrawEQArea.gameObject.SetActive(false);
            }
        }
        // The auto EQ button is hidden and its state machine paused where it stands while the
        // hardware is not alive.
        if(autoEQBtn != null) {
            if(Persister.instance.hardwareIsAlive) {
                autoEQBtn.gameObject.SetActive(true);
                if(_runAutoEQ) {
                    processAutoEQ();
                }
            } else {
                autoEQBtn.gameObject.SetActive(false);
            }
            autoEQBtn.image.color = eq.autoEQOn ? StaticVars.UI_BLUE : Color.black;
        }

        if(drawEQBtn != null) {
            drawEQBtn.image.color = eq.drawEQEnabled ? StaticVars.UI_BLUE : Color.black;
        }

        bypassBtn.image.color = (channel.EQBypass) ? StaticVars.UI_BLUE : Color.black;
        
        if(bands10Btn != null) {
            bands10Btn.image.color = (EQObject.eqType == (int)EQObject.EQType._10Bands) ? StaticVars.UI_BLUE : Color.black;
            bands14Btn.image.color = (EQObject.eqType == (int)EQObject.EQType._14Bands) ? StaticVars.UI_BLUE : Color.black;
            bands30Btn.image.color = (EQObject.eqType == (int)EQObject.EQType._30Bands) ? StaticVars.UI_BLUE : Color.black;
        }

        if(oddEQBtn != null) {
            // Stereo pairs are labelled from the channel number: chNumber 0 gives 1, 1-2 and 2;
            // chNumber 2 gives 5, 5-6 and 6.
            if(!channel.isChMono) {
                oddEQBtn.gameObject.SetActive(true);
                linkEQBtn.gameObject.SetActive(true);
                evenEQBtn.gameObject.SetActive(true);
                // Numeración en función del número de entrada a pantalla.
                oddEQBtn.GetComponentInChildren<Text>().text = (2 * channel.chNumber + 1).ToString();
                linkEQBtn.GetComponentInChildren<Text>().text = (2 * channel.chNumber + 1).ToString() + "-" + (2 * channel.chNumber + 2).ToString();
                evenEQBtn.GetComponentInChildren<Text>().text = (2 * channel.chNumber + 2).ToString();
                oddEQBtn.image.color = (channel.EQLinkState == StaticVars.cEQLinkStateOdd) ? StaticVars.UI_BLUE : Color.black;
                linkEQBtn.image.color = (channel.EQLinkState == StaticVars.cEQLinkStateLinked) ? StaticVars.UI_BLUE : Color.black;
                evenEQBtn.image.color = (channel.EQLinkState == StaticVars.cEQLinkStateEven) ? StaticVars.UI_BLUE : Color.black;
            } else {
                oddEQBtn.gameObject.SetActive(false);
                linkEQBtn.gameObject.SetActive(false);
                evenEQBtn.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The flat command is sent only when hardware is alive, but the local sliders and gain lists
    /// are zeroed either way.
    /// </summary>
    void yesBtnflatEQMessage() {
        if(Persister.instance.hardwareIsAlive) {
            Persister.instance.memParamChanged = true;
            MemoriesModifier.avoid_memParamChanged_SetTrue(0.75f, false);
            sendSetEQFlatToDSP();
        }

        // Loops over cMaxNumEQBands and indexes sliders directly, so the container must hold at
        // least that many sliders.
        if(channel != null) {
            for(int i = 0; i < StaticVars.cMaxNumEQBands; i++) {
                sliders[i].value = 0;

                if(channel.EQLinkState == StaticVars.cEQLinkStateOdd) {
                    channel.EQValuesLeft[i] = 0;
                } else if(channel.EQLinkState == StaticVars.cEQLinkStateEven) {
                    channel.EQValuesRight[i] = 0;
                } else if(channel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                    channel.EQValuesLeft[i] = 0;
                    channel.EQValuesRight[i] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Accepting keeps the new gains and only puts the confirm box's yes/no handlers back for the
    /// next run.
    /// </summary>
    void yesBtnAcceptAutoEQMessage() {
        autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
        autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);
    }

    /// <summary>
    /// Declining writes the saved left-side gains to both sides, resends all bands and reloads the
    /// sliders.
    /// </summary>
    void noBtnAcceptAutoEQMessage() {
        autoEQMessage.setRightBtnDelegate(yesBtnAutoEQMessage);
        autoEQMessage.setLeftBtnDelegate(noBtnAutoEQMessage);

        // Restore the previous values
        for(int i = 0; i < StaticVars.cMaxNumEQBands; i++) {
            channel.EQValuesLeft[i] = _prevEQValues[i];
            channel.EQValuesRight[i] = _prevEQValues[i];
        }
        sendEQAllBandsToDSP();
        MemoriesModifier.avoid_memParamChanged_SetTrue(0.75f, false);
        UpdateEQSliders();
    }

    /// <summary>
    /// Copies gains and mute from the selected side to the other, sets both levels to the lower
    /// one, switches to linked mode and sends the three changes in sequence.
    /// </summary>
    void yesBtnEnquireLinkedEQMessage() {
        Persister.instance.memParamChanged = true;
        if(channel.EQLinkState == StaticVars.cEQLinkStateOdd) {
            for(int i = 0; i < StaticVars.cMaxNumEQBands; i++)
                channel.EQValuesRight[i] = channel.EQValuesLeft[i];

            channel.muteOnRight = channel.muteOnLeft;
        } else if(channel.EQLinkState == StaticVars.cEQLinkStateEven) {
            for(int i = 0; i < StaticVars.cMaxNumEQBands; i++)
                channel.EQValuesLeft[i] = channel.EQValuesRight[i];

            channel.muteOnLeft = channel.muteOnRight;
        }

        // The lower numeric value wins, e.g. left -6 and right -3 both become -6.
        if(channel.levelLeft < channel.levelRight) channel.levelRight = channel.levelLeft;
        else if(channel.levelRight < channel.levelLeft) channel.levelLeft = channel.levelRight;
        SummingModifier.updateLevelSliders = true;

        channel.EQLinkState = StaticVars.cEQLinkStateLinked;
        UpdateEQSliders();
        // Started by name, which finds the IEnumerator method below on this object.
        StartCoroutine("sendEQLinkedDataToDSPs");
    }

    /// <summary>
    /// Sends level, mute and all linked gains as three separate packets, 200 ms apart.
    /// </summary>
    private IEnumerator sendEQLinkedDataToDSPs() {
        int packetCount = 3;
        for(byte i = 0; i < packetCount; i++) {
            Debug.Log("sendEQLinkedDataToDSPs called! #" + i + ", time" + Time.time);
            switch(i) {
                case 0:
                    SummingModifier.sendOutputLevelToDSPs(channel.chNumber, channel.levelLeft, channel.levelRight);
                    break;

                case 1:
                    SummingModifier.sendOutputMuteToDSP(channel.chNumber, channel.muteOnLeft, channel.muteOnRight);
                    break;

                case 2:
                    sendEQAllBandsToDSP(channel.chNumber, channel.EQValuesLeft, StaticVars.cEQLinkStateLinked);
                    break;
            }
            // The wait also follows the last packet, so the coroutine ends about 0.6 s after it
            // starts.
            yield return new WaitForSeconds(0.200f);
        }
    }

    /// <summary>
    /// Resets the auto EQ state, saves the current left gains and swaps the confirm box for a wait
    /// notice; Update then runs processAutoEQ each frame while _runAutoEQ is set.
    /// </summary>
    void yesBtnAutoEQMessage() {
        Debug.Log("yesBtnAutoEQMessage called");
        _runAutoEQ = true;
        _autoEQAborted = false;
        _autoEQSamplingTime = 0f;
        _autoEQStateMachine = _numRTASamples = 0;
        _autoEQStateMachineTimeout = 0f;
        // Fixed at 30, so both buffers must hold at least 30 entries.
        for(int i = 0; i < 30; i++) {
            _outputRTAAverage[i] = 0f;

            // Store prev values
            _prevEQValues[i] = channel.EQValuesLeft[i];
        }

        // With no delegates and empty labels, the box stays up until state 8 or an error hides it.
        autoEQMessage.setRightBtnDelegate(null);
        autoEQMessage.setLeftBtnDelegate(null);
        autoEQMessage.Show(
            JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."),
            "",
            ""
        );
    }

    /// <summary>
    /// Only clears the toggle; no state machine has started at this point.
    /// </summary>
    void noBtnAutoEQMessage() {
        Debug.Log("noBtnAutoEQMessage called");
        eq.autoEQOn = false;
    }

    /// <summary>
    /// Process called in every frame while the auto EQ process is running.
    /// </summary>
    void processAutoEQ() {
        // Widens the frequency test used when applying corrections: a band counts only if its
        // centre divided by 1.4 and multiplied by 1.4 both fall inside the crossover range.
        const float compensationFactor = 1.4f;

        // Avoid entering in the swtich-case while the state machine is waiting for the delay.
        // When the eq calculation is in progress, even the delay is discounted.
        if(_autoEQStateMachineTimeout > 0 && !_autoEQSamplingRunning) {
            _autoEQStateMachineTimeout -= Time.deltaTime;
            return;
        }

        Debug.Log("State #" + _autoEQStateMachine);
        // Sequence: 0 bypass accubass, wait 1 s; 1 switch to 30 bands, 2 s; 2 switch to linked and
        // send, 2 s; 3 set RTA time constant, 0.5 s; 4 sample for 2 s and compute; 5 send bands,
        // 2.5 s; 6 restore RTA, 0.5 s; 7 undo accubass bypass, 0.1 s; 8 finish.
        switch(_autoEQStateMachine) {
            case 0:
                // Necessary time to let the accubass bypass change mute->filter and filter->[bypass or !bypass]
                // Mute time 0.7s + Band1 with value 0 for nearly 0.5s -> Total ~1.2s
                if(!channel.accubassBypassOn) AccuBassModifier.sendAccubassBypassToDSPs(channel.chNumber, true);
                // Only states 0 to 3 and 5 to 7 set a wait; state 4 runs every frame because
                // _autoEQSamplingRunning bypasses the wait check.
                _autoEQStateMachineTimeout = 1f;
                _autoEQStateMachine++;
                break;
            case 1:
                // Change EQ to 30 bands
                sendEQTypeToDSP((byte)EQObject.EQType._30Bands, channel.chNumber);
                EQObject.eqType = (int)EQObject.EQType._30Bands;
                UpdateBands();
                _autoEQStateMachineTimeout = 2f;
                _autoEQStateMachine++;
                break;
            case 2:
                // Change EQ to Linked mode
                channel.EQLinkState = StaticVars.cEQLinkStateLinked;
                sendEQAllBandsToDSP();
                _autoEQStateMachineTimeout = 2f;
                _autoEQStateMachine++;
                break;
            case 3:
                // Change RTA TC
                RTABaseController.sendRTA_RMS_TC_ToDSPs(10, true);
                _autoEQStateMachineTimeout = 0.5f;
                _autoEQStateMachine++;
                break;
            case 4:
                // Adds one RTA reading per frame for each of the first 30 RTA entries, so the
                // number of samples depends on the frame rate.
                _autoEQSamplingRunning = true;
                _autoEQSamplingTime += Time.deltaTime;
                _numRTASamples++;
                for(int i = 0; i < 30; i++) {
                    // RTA has 60 bands (2 bands per 1/6 octave)
                    _outputRTAAverage[i] += outputRTA.rta.rtaData[i];
                }

                // After 2 s the sums become averages, and the mean level is taken only over bands
                // whose centre lies inside the crossover range.
                if(_autoEQSamplingTime > 2f) { //2s
                    bool errorFound = false;

                    // Calculate average from outputRTA
                    double averageOutputRTA = 0;
                    int bandsInXoverRangeCount = 0;
                    for(int i = 0; i < 30; i++) {
                        _outputRTAAverage[i] /= _numRTASamples;
                        int rtaIdx = 2 * i;
                        // Uses the band centre ISOBands[2*i] without the compensation factor; with
                        // a 100 to 5000 Hz crossover, bands from 100 Hz to 5000 Hz count.
                        if(ISOBands[rtaIdx] >= channel.xoverLowFreq && ISOBands[rtaIdx] <= channel.xoverHighFreq) {
                            averageOutputRTA += _outputRTAAverage[i];
                            bandsInXoverRangeCount++;
                        }
                    }
                    // If no frequencies were included in the range (i.e. when using a RTA controller and not
                    // having a identical set of frequencies) avoid dividing by 0 a raise an error.
                    if(bandsInXoverRangeCount != 0) {
                        averageOutputRTA /= bandsInXoverRangeCount;
                    } else {
                        autoEQMessage.Hide();
                        errorAutoEQMessage.Show(
                            JsonController.GetText(TextID.no_eq_bands_included, "No EQ bands are included within the XOver freqs.\nPlease change the XOver freqs and try again."),
                            "",
                            JsonController.GetText(TextID.ok, "OK")
                        );
                        errorFound = true;
                        // The error exit below puts back what states 0 and 3 changed.
                    }

                    // No need to process other eq bands if stop condition has been found.
                    if(!errorFound) {
                        // Calculate each EQ band
                        for(int i = 0; i < StaticVars.cMaxNumEQBands; i++) {
                            // Calculate rta distribution per EQ band:
                            float bandCorrectionDb = 0;
                            //Avoid NaN for apply the narrow filter
                            if(averageOutputRTA != 0) {
                                if(_outputRTAAverage[i] != 0) {
                                    // Correction brings each band to the mean: mean 0.5 and band
                                    // 0.25 give 20*log10(2) = +6.02 dB; mean 0.25 and band 0.5
                                    // give -6.02 dB. A band reading 0 gets no correction.
                                    bandCorrectionDb = 20 * (float)Math.Log10(averageOutputRTA / _outputRTAAverage[i]);
                                } else
                                    bandCorrectionDb = 0;
                            } else {
                                autoEQMessage.Hide();
                                errorAutoEQMessage.Show(
                                    JsonController.GetText(TextID.no_eq_bands_included, "There was an error while calculating the Auto EQ values.\n\nPlease check there is audio signal at the input and that pink noise is playing.\n\nAuto EQ process aborted!"),
                                    "",
                                    JsonController.GetText(TextID.ok, "OK")
                                );

                                errorFound = true;
                            }

                            // No need to process other eq bands if stop condition has been found.
                            if(!errorFound) {
                                // Calculate EQ atenuation
                                int rtaIdx = 2 * i;
                                // With crossover 100 to 5000 Hz, 160 Hz passes (114 and 224), but
                                // 100 Hz fails since 100/1.4 is about 71, so edge bands keep their
                                // gain.
                                if(ISOBands[rtaIdx] / compensationFactor >= channel.xoverLowFreq && compensationFactor * ISOBands[rtaIdx] <= channel.xoverHighFreq) {
                                    channel.EQValuesLeft[i] += bandCorrectionDb;
                                    channel.EQValuesRight[i] += bandCorrectionDb;
                                } else Debug.Log("Out of freq. >> " + ISOBands[rtaIdx]);

                                // Avoid over/under range values
                                if(channel.EQValuesLeft[i] > StaticVars.cMaxEQGain) {
                                    // Only the left value is tested, which is enough because both
                                    // sides receive the same corrections here and were linked in
                                    // state 2.
                                    channel.EQValuesLeft[i] = StaticVars.cMaxEQGain;
                                    channel.EQValuesRight[i] = StaticVars.cMaxEQGain;
                                } else if(channel.EQValuesLeft[i] < StaticVars.cMinEQGain) {
                                    channel.EQValuesLeft[i] = StaticVars.cMinEQGain;
                                    channel.EQValuesRight[i] = StaticVars.cMinEQGain;
                                }

                                MemoriesModifier.avoid_memParamChanged_SetTrue(0.75f, false);
                                // Refreshes the sliders so the next UpdateValues tick writes these
                                // corrected gains back rather than the old slider positions.
                                UpdateEQSliders();
                            }
                        }
                    }


                    // On success, the machine moves on to send the bands, restore the RTA time
                    // constant, and remove the accubass bypass. On error, it goes straight to the
                    // restoring states 6 and 7, and state 8 ends the run without asking.
                    _autoEQSamplingRunning = false;
                    if(!errorFound) {
                        _autoEQSamplingTime = 0f;
                        _autoEQStateMachineTimeout = 1f;
                        _autoEQStateMachine++;
                    } else {
                        eq.autoEQOn = false;
                        // _runAutoEQ stays true so states 6 to 8 still run; _autoEQAborted makes
                        // state 8 skip the accept question.
                        _autoEQAborted = _runAutoEQ = true;
                        _autoEQStateMachineTimeout = 1f;
                        _autoEQStateMachine = 6;
                    }
                }
                break;
            case 5:
                // All corrected bands go out in one packet, followed by the longest wait in the
                // sequence.
                sendEQAllBandsToDSP();
                _autoEQStateMachineTimeout = 2.5f;
                _autoEQStateMachine++;
                break;
            case 6:
                // Restore RTA TC
                RTABaseController.sendRTAResponseTimeToHardware(true);
                _autoEQStateMachineTimeout = 0.5f;
                _autoEQStateMachine++;
                break;
            case 7:
                // Remove accubass bypass
                if(!channel.accubassBypassOn) AccuBassModifier.sendAccubassBypassToDSPs(channel.chNumber, false);
                _autoEQStateMachineTimeout = 0.1f;
                _autoEQStateMachine++;
                break;
            case 8:
                eq.autoEQOn = false;
                autoEQMessage.Hide();
                _runAutoEQ = false;
                // Stops further processAutoEQ calls before the accept question, so a second run
                // needs a new confirmation.
                if(_autoEQAborted) break;
                acceptAutoEQMessage.Show(
                    JsonController.GetText(TextID.accept_eq_settings, "Do you accept the new EQ settings?"),
                    JsonController.GetText(TextID.no, "No"),
                    JsonController.GetText(TextID.yes, "Yes")
                );
                break;
        }
    }


    /// <summary>
    /// Public so slider UI events can report which band was touched, making it the target for arrow
    /// keys and the enlarged handle.
    /// </summary>
    public void sliderEQOnClick(int bandIdx) {
        eq.lastSliderUsedIdx = bandIdx;
    }

    public void sliderEQOnSelect(int bandIdx) {
        eq.lastSliderUsedIdx = bandIdx;
        _isEQSelected = true;
    }

    /// <summary>
    /// Keeps the selection when the deselect came from Left/Right arrow navigation between sliders,
    /// so the dB label stays visible.
    /// </summary>
    public void sliderEQOnDeselect() {
        bool leftArrowDown = Input.GetKeyDown(KeyCode.LeftArrow);
        bool rightArrowDown = Input.GetKeyDown(KeyCode.RightArrow);
        if(!leftArrowDown && !rightArrowDown) {
            _isEQSelected = false;
            dB_Text.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pressing re-enables draw-mode sending; Update reads the pointer state each frame.
    /// </summary>
    public void PointerDownOnDrawEQArea() {
        _pointerDownOnDrawEQArea = true;
        _sendingDrawEQToHW = true;
    }

    public void PointerUpOnDrawEQArea() {
        _pointerDownOnDrawEQArea = false;
    }


    /// <summary>
    /// Adds one entry per child, taking the first Slider found in it, so child order sets band
    /// order.
    /// </summary>
    void GetSliders() {
        foreach(Transform sliderContainer in SlidersContainer) {
            sliders.Add(sliderContainer.GetComponentInChildren<Slider>());
        }
    }

    /// <summary>
    /// Fixes each handle's scale and attaches the band listeners, counting only children that
    /// contain a slider.
    /// </summary>
    void ResizeSlidersHandlers() {
        var handlerCount = 0;

        foreach(Transform sliderContainer in SlidersContainer) {
            Slider s = sliderContainer.GetComponentInChildren<Slider>();
            if(s != null) {
                if(originalHandleScale == Vector3.zero) {
                    // Resize the slider handle's height according to its width, because
                    // Slider height is the only rect transform variable that resizes
                    // automatically always.
                    float handlerWidth = s.handleRect.rect.width;
                    float handlerHeight = s.handleRect.rect.height;
                    float widthRatio = handlerWidth / handlerHeight;
                    Vector3 handleScale = s.handleRect.localScale;
                    // Makes the handle as tall as it is wide: a 20 x 40 handle at scale (1,1,1)
                    // gets y scale 0.5.
                    handleScale.y = handleScale.x * widthRatio;
                    originalHandleScale = handleScale;
                }
                s.handleRect.localScale = originalHandleScale;

                //Add a listener to get the changed band
                int idx = handlerCount;
                s.onValueChanged.AddListener(delegate(float f) {
                    SliderChanged(idx);
                });

                handlerCount++;
            }
        }
    }

    /// <summary>
    /// In draw mode single-band packets are suppressed, and UpdateValues sends all bands on its
    /// timer instead.
    /// </summary>
    void SliderChanged(int idx) {
        eq.lastSliderUsedIdx = idx;
        if(!eq.drawEQEnabled) {
            // Control EQ only if drawEQEnabled == false
            sendEQBandToDSP(idx);
        }
    }

    /// <summary>
    /// Pushes stored gains into the sliders: odd and linked read the left list, even reads the
    /// right list, for as many bands as there are sliders.
    /// </summary>
    void UpdateEQSliders() {
        // Awake the values according to the eq parameter in Mark3
        for(int i = 0; i < sliders.Count; i++) {
            if(channel.EQLinkState == StaticVars.cEQLinkStateOdd || channel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                sliders[i].value = channel.EQValuesLeft[i];
            } else {
                sliders[i].value = channel.EQValuesRight[i];
            }
        }
    }

    /// <summary>
    /// Runs on each tick; the sliders are treated as the source of truth and copied into the gain
    /// lists for the selected side, or both sides when linked.
    /// </summary>
    void UpdateValues() {
        // Update the equalizer values
        for(int i = 0; i < sliders.Count; i++) {

            if(channel.EQLinkState == StaticVars.cEQLinkStateOdd) {
                channel.EQValuesLeft[i] = sliders[i].value;
            } else if(channel.EQLinkState == StaticVars.cEQLinkStateEven) {
                channel.EQValuesRight[i] = sliders[i].value;
            } else if(channel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                float v = sliders[i].value;
                channel.EQValuesLeft[i] = v;
                channel.EQValuesRight[i] = v;
            }

            // Set slider handler size and text
            if(i == eq.lastSliderUsedIdx) {
                // The last used band's handle is drawn 1.3 times larger to mark it.
                sliders[i].handleRect.localScale = originalHandleScale * 1.3f;
                if(dB_Text != null && _isEQSelected) {
                    dB_Text.gameObject.SetActive(true);
                    float xPos = sliders[i].transform.position.x;
                    //4f just move the text near the handlers
                    float yPos = sliders[i].handleRect.position.y + sliders[i].handleRect.rect.width + 4;
                    dB_Text.transform.position = new Vector3(xPos, yPos);
                    dB_Text.text = sliders[i].value.ToString("0.0");
                } else {
                    if(dB_Text != null) dB_Text.gameObject.SetActive(false);
                }
            } else {
                sliders[i].handleRect.localScale = originalHandleScale;
            }
        }

        // While drawing, all bands are sent once _drawEQParametersTimeout passes 0.5 s; after the
        // pointer is released, one more send runs and sending stops until the next press.
        if(eq.drawEQEnabled) {
            // The timeout keeps growing while sending is off, so the first tick after a new press
            // can send at once.
            if(_sendingDrawEQToHW && _drawEQParametersTimeout > 0.50f) {
                Debug.Log("Sending Draw EQ data...");
                sendEQAllBandsToDSP();
                _drawEQParametersTimeout = 0f;
                if(!_pointerDownOnDrawEQArea) _sendingDrawEQToHW = false;
            } else {
                _drawEQParametersTimeout += slidersUpdateTime;
            }
        }

        if(drawEQBtn != null) {
            // Bypass hides the draw button and forces draw mode off.
            if(channel.EQBypass) {
                drawEQBtn.gameObject.SetActive(false);
                eq.drawEQEnabled = false;
            } else {
                drawEQBtn.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Opens the popup and passes this panel and its RTA to it.
    /// </summary>
    public void Maximize() {
        popupPanel.gameObject.SetActive(true);
        popupPanel.ShowEQ(this, outputRTA);
    }

    /// <summary>
    /// Shows or hides each slider by band count; hidden sliders drop out of the curve and out of
    /// draw-mode hit testing.
    /// </summary>
    void UpdateBands() {
        if(eq != null) {
            for(int i = 0; i < sliders.Count; i++) {
                sliders[i].gameObject.SetActive(IsBandEnabled(i, EQObject.eqType));
            }
        }
    }

    /// <summary>
    /// The eqType argument is not used; the current EQObject.eqType decides. Type 1 keeps bands
    /// 1,4,...,28, and type 2 keeps bands 1 to 7 plus 10,13,...,28.
    /// </summary>
    bool IsBandEnabled(int bandId, int eqType) {
        // Any type other than 10 or 14 bands, including 30, enables every band.
        switch(EQObject.eqType) {
            case (int)EQObject.EQType._10Bands: // 10 band EQ 
                switch(bandId) {
                    case 1:
                    case 4:
                    case 7:
                    case 10:
                    case 13:
                    case 16:
                    case 19:
                    case 22:
                    case 25:
                    case 28:
                    return true;
                }
                return false;
            case (int)EQObject.EQType._14Bands: // 14 band EQ

                // Bands 1 to 7 are kept at full resolution, then every third band from 10 to 28:
                // 14 bands in total.
                if((bandId >= 1 && bandId <= 7) || bandId == 10 || bandId == 13 || bandId == 16 || bandId == 19 || bandId == 22 || bandId == 25 || bandId == 28) return true;
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Builds the curve from the handle positions of visible sliders and also locks the sliders
    /// while bypass is on.
    /// </summary>
    void UpdateCurve() {
        // Create the Catmull-Rom Spline curve
        // Add points to curve
        List<Vector3> pointList = new List<Vector3>();

        for(int i = 0; i < sliders.Count; i++) {
            sliders[i].interactable = !channel.EQBypass;
            if(sliders[i].gameObject.activeSelf) {
                // Converts each handle's world position into the line container's local space,
                // where the line renderer draws.
                Vector3 newP = LinesContainer.transform.InverseTransformPoint(sliders[i].handleRect.position);
                pointList.Add(newP);
            }
        }

        // Interpolates the handle points with curveSegments points per span, then keeps only x and
        // y for the 2D line renderer.
        List<Vector3> curvedPoints = Interpolate.NewCatmullRom(pointList.ToArray(), curveSegments, false).ToList();

        Vector2[] curveVectors = new Vector2[curvedPoints.Count];

        for(int i = 0; i < curvedPoints.Count; i++) {
            curveVectors[i] = new Vector2(curvedPoints[i].x, curvedPoints[i].y);
        }


        lineRend.enabled = false;
        lineRend.Points = curveVectors;
        // Colour depends on bypass: UI_GRAY when bypassed, Unity's grey otherwise.
        lineRend.color = channel.EQBypass ? StaticVars.UI_GRAY : Color.gray;
        lineRend.enabled = true;
    }

    /// <summary>
    /// Sends the side selected by link state: left for odd and linked, right for even.
    /// </summary>
    public void sendEQAllBandsToDSP() {
        if(channel.EQLinkState == StaticVars.cEQLinkStateOdd || channel.EQLinkState == StaticVars.cEQLinkStateLinked) {
            sendEQAllBandsToDSP(channel.chNumber, channel.EQValuesLeft, channel.EQLinkState);
        } else if(channel.EQLinkState == StaticVars.cEQLinkStateEven) {
            sendEQAllBandsToDSP(channel.chNumber, channel.EQValuesRight, channel.EQLinkState);
        }
    }

    /// <summary>
    /// Skipped with a log line while BaseChannelModifier.updateInProgress is set, so the gains are
    /// not sent in that case.
    /// </summary>
    public static void sendEQAllBandsToDSP(byte chNumber, List<float> EQValues, byte EQLinkState) {
        if(!BaseChannelModifier.updateInProgress) {
            Debug.Log("sendEQAllBandsToDSP() called!");
            Persister.instance.memParamChanged = true;
            byte[] eqBytes = new byte[StaticVars.cMaxNumEQBands];
            // Maps gain linearly to a byte and truncates: -12 dB gives 0, 0 dB gives 127, +6 dB
            // gives 191, +12 dB gives 255.
            for(byte i = 0; i < StaticVars.cMaxNumEQBands; i++) {
                // Map -12..+12 dB to 0..255
                eqBytes[i] = ((byte)((((double)EQValues[i] + 12d) / 24d) * 255d));
            }
            // Packet layout: command, channel, link state, then exactly 30 gain bytes, so EQValues
            // must hold at least 30 entries.
            CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_EQ_GAIN_ALL_BANDS, chNumber, EQLinkState, eqBytes[0], eqBytes[1], eqBytes[2],
                eqBytes[3], eqBytes[4], eqBytes[5], eqBytes[6], eqBytes[7], eqBytes[8], eqBytes[9],
                eqBytes[10], eqBytes[11], eqBytes[12], eqBytes[13], eqBytes[14], eqBytes[15], eqBytes[16], eqBytes[17],
                eqBytes[18], eqBytes[19], eqBytes[20], eqBytes[21], eqBytes[22], eqBytes[23], eqBytes[24], eqBytes[25],
                eqBytes[26], eqBytes[27], eqBytes[28], eqBytes[29] });
        } else Debug.Log("ERROR!!! sendEQAllBandsToDSP() missed!");
    }

    /// <summary>
    /// Sends one band from the side selected by link state.
    /// </summary>
    public void sendEQBandToDSP(int eqBand) {
        if(!BaseChannelModifier.updateInProgress) {
            Debug.Log("sendEQBandToDSP() called!");
            Persister.instance.memParamChanged = true;
            byte linkState = channel.EQLinkState;
            float gain = 0.0f;
            if(channel.EQLinkState == StaticVars.cEQLinkStateOdd || channel.EQLinkState == StaticVars.cEQLinkStateLinked) {
                gain = channel.EQValuesLeft[eqBand];
            } else if(channel.EQLinkState == StaticVars.cEQLinkStateEven) {
                gain = channel.EQValuesRight[eqBand];
            }
            // Uses the same -12..+12 dB to 0..255 mapping as the all-bands packet.
            byte eqValue = ((byte)((((double)gain + 12d) / 24d) * 255d));

            // Here the link state comes last, after band and value, unlike the all-bands packet,
            // which puts it before the gains.
            CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_EQ_GAIN_ONE_BAND, channel.chNumber, (byte)eqBand, eqValue, linkState });
        } else Debug.Log("ERROR!!! sendEQBandToDSP() missed!");
    }

    void sendSetEQFlatToDSP() {
        sendSetEQFlatToDSP(channel.chNumber, channel.EQLinkState);
    }

    /// <summary>
    /// The extra true argument is passed to CommManager only for this command.
    /// </summary>
    public static void sendSetEQFlatToDSP(byte chNumber, byte linkState) {
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_EQ_FLAT, chNumber, linkState }, true);
    }

    void sendEQBypassToDSP() {
        sendEQBypassToDSP(channel.chNumber, channel.EQBypass);
    }

    public static void sendEQBypassToDSP(byte chNumber, bool EQBypass) {
        // Convert.ToByte maps the bypass flag to 1 for on and 0 for off.
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_EQ_BYPASS, chNumber, Convert.ToByte(EQBypass) });
    }

    /// <summary>
    /// Takes the type before the channel number but sends the channel number first in the packet.
    /// </summary>
    public static void sendEQTypeToDSP(byte eqType, byte chNumber) {
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_EQ_TYPE, chNumber, eqType });
    }
}
