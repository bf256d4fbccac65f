/*
 * Runs the USB link to a DSP processor and the app's own update check. Update runs a per-frame
 * state machine that moves the connection through liveness probing, PIN entry and the firmware
 * check. processCmd is called with each received frame; it decodes the reply into Persister and
 * MemoriesModifier, clears the send flags and issues the next request, so the startup reads happen
 * one after another: firmware version, presets data, linking and bypasses, EQ type, input then
 * output channel names, preset names, serial number and app-online. After that the
 * CheckCommTimeout state handles resends, the command queue, the please-wait box and a 15 second
 * watchdog on live data. Start separately lists an S3 bucket through Cognito credentials, compares
 * dated app builds with this build, and can download and launch a newer one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Amazon.CognitoIdentity;
using System.IO;

public class CommManager : MonoBehaviour {

    /// <summary>
    /// Holds the last raw level byte seen per output in live data frames, so an unchanged byte is
    /// skipped without recomputing the level. Both arrays start at zero, so the first nonzero byte
    /// for an output counts as a change.
    /// </summary>
    [HideInInspector]
    private static byte[] prevOutputLevelsLeft = new byte[StaticVars.cMaxNumOutputs]; //Storing as answer user's input from 0 to 255 just to save memory.
    private static byte[] prevOutputLevelsRight = new byte[StaticVars.cMaxNumOutputs];

    /// <summary>
    /// Awake sets this to the first CommManager that wakes, and the instance property returns it to
    /// other classes.
    /// </summary>
    private static CommManager _instance = null;
    
    /// <summary>
    /// Update advances currentState every frame, and processCmd and the dialog callbacks advance it
    /// per reply or click. States whose Update case only logs, and states with no case at all
    /// (WaitingForChLinkAndBypasses, WaitingForChannelNaming, WaitingForMemoryNaming), move on only
    /// through a reply handler or a dialog callback.
    /// </summary>
    public enum States { Idle, WaitingForHWAlive, WaitingForPINValidation, WaitingForPresetsData, WaitingForAWSService,
        WaitingForChLinkAndBypasses, WaitingForEQType,
        StartChNameRetrieval, WaitingForChannelNaming, WaitingForMemoryNaming, SendSerialNumberToHardware,
        SendAppIsOnline, CheckCommTimeout
    }; 
    [HideInInspector]
    public static States currentState = States.Idle;
    [HideInInspector]
    public static byte rxOneByte = 0x00;
    [HideInInspector]
    public static byte[] rxTwoBytes = new byte[2];
    [HideInInspector]
    public static bool wasLastCmdReceivedSuccessfully = false;
    [HideInInspector]
    public static bool hardwareWentOffline = false;
    [HideInInspector]
    public static byte[] dataToResend;
    [HideInInspector]
    public static float commMainTimeout = 0.0f;
    [HideInInspector]
    public static float sendingCmdTimeout = 0.0f;
    /// <summary>
    /// Limits how long a pending reply keeps the please-wait box up. Once it reaches 5 seconds and
    /// no other wait reason applies, the box is hidden and waitingForReplyFromHW is cleared.
    /// </summary>
    public static float waitingForHardwareReplyTimeout = 0.0f;
    /// <summary>
    /// Percent of a loaded site file sent so far. Any value above 0 makes CheckCommTimeout show the
    /// progress text instead of the plain wait text.
    /// </summary>
    public static int siteFileLoadedProgress = -1;
    /// <summary>
    /// Set by paced sends that expect a reply, and cleared by reply handlers or when the 5 second
    /// wait ends. It controls both the wait box and the resend logic.
    /// </summary>
    public static bool waitingForReplyFromHW = false;
    public static bool mustCheckCommTimeOut = false;
    public static bool mustReconnectHardware = true;
    public static bool firmwareUpgradeMode = false;
    [HideInInspector]
    public static bool _runFirmwareAutoUpdate = false;
    public static bool _showingFirmwareAutoUpdateBox = false;
    [HideInInspector]
    public static class updateInProgress { public static float timeout = 0.0f; public static bool showMessage = true; }

    /// <summary>
    /// The dialogs below are created from these prefabs in Start and afterwards only shown and
    /// hidden.
    /// </summary>
    public InputBoxModifier inputBoxPrefab;
    InputBoxModifier enterPinForm;
    public MessageBox messageBoxPrefab;
    MessageBox wrongPinMessage;
    MessageBox HWNotConnectedMessage;
    static MessageBox genericMessageBox;
    static MessageBox pleaseWaitMessage;
    public FWAutoUpdateModifier FWAutoUpdatePrefab;
    FWAutoUpdateModifier FWAutoUpdate;

    /// <summary>
    /// Seconds since the paced overload last sent anything, grown each frame in Update. The
    /// one-argument overload does not reset it, so requests sent directly do not delay paced
    /// commands.
    /// </summary>
    static private float _lastTimeCmdWasSent = 0.0f;
    /// <summary>
    /// Number of resends of dataToResend so far. It is capped by StaticVars.cMaxCommRetries and
    /// cleared whenever no reply is pending.
    /// </summary>
    static private byte _commRetries = 0;
    /// <summary>
    /// CheckCommTimeout clears this after re-sending the preset, and it is set again each time the
    /// PIN form opens.
    /// </summary>
    static private bool _hardwareJustConnected = true; //Must be TRUE to send initial commands right after getting PIN.
    /// <summary>
    /// Marks rxOneByte as a reply to the latest send. CMD_MCU_SEND_ONE_BYTE sets it; each
    /// one-argument send and the WaitingForEQType case clear it, so a byte that arrived before the
    /// EQ-type request is not taken as its answer.
    /// </summary>
    static private bool _oneByteIsInTheMailBox = false;
    /// <summary>
    /// Time since the last liveness probe in WaitingForHWAlive, reset to zero in Idle and after
    /// each probe.
    /// </summary>
    private float _waitingForHWAliveTimeout;
    static byte _inChNameIdx = 0; // Set to zero only once outside GetNames method in order to be incremented in it.
    static byte _outChNameIdx = 0;
    /// <summary>
    /// Counts preset-name replies and returns to zero after the last one, as the channel indexes do
    /// after the last output name.
    /// </summary>
    static byte _memoryNameIdx = 0;

    /// <summary>
    /// Read-only access to the component Awake kept; it is null until some CommManager has woken.
    /// </summary>
    public static CommManager instance
    {
        get
        {
            return _instance;
        }
    }    
    
    /// <summary>
    /// Keeps a single CommManager across scene loads. The first one becomes _instance and survives
    /// loads. A later duplicate passes this, not gameObject, to Destroy, so only its component is
    /// removed and its GameObject stays in the scene.
    /// </summary>
    void Awake () {
        //Check if instance already exists
        if (_instance == null)
        {
            //if not, set instance to this
            _instance = this;
            //Sets this to not be destroyed when reloading scene
            DontDestroyOnLoad(gameObject);
        }
        //If instance already exists and it's not this:
        else if (_instance != this)
        {
            //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of this class.
            Destroy(this);
        }
    }    
   
    /// <summary>
    /// Commands that expect a reply but arrive while the link is busy wait here in arrival order,
    /// five at most. _queuedCommandsIdx is the number of valid entries starting from index 0, and
    /// CheckCommTimeout offers entry 0 whenever nothing is pending.
    /// </summary>
    const byte _cMaxNumQueuedCmds = 5;
    static byte _queuedCommandsIdx = 0;
    static byte[][] _queuedCmds = new byte[_cMaxNumQueuedCmds][];

    /// <summary>
    /// Starts true, so the offline-editing notice in Update appears the first time
    /// isADSMaestroOfflineEditingOn is seen; Update clears it after showing the box.
    /// </summary>
    public static bool ADSModeWasDisabled = true;
    /// <summary>
    /// Starts true and is only ever cleared, so the hardware-detected block in Update runs at most
    /// once for this component.
    /// </summary>
    bool _ADSHardwareWasOffline = true;

    /// <summary>
    /// Resolves the S3 region from the system name stored in Persister. It is read when AWSClient
    /// first builds the client.
    /// </summary>
    private static RegionEndpoint AWSs3Region
    {
        get { return RegionEndpoint.GetBySystemName(Persister.instance.S3Region); }
    }

    private static RegionEndpoint AWSCognitoIdentityRegion
    {
        get { return RegionEndpoint.GetBySystemName(Persister.instance.CognitoIdentityRegion); }
    }
    /// <summary>
    /// Built on first use from the identity pool id in Persister and cached in AWScredential, so
    /// later calls share one Cognito credential object.
    /// </summary>
    private static AWSCredentials AWSCredential
    {
        get
        {
            if (AWScredential == null)
            {
                AWScredential = new CognitoAWSCredentials(Persister.instance.IdentityPoolId,
                                                       AWSCognitoIdentityRegion);
            }
            return AWScredential;
        }
    }

    /// <summary>
    /// Both caches stay null until the first bucket request in GetAWSAppList or GetAWSAppObject.
    /// </summary>
    private static IAmazonS3 AWSs3Client;
    private static AWSCredentials AWScredential;
    /// <summary>
    /// Lazily creates the S3 client from the cached credential and region. Every bucket call in
    /// this class goes through it.
    /// </summary>
    private static IAmazonS3 AWSClient
    {
        get
        {
            if (AWSs3Client == null)
            {
                AWSs3Client = new AmazonS3Client(AWSCredential, AWSs3Region);
            }
            return AWSs3Client;
        }
    }
    
    // Use this for initialization
    void Start () {

        // Start first configures the AWS SDK to run on this GameObject with UnityWebRequest, so
        // the bucket request at the end of Start already uses these settings. It then builds the
        // dialogs and resets the name indexes.
        Amazon.UnityInitializer.AttachToGameObject(this.gameObject);
        Amazon.AWSConfigs.HttpClient = Amazon.AWSConfigs.HttpClientOption.UnityWebRequest;

        // Each dialog is created once and parented to the scene root with worldPositionStays
        // false, so it keeps the prefab's own layout.
        enterPinForm = Instantiate(inputBoxPrefab) as InputBoxModifier;
        enterPinForm.gameObject.transform.SetParent(this.transform.root, false);
        enterPinForm.setOKBtnDelegate(PINFormOKButton);
        enterPinForm.setCancelBtnDelegate(PINFormCancelButton);
        // Dialog text is looked up through JsonController.GetText with the literal passed as a
        // default. Every dialog string in this class follows that pattern.
        enterPinForm.setPromptText(JsonController.GetText(TextID.hardware_detected, "H/W detected! Please enter PIN (1234 is default):"));

        wrongPinMessage = Instantiate(messageBoxPrefab) as MessageBox;
        wrongPinMessage.gameObject.transform.SetParent(this.transform.root, false);
        // The wrong-PIN box and the not-connected box share OKBtnWrongPINMessage, so dismissing
        // either one closes the link.
        wrongPinMessage.setLeftBtnDelegate(OKBtnWrongPINMessage);

        HWNotConnectedMessage = Instantiate(messageBoxPrefab) as MessageBox;
        HWNotConnectedMessage.gameObject.transform.SetParent(this.transform.root, false);
        HWNotConnectedMessage.setLeftBtnDelegate(OKBtnWrongPINMessage);

        // pleaseWaitMessage and genericMessageBox are static so the static reply handlers and AWS
        // callbacks can show them. genericMessageBox gets new button delegates before each Show,
        // since the previous ones would otherwise stay attached.
        pleaseWaitMessage = Instantiate(messageBoxPrefab) as MessageBox;
        pleaseWaitMessage.gameObject.transform.SetParent(this.transform.root, false);
        
        genericMessageBox = Instantiate(messageBoxPrefab) as MessageBox;
        genericMessageBox.gameObject.transform.SetParent(this.transform.root, false);

        FWAutoUpdate = Instantiate(FWAutoUpdatePrefab) as FWAutoUpdateModifier;
        FWAutoUpdate.gameObject.transform.SetParent(this.transform.root, false);
                
        // The name indexes restart at zero, so the first load asks for input channel 0 and preset
        // 0.
        _memoryNameIdx = 0;
        _outChNameIdx = 0;
        _inChNameIdx = 0;

        // With AWS features on, the state becomes WaitingForAWSService. It leaves that state
        // through checkAppVersion or the AWS dialog callbacks, which set WaitingForHWAlive unless
        // a downloaded app is launched.
        if (!Persister.instance.DisableAWSFeatures)
        {
            GetAWSAppList();
        }
    }

    void Update()
    {
        // Grows every frame, even when no USB instance exists. The paced overload compares it
        // against 0.8 s and 0.025 s.
        _lastTimeCmdWasSent += Time.deltaTime;        
        // Runs on the first frame that isADSMaestroHWOnline is true; CMD_MCU_DATA sets that flag
        // from the live data frame. The else-if below is skipped on that frame.
        if ((Persister.instance != null) && Persister.instance.isADSMaestroHWOnline && _ADSHardwareWasOffline)
        {
            //CHANGING TO ADS MODE WHEN HARDWARE IS DETECTED
            //====================================================
            _ADSHardwareWasOffline = false;
            // Clearing both delegates makes the OK button only close the box, without running a
            // handler left over from an earlier dialog.
            genericMessageBox.setLeftBtnDelegate(null);
            genericMessageBox.setRightBtnDelegate(null);
            genericMessageBox.Show(JsonController.GetText(TextID.ads_hardware_detected, "ADS Maestro hardware has been detected!"),
                                   JsonController.GetText(TextID.ok, "OK"), "");
            
            // The default gain goes to the live input channels and to every input of every stored
            // memory. Then mustUpdateSelectedDevice is raised and ADSInputGainIsNotDefault is set,
            // so the defaults are not applied again while that flag stays set. The flag is also
            // loaded from the hardware at the end of CMD_MCU_PRESETS_DATA.
            if (!Persister.instance.ADSInputGainIsNotDefault)
            {
                //Setting the DEFAULT input gain when device is new.
                Device currentDevice = Persister.instance.currentDevice;
                byte chIdx = 0;
                foreach (InputChannel c in currentDevice.inputChannels)
                {
                    c.inputGain = currentDevice.default_ads_gain_input;
                    chIdx++;
                }
                //Also doing that for EACH MEMORY no to mess up things when playing around with them.
                for (int m = 0; m < StaticVars.cMaxNumPresets; m++)
                {
                    for (int ch = 0; ch < StaticVars.cMaxNumInputs; ch++)
                    {
                        MemoriesModifier.memories[m].inputChannelMemories[ch].inputGain = currentDevice.default_ads_gain_input;
                    }
                }
                //We should also send the new values to DMAxxx hardware!
                ViewSelectorPanel.mustUpdateSelectedDevice = true;
                Persister.instance.ADSInputGainIsNotDefault = true;
            }

            Persister.instance.mustUpdateToolsMenu = true;
        }
        //We need an ELSE, because when DMAxxx hardware is detected, this part should not get executed.
        //check the app, as soon as it comes online, if ADS editing mode was ON. If so, re-enable it! (For memories)
        else if ((Persister.instance != null) && Persister.instance.isADSMaestroOfflineEditingOn && ADSModeWasDisabled)   //ADS private tools
        {
            ADSModeWasDisabled = false;
            genericMessageBox.setLeftBtnDelegate(null);
            genericMessageBox.setRightBtnDelegate(null);
            genericMessageBox.Show(JsonController.GetText(TextID.enter_ads_mode_2, "You have entered ADS Maestro mode!"),
                                   JsonController.GetText(TextID.ok, "OK"), "");
        }

        // The connection state machine runs only while a USB_FTDI instance exists; the mode
        // notices above run regardless.
        if (USB_FTDI.instance != null)
        {
            switch (currentState)
            {
                case States.Idle:
                    // Idle keeps the probe timer at zero and hides the wait box, so entering
                    // WaitingForHWAlive starts a fresh 0.5 s probe interval.
                    _waitingForHWAliveTimeout = 0;
                    pleaseWaitMessage.Hide();
                    break;
                case States.WaitingForHWAlive:
                    // Compared directly rather than through _oneByteIsInTheMailBox. The value
                    // stays until it is reset below or by closeHWConnection.
                    if (rxOneByte == StaticVars.RESP_APP_HW_IS_ALIVE) //Yes, hardware is alive (we saw a byte in our mailbox)
                    {
                        Persister.instance.hardwareIsAlive = true;                        
                        //Hardware is alive but pin was not entered yet, let's get it!
                        if (!Persister.instance.userEnteredCorrectPIN)
                        {
                            Debug.Log("Persister.instance.userEnteredCorrectPIN == false");
                            // Checking the form stops the PIN request from being sent every frame.
                            // Once the form is shown, the state moves to WaitingForPINValidation,
                            // the mailbox is cleared so the alive byte is not seen again, and
                            // _hardwareJustConnected makes CheckCommTimeout re-send the preset
                            // later.
                            if (!enterPinForm.isOnScreen())
                            {
                                enterPinForm.Show();
                                getPINFromHW();
                                currentState = States.WaitingForPINValidation;
                                rxOneByte = 0x00; //Reset MailBox
                                _hardwareJustConnected = true;
                            }
                        } else {//PIN Validated, let's go forward and get the presets from the DSP and send it to the memories in CommManager.
                            Debug.Log("Persister.instance.userEnteredCorrectPIN == true");
                            getFirmwareVersionFromMCU();
                            pleaseWaitMessage.Show(JsonController.GetText(TextID.please_wait_load_data, "Please wait while data is loaded into the app..."), "", "");
                        }
                    } else {
                        // While no alive byte has arrived, a one-byte zero frame is sent every 0.5
                        // s of frame time. txInProgress is cleared first so a send still marked in
                        // progress cannot block the probe. At 60 frames per second that is one
                        // probe about every 30 frames.
                        _waitingForHWAliveTimeout += Time.deltaTime;
                        if (_waitingForHWAliveTimeout > 0.5f)
                        {
                            Debug.Log("Response not received! Re-sending RESET command...");
                            Persister.instance.txInProgress = false;
                            sendDataToHardware(new byte[1]); //Sends RESET command!
                            _waitingForHWAliveTimeout = 0; 
                        }
                    }
                    break;
                case States.WaitingForPINValidation:
                    Debug.Log("States.WaitingForPINValidation");
                    break;
                case States.WaitingForPresetsData:
                    Debug.Log("States.WaitingForPresetsData");
                    break;
                case States.WaitingForAWSService:
                    Debug.Log("States.WaitingForAWSService");
                    break;
                case States.WaitingForEQType:
                    // The EQ type is taken only from a byte flagged as new. The flag is consumed
                    // here so the same byte is not reused, and then channel-name retrieval starts.
                    if (_oneByteIsInTheMailBox)
                    {
                        EQObject.eqType = rxOneByte;
                        _oneByteIsInTheMailBox = false;
                        currentState = States.StartChNameRetrieval;
                    }
                    break;
                case States.StartChNameRetrieval:
                    // Requests the name of input channel _inChNameIdx. Each CMD_MCU_SEND_CH_NAME
                    // reply requests the next name itself, so this state only sends the first
                    // request.
                    getChName(_inChNameIdx, false);
                    currentState = States.WaitingForChannelNaming;
                    break;
                case States.SendSerialNumberToHardware:
                    // The serial number and app-online frames go out on two consecutive frames,
                    // and both expect a reply. Because the serial send resets _lastTimeCmdWasSent,
                    // the app-online command is less than 0.8 s behind and is queued, to be sent
                    // later from CheckCommTimeout.
                    sendSerialNumberToHW();
                    currentState = States.SendAppIsOnline;
                    break;
                case States.SendAppIsOnline:
                    sendAppIsOnlineToHW();
                    setCheckCommTimeout(true);
                    currentState = States.CheckCommTimeout;
                    MemoriesModifier.avoid_memParamChanged_SetTrue(6.0f, true);
                    break;
                case States.CheckCommTimeout:
                    //Resend Preset, so we account for power cycling of the DSP only!
                    if (_hardwareJustConnected) //Also resends delays if power cycle happened.
                    {
                        Persister.instance.txInProgress = false; //We don't care if command was not received, this is just for USB, so it's SAFE to just clear the TX flag like this!
                        MemoriesModifier.sendRecallPresetToHW();
                        MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = true;
                        HeaderPanel.mustShowHardwareOfflineMessage = true;

                        _hardwareJustConnected = false;
                    }

                    //Let's show a please wait message while a long update cmd is active
                    if ((updateInProgress.timeout > 0) && BaseChannelModifier.updateInProgress)
                    {
                        // The countdown runs only while a long update is flagged. When it reaches
                        // zero, or if no timeout was set, the else branch clears the flag, so a
                        // long update holds off the resend logic only for about its timeout.
                        updateInProgress.timeout -= Time.deltaTime;
                    } else
                    {
                        BaseChannelModifier.updateInProgress = false;
                    }

                    // Runs every frame in this state. CMD_MCU_DATA frames keep resetting
                    // commMainTimeout, so only a gap of more than 15 s in live data closes the
                    // link.
                    checkConnectionTimeOut();

                    // The wait box follows a priority order: file-load progress first, then a
                    // pending reply for up to 5 s, then a long update that wants a message.
                    // Otherwise the box is hidden and the pending-reply flag and its timer are
                    // cleared, which also stops the resend logic below from waiting on that reply.
                    if (siteFileLoadedProgress > 0) { //Loaded progress bar
                        pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app...")
                                               + "\n\n" + siteFileLoadedProgress + "% " + JsonController.GetText(TextID.loaded, "loaded"), "", "");
                    }
                    else if (waitingForReplyFromHW && (waitingForHardwareReplyTimeout < 5.0f)) { //Waiting for response from HW (can be a long one!)
                        waitingForHardwareReplyTimeout += Time.deltaTime;
                        pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", "");
                    }
                    else if (BaseChannelModifier.updateInProgress && updateInProgress.showMessage) { //Long update, show during transmission
                        pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", "");
                    }
                    else //Turn off please wait message.
                    {
                        waitingForReplyFromHW = false;
                        waitingForHardwareReplyTimeout = 0.0f;
                        pleaseWaitMessage.Hide();
                    }

                    // Resends only when a send is still in progress, unacknowledged, awaiting a
                    // reply and not part of a long update. After each second without an answer,
                    // dataToResend goes out again, up to cMaxCommRetries times; after that the
                    // command is dropped and the flags are reset.
                    if (Persister.instance.txInProgress && !wasLastCmdReceivedSuccessfully && waitingForReplyFromHW && !BaseChannelModifier.updateInProgress)
                    {
                        if ((sendingCmdTimeout > 1.0f) && (_commRetries < StaticVars.cMaxCommRetries))
                        {
                            Debug.Log("COMM TIMEOUT! Resending cmd...");
                            Persister.instance.txInProgress = false;
                            sendDataToHardware(dataToResend);
                            sendingCmdTimeout = 0;
                            _commRetries++;
                        }
                        else if (_commRetries == StaticVars.cMaxCommRetries)
                        {
                            Debug.Log("ERROR!!! >> Cmd was not received!");
                            Persister.instance.txInProgress = false;
                            _commRetries = 0;
                            sendingCmdTimeout = 0;
                            waitingForReplyFromHW = false; //Mainly for ADS mode.
                        }
                        else //Count for the timeout only when we are actually waiting for a reply from the HW..
                        {   
                            sendingCmdTimeout += Time.deltaTime;
                        }
                    }
                    else
                    {
                        // With nothing pending, the tx flag and retry counters are reset and the
                        // oldest queued command is offered to the paced overload as a queued
                        // command. It leaves the queue only if it is actually sent.
                        Persister.instance.txInProgress = false;
                        sendingCmdTimeout = 0;
                        _commRetries = 0;
                        //Send queued cmds.
                        if (_queuedCommandsIdx > 0)
                        {
                            sendDataToHardware(_queuedCmds[0], true, true);
                        }
                    }
                    break;            
            }

            //Start the update process when the hardware reported a failed previous firmware update
            if ((_runFirmwareAutoUpdate) && !_showingFirmwareAutoUpdateBox 
                                                && (currentState == States.WaitingForHWAlive))
            {
                // Opens only while still probing for the hardware. The showing flag, set inside
                // CallAutoUpdateProcess, stops it from reopening each frame while that flag stays
                // set.
                CallAutoUpdateProcess();
            }
        }
    }

    /// <summary>
    /// Reads the typed PIN, validates it, and hides the form whatever the result. A wrong PIN shows
    /// wrongPinMessage instead.
    /// </summary>
    private void PINFormOKButton()
    {
        string userInput = enterPinForm.getUserInput();
        validatePIN(userInput); 
        enterPinForm.Hide();
    }
    
    /// <summary>
    /// Accepts the PIN if it equals the one read from the hardware or if Persister.isMasterPIN
    /// accepts it; on success it requests the firmware version, which continues the startup chain.
    /// If no PIN has arrived yet, so hardwarePIN is null, nothing happens and the state stays
    /// WaitingForPINValidation.
    /// </summary>
    private void validatePIN(string _userEnteredPIN)
    {
        if (Persister.instance.hardwarePIN != null)
        {
            Debug.Log("Validating entered PIN...");
            if (Persister.instance.hardwarePIN.Equals(_userEnteredPIN) || Persister.instance.isMasterPIN(_userEnteredPIN))
            {
                Debug.Log("Pin OK!");
                Persister.instance.userEnteredCorrectPIN = true;

                //MASTER PIN USED
                if (Persister.instance.isMasterPIN(_userEnteredPIN))
                {
                    Debug.Log("Master pin was entered!");
                    Persister.instance.masterPINWasEntered = true; 
                }
                getFirmwareVersionFromMCU();
                
                pleaseWaitMessage.Show(JsonController.GetText(TextID.please_wait_load_data, "Please wait while data is loaded into the app..."), "", "");
            } else {
                Debug.Log("Pin Wrong!");
                wrongPinMessage.Show(JsonController.GetText(TextID.validate_pin_wrong, "Wrong PIN!\nPlease try again."),
                                     JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }
    
    /// <summary>
    /// Arms or disarms the link watchdog and always restarts its count from zero.
    /// </summary>
    public static void setCheckCommTimeout(bool checkComm)
    {
        commMainTimeout = 0;
        mustCheckCommTimeOut = checkComm;
    }
    
    /// <summary>
    /// Closes the link once more than 15 s pass without commMainTimeout being reset while the
    /// hardware is marked alive, then disarms itself. While hardwareIsAlive is false it only keeps
    /// counting.
    /// </summary>
    private void checkConnectionTimeOut()
    {
        if (mustCheckCommTimeOut)
        {
            if ((commMainTimeout > 15) && Persister.instance.hardwareIsAlive)
            {
                Debug.Log("Hardware link is now down >> Connection timed out.");
                closeHWConnection();
                mustCheckCommTimeOut = false;
            }
            commMainTimeout += Time.deltaTime;
        }
    }

    /// <summary>
    /// OK handler shared by the wrong-PIN and not-connected boxes: it closes USB, drops the alive
    /// flag and raises mustReconnectHardware.
    /// </summary>
    private void OKBtnWrongPINMessage()
    {
        closeHWConnection();
        mustReconnectHardware = true; //This way a new process of finding the HW after device will be started.
        Persister.instance.hardwareIsAlive = false; //Enable it again so we can start a new process.
    }

    /// <summary>
    /// Cancelling clears hardwareIsAlive at once. The USB close waits for the OK on
    /// HWNotConnectedMessage.
    /// </summary>
    private void PINFormCancelButton()
    {
        Persister.instance.hardwareIsAlive = false;
        HWNotConnectedMessage.Show(JsonController.GetText(TextID.hardware_not_connected, "Hardware has not been connected."),
                                   JsonController.GetText(TextID.ok, "OK"), "");
    }

    /// <summary>
    /// A one-byte request sent through the one-argument overload; the reply arrives as
    /// CMD_MCU_SEND_PIN.
    /// </summary>
    public static void getPINFromHW()
    {
        byte[] data = new byte[1];
        data[0] = StaticVars.CMD_APP_GET_PIN;
        sendDataToHardware(data);
    }

    /// <summary>
    /// The frame is [command, length, ASCII bytes of the serial]; for "AB12" that is [command, 4,
    /// 'A', 'B', '1', '2']. Encoding.ASCII writes one byte per character, turning non-ASCII
    /// characters into '?', so the byte count matches dataLength. The length byte keeps only the
    /// low 8 bits of the count.
    /// </summary>
    private void sendSerialNumberToHW()
    {
        int dataLength = Persister.instance.HWSerialNumber.Length;
        byte[] data = new byte[dataLength + 2];
        data[0] = StaticVars.CMD_APP_SET_SERIAL_NUMBER;
        data[1] = (byte)dataLength; // + 1 byte for this length!

        byte[] serialNumberData = System.Text.Encoding.ASCII.GetBytes(Persister.instance.HWSerialNumber);
        for (int idx = 0; idx < dataLength; ++idx)
        {
            data[idx + 2] = serialNumberData[idx];
        }
        sendDataToHardware(data, true);
    }

    /// <summary>
    /// Sent expecting a reply, so it goes through the paced overload and can be queued.
    /// </summary>
    public static void sendAppIsOnlineToHW()
    {
        byte[] data = new byte[1];
        data[0] = StaticVars.CMD_APP_MAC_APP_IS_ONLINE;
        sendDataToHardware(data, true);
    }

    /// <summary>
    /// Continues the startup chain. The reply is CMD_MCU_PRESETS_DATA, whose decoding depends on
    /// the channel counts set by the firmware-version reply.
    /// </summary>
    static void getPresetsDataFromHW()
    {
        byte[] data = new byte[1];
        data[0] = StaticVars.GET_APP_PRESETS_DATA;
        sendDataToHardware(data);
    }
    
    /// <summary>
    /// Entry point for each received frame: _rxData[0] selects the reply type and the rest is its
    /// payload. Most cases clear txInProgress and waitingForReplyFromHW and set
    /// wasLastCmdReceivedSuccessfully, which lets the next send go out and stops the resend logic.
    /// Frames whose first byte matches no case are ignored.
    /// </summary>
    public static void processCmd(int _rxDataLength, List<byte> _rxData)
    {
        if (_rxDataLength > 0) //must be > 0 and <= MAX_LENGTH_RX_BUFFER
        {
            switch (_rxData[0])
            {
                case StaticVars.CMD_MCU_RECEIVED_SUCCESS:
                    Debug.Log("CMD_MCU_RECEIVED_SUCCESS");
                    wasLastCmdReceivedSuccessfully = true;
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    break;
                // A confirmed factory reset restores device defaults and sets the global RTA
                // scales. Every preset slot is then overwritten through storePreset, the view is
                // refreshed and the wait box is closed.
                case StaticVars.CMD_MCU_RESET_HW_SETTINGS_SUCCESS:
                    Debug.Log("CMD_MCU_RESET_HW_SETTINGS_SUCCESS");
                    Persister.instance.setDeviceDefaultValues();
                    //Changing global RTA values as well
                    Persister.instance.inputRTAScale = 2;
                    Persister.instance.outputRTAScale = 2;
                    for (int m = 0; m < StaticVars.cMaxNumPresets; m++) {
                        MemoriesModifier.storePreset(m);
                    }
                    ViewSelectorPanel.mustUpdateSelectedDevice = true;
                    HeaderPanel.pleaseWaitMessage.Hide();
                    wasLastCmdReceivedSuccessfully = true;
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    break;
                case StaticVars.CMD_MCU_INPUT_GAINS:
                    Debug.Log("CMD_MCU_INPUT_GAINS");
                    break;
                // Copies up to cMaxPINLength payload bytes after the command byte, leaving zeros
                // where the frame is shorter, then removes the NULs. With a length of 4 and
                // payload "AB", the buffer is 'A','B',0,0 and the stored PIN is "AB".
                case StaticVars.CMD_MCU_SEND_PIN:
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    Debug.Log("CMD_MCU_SEND_PIN");
                    byte[] pinBytes = new byte[StaticVars.cMaxPINLength];
                    for (int idx = 0; idx < StaticVars.cMaxPINLength; ++idx)
                    {
                        if (idx + 1 < _rxData.Count)
                        {
                            pinBytes[idx] = _rxData[idx + 1];
                        }
                    }
                    Persister.instance.hardwarePIN = System.Text.Encoding.ASCII.GetString(pinBytes, 0,
                                                                             StaticVars.cMaxPINLength);
                    Persister.instance.hardwarePIN = Persister.instance.hardwarePIN.Replace("\0", string.Empty); //Removes any missing '\0'.
                    Debug.Log("Rx PIN received.");
                    wasLastCmdReceivedSuccessfully = true;
                    break;
                // Reply to a one-byte query; _oneByteIsInTheMailBox tells WaitingForEQType that
                // the byte is new. The same byte also carries the failed-update signal:
                // RESP_APP_MUST_UPDATE_FIRMWARE raises _runFirmwareAutoUpdate if it is not already
                // set.
                case StaticVars.CMD_MCU_SEND_ONE_BYTE:
                    rxOneByte = _rxData[1];
                    Debug.Log("Received one byte: " + rxOneByte);
                    wasLastCmdReceivedSuccessfully = true;
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    _oneByteIsInTheMailBox = true;
                    //Is previous firmware upagrade currently corrupted?
                    if ((rxOneByte == StaticVars.RESP_APP_MUST_UPDATE_FIRMWARE) && (!_runFirmwareAutoUpdate)){
                        Debug.Log("Run firmware auto-update, after previous wrong update");
                        _runFirmwareAutoUpdate = true;
                    }
                    break;
                // rxTwoBytes is written only here and has no freshness flag, so readers see the
                // last pair received.
                case StaticVars.CMD_MCU_SEND_TWO_BYTES:
                    rxTwoBytes[0] = _rxData[1];
                    rxTwoBytes[1] = _rxData[2];
                    Debug.Log("Received two bytes: " + rxTwoBytes[0] + ", " + rxTwoBytes[1]);
                    wasLastCmdReceivedSuccessfully = true;
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    break;
                // Live status frame, ignored unless USB is connected and the hardware is alive.
                // After the command byte come the input RTA bands, the output RTA bands from index
                // 31, then the online flag, active preset, one accubassLEDStatus byte per output,
                // the clip flag, two level bytes per output, and the acknowledgement and
                // autoconnect bytes. A frame that ends early throws on the List index, and the
                // catch stops decoding, leaving earlier fields updated.
                case StaticVars.CMD_MCU_DATA:
                    if (USB_FTDI.instance.isConnected() && Persister.instance.hardwareIsAlive)
                    {
                        commMainTimeout = 0; //Just to avoid auto-disconnection
                        try {
                            for (int rtaIdx = 0; rtaIdx < StaticVars.cMaxNumRTABands; rtaIdx++)
                            {
                                Persister.instance.inputRTA.rtaData[rtaIdx] = _rxData[rtaIdx + 1];
                            }
                            for (int rtaIdx = 0; rtaIdx < StaticVars.cMaxNumRTABands; rtaIdx++)
                            {
                                Persister.instance.outputRTA.rtaData[rtaIdx] = _rxData[rtaIdx + 30 + 1];
                            }
                            // The flags start right after both RTA blocks; with 30 bands per side
                            // the online flag is at index 61.
                            byte idx = (StaticVars.cMaxNumRTABands * 2) + 1; //Compensating for input and output lengths!
                            Persister.instance.isADSMaestroHWOnline = Convert.ToBoolean(_rxData[idx++]);

                            // A preset change made on the hardware is mirrored by recalling the
                            // same memory locally. An unchanged value does nothing, so each switch
                            // causes one recall.
                            byte _presetFromHW = _rxData[idx++];
                            if (_presetFromHW != Persister.instance.presetFromHW)
                            {
                                Persister.instance.presetFromHW = _presetFromHW;
                                MemoriesModifier.recallPreset(_presetFromHW); //DSP auto mute and fade-in time will kick-in in this line automatically
                                ViewSelectorPanel.mustUpdateSelectedDevice = true;
                            }
                        
                            for (int idxOutCh = 0; idxOutCh < Persister.instance.currentProductMaxNumOutputs; idxOutCh++)
                            {
                                Persister.instance.accubassLEDStatus[idxOutCh] = Convert.ToBoolean(_rxData[idx++]);
                            }
                            Persister.instance.milcClipStatus = Convert.ToBoolean(_rxData[idx++]);

                            // Level bytes map 255 to 0 and 0 to -cOutputLevelRange, through
                            // (b-255)/255 times the range; with a range of 60, byte 204 gives
                            // -12.0. A new left level is applied only when its byte changed and
                            // the result differs from the current level by more than 0.19. In EQ
                            // link state linked, it is copied to the right level too.
                            for (int idxOutCh = 0; idxOutCh < Persister.instance.currentProductMaxNumOutputs; idxOutCh++)
                            {
                                byte _newLevelLeft = _rxData[idx++];
                                if (prevOutputLevelsLeft[idxOutCh] != _newLevelLeft)
                                {
                                    float remoteLevel = (((_newLevelLeft - 255.0f) / 255.0f) * StaticVars.cOutputLevelRange);
                                    if (Math.Abs(Persister.instance.currentDevice.outputChannels[idxOutCh].levelLeft - remoteLevel) > 0.19)
                                    {
                                        Debug.Log("Ch: " + idxOutCh + ", received level: " + _newLevelLeft);
                                        Persister.instance.currentDevice.outputChannels[idxOutCh].levelLeft = remoteLevel;
                                        if ((Persister.instance.currentDevice.outputChannels[idxOutCh].EQLinkState == StaticVars.cEQLinkStateLinked) &&
                                            (Math.Abs(Persister.instance.currentDevice.outputChannels[idxOutCh].levelRight - remoteLevel) > 0.19))
                                        {
                                            Persister.instance.currentDevice.outputChannels[idxOutCh].levelRight = remoteLevel;
                                        }
                                        // The previous byte is stored only when the level is
                                        // applied. A change within 0.19 is therefore compared
                                        // again on the next frame.
                                        prevOutputLevelsLeft[idxOutCh] = _newLevelLeft;
                                        SummingModifier.updateLevelFromACR3 = true;
                                    }                                
                                }

                                // The right byte is decoded the same way but written only for
                                // outputs whose EQLinkState is even or odd. Its previous byte is
                                // stored whenever the difference passes 0.19, even when the level
                                // itself is not written.
                                byte _newLevelRight = _rxData[idx++];
                                if (prevOutputLevelsRight[idxOutCh] != _newLevelRight)
                                {
                                    float remoteLevel = (((_newLevelRight - 255.0f) / 255.0f) * StaticVars.cOutputLevelRange);
                                    if (Math.Abs(Persister.instance.currentDevice.outputChannels[idxOutCh].levelRight - remoteLevel) > 0.19)
                                    {
                                        Debug.Log("Ch: " + idxOutCh + ", received level: " + _newLevelRight);
                                        if ((Persister.instance.currentDevice.outputChannels[idxOutCh].EQLinkState == StaticVars.cEQLinkStateEven) ||
                                            (Persister.instance.currentDevice.outputChannels[idxOutCh].EQLinkState == StaticVars.cEQLinkStateOdd))
                                        {
                                            Persister.instance.currentDevice.outputChannels[idxOutCh].levelRight = remoteLevel;
                                        }
                                        prevOutputLevelsRight[idxOutCh] = _newLevelRight;
                                    }
                                }
                            }
                            // The acknowledgement byte is read only while no acknowledgement is
                            // recorded. Once it is true, waitingForReplyFromHW is cleared so the
                            // wait box and resend logic stop.
                            if (!wasLastCmdReceivedSuccessfully)
                            {
                                wasLastCmdReceivedSuccessfully = Convert.ToBoolean(_rxData[idx++]);
                            }
                            if (wasLastCmdReceivedSuccessfully)
                            {
                                waitingForReplyFromHW = false;
                            }

                            idx++;
                            // A change in streamAutoconnect rebuilds the menu through updateMenu;
                            // an unchanged value does not.
                            bool hasAutoconnectChanged = (Persister.instance.streamAutoconnect != Convert.ToBoolean(_rxData[idx]));
                            Persister.instance.streamAutoconnect = Convert.ToBoolean(_rxData[idx]);
                            if (hasAutoconnectChanged)
                            {
                                Persister.instance.updateMenu();
                            }
                        } catch (Exception e) {
                            Debug.Log("Exception caught @ processCmd(): " + e.Message);
                        }
                    }
                    break;
                // The name is the bytes between the command byte and the frame's last byte,
                // decoded as ASCII. Replies fill the inputs first, up to
                // currentProductMaxNumInputs, then the outputs; each name goes to the live channel
                // and into every memory, and each reply requests the next name. With 4 inputs and
                // 5 outputs, that is 9 replies before the first preset name is requested and the
                // state becomes WaitingForMemoryNaming.
                case StaticVars.CMD_MCU_SEND_CH_NAME:
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    int chNameLength = _rxData.Count - 2;
                    byte[] chNameBytes = new byte[chNameLength];
                    for (int idx = 0; idx < chNameLength; ++idx)
                    {
                        chNameBytes[idx] = _rxData[idx + 1];
                    }
                    string chName = System.Text.Encoding.ASCII.GetString(chNameBytes, 0, chNameLength);
                    if (_inChNameIdx < Persister.instance.currentProductMaxNumInputs)
                    {
                        Persister.instance.currentDevice.inputChannels[_inChNameIdx].chName = chName;
                        for (int m = 0; m < StaticVars.cMaxNumPresets; m++){ //Resetting names for all memories!
                            MemoriesModifier.memories[m].inputChannelMemories[_inChNameIdx].chName = chName;
                        }
                        _inChNameIdx++;
                        if (_inChNameIdx < Persister.instance.currentProductMaxNumInputs)
                        {
                            getChName(_inChNameIdx, false);
                        }
                        else
                        {
                            getChName(_outChNameIdx, true);
                        }
                    }
                    else if (_outChNameIdx < Persister.instance.currentProductMaxNumOutputs)
                    {
                        Persister.instance.currentDevice.outputChannels[_outChNameIdx].chName = chName;
                        for (int m = 0; m < StaticVars.cMaxNumPresets; m++){ //Resetting names for all memories!
                            MemoriesModifier.memories[m].outputChannelMemories[_outChNameIdx].chName = chName;
                        }
                        _outChNameIdx++;
                        if (_outChNameIdx < Persister.instance.currentProductMaxNumOutputs)
                        {
                            getChName(_outChNameIdx, true);
                        }
                        else
                        {
                            getPresetName(_memoryNameIdx);
                            _outChNameIdx = _inChNameIdx = 0;
                            currentState = States.WaitingForMemoryNaming;
                        }
                    }
                    wasLastCmdReceivedSuccessfully = true;
                    break;
                // Each name fills memoriesNames[_memoryNameIdx] and requests the next until
                // cMaxNumPresets names are in. Then preset 0 is recalled, the view is refreshed
                // and the state moves to SendSerialNumberToHardware.
                case StaticVars.CMD_MCU_SEND_PRESET_NAME:
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    int presetNameLength = _rxData.Count - 2;
                    byte[] presetNameBytes = new byte[presetNameLength];
                    for (int idx = 0; idx < presetNameLength; ++idx)
                    {
                        presetNameBytes[idx] = _rxData[idx + 1];
                    }
                    
                    if (_memoryNameIdx < StaticVars.cMaxNumPresets)
                    {
                        string memoryName = System.Text.Encoding.ASCII.GetString(presetNameBytes, 0, presetNameLength);
                        Persister.instance.memoriesNames[_memoryNameIdx] = memoryName;
                        _memoryNameIdx++;
                        if (_memoryNameIdx < StaticVars.cMaxNumPresets)
                        {
                            getPresetName(_memoryNameIdx);
                        } else
                        {
                            _memoryNameIdx = 0;
                            MemoriesModifier.recallPreset(0);
                            ViewSelectorPanel.mustUpdateSelectedDevice = true;
                            currentState = States.SendSerialNumberToHardware;
                        }
                    }
                    wasLastCmdReceivedSuccessfully = true;
                    break;
                // The decoded text loses its final character and is split on "/". "P/v1.29;"
                // becomes product "P" and version "v1.29". Text with no "/" sets only the version
                // and keeps the previous product.
                case StaticVars.CMD_MCU_SEND_FW_VERSION:
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    int fwVersionLength = _rxData.Count - 2;
                    byte[] fwVersionBytes = new byte[fwVersionLength];
                    for (int idx = 0; idx < fwVersionLength; ++idx)
                    {
                        fwVersionBytes[idx] = _rxData[idx + 1];
                    }

                    //Check firmware version, if not the same as the app is expecting, ask for an update!
                    //====================================================
                    string fwVersion = System.Text.Encoding.ASCII.GetString(fwVersionBytes, 0, fwVersionLength);
                    string[] allProductAndVersion = fwVersion.Remove(fwVersion.Length - 1).Split(new[] { "/" }, StringSplitOptions.None);
                    if (allProductAndVersion.Length == 1) //IF THE PRODUCT IS NOT RECEIVED FROM THE BOARD
                    {
                        Persister.instance.hardwareFirmwareVersion = allProductAndVersion[0];
                    }
                    else if (allProductAndVersion.Length > 1)
                    {
                        Persister.instance.hardwareProduct = allProductAndVersion[0];
                        Persister.instance.hardwareFirmwareVersion = allProductAndVersion[1];
                    }
                    // Recognised product spellings set the input and output counts and the device
                    // index that every later parser uses. Dashed and undashed forms are both
                    // accepted, and for three products hardwareProduct is rewritten to a single
                    // spelling. An unrecognised product leaves the previous counts and index in
                    // place.
                    if (Persister.instance.hardwareProduct == "DM-810" || Persister.instance.hardwareProduct == "DM810")
                    {
                        Persister.instance.currentProductMaxNumInputs = 5;
                        Persister.instance.currentProductMaxNumOutputs = 6;
                        Persister.instance.currentDeviceIndex = StaticVars.cDM810;
                    }
                    else if (Persister.instance.hardwareProduct == "DM-608" || Persister.instance.hardwareProduct == "DM608")
                    {
                        Persister.instance.currentProductMaxNumInputs = 4;
                        Persister.instance.currentProductMaxNumOutputs = 5;
                        Persister.instance.currentDeviceIndex = StaticVars.cDM608;
                    } else if (Persister.instance.hardwareProduct == "D4.800" || Persister.instance.hardwareProduct == "D4-800" || Persister.instance.hardwareProduct == "D-4.800") //Same as D-4.800 (value used into the bin file, this fix if the user didn't update device directly)
                    {
                        Persister.instance.hardwareProduct = "D-4.800";
                        Persister.instance.currentProductMaxNumInputs = 3;
                        Persister.instance.currentProductMaxNumOutputs = 3;
                        Persister.instance.currentDeviceIndex = StaticVars.cD4_800;
                    } else if (Persister.instance.hardwareProduct == "D6-1200" || Persister.instance.hardwareProduct == "D-6.1200") //Same as D-6.1200 (value used into the bin file, this fix if the user didn't update device directly)
                    {
                        Persister.instance.hardwareProduct = "D-6.1200";
                        Persister.instance.currentProductMaxNumInputs = 4;
                        Persister.instance.currentProductMaxNumOutputs = 4;
                        Persister.instance.currentDeviceIndex = StaticVars.cD6_1200;
                    } else if (Persister.instance.hardwareProduct == "D5-1300" || Persister.instance.hardwareProduct == "D-5.1300") //Same as D-5.1300 (value used into the bin file, this fix if the user didn't update device directly)
                    {
                        Persister.instance.hardwareProduct = "D-5.1300";
                        Persister.instance.currentProductMaxNumInputs = 4;
                        Persister.instance.currentProductMaxNumOutputs = 4;
                        Persister.instance.currentDeviceIndex = StaticVars.cD5_1300;
                    }

                    // checkFirmwareVersion returns true when it has opened a firmware dialog. The
                    // state then waits in Idle and the dialog buttons decide how to continue;
                    // false goes straight to the presets request.
                    HeaderPanel.ChangeProduct(Persister.instance.currentDeviceIndex); //This function already refreshes the device.
                    if (!checkFirmwareVersion())
                    {
                        getPresetsDataFromHW();
                        currentState = States.WaitingForPresetsData;
                    }
                    else
                    {
                        currentState = States.Idle;
                    }
                    wasLastCmdReceivedSuccessfully = true;
                    break;
                // From index 1, for each of the cMaxNumPresets memories: 8 bytes per input, then
                // 32 + 2·cMaxNumEQBands bytes per output, then one final gain flag. Every field
                // has a fixed width whether the channel is mono or stereo, and the padding skips
                // keep later offsets aligned; with 10 bands an output takes 52 bytes.
                case StaticVars.CMD_MCU_PRESETS_DATA:
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    Debug.Log("CMD_MCU_PRESETS_DATA");

                    int idxPresetData = 1;
                    for (int m = 0; m < StaticVars.cMaxNumPresets; m++)
                    {
                        //Let's copy everything to every memory to check for the save button status
                        for (int idxInCh = 0; idxInCh < Persister.instance.currentProductMaxNumInputs; idxInCh++)
                        {
                            // The gain byte maps linearly from -20 (byte 0) to +12 (byte 255)
                            // through (32/255)·b - 20; byte 128 gives about -3.94.
                            MemoriesModifier.memories[m].inputChannelMemories[idxInCh].inputGain = (float)((32 / 255.0) * _rxData[idxPresetData++] - 20.0);
                            MemoriesModifier.memories[m].inputChannelMemories[idxInCh].muteOn = Convert.ToBoolean(_rxData[idxPresetData++]);
                            // Whether a channel is mono comes from the JSONReader device
                            // description, not from the frame.
                            byte curIndex = Persister.instance.currentDeviceIndex;
                            if (!JSONReader.instance.devices[curIndex].inputChannels[idxInCh].isChMono)
                            {
                                // Delays are little-endian 16-bit counts divided by 0xFFFF to give
                                // 0 to 1; bytes 0xFF,0x7F give 32767, about 0.49999. A mono
                                // channel reads one count and skips the second pair, keeping the
                                // stereo width.
                                UInt16 leftDelayInSamples = (UInt16)((_rxData[idxPresetData]) | (_rxData[idxPresetData + 1] << 8));
                                MemoriesModifier.memories[m].inputChannelMemories[idxInCh].leftDelay = leftDelayInSamples/((float)0xFFFF);
                                idxPresetData += 2;
                                UInt16 rightDelayInSamples = (UInt16)((_rxData[idxPresetData]) | (_rxData[idxPresetData + 1] << 8));
                                MemoriesModifier.memories[m].inputChannelMemories[idxInCh].rightDelay = rightDelayInSamples/((float)0xFFFF);
                                idxPresetData += 2;
                            }
                            else
                            {
                                UInt16 monoDelayInSamples = (UInt16)((_rxData[idxPresetData]) | (_rxData[idxPresetData + 1] << 8));
                                MemoriesModifier.memories[m].inputChannelMemories[idxInCh].monoDelay = monoDelayInSamples / ((float)0xFFFF);
                                idxPresetData += 4;
                            }
                            // Each input has two phase bytes; a mono channel uses the first and
                            // skips the second.
                            if (!JSONReader.instance.devices[curIndex].inputChannels[idxInCh].isChMono)
                            {
                                MemoriesModifier.memories[m].inputChannelMemories[idxInCh].left180DegOn = Convert.ToBoolean(_rxData[idxPresetData++]);
                                MemoriesModifier.memories[m].inputChannelMemories[idxInCh].right180DegOn = Convert.ToBoolean(_rxData[idxPresetData++]);
                            }
                            else
                            {
                                MemoriesModifier.memories[m].inputChannelMemories[idxInCh].mono180degOn = Convert.ToBoolean(_rxData[idxPresetData++]);
                                idxPresetData++;
                            }
                        }
                        for (int idxOutCh = 0; idxOutCh < Persister.instance.currentProductMaxNumOutputs; idxOutCh++)
                        {
                            // Output level bytes use the same mapping as live data, range·(b/255 -
                            // 1), so 255 is 0 and 0 is -cOutputLevelRange.
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].levelLeft = 
                                                  (float)(StaticVars.cOutputLevelRange * ((_rxData[idxPresetData++] / 255.0f) - 1.0));
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].levelRight = 
                                                  (float)(StaticVars.cOutputLevelRange * ((_rxData[idxPresetData++] / 255.0f) - 1.0));
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].muteOnLeft = Convert.ToBoolean(_rxData[idxPresetData++]);
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].muteOnRight = Convert.ToBoolean(_rxData[idxPresetData++]);
                            byte curIndex = Persister.instance.currentDeviceIndex;
                            if (!JSONReader.instance.devices[curIndex].outputChannels[idxOutCh].isChMono)
                            {
                                UInt16 leftDelayInSamples = (UInt16)((_rxData[idxPresetData]) | (_rxData[idxPresetData + 1] << 8));
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].leftDelay = leftDelayInSamples /( (float)0xFFFF);
                                idxPresetData += 2;
                                UInt16 rightDelayInSamples = (UInt16)((_rxData[idxPresetData]) | (_rxData[idxPresetData + 1] << 8));
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].rightDelay = rightDelayInSamples / ((float)0xFFFF);
                                idxPresetData += 2;
                            }
                            else
                            {
                                UInt16 monoDelayInSamples = (UInt16)((_rxData[idxPresetData]) | (_rxData[idxPresetData + 1] << 8));
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].monoDelay = monoDelayInSamples / ((float)0xFFFF);
                                idxPresetData += 4;
                            }
                            // The non-short-circuit | evaluates both reads, so two bytes are
                            // always consumed. Either side being inverted marks the output
                            // inverted.
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh]._180degOn =
                                                                Convert.ToBoolean(_rxData[idxPresetData++]) |
                                                                Convert.ToBoolean(_rxData[idxPresetData++]);

                            // Five summing flags become a comma-separated list of input numbers;
                            // flags 1,0,1,0,0 give "0,2". The first flag writes "0" with no comma,
                            // and each later one appends ",n".
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].inputSummingChannels = ""; // Reset
                            if (Convert.ToBoolean(_rxData[idxPresetData++]))
                            {
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].inputSummingChannels = "0"; //Add DSP input
                            }
                            if (Convert.ToBoolean(_rxData[idxPresetData++]))
                            {
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].inputSummingChannels += ",1";
                            }
                            if (Convert.ToBoolean(_rxData[idxPresetData++]))
                            {
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].inputSummingChannels += ",2";
                            }
                            if (Convert.ToBoolean(_rxData[idxPresetData++]))
                            {
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].inputSummingChannels += ",3";
                            }
                            if (Convert.ToBoolean(_rxData[idxPresetData++]))
                            {
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].inputSummingChannels += ",4";
                            }

                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].ACR3LevelOn = Convert.ToBoolean(_rxData[idxPresetData++]);
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].monoOn = Convert.ToBoolean(_rxData[idxPresetData++]);
                            // A slope byte equal to 12 sets the 12 dB flag; any other value clears
                            // it.
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].xoverLowSlope12dB = (_rxData[idxPresetData++] == 12);
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].xoverHighSlope12dB = (_rxData[idxPresetData++] == 12);
                            // Each crossover frequency is the low two bytes of a 4-byte
                            // little-endian field; 0xE8,0x03 give 1000, and the other two bytes
                            // are skipped.
                            int lowFreqCut = (_rxData[idxPresetData + 1] << 8 | _rxData[idxPresetData]);
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].xoverLowFreq = lowFreqCut;
                            idxPresetData += 4;
                            int highFreqCut = (_rxData[idxPresetData + 1] << 8 | _rxData[idxPresetData]);
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].xoverHighFreq = highFreqCut;
                            idxPresetData += 4;
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].accubassThres = _rxData[idxPresetData++] / 255.0f; //We need (0...1) in JSON, but 0...255 in HW
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].accubassLevel = _rxData[idxPresetData++] / 255.0f; //We need (0...1) in JSON, but 0...255 in HW
                            // EQ gains map 0 to 255 onto -12 to +12 dB in steps of 0.09411765,
                            // rounded to one decimal. Byte 255 gives 12.0, and byte 128 gives
                            // 0.047, which rounds to 0.0. All left bands come first, then all
                            // right bands.
                            for (int eqIdx = 0; eqIdx < StaticVars.cMaxNumEQBands; eqIdx++)
                            {
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].EQValuesLeft[eqIdx] =
                                    (float)(Math.Round( (0.09411765f * _rxData[idxPresetData++] - 12.0f),
                                                         1, MidpointRounding.AwayFromZero));
                            }
                            for (int eqIdx = 0; eqIdx < StaticVars.cMaxNumEQBands; eqIdx++)
                            {
                                MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].EQValuesRight[eqIdx] =
                                    (float)(Math.Round( (0.09411765f * _rxData[idxPresetData++] - 12.0f),
                                                        1, MidpointRounding.AwayFromZero));
                            }
                            // The routing bytes are hardware codes, translated into list positions
                            // by getADSOutputRoutingIndex.
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].EQLinkState = _rxData[idxPresetData++];
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].ADSOutputRoutingLeft
                                                                                        = getADSOutputRoutingIndex(_rxData[idxPresetData++]);
                            MemoriesModifier.memories[m].outputChannelMemories[idxOutCh].ADSOutputRoutingRight
                                                                                        = getADSOutputRoutingIndex(_rxData[idxPresetData++]);
                        }
                    }
                    
                    // The last byte of the frame, read after all memories.
                    Persister.instance.ADSInputGainIsNotDefault = Convert.ToBoolean(_rxData[idxPresetData++]);
                    Debug.Log("ADS Default Gain Input = " + Persister.instance.ADSInputGainIsNotDefault);

                    // Next request in the startup chain. The linking reply then requests the EQ
                    // type.
                    getChLinkingAndBypassesFromHW();
                    currentState = States.WaitingForChLinkAndBypasses;
                    
                    wasLastCmdReceivedSuccessfully = true;
                    break;
                case StaticVars.CMD_MCU_RECEIVED_UNKNOWN_CMD:
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;
                    Debug.Log("CMD_MCU_RECEIVED_UNKNOWN_CMD");
                    break;
                // For each memory: one accubass bypass byte per output, one EQ bypass byte per
                // output, then 2 or 3 link flags depending on the product. With 5 outputs and 2
                // flags, a memory takes 12 bytes. The exact product comparisons match because
                // checkFirmwareVersion already rewrote undashed names to the dashed form.
                case StaticVars.CMD_MCU_LINKING_AND_BYPASSES:
                    Debug.Log("CMD_MCU_LINKING_AND_BYPASSES");
                    int idxLinkData = 1;
                    Persister.instance.txInProgress = false;
                    waitingForReplyFromHW = false;

                    for (int m = 0; m < StaticVars.cMaxNumPresets; m++)
                    {
                        for (int ch = 0; ch < Persister.instance.currentProductMaxNumOutputs; ch++)
                        {
                            MemoriesModifier.memories[m].outputChannelMemories[ch].accubassBypassOn =
                                                                        Convert.ToBoolean(_rxData[idxLinkData++]);
                        }
                        for (int ch = 0; ch < Persister.instance.currentProductMaxNumOutputs; ch++)
                        {
                            MemoriesModifier.memories[m].outputChannelMemories[ch].EQBypass =
                                                                        Convert.ToBoolean(_rxData[idxLinkData++]);
                        }
                        if (Persister.instance.hardwareProduct == "DM-608")
                        {
                            MemoriesModifier.memories[m].chLinking.link34_56 = Convert.ToBoolean(_rxData[idxLinkData++]);
                            MemoriesModifier.memories[m].chLinking.link7_8 = Convert.ToBoolean(_rxData[idxLinkData++]);
                        } else if ((Persister.instance.hardwareProduct == "D-6.1200") || (Persister.instance.hardwareProduct == "D-5.1300")) {
                            MemoriesModifier.memories[m].chLinking.link12_34 = Convert.ToBoolean(_rxData[idxLinkData++]);
                            MemoriesModifier.memories[m].chLinking.link56_78 = Convert.ToBoolean(_rxData[idxLinkData++]);
                        } else
                        {
                            MemoriesModifier.memories[m].chLinking.link12_34 = Convert.ToBoolean(_rxData[idxLinkData++]);
                            MemoriesModifier.memories[m].chLinking.link56_78 = Convert.ToBoolean(_rxData[idxLinkData++]);
                            MemoriesModifier.memories[m].chLinking.link9_10 = Convert.ToBoolean(_rxData[idxLinkData++]);
                        }
                    }

                    // The EQ type returns as a one-byte reply and is consumed in the
                    // WaitingForEQType case of Update.
                    getEQTypeFromDSPs();
                    currentState = States.WaitingForEQType;                    
                    
                    wasLastCmdReceivedSuccessfully = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Sets the showing flag before opening the box, so Update does not call this again while the
    /// flag is set.
    /// </summary>
    public void CallAutoUpdateProcess()
    {
        _showingFirmwareAutoUpdateBox = true;
        FWAutoUpdate.Show();
    }

    /// <summary>
    /// Maps hardware routing codes to positions 0 to 22 in listing order. A code not listed maps to
    /// 0, the same as an unused channel.
    /// </summary>
    static byte getADSOutputRoutingIndex(byte outputRoutingCode)
    {
        //Must match the same ADS definition in ADSController.h
        switch (outputRoutingCode)
        {
            case StaticVars.ADS_OUTPUT_ROUTING_CHANNEL_NOT_USED:
                return 0;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_FULL_RANGE:
                return 1;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_FULL_RANGE:
                return 2;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_TWEETER:
                return 3;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_TWEETER:
                return 4;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_MID:
                return 5;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID:
                return 6;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_MID_HI:
                return 7;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID_HI:
                return 8;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_LEFT_WOOFER:
                return 9;
            case StaticVars.ADS_OUTPUT_ROUTING_FRONT_RIGHT_WOOFER:
                return 10;
            case StaticVars.ADS_OUTPUT_ROUTING_REAR_LEFT_FULL_RANGE:
                return 11;
            case StaticVars.ADS_OUTPUT_ROUTING_REAR_RIGHT_FULL_RANGE:
                return 12;
            case StaticVars.ADS_OUTPUT_ROUTING_REAR_LEFT_TWEETER:
                return 13;
            case StaticVars.ADS_OUTPUT_ROUTING_REAR_RIGHT_TWEETER:
                return 14;
            case StaticVars.ADS_OUTPUT_ROUTING_REAR_LEFT_WOOFER:
                return 15;
            case StaticVars.ADS_OUTPUT_ROUTING_REAR_RIGHT_WOOFER:
                return 16;
            case StaticVars.ADS_OUTPUT_ROUTING_CENTER_FULL_RANGE:
                return 17;
            case StaticVars.ADS_OUTPUT_ROUTING_CENTER_TWEETER:
                return 18;
            case StaticVars.ADS_OUTPUT_ROUTING_CENTER_WOOFER:
                return 19;
            case StaticVars.ADS_OUTPUT_ROUTING_SUBWOOFER:
                return 20;
            case StaticVars.ADS_OUTPUT_ROUTING_LEFT_SUBWOOFER:
                return 21;
            case StaticVars.ADS_OUTPUT_ROUTING_RIGHT_SUBWOOFER:
                return 22;
        }
        return 0;
    }

    /// <summary>
    /// Finds a bundled .bin whose name starts with the connected product and compares its version
    /// number with the hardware's. It returns true only after opening a dialog: an update offer
    /// when the bundled file is newer, or a warning when the hardware is newer. Equal versions, no
    /// matching file, or any exception return false.
    /// </summary>
    static bool checkFirmwareVersion() {
        try
        {
            bool isFirmwareUpdateFound = false;

            // Directory.GetFiles with a pattern searches only the top level of
            // Application.dataPath.
            string appDir = UnityEngine.Application.dataPath;
            Debug.Log("checkFirmwareVersion() >> appDir: " + appDir);
            string[] appFiles = Directory.GetFiles(appDir, "*.bin");

            // Undashed names are rewritten to the dashed form used in file names, and an empty
            // product falls back to the first of those names.
            bool isProductFile = false;
            if (Persister.instance.hardwareProduct == "DM810")
            {
                Persister.instance.hardwareProduct = "DM-810";
            }
            else if (Persister.instance.hardwareProduct == "DM608")
            {
                Persister.instance.hardwareProduct = "DM-608";
            } else if (Persister.instance.hardwareProduct == "") //This hack happens when a D-4.800 device was unplugged and plugged into a DM-810 or DM-608 before a new preset was loaded (possible cauase is setting all devices to default). If this happens, we should also fresh all device variabes. Otherwise will look for a TIva file which is not correct!.
            {
                Persister.instance.hardwareProduct = "DM-810";
            }
            // Builds the file name the hardware's own firmware would have, used only to extract
            // its version below. An unrecognised product leaves it empty.
            string fullHW_FirmwareVersion = "";
            if (Persister.instance.hardwareProduct == "DM-810")
            {
                fullHW_FirmwareVersion = "DM-810_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
            } else if (Persister.instance.hardwareProduct == "DM-608")
            {
                fullHW_FirmwareVersion = "DM-608_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
            } else if (Persister.instance.hardwareProduct == "D-4.800")
            {
                fullHW_FirmwareVersion = "D-4.800_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
            }
            else if (Persister.instance.hardwareProduct == "D-6.1200")
            {
                fullHW_FirmwareVersion = "D-6.1200_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
            }
            else if (Persister.instance.hardwareProduct == "D-5.1300")
            {
                fullHW_FirmwareVersion = "D-5.1300_TIVA_" + Persister.instance.hardwareFirmwareVersion + ".bin";
            }

            Debug.Log("checkFirmwareVersion() >> fullHW_FirmwareVersion: " + fullHW_FirmwareVersion);
            foreach (string file in appFiles)
            {   
                //DM-810_TIVA_v1.29
                string[] localFileSplitted = file.Split(new[] {"/"}, StringSplitOptions.None);
                // Takes the text after the last "/" of the path and uses its first "_" field as
                // the product.
                string[] firmwareBinarySplit = localFileSplitted[localFileSplitted.Length - 1].Split(new[] { "_" }, StringSplitOptions.None);
                string localFirmwareProduct = firmwareBinarySplit[0];
                Debug.Log("checkFirmwareVersion() >> localFirmwareProduct: " + localFirmwareProduct);
                if (localFirmwareProduct == Persister.instance.hardwareProduct)
                {
                    isProductFile = true;

                    //Compare hardware product
                    string[] localFileVersion = localFileSplitted[localFileSplitted.Length - 1].Split(new[] {"_"}, StringSplitOptions.None);
                    string[] hardwareFirmwareVersion = fullHW_FirmwareVersion.Split(new[] {"_"}, StringSplitOptions.None);

                    // The version drops its first character and the last four, then the dots:
                    // "v1.29.bin" becomes "1.29." and then 129. The hardware name follows the same
                    // pattern, so the two integers compare directly.
                    int localFileInt = int.Parse(localFileVersion[localFileVersion.Length - 1].Substring(1, localFileVersion[localFileVersion.Length-1].Length - 4).Replace(".", ""));
                    int hardwareFileInt = int.Parse(hardwareFirmwareVersion[localFileVersion.Length - 1].Substring(1, hardwareFirmwareVersion[hardwareFirmwareVersion.Length - 1].Length - 4).Replace(".", ""));

                    if (hardwareFileInt < localFileInt)
                    {
                        Debug.Log("checkFirmwareVersion() >> Found binary: " + localFileSplitted[localFileSplitted.Length - 1]);
                        genericMessageBox.setLeftBtnDelegate(updateFirmwareNoMessageBox);
                        genericMessageBox.setRightBtnDelegate(updateFirmwareYesMessageBox);
                        genericMessageBox.Show(JsonController.GetText(TextID.new_firmware_version_ready,
                                                                      "There's a new firmware version ready to be loaded into your processor.\n\n" +
                                                                      "Would you like to continue?"), JsonController.GetText(TextID.no, "No"),
                                                                      JsonController.GetText(TextID.yes, "Yes"));

                        // The chosen path is left for FWBinaryManager, which the Yes button starts
                        // through updateFirmwareYesMessageBox.
                        FWBinaryManager.firmwarePath = file; //Let's load the local new firmware in TIVA!
                        isFirmwareUpdateFound = true;
                    } else {
                        // A hardware version newer than the bundled file also returns true, after
                        // a warning whose OK continues the preset load.
                        if (hardwareFileInt > localFileInt)//For having a better semantic representation, DSP's must always be > than App in order to app stay functional!
                        {
                            genericMessageBox.setLeftBtnDelegate(updateFirmwareOkMessageBox);
                            genericMessageBox.setRightBtnDelegate(null);
                            genericMessageBox.Show(JsonController.GetText(TextID.error_validating_firmware_needed, 
                                                                          "The version of the firmware installed in your DSP processor is not the one the app expects.\n" + 
                                                                          "Please update it as soon as possible!"), JsonController.GetText(TextID.ok, "OK"), "");
                            isFirmwareUpdateFound = true;
                        }
                    }
                    // Only the first file whose product matches is compared, because the loop
                    // returns on it.
                    return isFirmwareUpdateFound;
                }
            }

            if (!isProductFile)
            {
                Debug.Log("checkFirmwareVersion() >> Firmware binary not found!");
            }
        }
        catch (Exception e)
        {
            Debug.Log("Exception @ checkFirmwareVersion(): " + e.Message);
        }
        return false;
    }

    /// <summary>
    /// Yes hands control to FWBinaryManager by setting its state; the presets request is not sent
    /// here.
    /// </summary>
    static void updateFirmwareYesMessageBox()
    {
        FWBinaryManager.state = FWBinaryManager.UpdateState.sendUpdateCmd;
    }

    /// <summary>
    /// No shows a reminder whose OK continues the startup chain without updating.
    /// </summary>
    static void updateFirmwareNoMessageBox()
    {
        genericMessageBox.setLeftBtnDelegate(updateFirmwareOkMessageBox);
        genericMessageBox.setRightBtnDelegate(null);
        genericMessageBox.Show(JsonController.GetText(TextID.please_update_firmware, "Please update the device firmware as soon as possible!"),
                               JsonController.GetText(TextID.ok, "OK"), "");
    }

    /// <summary>
    /// Picks up the startup chain where the firmware-version reply left it.
    /// </summary>
    static void updateFirmwareOkMessageBox()
    {
        //Continue without updating..
        getPresetsDataFromHW();
        currentState = States.WaitingForPresetsData;
    }

    static void errorValidatingFirmwareOkMessageBox()
    {
        //Continue without updating..
        pleaseWaitMessage.Show(JsonController.GetText(TextID.please_wait_load_data, "Please wait while data is loaded into the app..."), "", "");
        getPresetsDataFromHW();
        currentState = States.WaitingForPresetsData;
    }

    /// <summary>
    /// Lists the app bucket asynchronously. On success the callback hides the wait box, collects
    /// every object key and passes them to checkAppVersion; on error it shows a box whose OK sets
    /// WaitingForHWAlive.
    /// </summary>
    static void GetAWSAppList()
    {
        Debug.Log("Fetching all the objects from " + Persister.instance.AppBucketName);
        ListObjectsRequest listRequest = new ListObjectsRequest();
        listRequest.BucketName = Persister.instance.AppBucketName;

        pleaseWaitMessage.Show(JsonController.GetText(TextID.please_wait_aws_connection, "Please wait while the connection with the server is established..."), "", "");
        currentState = States.WaitingForAWSService;
        // The callback runs later, when the listing arrives; until then the state stays
        // WaitingForAWSService.
        AWSClient.ListObjectsAsync(listRequest, (responseObject) =>
        {
            pleaseWaitMessage.Hide();
            if (responseObject.Exception == null)
            {
                Debug.Log(responseObject.Response.S3Objects.Count + " files availables into AWS - Bucket: " + Persister.instance.AppBucketName);
                string[] appFiles = new string[responseObject.Response.S3Objects.Count];
                int idx = 0;
                responseObject.Response.S3Objects.ForEach((file) =>
                {
                    // idx is captured by the lambda and advances once per object, filling appFiles
                    // in listing order. += on a null element stores just the key.
                    appFiles[idx] += (file.Key);
                    Debug.Log(String.Format("{0}\n", appFiles[idx]));
                    idx++;
                });

                checkAppVersion(appFiles);
            }
            else
            {
                Debug.Log("Got AWS Exception");
                genericMessageBox.setLeftBtnDelegate(AWSConnectionErrorMessageBox);
                genericMessageBox.setRightBtnDelegate(null);
                genericMessageBox.Show(JsonController.GetText(TextID.aws_connection_problem, "Can't connect with the server. Please check your internet connection."),
                                       JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
        );
    }

    /// <summary>
    /// Downloads latestApplication into memory, writes it under appDestinationFolder, creating the
    /// folder if it is missing, and offers to install it. A missing response or stream, a path
    /// outside the folder, or an exception shows the download error, whose OK returns to
    /// WaitingForHWAlive.
    /// </summary>
    static void GetAWSAppObject()
    {
        try
        {
            Debug.Log(String.Format("Fetching AWS app file {0} from bucket {1}", Persister.instance.latestApplication, Persister.instance.AppBucketName));
            pleaseWaitMessage.Show(JsonController.GetText(TextID.please_wait_download_app, "Please wait while the new app downloads..."), "", "");
            currentState = States.WaitingForAWSService;
            AWSClient.GetObjectAsync(Persister.instance.AppBucketName, Persister.instance.latestApplication, (responseObj) =>
            {
                pleaseWaitMessage.Hide();
                var response = responseObj.Response;
                string fullFileDestinationPath = getAppDestinationPath(Persister.instance.appDestinationFolder, Persister.instance.latestApplication);

                // fullFileDestinationPath is null when the key resolves outside the folder, and
                // then nothing is written.
                if (response != null && response.ResponseStream != null && fullFileDestinationPath != null)
                {
                    using (var reader = new BinaryReader(response.ResponseStream))
                    {
                        // The whole object is read into one array sized from the stream length
                        // before it is written.
                        byte[] data = reader.ReadBytes((int)response.ResponseStream.Length);
                        if (!System.IO.Directory.Exists(Persister.instance.appDestinationFolder))
                        {
                            DirectoryInfo appDir = new DirectoryInfo(Persister.instance.appDestinationFolder);
                            appDir.Create();
                            // Assigning Attributes replaces the folder's whole attribute set with
                            // Hidden.
                            appDir.Attributes = FileAttributes.Hidden;
                        }
                        UnityEngine.Debug.Log("FullPath=" + fullFileDestinationPath);
                        System.IO.File.WriteAllBytes(fullFileDestinationPath, data);
                    }
                    //Write the content to Hard disk....
                    genericMessageBox.setLeftBtnDelegate(installAppOkMessageBox);
                    genericMessageBox.setRightBtnDelegate(null);
                    genericMessageBox.Show(JsonController.GetText(TextID.aws_download_app_successfully, "The new app was downloaded successfully!\n\n" +
                                                                  "This window will be closed now.\n\n" +
                                                                  "Please click OK in order to continue with the installation."),
                                           JsonController.GetText(TextID.ok, "OK"), "");
                } else
                {
                    UnityEngine.Debug.Log("AWS GetObject error");
                    genericMessageBox.setLeftBtnDelegate(updateAppErrorMessageBox);
                    genericMessageBox.setRightBtnDelegate(null);
                    genericMessageBox.Show(JsonController.GetText(TextID.aws_download_file_problem, "Can't download file from the server. Please check your internet connection."),
                                           JsonController.GetText(TextID.ok, "OK"), "");
                }
            }
            );
        } catch (Exception e)
        {
            Debug.Log("Exception @ checkAppVersion(): " + e.Message);
            genericMessageBox.setLeftBtnDelegate(updateAppErrorMessageBox);
            genericMessageBox.setRightBtnDelegate(null);
            genericMessageBox.Show(JsonController.GetText(TextID.aws_download_file_problem, "Can't download file from server. Please, check your internet connection."), 
                                   JsonController.GetText(TextID.ok, "OK"), "");
        }
    }
    
    //Version format: dm-smart-dsp_osx_11-01-2019_10-19
    //formatted mm-dd-yyyy_hh-mm
    static void checkAppVersion(string[] appFiles) {
        // Keys that contain the fixed app-name prefix are app builds; the text after the prefix is
        // read as month-day-year_hour-minute, with the minute cut at the first "." to drop the
        // extension. A build newer than this one and newer than any build chosen before becomes
        // latestApplication and opens the Yes/No box. A key whose parts do not parse throws, and
        // the catch ends the scan in WaitingForHWAlive.
        try
        {
            // Downloads go to a fixed subfolder of the user's Documents folder, and
            // installAppOkMessageBox resolves the same path.
            Persister.instance.appDestinationFolder = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)), "WelneVan");
            Debug.Log("checkAppVersion() >> appDir: " + Persister.instance.appDestinationFolder);
            bool isNewAppFound = false;
            string year = null, month = null, day = null, hour = null, minute = null;
            DateTime chosenAppRelease = DateTime.MinValue;
            foreach (string file in appFiles)
            {
                // Splitting on the prefix gives more than one part only for keys that contain it;
                // other keys are skipped.
                string[] appFileVersion =  file.Split(new[] {"dm-smart-dsp_osx_"}, StringSplitOptions.None);
                if (appFileVersion.Length > 1) //If version number is present we found a O/S app!
                {
                    Debug.Log("checkAppVersion() >> AWSApplicationFile: " + file);

                    month = appFileVersion[1].Split(new[] { "_" }, StringSplitOptions.None)[0].Split(new[] { "-" }, StringSplitOptions.None)[0];
                    day = appFileVersion[1].Split(new[] { "_" }, StringSplitOptions.None)[0].Split(new[] { "-" }, StringSplitOptions.None)[1];
                    year = appFileVersion[1].Split(new[] { "_" }, StringSplitOptions.None)[0].Split(new[] { "-" }, StringSplitOptions.None)[2];
                    hour = appFileVersion[1].Split(new[] { "_" }, StringSplitOptions.None)[1].Split(new[] { "-" }, StringSplitOptions.None)[0];
                    minute = (appFileVersion[1].Split(new[] { "_" }, StringSplitOptions.None)[1].Split(new[] { "-" }, StringSplitOptions.None)[1]).Split(new[] { "." }, StringSplitOptions.None)[0]; //removes .dmg
                    DateTime awsAppRelease = new DateTime(Int32.Parse(year), Int32.Parse(month), Int32.Parse(day), Int32.Parse(hour), Int32.Parse(minute), 0);
                    // BuildDate is cut to whole minutes, like the parsed date, so both are
                    // compared at minute precision.
                    DateTime localAppRelease = new DateTime(BuildDate.Date().Year, BuildDate.Date().Month, BuildDate.Date().Day, BuildDate.Date().Hour, BuildDate.Date().Minute, 0);
                    
                    if (DateTime.Compare(awsAppRelease, localAppRelease) > 0 && DateTime.Compare(awsAppRelease, chosenAppRelease) > 0) //newer than this build and than any file chosen before
                    {
                        isNewAppFound = true;
                        chosenAppRelease = awsAppRelease;
                        Persister.instance.latestApplication = file;
                        Debug.Log("checkAppVersion() >> Found New App!");
                        genericMessageBox.setLeftBtnDelegate(updateAppNoMessageBox);
                        genericMessageBox.setRightBtnDelegate(updateAppYesMessageBox);
                        genericMessageBox.Show(JsonController.GetText(TextID.new_app_version_ready, 
                                                                      "There's a new version of the app ready to be downloaded and installed.\n\n" +
                                                                      "Would you like to continue?"),
                                               JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                    } else
                    {
                        currentState = States.WaitingForHWAlive; //Let's continue checking if there's any other app to be processed.
                    }
                }
            }
            if (!isNewAppFound)
            {
                Debug.Log("checkAppVersion() >> App file not found!");
                currentState = States.WaitingForHWAlive; //Let's continue checking if there's any other app to be processed.
            }

        }
        catch (Exception e)
        {
            Debug.Log("Exception @ checkAppVersion(): " + e.Message);
            currentState = States.WaitingForHWAlive; //Let's continue checking if there's any other app to be processed.
        }
    }

    /// <summary>
    /// Yes downloads the chosen build.
    /// </summary>
    static void updateAppYesMessageBox()
    {
        GetAWSAppObject();
    }

    /// <summary>
    /// No shows a reminder whose OK moves on to WaitingForHWAlive.
    /// </summary>
    static void updateAppNoMessageBox()
    {
        genericMessageBox.setLeftBtnDelegate(updateAppErrorMessageBox);
        genericMessageBox.setRightBtnDelegate(null);
        genericMessageBox.Show(JsonController.GetText(TextID.please_update_app, "Please update the application as soon as possible!"),
                               JsonController.GetText(TextID.ok, "OK"), "");
    }

    static void updateAppErrorMessageBox()
    {
        currentState = States.WaitingForHWAlive;
    }

    /// <summary>
    /// Launches the downloaded file and then kills the running app at once. A null path from
    /// getAppDestinationPath skips the launch and resumes WaitingForHWAlive.
    /// </summary>
    static void installAppOkMessageBox()
    {
        string appPath = getAppDestinationPath(Persister.instance.appDestinationFolder, Persister.instance.latestApplication);
        if (appPath == null)
        {
            Debug.Log("installAppOkMessageBox() >> Invalid app file name: " + Persister.instance.latestApplication);
            currentState = States.WaitingForHWAlive;
            return;
        }
        System.Diagnostics.Process process = new System.Diagnostics.Process();
        process.StartInfo.FileName = appPath;
        process.Start();
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

    /// <summary>
    /// Returns the full path of fileName inside folder, or null when either argument is empty or
    /// the resolved path leaves the folder. The base gets exactly one trailing separator, so the
    /// prefix test matches whole directory names. With folder /A/B, "x/app.dmg" gives
    /// /A/B/x/app.dmg, while "../BC/app.dmg" resolves to /A/BC/app.dmg, does not start with /A/B/,
    /// and returns null.
    /// </summary>
    private static string getAppDestinationPath(string folder, string fileName)
    {
        if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
        {
            return null;
        }
        string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
        // The ordinal comparison is case-sensitive.
        return fullPath.StartsWith(baseDir, StringComparison.Ordinal) ? fullPath : null;
    }

    static void AWSConnectionErrorMessageBox()
    {
        currentState = States.WaitingForHWAlive;
    }

    /// <summary>
    /// Sends with or without waiting for a reply, never as a queued command.
    /// </summary>
    public static void sendDataToHardware(byte[] data, bool mustWaitForReply)
    {
        sendDataToHardware(data, mustWaitForReply, false);
    }

    /// <summary>
    /// Paced send, which does nothing while hardwareIsAlive is false. A command that expects a
    /// reply marks the link as waiting and goes out only if more than 0.8 s have passed since the
    /// last paced send and no send is in progress; otherwise a new command is queued if there is
    /// room and dropped if not. While a loaded file is being sent, or when no reply is expected, 25
    /// ms of spacing is enough, and a command sent sooner is dropped instead of queued.
    /// </summary>
    public static void sendDataToHardware(byte[] data, bool mustWaitForReply, bool sendingQueuedCmd)
    {
        if (Persister.instance.hardwareIsAlive)
        {
            if (mustWaitForReply && !Persister.instance.sendingLoadedFileToHW)
            {
                wasLastCmdReceivedSuccessfully = false;
                waitingForReplyFromHW = true;
                if (_lastTimeCmdWasSent > 0.80f && !Persister.instance.txInProgress)
                {
                    // The head entry is removed before sending. With three queued, the count drops
                    // to 2 and entries 1 and 2 move to 0 and 1; data still refers to the command
                    // the caller took from index 0.
                    if (sendingQueuedCmd) //Queued cmds ALWAYS in sendDataToHardware() 'if' cond.
                    {
                        Debug.Log("Sending QUEUED command >> Cmd idx: " + data[0]);
                        if (_queuedCommandsIdx > 0) {
                            _queuedCommandsIdx--;
                            Array.Copy(_queuedCmds, 1, _queuedCmds, 0, _queuedCommandsIdx);
                        }
                    } else
                    {
                        Debug.Log("Sending new command (long wait) >> Cmd idx: " + data[0]);
                    }
                    // _lastTimeCmdWasSent restarts only in this overload, which is what spaces
                    // paced sends apart.
                    sendDataToHardware(data);
                    _lastTimeCmdWasSent = 0;
                } else
                {
                    // A queued command that cannot go yet stays at the head of the queue for a
                    // later frame.
                    if (!sendingQueuedCmd) { //Queue cmd if this is not a queued cmd.
                        Debug.Log("Queueing command! >> Cmd idx: " + data[0]);
                        if (_queuedCommandsIdx < _cMaxNumQueuedCmds)
                        {
                            _queuedCmds[_queuedCommandsIdx++] = data;
                        }
                        else
                        {
                            Debug.Log("Max number of queued cmds reached >> Cmd not queued and discarded.");
                        }
                    }
                }
            } else
            {
                if (_lastTimeCmdWasSent > 0.025f)
                {
                    Debug.Log("Sending command (short wait) >> Cmd idx: " + data[0]);
                    sendDataToHardware(data);
                    _lastTimeCmdWasSent = 0;
                } else
                {
                    Debug.Log("LOST command: " + DateTime.Now);
                }
            }
        }
    }

    /// <summary>
    /// Lowest-level send. While txInProgress is set it refuses the frame, logging only if the
    /// hardware is alive. Otherwise it records the frame for resending, clears the acknowledgement
    /// and mailbox flags, marks the send in progress and passes the bytes to USB_FTDI; the reply
    /// handlers in processCmd clear txInProgress so the next frame can go.
    /// </summary>
    public static void sendDataToHardware(byte[] data)
    {
        if (!Persister.instance.txInProgress)
        {
            dataToResend = data;
            wasLastCmdReceivedSuccessfully = false;
            _oneByteIsInTheMailBox = false;
            Persister.instance.txInProgress = true;
            USB_FTDI.instance.sendDataToHardware(data);
        }
        else
        {
            if (Persister.instance.hardwareIsAlive) { //Device SHOULD be always connected when this happens, always.
                Debug.Log("ERROR!!! >> Trying to send a command when a Tx is already in progress! >> Cmd ID: " + data[0]);
            }
        }
    }

    /// <summary>
    /// Drops the link: marks the hardware not alive, empties both byte mailboxes, closes USB,
    /// raises hardwareWentOffline for didHardwareGoOffline, and returns to Idle.
    /// </summary>
    public void closeHWConnection()
    {
        Persister.instance.hardwareIsAlive = false;
        rxOneByte = 0x00;
        rxTwoBytes[0] = rxTwoBytes[1] = 0x00;
        USB_FTDI.instance.closeHWConnection();
        hardwareWentOffline = true;
        currentState = States.Idle;
    }

    /// <summary>
    /// Read-and-clear: reports a disconnect once, then returns false until the flag is set again.
    /// </summary>
    public static bool didHardwareGoOffline()
    {
        bool returnValue = hardwareWentOffline;
        hardwareWentOffline = false;
        return returnValue;
    }

    /// <summary>
    /// Frame is [request, 1 for output or 0 for input, channel index]; the reply is
    /// CMD_MCU_SEND_CH_NAME.
    /// </summary>
    static void getChName(byte ch, bool isOutput)
    {
        byte[] data = new byte[3];
        data[0] = StaticVars.GET_APP_CH_NAME;
        data[1] = Convert.ToByte(isOutput);
        data[2] = ch;
        sendDataToHardware(data);
    }

    /// <summary>
    /// Frame is [request, preset index]; the reply is CMD_MCU_SEND_PRESET_NAME.
    /// </summary>
    static void getPresetName(byte preset)
    {
        byte[] data = new byte[2];
        data[0] = StaticVars.GET_APP_PRESET_NAME;
        data[1] = preset;
        sendDataToHardware(data);
    }

    /// <summary>
    /// Sent through the one-argument overload, so it is refused while another send is in progress.
    /// </summary>
    public static void sendResetHardwareCmd()
    {
        byte[] data = new byte[1];
        data[0] = StaticVars.CMD_APP_RESET_CONNECTION;
        sendDataToHardware(data);
    }

    /// <summary>
    /// Its reply, CMD_MCU_SEND_FW_VERSION, sets the product and starts the firmware check and the
    /// preset load.
    /// </summary>
    void getFirmwareVersionFromMCU()
    {
        byte[] data = new byte[1];
        data[0] = StaticVars.GET_APP_FIRMWARE_VERSION;
        sendDataToHardware(data);
    }

    /// <summary>
    /// Its reply, CMD_MCU_LINKING_AND_BYPASSES, requests the EQ type next.
    /// </summary>
    static void getChLinkingAndBypassesFromHW()
    {
        byte[] data = new byte[1];
        data[0] = StaticVars.GET_APP_CH_LINKING_BYPASSES;
        sendDataToHardware(data);
    }

    /// <summary>
    /// The answer arrives as a one-byte reply and is read in Update's WaitingForEQType case.
    /// </summary>
    static void getEQTypeFromDSPs()
    {
        byte[] data = new byte[1];
        data[0] = StaticVars.GET_APP_EQ_TYPE;
        sendDataToHardware(data);
    }

    void setADSDefaultInputGain(bool value)
    {
        byte[] data = new byte[2];
        data[0] = StaticVars.CMD_APP_SET_ADS_DEFAULT_GAIN;
        data[1] = Convert.ToByte(value);
        sendDataToHardware(data);
    }

}
