/*
 * Holds the app's shared session state in one Unity component that survives scene loads, and moves
 * the four-preset site file between XML, the presets in MemoriesModifier and the connected
 * hardware. readXMLFile resets the chosen device model to defaults and fills every preset from the
 * file. It then recalls the current preset and, when hardware is alive, sets sendingLoadedFileToHW
 * so that Update calls sendNextSiteFileParameterToHW once per frame. That method is a numbered
 * step machine: steps 0 to 32 repeat for each channel index of each memory, and steps 33 to 36
 * finish and reset the shared counters. Each step sends one parameter, then waits until
 * CommManager.wasLastCmdReceivedSuccessfully is true or a two-second timeout runs out.
 * writeXMLFile and the RTA reader and writer locate elements by position, so each reader must
 * change together with its writer.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Amazon;
using Amazon.CognitoIdentity;
using UnityEngine;
using UnityEngine.UI;

public class Persister : MonoBehaviour {
    [HideInInspector] public string firmwareVersionFromFile = "";
    [HideInInspector] public Device currentDevice;

    [HideInInspector] public string hardwarePIN;
    [HideInInspector] public bool userEnteredCorrectPIN;

    [HideInInspector] public string hardwareFirmwareVersion;
    /// <summary>
    /// Compared with the product attribute of a site file in readXMLFile while hardwareIsAlive; a
    /// mismatch stops the load before anything is changed.
    /// </summary>
    [HideInInspector] public string hardwareProduct = "DM-810";
    /// <summary>
    /// Input and output counts that bound the per-channel loop of sendNextSiteFileParameterToHW:
    /// input steps skip once the input index reaches currentProductMaxNumInputs, and a memory
    /// counts as sent once both indices reach their maximums. readXMLFile and writeXMLFile use
    /// fixed counts of 5 and 6 instead.
    /// </summary>
    [HideInInspector] public byte currentProductMaxNumInputs = 5;
    [HideInInspector] public byte currentProductMaxNumOutputs = 6;

    /// <summary>
    /// Index into JSONReader.instance.devices; readXMLFile sets it from the file's product, and the
    /// link handling in both the send loop and the XML code compares it with StaticVars.cDM608.
    /// </summary>
    [HideInInspector] public byte currentDeviceIndex;

    /// <summary>
    /// Four preset names, created in Start and reset by setDeviceDefaultValues; readXMLFile and
    /// writeXMLFile index entries 0 to 3, so the array must exist before either runs.
    /// </summary>
    [HideInInspector] public string[] memoriesNames;
    /// <summary>
    /// Both change flags are cleared by step 36 once a loaded file has been fully sent to hardware.
    /// </summary>
    [HideInInspector] public bool memParamChanged;
    [HideInInspector] public bool globalParamChanged;

    [HideInInspector] public bool masterPINWasEntered;

    [HideInInspector] public byte presetFromHW;

    /// <summary>
    /// Six entries, allocated in Start.
    /// </summary>
    [HideInInspector] public bool[] accubassLEDStatus;

    [HideInInspector] public bool milcClipStatus;

    [HideInInspector] public bool streamAutoconnect;

    [HideInInspector] public string siteFileProduct = "";
    [HideInInspector] public string currentFileName = "";
    [HideInInspector] public string currentRTAFileName = "";
    [HideInInspector] public int inputRTAScale = 2;
    [HideInInspector] public int outputRTAScale = 2;

    [HideInInspector] public int currentRecalledMemory = -1;

    [HideInInspector] public System.Action updateMenu;

    [HideInInspector] public bool txInProgress;

    /// <summary>
    /// When true, readXMLFile rejects files for another product and, after loading, starts the
    /// hardware send instead of only refreshing the view.
    /// </summary>
    [HideInInspector] public bool hardwareIsAlive;

    [HideInInspector] public bool mustSetDefaultValues;

    /// <summary>
    /// Set by InitInputRTAValues and null until it runs; outputRTA is set the same way by
    /// InitOutputRTAValues.
    /// </summary>
    [HideInInspector] public RTAObject inputRTA;

    [HideInInspector] public RTAObject outputRTA;

    /// <summary>
    /// Set by InitEQValues. The EQ type used by the file code is the static EQObject.eqType, not a
    /// member of this object.
    /// </summary>
    [HideInInspector] public EQObject eq;

    /// <summary>
    /// RTA memories: readRTAXMLFile and writeRTAXMLFile use rows 0 to 5 and all 30 columns.
    /// </summary>
    [HideInInspector]
    public double[,]
        RecallMemory = new double[8, 30]; //RTA Memories

    /// <summary>
    /// Language code read from the PlayerPrefs key "actual_lang" in Awake, or "EN" when that key is
    /// absent.
    /// </summary>
    private static string currentLang;

    /// <summary>
    /// Backing field of instance; the first Persister to run Awake claims it.
    /// </summary>
    private static Persister _instance;

    /// <summary>
    /// While true, Update calls sendNextSiteFileParameterToHW every frame; readXMLFile sets it and
    /// step 36 clears it.
    /// </summary>
    [HideInInspector] public bool sendingLoadedFileToHW;

    [HideInInspector] public bool memStoredChange;

    [HideInInspector] public bool memRTAStoredChange;

    [HideInInspector] public int outputRTAResponseTime;

    [HideInInspector] public bool isADSMaestroHWOnline;

    [HideInInspector] public bool isADSMaestroOfflineEditingOn;

    [HideInInspector] public bool mustUpdateToolsMenu;

    [HideInInspector] public bool ADSInputGainIsNotDefault;

    public string IdentityPoolId = "";

    public string CognitoIdentityRegion = "";

    public string S3Region = "";

    public string FirmwareBucketName;

    public string AppBucketName;

    public bool DisableAWSFeatures = false;

    /// <summary>
    /// The master PIN, a setting: it passes every PIN form and grants master rights. Empty = none.
    /// </summary>
    public string MasterPIN = "";

    [HideInInspector] public string HWSerialNumber = "";

    [HideInInspector] public string latestFirmware;

    [HideInInspector] public string latestApplication;

    [HideInInspector]
    [SerializeField] public string firmwareDestinationFolder;

    [HideInInspector]
    [SerializeField] public string appDestinationFolder;

    /// <summary>
    /// Returns null until the first Persister's Awake has run.
    /// </summary>
    public static Persister instance {
        get { return _instance; }
    }

    /// <summary>
    /// Keeps the first Persister alive across scene loads. A later one destroys only this
    /// component, not its GameObject, and the language lookup below still runs in both cases.
    /// </summary>
    private void Awake() {
        if (_instance == null) {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else {
            Destroy(this);
        }

        if (PlayerPrefs.HasKey("actual_lang")) {
            currentLang = PlayerPrefs.GetString("actual_lang");
        }
        else {
            currentLang = "EN";
        }
    }

    /// <summary>
    /// Position of the step machine in the file: the current memory (0 to 3) and the current input
    /// and output channel. The channel indices advance together in step 31, and all three return to
    /// 0 in step 36.
    /// </summary>
    byte _memoryFileIdx;
    byte _inputChFileIdx;
    byte _outputChFileIdx;

    /// <summary>
    /// Allocates the LED flags and the four preset names. Each name is the text
    /// JsonController.GetText returns for TextID.memory_lowercase, followed by a space and the
    /// 1-based number, so index 1 ends in " 2".
    /// </summary>
    void Start() {
        accubassLEDStatus = new bool[6];
        memoriesNames = new string[4];
        for (int i = 0; i < memoriesNames.Length; i++) {
            memoriesNames[i] = JsonController.GetText(
                TextID.memory_lowercase,
                "Memory") + " " + (i + 1);
        }
    }

    /// <summary>
    /// Seconds left to wait for the hardware to accept the last step. Above 0 the machine waits. At
    /// 0 it resends the current step, or runs a step that was just skipped to. Step 36 sets -1 to
    /// mark the finished state.
    /// </summary>
    [HideInInspector] public float timeoutSendingParamsToHW;
    /// <summary>
    /// Number of the step last dispatched. -1 means none yet, so the next accepted tick moves to
    /// step 0; step 32 sets it back to -1 to start the next channel or memory pass.
    /// </summary>
    int _loadedParamIdx = -1;

    void Update() {
        // Each frame advances the send by at most one step, so loading a file onto the hardware
        // spans many frames.
        if (sendingLoadedFileToHW) {
            sendNextSiteFileParameterToHW();
        }
    }

    /// <summary>
    /// Advances the site-file send by at most one step per call. A step normally sends one command
    /// and arms a 2-second timeout. The next step starts only once
    /// CommManager.wasLastCmdReceivedSuccessfully reports true; if the timeout runs out first, the
    /// same step is sent again. A step with nothing to send increments _loadedParamIdx itself and
    /// zeroes the timeout, so the next call runs the following step through the resend branch
    /// without waiting.
    /// </summary>
    void sendNextSiteFileParameterToHW() {
        // Waiting for acceptance: the timeout counts down by the frame time and is clamped at 0,
        // so the next call resends the step.
        if (timeoutSendingParamsToHW > 0 && !CommManager.wasLastCmdReceivedSuccessfully) {
            timeoutSendingParamsToHW -= Time.deltaTime;
            if (timeoutSendingParamsToHW < 0) {
                timeoutSendingParamsToHW = 0;
            }
        }
        else {
            // The timeout ran out with a step in flight, or a step skipped ahead, so
            // _loadedParamIdx runs again without incrementing. With -1 and a zero timeout, as at
            // the very start, the test fails and the index is incremented to 0 instead.
            if (timeoutSendingParamsToHW <= 0 && _loadedParamIdx != -1) {
                Debug.Log("sendNextFileParameterToHW(): Resending cmd...");
            }
            else {
                // The previous step was accepted while its timeout was still positive, so the
                // machine moves on.
                _loadedParamIdx++;
            }

            // Every dispatched step, including a resend, gets a fresh two-second window.
            timeoutSendingParamsToHW = 2.0f;

            // Steps 0 to 32 form one pass for a single channel index in one memory. Step 32
            // restarts at 0 until all channels of all four memories are sent, and steps 33 to 36
            // then finish. With 5 inputs and 6 outputs each memory takes six passes: input steps 3
            // to 8 skip on the sixth pass, while output steps run on all six.
            switch (_loadedParamIdx) {
                case 0: {
                    // Convert.ToUInt32(false) is 0, so every pass begins by sending
                    // CMD_APP_SET_ONLINE with a 0 flag.
                    uint checkControl = System.Convert.ToUInt32(false);

                    byte[] cmd = new byte[2] {
                        StaticVars.CMD_APP_SET_ONLINE,
                        (byte)checkControl
                    };

                    CommManager.sendDataToHardware(cmd);
                }
                    break;
                case 1: //Mute AUDIO
                    // Audio is muted only on the very first pass, when all three indices are 0,
                    // and it stays muted until step 35.
                    if (_inputChFileIdx == 0 && _outputChFileIdx == 0 && _memoryFileIdx == 0) {
                        sendMuteUnmuteAudioToDSP(true, true);
                    }
                    else {
                        // On later passes the mute is skipped; with the timeout at 0, the next
                        // call runs step 2 through the resend branch without waiting.
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 2: //Memory on DSP
                    // The preset is selected once per memory, on its first pass where both channel
                    // indices are 0; the check that _memoryFileIdx is below 4 bounds the preset
                    // number.
                    if (_inputChFileIdx == 0 && _outputChFileIdx == 0) {
                        if (_memoryFileIdx < 4) {
                            MemoriesModifier.sendPresetNumberToHW(_memoryFileIdx, false);
                        }
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                //Main Loop INPUTs
                case 3: //Input Level
                    // Input steps act only while the input index is a real channel; on the extra
                    // pass after the inputs run out they fall through, one frame each, to the
                    // output steps.
                    if (_inputChFileIdx < currentProductMaxNumInputs) {
                        float inputLevel =
                            MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx].inputGain;

                        InputGainModifier.sendInputGainToDSP(_inputChFileIdx, inputLevel);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 4: //Input Mute
                    if (_inputChFileIdx < currentProductMaxNumInputs) {
                        bool inputMute =
                            MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx].muteOn;

                        InputGainModifier.sendInputMuteToDSP(_inputChFileIdx, inputMute);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 5: //Input Delay Left
                    if (_inputChFileIdx < currentProductMaxNumInputs) {
                        float inputDelay = 0.0f;

                        byte deviceIndex = Persister.instance.currentDeviceIndex;
                        // A mono input, according to the device definition, sends its mono delay
                        // in the left slot; a stereo input sends its left delay.
                        if (JSONReader.instance.devices[deviceIndex].inputChannels[_inputChFileIdx].isChMono) {
                            inputDelay =
                                MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx]
                                    .monoDelay;
                        }
                        else {
                            inputDelay =
                                MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx]
                                    .leftDelay;
                        }

                        InputDelayModifier.sendDelayLeftToDSP(_inputChFileIdx, inputDelay);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 6: //Input Delay Right
                    if (_inputChFileIdx < currentProductMaxNumInputs) {
                        // The right delay is sent for every input, mono or not.
                        float inputDelay =
                            MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx]
                                .rightDelay;

                        InputDelayModifier.sendDelayRightToDSP(_inputChFileIdx, inputDelay);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 7: //Input Phase
                    if (_inputChFileIdx < currentProductMaxNumInputs) {
                        bool inputPhaseDegLeft;

                        byte deviceIndex = Persister.instance.currentDeviceIndex;
                        // As with delay, a mono input's left phase flag comes from mono180degOn,
                        // while the right flag is always right180DegOn.
                        if (JSONReader.instance.devices[deviceIndex].inputChannels[_inputChFileIdx].isChMono) {
                            inputPhaseDegLeft =
                                MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx]
                                    .mono180degOn;
                        }
                        else {
                            inputPhaseDegLeft =
                                MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx]
                                    .left180DegOn;
                        }

                        bool inputPhaseDegRight =
                            MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx]
                                .right180DegOn;

                        InputDelayModifier.sendInput180degToDSP(_inputChFileIdx, inputPhaseDegLeft,
                            inputPhaseDegRight);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 8:
                    // Input names are sent only while loading memory 0, since readXMLFile copies
                    // the same names into every memory.
                    if (_memoryFileIdx == 0 && _inputChFileIdx < currentProductMaxNumInputs) {
                        string chName = MemoriesModifier.memories[_memoryFileIdx].inputChannelMemories[_inputChFileIdx]
                            .chName;
                        // The second argument is false for inputs here and true for outputs in
                        // step 28.
                        ViewSelectorPanel.sendChNameToMCU(chName, false, _inputChFileIdx);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                //MAIN Loop OUTPUTs
                case 9: //Summing Level
                    // Output steps 9 to 29 have no bounds check. With the default counts of 5 and
                    // 6, _outputChFileIdx stays below 6 here, because step 31 ends the memory as
                    // soon as both indices reach their maximums.
                    float outputLevelLeft =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].levelLeft;
                    float outputLevelRight =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].levelRight;

                    SummingModifier.sendOutputLevelToDSPs(_outputChFileIdx, outputLevelLeft, outputLevelRight);

                    break;
                case 10: //Summing Phase
                    bool _180degOn =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]._180degOn;

                    // One stored phase flag drives both sides of the output.
                    SummingModifier.sendOutput180degToDSP(_outputChFileIdx, _180degOn, _180degOn);

                    break;
                case 11: //Summing Mono
                    bool monoOn =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].monoOn;

                    SummingModifier.sendOutputMonoToDSPs(_outputChFileIdx, monoOn);

                    break;
                case 12: //Summing Matrix
                    string channelSumming =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                            .inputSummingChannels;

                    // The comma list that readXMLFile builds from the input_sum attributes is
                    // passed as it is.
                    SummingModifier.sendChannelSummingToDSPs(_outputChFileIdx, channelSumming);

                    break;
                case 13: //Summing ACR-3
                    bool currentACR3Level =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx].ACR3LevelOn;

                    SummingModifier.sendACR3LevelToHardware(_outputChFileIdx, currentACR3Level);

                    break;
                case 14: //Summing Mute
                    bool muteOnL = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                        .muteOnLeft;
                    bool muteOnR = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                        .muteOnRight;

                    SummingModifier.sendOutputMuteToDSP(_outputChFileIdx, muteOnL, muteOnR);

                    break;
                case 15: //AccuBass Thres
                    float accuThres = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                        .accubassThres;

                    AccuBassModifier.sendAccubassThresholdToDSPs(_outputChFileIdx, accuThres);

                    break;
                case 16: //AccuBass Level
                    float accuLevel = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                        .accubassLevel;

                    AccuBassModifier.sendAccubassLevelToDSPs(_outputChFileIdx, accuLevel);

                    break;
                case 17: //AccuBass Bypass
                    bool accuOn = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                        .accubassBypassOn;

                    AccuBassModifier.sendAccubassBypassToDSPs(_outputChFileIdx, accuOn);

                    break;
                case 18: //Crossover Delay Left
                    float xoverDelayLeft = 0;

                    byte _deviceIndex = Persister.instance.currentDeviceIndex;
                    // The same mono or stereo choice as in step 5, taken from the device's output
                    // channel definition.
                    if (JSONReader.instance.devices[_deviceIndex].outputChannels[_outputChFileIdx]
                        .isChMono) {
                        xoverDelayLeft =
                            MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                                .monoDelay;
                    }
                    else {
                        xoverDelayLeft =
                            MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                                .leftDelay;
                    }

                    CrossoverOutDelayModifier.sendOutputDelayLeftMonoToDSPs(_outputChFileIdx, xoverDelayLeft);

                    break;
                case 19: //Crossover Delay Right
                    float xoverDelayRight = MemoriesModifier.memories[_memoryFileIdx]
                        .outputChannelMemories[_outputChFileIdx]
                        .rightDelay;

                    CrossoverOutDelayModifier.sendOutputDelayRightToDSPs(_outputChFileIdx, xoverDelayRight);

                    break;
                case 20: //Crossover Freq Low
                    // Crossover frequencies are stored as float and cast to int here, which drops
                    // the fraction, so 80.7 is sent as 80.
                    int xoverLowFreq = (int)MemoriesModifier.memories[_memoryFileIdx]
                        .outputChannelMemories[_outputChFileIdx]
                        .xoverLowFreq;

                    CrossoverOutDelayModifier.sendXOverLowFreqToDSPs(_outputChFileIdx, xoverLowFreq);

                    break;
                case 21: //Crossover Freq High
                    int xoverHighFreq = (int)MemoriesModifier.memories[_memoryFileIdx]
                        .outputChannelMemories[_outputChFileIdx]
                        .xoverHighFreq;

                    CrossoverOutDelayModifier.sendXOverHighFreqToDSPs(_outputChFileIdx, xoverHighFreq);

                    break;
                case 22: //Crossover Slope 12dB
                    bool xoverLow12dB = MemoriesModifier.memories[_memoryFileIdx]
                        .outputChannelMemories[_outputChFileIdx]
                        .xoverLowSlope12dB;
                    bool xoverHigh12dB = MemoriesModifier.memories[_memoryFileIdx]
                        .outputChannelMemories[_outputChFileIdx]
                        .xoverHighSlope12dB;

                    CrossoverOutDelayModifier.sendXOverSlopeToDSPs(_outputChFileIdx, xoverLow12dB,
                        xoverHigh12dB);

                    break;
                case 23: //EQ Left
                    List<float> eqValuesLeft =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                            .EQValuesLeft;

                    // Left bands go with the odd link state here and right bands with the even one
                    // in step 24; step 25 then resends one side under the stored link state.
                    EQBaseController.sendEQAllBandsToDSP(_outputChFileIdx, eqValuesLeft, StaticVars.cEQLinkStateOdd);

                    break;
                case 24: //EQ Right
                    List<float> eqValuesRight =
                        MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                            .EQValuesRight;

                    EQBaseController.sendEQAllBandsToDSP(_outputChFileIdx, eqValuesRight, StaticVars.cEQLinkStateEven);

                    break;
                case 25: //EQ Link State
                    byte linkState = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                        .EQLinkState;

                    List<float> values;
                    // An odd or linked state sends the left bands, and any other state sends the
                    // right ones.
                    if (linkState == StaticVars.cEQLinkStateOdd || linkState == StaticVars.cEQLinkStateLinked) {
                        values = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                            .EQValuesLeft;
                    }
                    else {
                        values = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                            .EQValuesRight;
                    }

                    EQBaseController.sendEQAllBandsToDSP(_outputChFileIdx, values, linkState);

                    break;
                case 26: //EQ Type
                    // The EQ type applies to the whole device, so it is sent once, for the first
                    // output of memory 0, from EQObject.eqType as readXMLFile set it.
                    if (_outputChFileIdx == 0 && _memoryFileIdx == 0) {
                        EQBaseController.sendEQTypeToDSP((byte)EQObject.eqType, _outputChFileIdx);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 27: //EQ Bypass
                    bool eqBypass = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                        .EQBypass;

                    EQBaseController.sendEQBypassToDSP(_outputChFileIdx, eqBypass);

                    break;
                case 28:
                    // Output names, like input names, are sent only with memory 0.
                    if (_memoryFileIdx == 0) {
                        string chName = MemoriesModifier.memories[_memoryFileIdx].outputChannelMemories[_outputChFileIdx]
                            .chName;
                        ViewSelectorPanel.sendChNameToMCU(chName, true, _outputChFileIdx);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                case 29: //Channels Linking
                    // Each link covers a pair of outputs and is sent once for each output of its
                    // pair, so twice per memory. On cDM608, outputs 1 and 2 carry one link and
                    // outputs 3 and 4 another, while outputs 0 and 5 skip. On other models the
                    // pairs are 0–1, 2–3 and 4–5.
                    if (Persister.instance.currentDeviceIndex == StaticVars.cDM608) //DM-608
                    {
                        //0 = 1_2; 1 = 3_4; 2 = 5_6; 3 = 7_8; 4 = 9_10

                        if (_outputChFileIdx == 1 || _outputChFileIdx == 2) {
                            bool link = MemoriesModifier.memories[_memoryFileIdx].chLinking.link34_56;

                            SummingModifier.sendChLinkToHardware(StaticVars.cLink34_56Index, link);
                        }
                        else if (_outputChFileIdx == 3 || _outputChFileIdx == 4) {
                            bool link = MemoriesModifier.memories[_memoryFileIdx].chLinking.link7_8;

                            SummingModifier.sendChLinkToHardware(StaticVars.cLink7_8Index, link);
                        }
                        else {
                            _loadedParamIdx++;

                            timeoutSendingParamsToHW = 0;
                        }
                    }
                    else {
                        //0 = 1_2; 1 = 3_4; 2 = 5_6; 3 = 7_8; 4 = 9_10

                        if (_outputChFileIdx == 0 || _outputChFileIdx == 1) {
                            bool link = MemoriesModifier.memories[_memoryFileIdx].chLinking.link12_34;

                            SummingModifier.sendChLinkToHardware(StaticVars.cLink12_34Index, link);
                        }
                        else if (_outputChFileIdx == 2 || _outputChFileIdx == 3) {
                            bool link = MemoriesModifier.memories[_memoryFileIdx].chLinking.link56_78;

                            SummingModifier.sendChLinkToHardware(StaticVars.cLink56_78Index, link);
                        }
                        else if (_outputChFileIdx == 4 || _outputChFileIdx == 5) {
                            bool link = MemoriesModifier.memories[_memoryFileIdx].chLinking.link9_10;

                            SummingModifier.sendChLinkToHardware(StaticVars.cLink9_10Index, link);
                        }
                        else {
                            _loadedParamIdx++;

                            timeoutSendingParamsToHW = 0;
                        }
                    }

                    break;
                case 30: //Memory Names
                    // Each memory's name is sent once, on its first pass.
                    if (_inputChFileIdx == 0 && _outputChFileIdx == 0) {
                        MemoriesModifier.sendPresetNameToMCU(memoriesNames[_memoryFileIdx], _memoryFileIdx);
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                //LOOP Loop END
                case 31: //+1
                    // End of a pass: both channel indices advance together.
                    _inputChFileIdx++;
                    _outputChFileIdx++;

                    // Progress is 25 for each finished memory plus the share of outputs done in
                    // the current one, cast to int. For example, memory 1 with the output index
                    // now 3 gives 25 × 1 + 25 × 3 / 6.0 = 37.5, shown as 37; memory 3 with all 6
                    // outputs done gives 100.
                    double progressStep = 25.0;
                    CommManager.siteFileLoadedProgress =
                        (int)(progressStep * _memoryFileIdx + progressStep * (_outputChFileIdx / 6.0));

                    // Once all channels of this memory are sent, the hardware is asked to store
                    // the current parameters into preset _memoryFileIdx, and the step waits for
                    // acceptance. Otherwise the next call goes straight to step 32.
                    if (_inputChFileIdx >= currentProductMaxNumInputs &&
                        _outputChFileIdx >= currentProductMaxNumOutputs) {
                        MemoriesModifier.sendStoreCurrentParamsIntoMemoryToHW(_memoryFileIdx);
                        //Save in Preset
                    }
                    else {
                        _loadedParamIdx++;

                        timeoutSendingParamsToHW = 0;
                    }

                    break;
                //LOOP Loop END
                case 32: //Select Next Memory

                    // After a store, the machine moves to the next memory with both channel
                    // indices back at 0. After the fourth memory it sends the store-all command
                    // and, once that is accepted, goes on to step 33; otherwise -1 restarts the
                    // pass at step 0.
                    if (_inputChFileIdx >= currentProductMaxNumInputs &&
                        _outputChFileIdx >= currentProductMaxNumOutputs) {
                        _memoryFileIdx++;
                        _inputChFileIdx = _outputChFileIdx = 0;

                        if (_memoryFileIdx >= 4) {
                            MemoriesModifier.sendStoreAllPresetsToHW();
                            //Save ALL in DSP Flash Memory
                        }
                        else {
                            _loadedParamIdx = -1; //Resend: Add Preset + INPUT LOOP + OUTPUT LOOP
                        }
                    }
                    else {
                        _loadedParamIdx = -1; //Resend: Save Preset + INPUT LOOP + OUTPUT LOOP
                    }

                    break;
                //FINISHING LOOP: Select 1st Preset
                case 33: //Select Preset 0
                    // Finishing steps: select preset 0, recall it and unmute, each waiting for
                    // acceptance like any other step.
                    MemoriesModifier.sendPresetNumberToHW(0, false);

                    break;
                case 34: //Recall Preset
                    MemoriesModifier.sendRecallPresetToHW();

                    break;
                case 35: //Unmute Audio
                    sendMuteUnmuteAudioToDSP(false, false);

                    break;
                case 36: //Endgame
                    // Reports the app as online, re-enables the comm timeout check that
                    // readXMLFile turned off, and clears every counter so that a later readXMLFile
                    // starts again from step 0 of memory 0.
                    CommManager.sendAppIsOnlineToHW();

                    CommManager.setCheckCommTimeout(true);
                    CommManager.siteFileLoadedProgress = -1;
                    timeoutSendingParamsToHW = -1;
                    sendingLoadedFileToHW = false;
                    _loadedParamIdx = -1;
                    _memoryFileIdx = 0;
                    _inputChFileIdx = 0;
                    _outputChFileIdx = 0;

                    globalParamChanged = false;
                    memParamChanged = false;

                    // Lets the device view refresh, as readXMLFile does directly when no hardware
                    // is connected.
                    ViewSelectorPanel.mustUpdateSelectedDevice = true;

                    break;
                //LOAD SITE FILE FINISHED
                case 37: {
                    // The same command as step 0, with the flag set to 1.
                    uint checkControl = System.Convert.ToUInt32(true);

                    byte[] cmd = new byte[2] {
                        StaticVars.CMD_APP_SET_ONLINE,
                        (byte)checkControl
                    };

                    CommManager.sendDataToHardware(cmd);
                }
                    break;
            }
        }
    }

    /// <summary>
    /// With a non-empty MasterPIN, the comparison is exact and case-sensitive, and a null pin does
    /// not match.
    /// </summary>
    public bool isMasterPIN(string pin) {
        return !string.IsNullOrEmpty(MasterPIN) && pin == MasterPIN;
    }

    /// <summary>
    /// Reloads the definition for currentDeviceIndex through JSONReader, keeps it in currentDevice
    /// and resets it.
    /// </summary>
    public void setDeviceDefaultValues() {
        currentDevice = JSONReader.instance.readSpecificDevice(currentDeviceIndex);

        setDeviceDefaultValues(currentDevice);
    }

    /// <summary>
    /// Resets the given device definition's channels and, when four memories exist, every memory's
    /// channels, links and names. readXMLFile calls it before parsing, so any attribute a file
    /// lacks keeps these values. Every EQ list ends with exactly 30 zeros, because readXMLFile
    /// writes bands by index 0 to 29 and fails on a shorter list.
    /// </summary>
    public void setDeviceDefaultValues(Device device) {
        // The EQ type returns to 30 bands; readXMLFile may override it from the file's eq_type.
        EQObject.eqType = (int)EQObject.EQType._30Bands; //EQ 30

        // The flag mirrors isADSMaestroHWOnline, and the same flag chooses which default gain the
        // inputs receive below.
        if (isADSMaestroHWOnline) {
            ADSInputGainIsNotDefault = true;
        }
        else {
            ADSInputGainIsNotDefault = false;
        }

        foreach (InputChannel inputCh in device.inputChannels) {
            if (isADSMaestroHWOnline) {
                inputCh.inputGain = device.default_ads_gain_input;
            }
            else {
                inputCh.inputGain = device.default_gain_input;
            }

            inputCh.monoDelay = 0;
            inputCh.leftDelay = 0;
            inputCh.rightDelay = 0;
            inputCh.muteOn = false;

            inputCh.mono180degOn = false;
            inputCh.left180DegOn = false;
            inputCh.right180DegOn = false;

            // Channel names reset to the text returned for TextID.channel_name.
            inputCh.chName = JsonController.GetText(TextID.channel_name, "Ch name");
        }

        // outputCounter counts device outputs here and is reset before the memory loop reuses it.
        int outputCounter = 0;
        foreach (OutputChannel outputCh in device.outputChannels) {
            outputCh.levelLeft = 0;
            outputCh.levelRight = 0;

            outputCh.muteOnLeft = false;
            outputCh.muteOnRight = false;

            outputCh.ACR3LevelOn = false;

            outputCh.monoOn = false;
            outputCh._180degOn = false;

            // Output delays default to 1.0 on the normalized scale used throughout, which
            // writeXMLFile writes as 1.0 × cMaxDelay_mS milliseconds; input delays default to 0.
            outputCh.monoDelay = 1.0f;
            outputCh.leftDelay = 1.0f;
            outputCh.rightDelay = 1.0f;

            // Summing routing comes from each channel's default list in the device definition.
            outputCh.inputSummingChannels = outputCh.defaultInputSummingChannels;

            outputCh.accubassBypassOn = false;
            outputCh.accubassThres = 0;
            outputCh.accubassLevel = 0;

            outputCh.xoverLowSlope12dB = false;
            outputCh.xoverHighSlope12dB = false;

            outputCh.EQBypass = false;
            outputCh.EQLinkState = StaticVars.cEQLinkStateLinked;
            // Each list is cleared and refilled, so it always ends with 30 entries whatever its
            // previous length.
            outputCh.EQValuesLeft.Clear();
            outputCh.EQValuesRight.Clear();
            for (int i = 0; i < 30; i++) {
                outputCh.EQValuesLeft.Add(0);
                outputCh.EQValuesRight.Add(0);
            }

            outputCh.ADSOutputRoutingLeft = 0;
            outputCh.ADSOutputRoutingRight = 0;

            outputCh.chName = JsonController.GetText(TextID.channel_name, "Ch name");

            outputCounter++;
        }

        //Set defaults for memories
        if (MemoriesModifier.memories.Count == 4) {
            // currentChLinking is cleared once here; each memory's own chLinking is cleared at the
            // end of its pass.
            MemoriesModifier.currentChLinking.link12_34 = false;
            MemoriesModifier.currentChLinking.link34_56 = false;
            MemoriesModifier.currentChLinking.link56_78 = false;
            MemoriesModifier.currentChLinking.link7_8 = false;
            MemoriesModifier.currentChLinking.link9_10 = false;

            for (int m = 0; m < 4; m++) {
                memoriesNames[m] = JsonController.GetText(TextID.memory_lowercase,
                    "Memory") + " " + (m + 1);

                // Memory inputs are indexed in step with device.inputChannels, so each memory
                // needs at least as many input entries as the device has channels. Gain resets to
                // 0 here, not to the device default used above.
                int inputCnt = 0;
                foreach (InputChannel inputCh in device.inputChannels) {
                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].inputGain = 0;
                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].muteOn = false;

                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].mono180degOn = false;
                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].left180DegOn = false;
                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].right180DegOn = false;
                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].monoDelay = 0;
                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].leftDelay = 0;
                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].rightDelay = 0;

                    MemoriesModifier.memories[m].inputChannelMemories[inputCnt].chName =
                        JsonController.GetText(TextID.channel_name, "Ch name");

                    inputCnt++;
                }

                // outputCounter is reused as the index into both the memory's outputs and
                // device.outputChannels.
                outputCounter = 0;
                foreach (OutputChannel ch in device.outputChannels) {
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].levelLeft = 0;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].levelRight = 0;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].monoDelay = 1;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].leftDelay = 1;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].rightDelay = 1;

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].accubassBypassOn = false;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].accubassThres = 0f;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].accubassLevel = 0f;

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].muteOnLeft = false;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].muteOnRight = false;

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].ACR3LevelOn = false;

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].monoOn = false;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter]._180degOn = false;

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].xoverLowSlope12dB = false;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].xoverHighSlope12dB = false;
                    // Crossover frequencies come from the device definition, which the output loop
                    // above leaves unchanged.
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].xoverLowFreq =
                        device.outputChannels[outputCounter].xoverLowFreq;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].xoverHighFreq =
                        device.outputChannels[outputCounter].xoverHighFreq;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].inputSummingChannels =
                        device.outputChannels[outputCounter].defaultInputSummingChannels;

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].EQBypass = false;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].EQLinkState = StaticVars.cEQLinkStateLinked;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].EQValuesLeft.Clear();
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].EQValuesRight.Clear();
                    // The same 30-zero refill as for the device lists, which readXMLFile's indexed
                    // band writes depend on.
                    for (int i = 0; i < 30; i++) {
                        MemoriesModifier.memories[m].outputChannelMemories[outputCounter].EQValuesLeft.Add(0);
                        MemoriesModifier.memories[m].outputChannelMemories[outputCounter].EQValuesRight.Add(0);
                    }

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].ADSOutputRoutingLeft = 0;
                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].ADSOutputRoutingRight = 0;

                    MemoriesModifier.memories[m].outputChannelMemories[outputCounter].chName =
                        JsonController.GetText(TextID.channel_name, "Ch name");

                    outputCounter++;
                }

                // Each memory's links are cleared, so any link that readXMLFile does not set stays
                // false.
                MemoriesModifier.memories[m].chLinking.link12_34 = false;
                MemoriesModifier.memories[m].chLinking.link34_56 = false;
                MemoriesModifier.memories[m].chLinking.link56_78 = false;
                MemoriesModifier.memories[m].chLinking.link7_8 = false;
                MemoriesModifier.memories[m].chLinking.link9_10 = false;
            }
        }
    }

    /// <summary>
    /// Reads RTA memories from an XML stream into RecallMemory. Only a file whose product is one of
    /// the two tags checked below, one of them the tag writeRTAXMLFile writes, is read. Any other
    /// product leaves RecallMemory unchanged, although siteFileProduct still takes the file's
    /// value.
    /// </summary>
    public void readRTAXMLFile(Stream fileToLoad) {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, XmlDocument does not fetch external resources such as DTDs that the
        // file refers to.
        xmlDoc.XmlResolver = null;

        xmlDoc.Load(fileToLoad);

        // XmlNodeList returns null for a missing index, so a file without an
        // Audio_Control_Site_File element, or with no product attribute on the first one, throws
        // NullReferenceException on the next line.
        XmlNodeList xmlAudioControl = xmlDoc.GetElementsByTagName("Audio_Control_Site_File");

        siteFileProduct = xmlAudioControl[0].Attributes["product"].Value;

        if (siteFileProduct == "DM-RTA" || siteFileProduct == "DM Series") {
            //SPECIFIC DM RTA FILE
            XmlNodeList xmlBand = xmlDoc.GetElementsByTagName("band");

            //memory
            for (int m = 0; m < 6; m++) {
                for (int i = 0; i < 30; i++) {
                    // Band elements are counted across the whole document, 120 per memory, and
                    // only every fourth one is read. For example, memory 1, value 2 reads band
                    // element 2 × 4 + 1 × 120 = 128, and the last element read is 716, which the
                    // 720 that writeRTAXMLFile writes covers. Values are parsed with the invariant
                    // culture, cast to float and stored through instance into the double array.
                    int bandIdx = i * 4 + (m * (30 * 4));

                    //value
                    instance.RecallMemory[m, i] =
                        (float)System.Convert.ToDouble(xmlBand[bandIdx].Attributes["value"].Value, CultureInfo.InvariantCulture);
                }
            }
        }
    }

    /// <summary>
    /// Loads a site file into the four presets and, if hardware is connected, starts pushing it
    /// there one step per frame. Element lists are read by position, so the file must hold at least
    /// 5 input_name, 6 output_name and 4 mem_name elements, 4 × 5 input elements and 4 × 6 output
    /// elements, all in document order. Fractional numbers are parsed with the invariant culture,
    /// the same way the writer formats them.
    /// </summary>
    public void readXMLFile(Stream fileToLoad) {
        XmlDocument xmlDoc = new XmlDocument();
        // As in readRTAXMLFile, external resources are not resolved.
        xmlDoc.XmlResolver = null;

        xmlDoc.Load(fileToLoad);

        XmlNodeList xmlAudioControl = xmlDoc.GetElementsByTagName("Audio_Control_Site_File");
        // A missing element or product attribute fails here in the same way as in readRTAXMLFile.
        siteFileProduct = xmlAudioControl[0].Attributes["product"].Value;
        // A product mismatch matters only while hardware is connected: the load is dropped before
        // anything changes, and HeaderPanel shows a warning. Offline, any product loads and
        // switches the selected model.
        if (hardwareIsAlive && siteFileProduct != hardwareProduct) {
            HeaderPanel.mustShowFileNotLoadedWarning = true;
            return;
        }

        // Selects and resets the device model. Several spellings map to each model, and any other
        // product string falls to the StaticVars.cDM810 entry. The chosen index goes to both
        // currentDeviceIndex and the header dropdown.
        switch (siteFileProduct) {
            case "DM-608":
                currentDevice = JSONReader.instance.devices[StaticVars.cDM608];

                HeaderPanel.newProductDropdownIndex = instance.currentDeviceIndex = StaticVars.cDM608;

                setDeviceDefaultValues(currentDevice);

                break;
            case "D4-800":
            case "D4.800":
            case "D-4.800":
                currentDevice = JSONReader.instance.devices[StaticVars.cD4_800];

                HeaderPanel.newProductDropdownIndex = instance.currentDeviceIndex = StaticVars.cD4_800;

                setDeviceDefaultValues(currentDevice);

                break;
            case "D6-1200":
            case "D-6.1200":
                currentDevice = JSONReader.instance.devices[StaticVars.cD6_1200];

                HeaderPanel.newProductDropdownIndex = instance.currentDeviceIndex = StaticVars.cD6_1200;

                setDeviceDefaultValues(currentDevice);

                break;
            case "D5-1300":
            case "D-5.1300":
                currentDevice = JSONReader.instance.devices[StaticVars.cD5_1300];

                HeaderPanel.newProductDropdownIndex = instance.currentDeviceIndex = StaticVars.cD5_1300;

                setDeviceDefaultValues(currentDevice);

                break;
            default:
                currentDevice = JSONReader.instance.devices[StaticVars.cDM810];

                HeaderPanel.newProductDropdownIndex = instance.currentDeviceIndex = StaticVars.cDM810;

                setDeviceDefaultValues(currentDevice);

                break;
        }

        // A present, non-empty eq_type of 30, 14 or 10 sets that band count. Any other number
        // leaves the 30-band value set by setDeviceDefaultValues, and a non-numeric value makes
        // Convert.ToInt32 throw FormatException. An empty attribute, which writeXMLFile produces
        // for an unknown EQ type, reads as 30.
        if (xmlAudioControl[0].Attributes["eq_type"] != null &&
            !string.IsNullOrEmpty(xmlAudioControl[0].Attributes["eq_type"].Value)) {
            int eqTypeStored = System.Convert.ToInt32(xmlAudioControl[0].Attributes["eq_type"].Value);

            if (eqTypeStored == 30) {
                EQObject.eqType = (int)EQObject.EQType._30Bands;
            }
            else if (eqTypeStored == 14) {
                EQObject.eqType = (int)EQObject.EQType._14Bands;
            }
            else if (eqTypeStored == 10) {
                EQObject.eqType = (int)EQObject.EQType._10Bands;
            }
        }
        else {
            EQObject.eqType = (int)EQObject.EQType._30Bands;
        }

        //Read Memories
        for (int m = 0; m < 4; m++) {
            XmlNodeList xmlInputName = xmlDoc.GetElementsByTagName("input_name");

            for (int ich = 0; ich < 5; ich++) {
                //memory
                MemoriesModifier.memories[m].inputChannelMemories[ich].chName =
                    xmlInputName[ich].Attributes["name"].Value;
            }

            XmlNodeList xmlOutputName = xmlDoc.GetElementsByTagName("output_name");

            for (int och = 0; och < 6; och++) {
                //memory
                MemoriesModifier.memories[m].outputChannelMemories[och].chName =
                    xmlOutputName[och].Attributes["name"].Value;
            }

            XmlNodeList xmlMemName = xmlDoc.GetElementsByTagName("mem_name");

            //memory
            instance.memoriesNames[m] = xmlMemName[m].Attributes["name"].Value;
        }

        //Input Memories
        XmlNodeList xmlInput = xmlDoc.GetElementsByTagName("input");

        //memory
        for (int m = 0; m < 4; m++) {
            // Input elements are read in document order, five per memory, at index channel +
            // memory × 5, so memory 2, channel 3 reads element 13. Their number attributes are not
            // checked.
            for (int ch = 0; ch < 5; ch++) {
                int chIndex = ch + m * 5;

                //gain
                MemoriesModifier.memories[m].inputChannelMemories[ch].inputGain =
                    (float)System.Convert.ToDouble(xmlInput[chIndex].Attributes["gain"].Value, CultureInfo.InvariantCulture);
                //mute
                MemoriesModifier.memories[m].inputChannelMemories[ch].muteOn =
                    System.Convert.ToBoolean(
                        xmlInput[chIndex].Attributes["mute"].Value);

                //leftDelay = left delay on ISDM
                MemoriesModifier.memories[m].inputChannelMemories[ch].leftDelay =
                    (float)(System.Convert.ToDouble(
                        xmlInput[chIndex].Attributes["delayLeft_mS"].Value, CultureInfo.InvariantCulture) /
                            StaticVars.cMaxDelay_mS);
                // Delays are stored normalized, as the millisecond value divided by
                // StaticVars.cMaxDelay_mS, the inverse of writeXMLFile's multiplication. Booleans
                // go through Convert.ToBoolean, which accepts the True or False text that
                // bool.ToString writes, in any letter case.
                MemoriesModifier.memories[m].inputChannelMemories[ch].left180DegOn =
                    System.Convert.ToBoolean(xmlInput[chIndex].Attributes["_180degLeft"]
                        .Value);

                MemoriesModifier.memories[m].inputChannelMemories[ch].rightDelay =
                    (float)(System.Convert.ToDouble(
                        xmlInput[chIndex].Attributes["delayRight_mS"].Value, CultureInfo.InvariantCulture) /
                            StaticVars.cMaxDelay_mS);
                MemoriesModifier.memories[m].inputChannelMemories[ch].right180DegOn =
                    System.Convert.ToBoolean(xmlInput[chIndex].Attributes["_180degRight"]
                        .Value);

                // A file without delayMono_mS takes the mono delay and the mono phase from the
                // left values.
                if (xmlInput[chIndex].Attributes["delayMono_mS"] != null) {
                    MemoriesModifier.memories[m].inputChannelMemories[ch].monoDelay =
                        (float)(System.Convert.ToDouble(
                            xmlInput[chIndex].Attributes["delayMono_mS"].Value, CultureInfo.InvariantCulture) /
                                StaticVars.cMaxDelay_mS);
                    MemoriesModifier.memories[m].inputChannelMemories[ch].mono180degOn =
                        System.Convert.ToBoolean(xmlInput[chIndex].Attributes["_180degMono"]
                            .Value);
                }
                else {
                    MemoriesModifier.memories[m].inputChannelMemories[ch].monoDelay =
                        (float)(System.Convert.ToDouble(
                            xmlInput[chIndex].Attributes["delayLeft_mS"].Value, CultureInfo.InvariantCulture) /
                                StaticVars.cMaxDelay_mS);
                    MemoriesModifier.memories[m].inputChannelMemories[ch].mono180degOn =
                        System.Convert.ToBoolean(xmlInput[chIndex].Attributes["_180degLeft"]
                            .Value);
                }
            }
        }

        //Out Memories
        XmlNodeList xmlOutput = xmlDoc.GetElementsByTagName("output");

        //memory
        for (int m = 0; m < 4; m++) {
            for (int och = 0; och < 6; och++) {
                // Output elements are also read in order, six per memory: memory 3, output 5 reads
                // element 5 + 3 × 6 = 23. Their child elements are then found by name, and the
                // parameters inside them by position in ChildNodes.
                int chIndex = och + m * 6;

                XmlNode xmlOutputChNode = xmlOutput[chIndex];

                #region Summing

                // The indexer returns the first child element named sum_level, or null if there is
                // none, in which case the next access throws.
                XmlNode xmlSummingParams = xmlOutputChNode["sum_level"];

                //level
                MemoriesModifier.memories[m].outputChannelMemories[och].levelLeft =
                    (float)System.Convert.ToDouble(xmlSummingParams.ChildNodes[0].Attributes["level"].Value, CultureInfo.InvariantCulture);
                //mute
                MemoriesModifier.memories[m].outputChannelMemories[och].muteOnLeft =
                    System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["mute"].Value);

                // levelRight and muteRight are optional; missing ones give 0 and false.
                if (xmlSummingParams.ChildNodes[0].Attributes["levelRight"] != null) {
                    MemoriesModifier.memories[m].outputChannelMemories[och].levelRight =
                        (float)System.Convert.ToDouble(
                            xmlSummingParams.ChildNodes[0].Attributes["levelRight"].Value, CultureInfo.InvariantCulture);
                }
                else {
                    MemoriesModifier.memories[m].outputChannelMemories[och].levelRight =
                        0;
                }

                if (xmlSummingParams.ChildNodes[0].Attributes["muteRight"] != null) {
                    MemoriesModifier.memories[m].outputChannelMemories[och].muteOnRight =
                        System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["muteRight"].Value);
                }
                else {
                    MemoriesModifier.memories[m].outputChannelMemories[och].muteOnRight =
                        false;
                }

                MemoriesModifier.memories[m].outputChannelMemories[och]._180degOn =
                    System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["_180deg"].Value);
                MemoriesModifier.memories[m].outputChannelMemories[och].monoOn =
                    System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["input_mono"].Value);
                MemoriesModifier.memories[m].outputChannelMemories[och].ACR3LevelOn =
                    System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["acr3_volume"].Value);

                // Builds the summing list from five flags compared with the exact text "True".
                // input_sum_1 adds "0" without a comma, and the others append ",1", ",3", ",2" and
                // ",4", so input_sum_3 maps to 3 and input_sum_4 to 2, matching writeXMLFile's
                // Contains checks. For example, sum_1 and sum_4 give "0,2", and sum_2 alone gives
                // ",1".
                MemoriesModifier.memories[m].outputChannelMemories[och].inputSummingChannels = "";
                if (xmlSummingParams.ChildNodes[0].Attributes["input_sum_1"].Value == "True") {
                    MemoriesModifier.memories[m].outputChannelMemories[och].inputSummingChannels = "0";
                }

                if (xmlSummingParams.ChildNodes[0].Attributes["input_sum_2"].Value == "True") {
                    MemoriesModifier.memories[m].outputChannelMemories[och].inputSummingChannels += ",1";
                }

                if (xmlSummingParams.ChildNodes[0].Attributes["input_sum_3"].Value == "True") {
                    MemoriesModifier.memories[m].outputChannelMemories[och].inputSummingChannels += ",3";
                }

                if (xmlSummingParams.ChildNodes[0].Attributes["input_sum_4"].Value == "True") {
                    MemoriesModifier.memories[m].outputChannelMemories[och].inputSummingChannels += ",2";
                }

                if (xmlSummingParams.ChildNodes[0].Attributes["input_sum_5"].Value == "True") {
                    MemoriesModifier.memories[m].outputChannelMemories[och].inputSummingChannels += ",4";
                }

                // Each pair's link is read from both outputs of the pair, so the second output's
                // value wins. On cDM608 an empty value reads as false, and outputs 0 and 5 are not
                // read. On other models every output's link goes through Convert.ToBoolean, which
                // throws on an empty value.
                if (currentDeviceIndex == StaticVars.cDM608) //DM-608
                {
                    if (och == 1 || och == 2) {
                        if (xmlSummingParams.ChildNodes[0].Attributes["link"].Value != "") {
                            MemoriesModifier.memories[m].chLinking.link34_56 = System.Convert.ToBoolean(xmlSummingParams
                                .ChildNodes[0].Attributes["link"].Value);
                        }
                        else {
                            MemoriesModifier.memories[m].chLinking.link34_56 = false;
                        }
                    }
                    else if (och == 3 || och == 4) {
                        if (xmlSummingParams.ChildNodes[0].Attributes["link"].Value != "") {
                            MemoriesModifier.memories[m].chLinking.link7_8 = System.Convert.ToBoolean(xmlSummingParams
                                .ChildNodes[0].Attributes["link"].Value);
                        }
                        else {
                            MemoriesModifier.memories[m].chLinking.link7_8 = false;
                        }
                    }
                }
                else {
                    if (och == 0 || och == 1) {
                        MemoriesModifier.memories[m].chLinking.link12_34 =
                            System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["link"].Value);
                    }
                    else if (och == 2 || och == 3) {
                        MemoriesModifier.memories[m].chLinking.link56_78 =
                            System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["link"].Value);
                    }
                    else if (och == 4 || och == 5) {
                        MemoriesModifier.memories[m].chLinking.link9_10 =
                            System.Convert.ToBoolean(xmlSummingParams.ChildNodes[0].Attributes["link"].Value);
                    }
                }

                #endregion

                #region EQ

                // EQBypass and eqLink are optional and default to false and the linked state;
                // eqLink is parsed as an integer and cast to a byte.
                XmlNode xmlEQParams = xmlOutputChNode["EQ"];

                if (xmlEQParams.Attributes["EQBypass"] != null) {
                    MemoriesModifier.memories[m].outputChannelMemories[och].EQBypass =
                        System.Convert.ToBoolean(xmlEQParams.Attributes["EQBypass"].Value);
                }
                else {
                    MemoriesModifier.memories[m].outputChannelMemories[och].EQBypass =
                        false;
                }

                if (xmlEQParams.Attributes["eqLink"] != null) {
                    MemoriesModifier.memories[m].outputChannelMemories[och].EQLinkState =
                        (byte)System.Convert.ToInt32(xmlEQParams.Attributes["eqLink"].Value);
                }
                else {
                    MemoriesModifier.memories[m].outputChannelMemories[och].EQLinkState =
                        StaticVars.cEQLinkStateLinked; //Default state = both
                }

                // Band values are written by index into lists that setDeviceDefaultValues filled
                // with 30 entries, taken from the first 30 child nodes of EQ. A band without
                // valueRight copies its left value, so single-value files load with identical
                // sides.
                for (int eqb = 0; eqb < 30; eqb++) {
                    //value
                    MemoriesModifier.memories[m].outputChannelMemories[och].EQValuesLeft[eqb] = (float)System.Convert
                        .ToDouble(xmlEQParams.ChildNodes[eqb].Attributes["value"].Value, CultureInfo.InvariantCulture);

                    if (xmlEQParams.ChildNodes[eqb].Attributes["valueRight"] != null) {
                        //value
                        MemoriesModifier.memories[m].outputChannelMemories[och].EQValuesRight[eqb] = (float)System
                            .Convert.ToDouble(
                                xmlEQParams.ChildNodes[eqb].Attributes["valueRight"].Value, CultureInfo.InvariantCulture);
                    }
                    else {
                        //value
                        MemoriesModifier.memories[m].outputChannelMemories[och].EQValuesRight[eqb] =
                            MemoriesModifier.memories[m].outputChannelMemories[och].EQValuesLeft[eqb];
                    }
                }

                #endregion

                #region Crossover

                // Crossover parameters are read by position: child 0 holds lo_freq and hi_freq,
                // and child 1 holds the slopes. Only a slope of exactly 12 sets the 12 dB flag;
                // any other number, such as the 24.0 writeXMLFile writes, clears it.
                XmlNode xmlXoverParams = xmlOutputChNode["x-over"];

                double loFreq = System.Convert.ToDouble(xmlXoverParams.ChildNodes[0].Attributes["lo_freq"].Value, CultureInfo.InvariantCulture);
                MemoriesModifier.memories[m].outputChannelMemories[och].xoverLowFreq = (float)loFreq;

                double hiFreq = System.Convert.ToDouble(xmlXoverParams.ChildNodes[0].Attributes["hi_freq"].Value, CultureInfo.InvariantCulture);
                MemoriesModifier.memories[m].outputChannelMemories[och].xoverHighFreq = (float)hiFreq;

                double xoverLowSlope = System.Convert.ToDouble(xmlXoverParams.ChildNodes[1].Attributes["slope_lo"]
                    .Value, CultureInfo.InvariantCulture);
                MemoriesModifier.memories[m].outputChannelMemories[och].xoverLowSlope12dB = xoverLowSlope == 12;

                double xoverHighSlope = System.Convert.ToDouble(xmlXoverParams.ChildNodes[1].Attributes["slope_hi"]
                    .Value, CultureInfo.InvariantCulture);
                MemoriesModifier.memories[m].outputChannelMemories[och].xoverHighSlope12dB =
                    xoverHighSlope == 12;

                XmlNode xmlDelayParams = xmlOutputChNode["delay"];

                // time_mono is optional and falls back to time_left; all three delays are
                // normalized by cMaxDelay_mS, as for inputs.
                if (xmlDelayParams.ChildNodes[0].Attributes["time_mono"] != null) {
                    double monoDelay = System.Convert.ToDouble(xmlDelayParams.ChildNodes[0].Attributes["time_mono"]
                                                                   .Value, CultureInfo.InvariantCulture) /
                                       StaticVars.cMaxDelay_mS;
                    MemoriesModifier.memories[m].outputChannelMemories[och].monoDelay = (float)monoDelay;
                }
                else {
                    double monoDelay = System.Convert.ToDouble(xmlDelayParams.ChildNodes[0].Attributes["time_left"]
                                                                   .Value, CultureInfo.InvariantCulture) /
                                       StaticVars.cMaxDelay_mS;
                    MemoriesModifier.memories[m].outputChannelMemories[och].monoDelay = (float)monoDelay;
                }

                double leftDelay = System.Convert.ToDouble(xmlDelayParams.ChildNodes[0].Attributes["time_left"]
                                                               .Value, CultureInfo.InvariantCulture) /
                                   StaticVars.cMaxDelay_mS;
                MemoriesModifier.memories[m].outputChannelMemories[och].leftDelay = (float)leftDelay;

                double rightDelay = System.Convert.ToDouble(xmlDelayParams.ChildNodes[0].Attributes["time_right"]
                                                                .Value, CultureInfo.InvariantCulture) /
                                    StaticVars.cMaxDelay_mS;
                MemoriesModifier.memories[m].outputChannelMemories[och].rightDelay = (float)rightDelay;

                #endregion

                #region AccuBass

                XmlNode xmlAccuBassParams = xmlOutputChNode["accubass"];

                // AccuBass threshold and level are stored as fractions of 255: a file value of
                // 127.5 becomes 0.5, and writeXMLFile multiplies by 255.0 again. bypass defaults
                // to false when absent.
                double accuThres = System.Convert.ToDouble(xmlAccuBassParams.ChildNodes[0].Attributes["thres"].Value, CultureInfo.InvariantCulture) /
                                   255;
                MemoriesModifier.memories[m].outputChannelMemories[och].accubassThres = (float)accuThres;

                double accuLevel = System.Convert.ToDouble(xmlAccuBassParams.ChildNodes[0].Attributes["level"].Value, CultureInfo.InvariantCulture) /
                                   255;
                MemoriesModifier.memories[m].outputChannelMemories[och].accubassLevel = (float)accuLevel;

                if (xmlAccuBassParams.ChildNodes[0].Attributes["bypass"] != null) {
                    bool accuBypass = System.Convert.ToBoolean(xmlAccuBassParams.ChildNodes[0].Attributes["bypass"]
                        .Value);
                    MemoriesModifier.memories[m].outputChannelMemories[och].accubassBypassOn = accuBypass;
                }
                else {
                    MemoriesModifier.memories[m].outputChannelMemories[och].accubassBypassOn = false;
                }

                #endregion
            }
        }

        // Applies the preset that was current before loading, now taken from the freshly filled
        // memories.
        MemoriesModifier.recallPreset(MemoriesModifier.currentPreset);

        // With hardware connected, the comm timeout check is paused, the hardware is reset, and
        // the step machine is armed with a 1-second initial wait. Since _loadedParamIdx is -1, the
        // first step run is 0. The machine needs its indices at their reset values, which the
        // field initializers and step 36 provide.
        if (instance.hardwareIsAlive) {
            CommManager.setCheckCommTimeout(false);

            CommManager.sendResetHardwareCmd();
            instance.timeoutSendingParamsToHW = 1;
            instance.sendingLoadedFileToHW = true;
            CommManager.siteFileLoadedProgress = 0;
        }
        else {
            // Offline, the loaded values are only shown.
            ViewSelectorPanel.mustUpdateSelectedDevice = true;
        }
    }

    /// <summary>
    /// Writes the RTA memories as six memory elements of 120 band elements each, under the product
    /// tag that readRTAXMLFile accepts.
    /// </summary>
    public void writeRTAXMLFile(FileStream fs) {
        XmlDocument xmlDoc = new XmlDocument();

        // Declaration: <?xml version='1.0' encoding='UTF-8'?>
        XmlNode docNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDoc.AppendChild(docNode);

        // Element: <Audio_Control_Site_File product='DM Series'>
        XmlNode ACSFNode = xmlDoc.CreateElement("Audio_Control_Site_File");
        XmlAttribute productAttribute = xmlDoc.CreateAttribute("product");
        productAttribute.Value = "DM Series";
        ACSFNode.Attributes.Append(productAttribute);
        xmlDoc.AppendChild(ACSFNode);

        //<memory preset="0"> 0 a 5
        for (int m = 0; m < 6; m++) {
            XmlNode memoryNode = xmlDoc.CreateElement("memory");
            XmlAttribute presetAttribute = xmlDoc.CreateAttribute("preset");
            presetAttribute.Value = m.ToString();
            memoryNode.Attributes.Append(presetAttribute);
            ACSFNode.AppendChild(memoryNode);

            //<bands>
            XmlNode bandsNode = xmlDoc.CreateElement("bands");

            // bandCount walks RecallMemory's columns: only bands whose StaticVars.ISOBands
            // frequency is non-zero take the next stored value, and the others get 0. The k-th
            // non-zero band of a memory gets RecallMemory[m, k − 1], so at most 30 bands per
            // memory may be non-zero.
            int bandCount = 0;
            //<band number="0" freq="20.000000" value="-30.000000"/>
            for (int i = 0; i < 120; i++) {
                XmlNode bandNode = xmlDoc.CreateElement("band");
                XmlAttribute numberAttribute = xmlDoc.CreateAttribute("number");
                numberAttribute.Value = i.ToString();
                bandNode.Attributes.Append(numberAttribute);
                XmlAttribute freqAttribute = xmlDoc.CreateAttribute("freq");
                // Frequencies and values use the invariant culture, so a decimal point is written
                // whatever the system locale.
                freqAttribute.Value = StaticVars.ISOBands[i].ToString(CultureInfo.InvariantCulture);
                bandNode.Attributes.Append(freqAttribute);
                XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");

                if (StaticVars.ISOBands[i] != 0) {
                    valueAttribute.Value = instance.RecallMemory[m, bandCount].ToString(CultureInfo.InvariantCulture);
                    bandCount += 1;
                }
                else {
                    valueAttribute.Value = 0.ToString();
                }

                bandNode.Attributes.Append(valueAttribute);

                bandsNode.AppendChild(bandNode);
            }

            memoryNode.AppendChild(bandsNode);
        }

        // The stream is closed after saving, so callers must not write to it again.
        xmlDoc.Save(fs);
        fs.Close();
    }

    /// <summary>
    /// Writes the current model and all four presets as a site file in the layout readXMLFile
    /// expects. The stream is closed afterwards. Fractional numbers are formatted with the invariant
    /// culture.
    /// </summary>
    public void writeXMLFile(FileStream fs) {
        XmlDocument xmlDoc = new XmlDocument();

        // Declaration: <?xml version="1.0" encoding="UTF-8"?>
        XmlNode docNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDoc.AppendChild(docNode);

        // Element: <Audio_Control_Site_File product="DM-608 version 1">
        XmlNode ACSFNode = xmlDoc.CreateElement("Audio_Control_Site_File");
        XmlAttribute productAttribute = xmlDoc.CreateAttribute("product");
        // The product attribute is the device name, which readXMLFile maps back to a model index;
        // a name it does not list reloads as the StaticVars.cDM810 model.
        productAttribute.Value = currentDevice.name;
        ACSFNode.Attributes.Append(productAttribute);
        XmlAttribute versionAttribute = xmlDoc.CreateAttribute("FW_Version");
        // FW_Version is written but readXMLFile does not read it.
        versionAttribute.Value = instance.hardwareFirmwareVersion;
        ACSFNode.Attributes.Append(versionAttribute);
        // eq_type is written as 30, 14 or 10; any other EQObject.eqType leaves the attribute
        // empty, which readXMLFile treats as 30.
        XmlAttribute eqTypeAttribute = xmlDoc.CreateAttribute("eq_type");
        if (EQObject.eqType == (int)EQObject.EQType._30Bands) {
            eqTypeAttribute.Value = 30.ToString();
        }
        else if (EQObject.eqType == (int)EQObject.EQType._14Bands) {
            eqTypeAttribute.Value = 14.ToString();
        }
        else if (EQObject.eqType == (int)EQObject.EQType._10Bands) {
            eqTypeAttribute.Value = 10.ToString();
        }

        ACSFNode.Attributes.Append(eqTypeAttribute);


        xmlDoc.AppendChild(ACSFNode);

        // Channel Names
        //<chs_names>
        XmlNode chsNamesNode = xmlDoc.CreateElement("chs_names");

        //<input_name number="0" name="loud voz"/>
        for (int i = 0; i < 5; i++) {
            // Channel names come from memory 0 only, since the file stores a single set shared by
            // all memories.
            XmlNode inputNameNode = xmlDoc.CreateElement("input_name");
            XmlAttribute numberAttribute = xmlDoc.CreateAttribute("number");
            numberAttribute.Value = i.ToString();
            inputNameNode.Attributes.Append(numberAttribute);
            XmlAttribute nameAttribute = xmlDoc.CreateAttribute("name");
            nameAttribute.Value = MemoriesModifier.memories[0].inputChannelMemories[i].chName;
            inputNameNode.Attributes.Append(nameAttribute);

            chsNamesNode.AppendChild(inputNameNode);
        }

        //<output_name number="0" name="ARRAYMAIN"/>
        for (int i = 0; i < 6; i++) {
            XmlNode outputNameNode = xmlDoc.CreateElement("output_name");
            XmlAttribute numberAttribute = xmlDoc.CreateAttribute("number");
            numberAttribute.Value = i.ToString();
            outputNameNode.Attributes.Append(numberAttribute);
            XmlAttribute nameAttribute = xmlDoc.CreateAttribute("name");
            nameAttribute.Value = MemoriesModifier.memories[0].outputChannelMemories[i].chName;
            outputNameNode.Attributes.Append(nameAttribute);

            chsNamesNode.AppendChild(outputNameNode);
        }

        //<mem_name number="0" name="MEMORY_1"/>
        for (int i = 0; i < 4; i++) {
            XmlNode memNameNode = xmlDoc.CreateElement("mem_name");
            XmlAttribute numberAttribute = xmlDoc.CreateAttribute("number");
            numberAttribute.Value = i.ToString();
            memNameNode.Attributes.Append(numberAttribute);
            XmlAttribute nameAttribute = xmlDoc.CreateAttribute("name");
            nameAttribute.Value = instance.memoriesNames[i].ToString();
            memNameNode.Attributes.Append(nameAttribute);

            chsNamesNode.AppendChild(memNameNode);
        }

        ACSFNode.AppendChild(chsNamesNode);

        //Preset Params
        for (int i = 0; i < 4; i++) {
            // <memory preset="0">
            XmlNode memoryNode = xmlDoc.CreateElement("memory");
            // Each preset is a memory element holding inputs, then outputs. readXMLFile finds
            // input and output elements by tag across the whole document, so its index arithmetic
            // depends on this order: memory 0 first, channel 0 first.
            XmlAttribute presetAttribute = xmlDoc.CreateAttribute("preset");
            presetAttribute.Value = i.ToString();
            memoryNode.Attributes.Append(presetAttribute);

            ACSFNode.AppendChild(memoryNode);

            //Memory Inputs
            // <inputs>
            XmlNode inputsNode = xmlDoc.CreateElement("inputs");

            //Parameters to INPUT CH
            //<input number="0"...
            for (int ich = 0; ich < 5; ich++) {
                XmlNode inputChNode = xmlDoc.CreateElement("input");
                XmlAttribute ch_numberAttribute = xmlDoc.CreateAttribute("number");
                ch_numberAttribute.Value = ich.ToString();
                inputChNode.Attributes.Append(ch_numberAttribute);

                XmlAttribute ch_gainAttribute = xmlDoc.CreateAttribute("gain");
                ch_gainAttribute.Value = MemoriesModifier.memories[i].inputChannelMemories[ich].inputGain.ToString(CultureInfo.InvariantCulture);
                inputChNode.Attributes.Append(ch_gainAttribute);
                XmlAttribute ch_muteAttribute = xmlDoc.CreateAttribute("mute");
                ch_muteAttribute.Value = MemoriesModifier.memories[i].inputChannelMemories[ich].muteOn.ToString();
                inputChNode.Attributes.Append(ch_muteAttribute);

                // Delays are written in milliseconds as the normalized value × cMaxDelay_mS, and
                // all three input delays are written, mono included.
                XmlAttribute ch_delayMonoAttribute = xmlDoc.CreateAttribute("delayMono_mS");
                ch_delayMonoAttribute.Value =
                    (MemoriesModifier.memories[i].inputChannelMemories[ich].monoDelay *
                     StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
                inputChNode.Attributes.Append(ch_delayMonoAttribute);
                XmlAttribute ch_180degMonoAttribute = xmlDoc.CreateAttribute("_180degMono");
                ch_180degMonoAttribute.Value =
                    MemoriesModifier.memories[i].inputChannelMemories[ich].mono180degOn.ToString();
                inputChNode.Attributes.Append(ch_180degMonoAttribute);

                XmlAttribute ch_delayLeftAttribute = xmlDoc.CreateAttribute("delayLeft_mS");
                ch_delayLeftAttribute.Value =
                    (MemoriesModifier.memories[i].inputChannelMemories[ich].leftDelay *
                     StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
                inputChNode.Attributes.Append(ch_delayLeftAttribute);

                XmlAttribute ch_180degLeftAttribute = xmlDoc.CreateAttribute("_180degLeft");
                ch_180degLeftAttribute.Value =
                    MemoriesModifier.memories[i].inputChannelMemories[ich].left180DegOn.ToString();
                inputChNode.Attributes.Append(ch_180degLeftAttribute);

                XmlAttribute ch_delayRightAttribute = xmlDoc.CreateAttribute("delayRight_mS");
                ch_delayRightAttribute.Value =
                    (MemoriesModifier.memories[i].inputChannelMemories[ich].rightDelay *
                     StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
                inputChNode.Attributes.Append(ch_delayRightAttribute);
                XmlAttribute ch_180degRightAttribute = xmlDoc.CreateAttribute("_180degRight");
                ch_180degRightAttribute.Value =
                    MemoriesModifier.memories[i].inputChannelMemories[ich].right180DegOn.ToString();
                inputChNode.Attributes.Append(ch_180degRightAttribute);

                inputsNode.AppendChild(inputChNode);
            }

            memoryNode.AppendChild(inputsNode);

            //Memory Outputs

            //<outputs>
            XmlNode outputsNode = xmlDoc.CreateElement("outputs");


            //<output number="0">
            for (int och = 0; och < 6; och++) {
                XmlNode outputChNode = xmlDoc.CreateElement("output");
                XmlAttribute number = xmlDoc.CreateAttribute("number");
                number.Value = och.ToString();
                outputChNode.Attributes.Append(number);

                outputsNode.AppendChild(outputChNode);

                #region Summing

                // readXMLFile finds sum_level, EQ, x-over, delay and accubass by name, so their
                // order is free. Inside each, the order of params, bands, freq and slope, and
                // delay_time is fixed, because the reader takes them by position.
                XmlNode outputChSummingNode = xmlDoc.CreateElement("sum_level");
                outputChNode.AppendChild(outputChSummingNode);

                XmlNode summingParams = xmlDoc.CreateElement("params");
                //level
                XmlAttribute levelAttribute = xmlDoc.CreateAttribute("level");
                levelAttribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och].levelLeft.ToString(CultureInfo.InvariantCulture);
                summingParams.Attributes.Append(levelAttribute);

                XmlAttribute levelRightAttribute = xmlDoc.CreateAttribute("levelRight");
                levelRightAttribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och].levelRight.ToString(CultureInfo.InvariantCulture);
                summingParams.Attributes.Append(levelRightAttribute);

                //mute
                XmlAttribute muteAttribute = xmlDoc.CreateAttribute("mute");
                muteAttribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och].muteOnLeft.ToString();
                summingParams.Attributes.Append(muteAttribute);

                XmlAttribute muteAttributeRight = xmlDoc.CreateAttribute("muteRight");
                muteAttributeRight.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].muteOnRight.ToString();
                summingParams.Attributes.Append(muteAttributeRight);

                XmlAttribute _180degAttribute = xmlDoc.CreateAttribute("_180deg");
                _180degAttribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och]._180degOn.ToString();
                summingParams.Attributes.Append(_180degAttribute);

                XmlAttribute acr3Attribute = xmlDoc.CreateAttribute("acr3_volume");
                acr3Attribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och].ACR3LevelOn.ToString();
                summingParams.Attributes.Append(acr3Attribute);

                XmlAttribute inputMonoAttribute = xmlDoc.CreateAttribute("input_mono");
                inputMonoAttribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och].monoOn.ToString();
                summingParams.Attributes.Append(inputMonoAttribute);

                // Each input_sum flag is a plain Contains check on the stored list; input_sum_3
                // looks for "3" and input_sum_4 for "2", the mirror of readXMLFile's mapping.
                // Single-digit checks like these depend on channel numbers staying below 10.
                XmlAttribute input_sum_1 = xmlDoc.CreateAttribute("input_sum_1");
                input_sum_1.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].inputSummingChannels.Contains("0")
                        ? "True"
                        : "False";
                summingParams.Attributes.Append(input_sum_1);
                XmlAttribute input_sum_2 = xmlDoc.CreateAttribute("input_sum_2");
                input_sum_2.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].inputSummingChannels.Contains("1")
                        ? "True"
                        : "False";
                summingParams.Attributes.Append(input_sum_2);
                XmlAttribute input_sum_3 = xmlDoc.CreateAttribute("input_sum_3");
                input_sum_3.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].inputSummingChannels.Contains("3")
                        ? "True"
                        : "False";
                summingParams.Attributes.Append(input_sum_3);
                XmlAttribute input_sum_4 = xmlDoc.CreateAttribute("input_sum_4");
                input_sum_4.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].inputSummingChannels.Contains("2")
                        ? "True"
                        : "False";
                summingParams.Attributes.Append(input_sum_4);
                XmlAttribute input_sum_5 = xmlDoc.CreateAttribute("input_sum_5");
                input_sum_5.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].inputSummingChannels.Contains("4")
                        ? "True"
                        : "False";
                summingParams.Attributes.Append(input_sum_5);

                //<params link="false"/>
                XmlAttribute ch_link = xmlDoc.CreateAttribute("link");

                // Outputs outside any link pair, 0 and 5 on cDM608, keep an empty link value,
                // which readXMLFile does not read for that model.
                if (currentDeviceIndex == StaticVars.cDM608) //DM-608
                {
                    if (och == 1 || och == 2) {
                        ch_link.Value = MemoriesModifier.memories[i].chLinking.link34_56.ToString();
                    }
                    else if (och == 3 || och == 4) {
                        ch_link.Value = MemoriesModifier.memories[i].chLinking.link7_8.ToString();
                    }
                }
                else {
                    if (och == 0 || och == 1) {
                        ch_link.Value = MemoriesModifier.memories[i].chLinking.link12_34.ToString();
                    }
                    else if (och == 2 || och == 3) {
                        ch_link.Value = MemoriesModifier.memories[i].chLinking.link56_78.ToString();
                    }
                    else if (och == 4 || och == 5) {
                        ch_link.Value = MemoriesModifier.memories[i].chLinking.link9_10.ToString();
                    }
                }

                summingParams.Attributes.Append(ch_link);

                outputChSummingNode.AppendChild(summingParams);

                #endregion

                #region EQ

                //EQ Params
                XmlNode outputChEQNode = xmlDoc.CreateElement("EQ");
                outputChNode.AppendChild(outputChEQNode);
                XmlAttribute EQBypass = xmlDoc.CreateAttribute("EQBypass");
                EQBypass.Value = MemoriesModifier.memories[i].outputChannelMemories[och].EQBypass.ToString();
                outputChEQNode.Attributes.Append(EQBypass);

                XmlAttribute EQLink = xmlDoc.CreateAttribute("eqLink");
                EQLink.Value = MemoriesModifier.memories[i].outputChannelMemories[och].EQLinkState.ToString();
                outputChEQNode.Attributes.Append(EQLink);

                for (int eqb = 0; eqb < 30; eqb++) {
                    XmlNode band = xmlDoc.CreateElement("band");
                    XmlAttribute ch_eqNumberAttribute = xmlDoc.CreateAttribute("number");
                    ch_eqNumberAttribute.Value = eqb.ToString();
                    band.Attributes.Append(ch_eqNumberAttribute);
                    XmlAttribute ch_eqFreqAttribute = xmlDoc.CreateAttribute("freq");
                    // Band frequencies are every second entry of EQBaseController.ISOBands, so
                    // band 3 writes entry 6. readXMLFile ignores freq.
                    ch_eqFreqAttribute.Value = EQBaseController.ISOBands[2 * eqb].ToString(CultureInfo.InvariantCulture);
                    band.Attributes.Append(ch_eqFreqAttribute);

                    XmlAttribute ch_eqValueAttribute = xmlDoc.CreateAttribute("value");
                    ch_eqValueAttribute.Value =
                        MemoriesModifier.memories[i].outputChannelMemories[och].EQValuesLeft[eqb].ToString(CultureInfo.InvariantCulture);
                    band.Attributes.Append(ch_eqValueAttribute);
                    XmlAttribute ch_eqValueRightAttribute = xmlDoc.CreateAttribute("valueRight");
                    ch_eqValueRightAttribute.Value =
                        MemoriesModifier.memories[i].outputChannelMemories[och].EQValuesRight[eqb].ToString(CultureInfo.InvariantCulture);
                    band.Attributes.Append(ch_eqValueRightAttribute);

                    outputChEQNode.AppendChild(band);
                }

                #endregion

                #region Crossover

                XmlNode outputChXOverNode = xmlDoc.CreateElement("x-over");
                outputChNode.AppendChild(outputChXOverNode);
                XmlNode xoverParams = xmlDoc.CreateElement("freq");
                XmlAttribute ch_freqLowPassAttribute = xmlDoc.CreateAttribute("lo_freq");
                ch_freqLowPassAttribute.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].xoverLowFreq.ToString(CultureInfo.InvariantCulture);
                xoverParams.Attributes.Append(ch_freqLowPassAttribute);
                XmlAttribute ch_freqHighPassAttribute = xmlDoc.CreateAttribute("hi_freq");
                ch_freqHighPassAttribute.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].xoverHighFreq.ToString(CultureInfo.InvariantCulture);
                xoverParams.Attributes.Append(ch_freqHighPassAttribute);
                outputChXOverNode.AppendChild(xoverParams);

                XmlNode slopeParams = xmlDoc.CreateElement("slope");
                XmlAttribute ch_freqLowPassSlopeAttribute = xmlDoc.CreateAttribute("slope_lo");
                // Slope flags become 12.0 or 24.0; readXMLFile tests the parsed value against 12.
                ch_freqLowPassSlopeAttribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och]
                    .xoverLowSlope12dB
                    ? "12.0"
                    : "24.0";
                slopeParams.Attributes.Append(ch_freqLowPassSlopeAttribute);
                XmlAttribute ch_freqHighPassSlopeAttribute = xmlDoc.CreateAttribute("slope_hi");
                ch_freqHighPassSlopeAttribute.Value = MemoriesModifier.memories[i].outputChannelMemories[och]
                    .xoverHighSlope12dB
                    ? "12.0"
                    : "24.0";
                slopeParams.Attributes.Append(ch_freqHighPassSlopeAttribute);

                outputChXOverNode.AppendChild(slopeParams);

                #endregion

                #region Output Delay

                XmlNode outputChDelayNode = xmlDoc.CreateElement("delay");
                outputChNode.AppendChild(outputChDelayNode);

                XmlNode delayTimeNode = xmlDoc.CreateElement("delay_time");
                XmlAttribute ch_timeMonoAttribute = xmlDoc.CreateAttribute("time_mono");
                // time_mono is always written, so the reader's time_left fallback applies only to
                // files that lack it.
                ch_timeMonoAttribute.Value =
                    (MemoriesModifier.memories[i].outputChannelMemories[och].monoDelay *
                     StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
                delayTimeNode.Attributes.Append(ch_timeMonoAttribute);

                XmlAttribute ch_timeLeftAttribute = xmlDoc.CreateAttribute("time_left");
                ch_timeLeftAttribute.Value =
                    (MemoriesModifier.memories[i].outputChannelMemories[och].leftDelay *
                     StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
                delayTimeNode.Attributes.Append(ch_timeLeftAttribute);

                XmlAttribute ch_timeRightAttribute = xmlDoc.CreateAttribute("time_right");
                ch_timeRightAttribute.Value =
                    (MemoriesModifier.memories[i].outputChannelMemories[och].rightDelay *
                     StaticVars.cMaxDelay_mS).ToString(CultureInfo.InvariantCulture);
                delayTimeNode.Attributes.Append(ch_timeRightAttribute);

                outputChDelayNode.AppendChild(delayTimeNode);

                #endregion

                #region AccuBass

                XmlNode outputChAccuBassNode = xmlDoc.CreateElement("accubass");
                outputChNode.AppendChild(outputChAccuBassNode);

                XmlNode accubassparams = xmlDoc.CreateElement("accubass_params");
                XmlAttribute Aparambyp = xmlDoc.CreateAttribute("bypass");
                Aparambyp.Value =
                    MemoriesModifier.memories[i].outputChannelMemories[och].accubassBypassOn.ToString();
                accubassparams.Attributes.Append(Aparambyp);
                XmlAttribute Aparamthres = xmlDoc.CreateAttribute("thres");
                // Fractions are scaled back by 255.0, so 0.5 is written as 127.5.
                Aparamthres.Value =
                    (MemoriesModifier.memories[i].outputChannelMemories[och].accubassThres * 255.0).ToString(CultureInfo.InvariantCulture);
                accubassparams.Attributes.Append(Aparamthres);
                XmlAttribute Aparamlevel = xmlDoc.CreateAttribute("level");
                Aparamlevel.Value =
                    (MemoriesModifier.memories[i].outputChannelMemories[och].accubassLevel * 255.0).ToString(CultureInfo.InvariantCulture);
                accubassparams.Attributes.Append(Aparamlevel);
                outputChAccuBassNode.AppendChild(accubassparams);

                #endregion
            }

            memoryNode.AppendChild(outputsNode);
        }

        // The stream is closed after saving, as in writeRTAXMLFile.
        xmlDoc.Save(fs);
        fs.Close();
    }

    /// <summary>
    /// Replaces inputRTA with a new RTAObject and initializes its data; any earlier object is no
    /// longer referenced here.
    /// </summary>
    public void InitInputRTAValues() {
        inputRTA = new RTAObject();
        inputRTA.initRTAData();
    }

    public void InitOutputRTAValues() {
        outputRTA = new RTAObject();
        outputRTA.initRTAData();
    }

    /// <summary>
    /// Replaces eq with a fresh EQObject.
    /// </summary>
    public void InitEQValues() {
        eq = new EQObject();
    }

    /// <summary>
    /// Builds the 3-byte command 37: the first flag mutes, the second keeps audio muted. It goes
    /// out without waiting for a reply.
    /// </summary>
    void sendMuteUnmuteAudioToDSP(bool mustMuteAudio, bool mustKeepAudioMuted) {
        // Convert.ToUInt32 turns each flag into 1 or 0. The step machine calls this with true,
        // true in step 1 and false, false in step 35.
        uint checkControl1 = System.Convert.ToUInt32(mustMuteAudio);
        uint checkControl2 = System.Convert.ToUInt32(mustKeepAudioMuted);

        byte[] cmd = new byte[3] {
            StaticVars.CMD_APP_MUTE_UNMUTE_AUDIO,
            (byte)checkControl1,
            (byte)checkControl2
        };

        CommManager.sendDataToHardware(cmd, false);
    }
}
