/*
 * Builds one button per input and output channel of the current device, switches between the
 * Input, Output and Dashboard views, and routes each channel click to the matching panel. Device
 * changes arrive through HeaderPanel.onDeviceSelected or the static mustUpdateSelectedDevice flag
 * polled in Update; both rebuild the buttons with Initialize and then re-apply the view. Applying
 * a view re-clicks the remembered button of each enabled container, so OnChannelSelected is where
 * panels are shown and RTA channel indexes recorded. Update sends changed indexes to the hardware,
 * and a rename updates the channel, the current preset memory and the hardware.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ViewSelectorPanel : MonoBehaviour
{

    public enum ActiveView
    {
        None,
        Input,
        Output,
        Dashboard
    }

    public GameObject channelPref;
    public HorizontalLayoutGroup inputChannelsCont;
    public HorizontalLayoutGroup outputChannelsCont;
    public Button inputViewBtn;
    public Button outputViewBtn;
    public Button dashboardViewBtn;
    public Text inputTitle;
    public Text outputTitle;

    public InputPanel inputPanel;
    public OutputPanel outputPanel;
    public DashboardPanel dashboardPanel;

    private List<InputChannel> inputChannels;
    private List<OutputChannel> outputChannels;
    public static ActiveView currentView = ActiveView.None;
    /// <summary>
    /// Each container has one, and it is re-clicked when a view is applied, so a view switch
    /// restores that container's previous selection.
    /// </summary>
    private Button lastInputChannelBtn;
    private Button lastOutputChannelBtn;

    /// <summary>
    /// Set on a channel click; Update compares them with the prev values and sends only the changes
    /// to the hardware.
    /// </summary>
    private int currentRTAInCh = 0, currentRTAOutCh = 0;
    private int prevRTAInCh = 0, prevRTAOutCh = 0;
    /// <summary>
    /// Raised after a channel rename and polled in Update, so the rebuild happens on a later frame
    /// rather than inside the input field's end-edit callback.
    /// </summary>
    public static bool mustUpdateSelectedDevice = false;
    public static bool mustUpdateChsNames = false;

    private void Start()
    {
        if (JSONReader.instance != null) //needed fo editor - check if we already have some data parsed
        {
            // Builds the buttons for the persisted device and opens the Input view, which also
            // clicks the first input channel button.
            Initialize(Persister.instance.currentDevice);
            OnViewSelected(ActiveView.Input);
        }
    }

    private void Initialize(Device device)
    {
        inputChannelsCont.enabled = false;
        outputChannelsCont.enabled = false;

        inputChannels = device.inputChannels;
        outputChannels = device.outputChannels;

        //Destroy previous created channels buttons
        inputChannelsCont.transform.DestroyAllChildren();
        outputChannelsCont.transform.DestroyAllChildren();

        CreateChannelsForContainer<InputChannel>(inputChannels, inputChannelsCont.transform, ActiveView.Input);

        // The device must have at least one channel here; the first button becomes this
        // container's default selection.
        lastInputChannelBtn = inputChannelsCont.transform.GetChild(0).GetComponent<Button>();

        CreateChannelsForContainer<OutputChannel>(outputChannels, outputChannelsCont.transform, ActiveView.Output);

        lastOutputChannelBtn = outputChannelsCont.transform.GetChild(0).GetComponent<Button>();

        inputChannelsCont.enabled = true;
        outputChannelsCont.enabled = true;

        //register button listeneres
        inputViewBtn.onClick.RemoveAllListeners();
        // Each view button is cleared before a listener is added, so repeated Initialize calls
        // leave one handler per button.
        inputViewBtn.onClick.AddListener(() =>
        {
            OnViewSelected(ActiveView.Input);
        });
        outputViewBtn.onClick.RemoveAllListeners();
        outputViewBtn.onClick.AddListener(() =>
        {
            OnViewSelected(ActiveView.Output);
        });

        dashboardViewBtn.onClick.RemoveAllListeners();
        dashboardViewBtn.onClick.AddListener(() =>
        {
            OnViewSelected(ActiveView.Dashboard);
        });

        if (Persister.instance.mustSetDefaultValues) //prevent overwrite imported presets
        {
            // Runs only while the persisted flag is set and then clears it, so later rebuilds keep
            // whatever values are already loaded.
            JSONReader.instance.Initialize();
            Persister.instance.setDeviceDefaultValues(device);
            Persister.instance.mustSetDefaultValues = false;
        }
    }

    void Update()
    {
        if (mustUpdateSelectedDevice)
        {
            // The flag is cleared first, then the buttons are rebuilt for the current device and
            // the stored view is re-applied.
            mustUpdateSelectedDevice = false;
            MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = true;
            Initialize(Persister.instance.currentDevice);
            OnViewSelected(currentView);
        }

        // A change is sent only while ignorePresetFromHWTimeOut is negative; otherwise prev stays
        // unchanged and the index goes out on a later frame. For example, clicking input channel 2
        // makes the next allowed frame send {CMD_APP_SET_RTA_INPUT, 2}.
        if (prevRTAInCh != currentRTAInCh && MemoriesModifier.ignorePresetFromHWTimeOut < 0)
        {
            prevRTAInCh = currentRTAInCh;
            sendRTAInputChToDSPs((byte)currentRTAInCh);
        }

        if (prevRTAOutCh != currentRTAOutCh && MemoriesModifier.ignorePresetFromHWTimeOut < 0)
        {
            prevRTAOutCh = currentRTAOutCh;
            sendRTAOutputChToDSPs((byte)currentRTAOutCh);
        }
    }

    /// <summary>
    /// T must be a Channel type, because each item is cast with as and its chTitle is read.
    /// </summary>
    private void CreateChannelsForContainer<T>(List<T> channels, Transform container, ActiveView view)
    {
        for (int i = 0; i < channels.Count; i++)
        {
            GameObject channelObj = Instantiate(channelPref);
            Channel channel = channels[i] as Channel;
            channelObj.transform.SetParent(container);
            channelObj.transform.localScale = Vector3.one;

            //setup button click event
            Button btn = channelObj.GetComponent<Button>();
            // This copy is made on each pass. Capturing the loop variable i instead would give
            // every lambda the value i has when the loop ends.
            int index = i;
            btn.onClick.AddListener(() =>
            {
                MemoriesModifier.avoid_memParamChanged_SetTrue(.5f, false);
                OnChannelSelected(btn, index, view);
            });

            byte textIdx = 0;
            Text[] texts = channelObj.GetComponentsInChildren<Text>();
            foreach (Text text in texts)
            {
                if (text.name == "HoverText")
                {
                    InputField inputField = btn.GetComponentInChildren<InputField>();

                    // input field on change text delegate
                    inputField.onEndEdit.AddListener((data) =>
                    {
                        // Passes the channel captured on this pass, so the rename reaches the
                        // right channel object.
                        OnValueChangedChName(index, view, channel, btn, text);
                    });

                    //on click delegate for hover text
                    EventTrigger trigger = texts[textIdx].GetComponentInChildren<EventTrigger>();
                    EventTrigger.Entry entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerClick;
                    entry.callback.AddListener((data) => { OnHoverTextClicked((PointerEventData)data, (byte)index, text, inputField); });
                    trigger.triggers.Add(entry);

                    //initialize hover text with the corresponding information
                    if (view == ActiveView.Input)
                    {
                        // The hover text shows the editable chName, while the Label shows chTitle.
                        text.text = inputChannels[index].chName;
                    }
                    else if (view == ActiveView.Output)
                    {
                        text.text = outputChannels[index].chName;
                    }
                }
                else if (text.name == "Label")
                {
                    text.text = channel.chTitle;
                }

                textIdx++;
            }
        }
    }

    private void OnHoverTextClicked(PointerEventData data, byte index, Text hoverText, InputField inputField)
    {
        // Swaps the hover text for the input field and gives the field focus. An empty edit shows
        // the text again, and a non-empty edit triggers a rebuild.
        hoverText.gameObject.SetActive(false);
        inputField.ActivateInputField();
    }

    private void OnValueChangedChName(int chIdx, ActiveView channelView, Channel ch, Button btn, Text hoverText)
    {
        InputField inputField = btn.GetComponentInChildren<InputField>();

        // An empty entry leaves chName unchanged and only shows the hover text again.
        if (inputField.text == "")
        {
            hoverText.gameObject.SetActive(true);
            return;
        }
        else
        {
            ch.chName = inputField.text;
            Persister.instance.globalParamChanged = true;
        }

        if (channelView == ActiveView.Input)
        {
            // The memory is indexed by chNumber, not by the button index, so chNumber must be a
            // valid index into that preset's channel array.
            MemoriesModifier.memories[MemoriesModifier.currentPreset].inputChannelMemories[ch.chNumber].chName = ch.chName;
            sendChNameToMCU(ch.chName, false, ch.chNumber);
        }
        else
        {
            MemoriesModifier.memories[MemoriesModifier.currentPreset].outputChannelMemories[ch.chNumber].chName = ch.chName;
            sendChNameToMCU(ch.chName, true, ch.chNumber);
        }

        // The rebuild runs in the next Update, and the rebuilt buttons take their hover text from
        // the updated chName.
        mustUpdateSelectedDevice = true;
    }

    private void OnViewSelected(ActiveView newView)
    {
        // This is set first because EnableChannelsInContainer, and the clicks it invokes, read
        // currentView.
        currentView = newView;

        //change input view btn image
        Texture2D btnImg = Resources.Load("radioInputViewOff") as Texture2D;
        // Both sprites for each button are loaded from Resources on every call; a missing texture
        // leaves btnImg null and the width access throws.
        Sprite spriteOff = Sprite.Create(btnImg, new Rect(0, 0, btnImg.width, btnImg.height), Vector2.zero);

        btnImg = Resources.Load("radioInputViewOn") as Texture2D;
        Sprite spriteOn = Sprite.Create(btnImg, new Rect(0, 0, btnImg.width, btnImg.height), Vector2.zero);

        inputViewBtn.image.sprite = (currentView == ActiveView.Input) ? spriteOn : spriteOff;

        //change output view btn image
        btnImg = Resources.Load("radioOutputViewOff") as Texture2D;
        Sprite spriteOutOff = Sprite.Create(btnImg, new Rect(0, 0, btnImg.width, btnImg.height), Vector2.zero);

        btnImg = Resources.Load("radioOutputViewOn") as Texture2D;
        Sprite spriteOutOn = Sprite.Create(btnImg, new Rect(0, 0, btnImg.width, btnImg.height), Vector2.zero);

        outputViewBtn.image.sprite = (currentView == ActiveView.Output) ? spriteOutOn : spriteOutOff;

        //change dashboard view btn image
        btnImg = Resources.Load("radioDashboardViewOff") as Texture2D;
        Sprite spriteDashboardOff = Sprite.Create(btnImg, new Rect(0, 0, btnImg.width, btnImg.height), Vector2.zero);

        btnImg = Resources.Load("radioDashboardViewOn") as Texture2D;
        Sprite spriteDashboardOn = Sprite.Create(btnImg, new Rect(0, 0, btnImg.width, btnImg.height), Vector2.zero);

        dashboardViewBtn.image.sprite = (currentView == ActiveView.Dashboard) ? spriteDashboardOn : spriteDashboardOff;

        inputTitle.color = (currentView == ActiveView.Input) ? Color.white : StaticVars.UI_GRAY;
        outputTitle.color = (currentView == ActiveView.Output) ? Color.white : StaticVars.UI_GRAY;

        //change channel buttons
        EnableChannelsInContainer(inputChannelsCont.transform, ActiveView.Input);
        // Input is handled before output. In Dashboard both containers re-click their buttons, so
        // the output channel is loaded into the dashboard last.
        EnableChannelsInContainer(outputChannelsCont.transform, ActiveView.Output);

        if (currentView == ActiveView.Dashboard)
        {
            inputPanel.gameObject.SetActive(false);
            outputPanel.gameObject.SetActive(false);
            dashboardPanel.gameObject.SetActive(true);
        }
    }

    private void EnableChannelsInContainer(Transform container, ActiveView view)
    {
        // Buttons are enabled in their own view and in Dashboard; under None, neither container is
        // enabled and nothing is re-clicked.
        var enableChannelBtns = false;
        if (currentView == view || currentView == ActiveView.Dashboard)
        {
            enableChannelBtns = true;
        }

        for (int i = 0; i < container.childCount; i++)
        {
            var child = container.GetChild(i);
            Button btn = child.GetComponent<Button>();
            btn.image.color = StaticVars.UI_DARK;
            child.GetComponentInChildren<Text>().color = (enableChannelBtns) ? Color.white : StaticVars.UI_GRAY;

            // Disabling the Button component blocks user clicks, but onClick.Invoke below still
            // runs its listeners.
            btn.enabled = enableChannelBtns;
        }

        Button btnToBeSelected = (view == ActiveView.Input) ? lastInputChannelBtn : lastOutputChannelBtn;
        if (enableChannelBtns)
        {
            // Replays the remembered click; for example, switching to Output with output button 3
            // remembered calls OnChannelSelected with index 3.
            btnToBeSelected.onClick.Invoke();
        }
    }

    private void OnChannelSelected(Button btn, int channelIdx, ActiveView channelView)
    {
        //unselect previous channel btn
        foreach (Transform child in (channelView == ActiveView.Input) ? inputChannelsCont.transform : outputChannelsCont.transform)
        {
            Button childBtn = child.GetComponent<Button>();
            // Only the clicked button in its own container is highlighted gray; the other
            // container's highlight is left unchanged.
            childBtn.image.color = (btn == childBtn) ? StaticVars.UI_GRAY : StaticVars.UI_DARK;
        }

        if (channelView == ActiveView.Input)
        {
            lastInputChannelBtn = btn;
            currentRTAInCh = channelIdx;
        }
        else
        {
            lastOutputChannelBtn = btn;
            currentRTAOutCh = channelIdx;
        }

        // The branch follows currentView, not the clicked channel's view, so in Dashboard a click
        // from either container loads that channel into the dashboard.
        switch (currentView)
        {
            case ActiveView.Input:
                inputPanel.gameObject.SetActive(true);
                inputPanel.Initialize(Persister.instance.currentDevice.inputChannels[channelIdx]);
                outputPanel.gameObject.SetActive(false);
                dashboardPanel.gameObject.SetActive(false);
                break;
            case ActiveView.Output:
                outputPanel.gameObject.SetActive(true);
                outputPanel.Initialize(Persister.instance.currentDevice.outputChannels[channelIdx]);
                inputPanel.gameObject.SetActive(false);
                dashboardPanel.gameObject.SetActive(false);
                break;
            case ActiveView.Dashboard:
                dashboardPanel.gameObject.SetActive(true);
                if (channelView == ActiveView.Input)
                {
                    dashboardPanel.InitializeInput(Persister.instance.currentDevice.inputChannels[channelIdx]);
                }
                else
                {
                    dashboardPanel.InitializeOutput(Persister.instance.currentDevice.outputChannels[channelIdx]);
                }
                inputPanel.gameObject.SetActive(false);
                outputPanel.gameObject.SetActive(false);

                break;

            default:
                break;
        }
    }

    private void OnEnable()
    {
        HeaderPanel.onDeviceSelected += OnDeviceSelected;
    }

    private void OnDisable()
    {
        HeaderPanel.onDeviceSelected -= OnDeviceSelected;
    }

    private void OnDeviceSelected(Device device)
    {
        // The flag is set only if it was clear and is cleared only by the call that set it, so an
        // update already in progress keeps it on.
        var updateAlreadyInProgress = false;
        if (BaseChannelModifier.updateInProgress)
        {
            updateAlreadyInProgress = true;
        }
        else
        {
            BaseChannelModifier.updateInProgress = true;
        }

        Initialize(device);

        // Re-applying the stored view after the rebuild re-clicks the first button of each enabled
        // container.
        var view = currentView;
        currentView = ActiveView.None;
        OnViewSelected(view);

        if (!updateAlreadyInProgress)
        {
            BaseChannelModifier.updateInProgress = false;
        }
    }

    #region comm
    private void sendRTAInputChToDSPs(byte inCh)
    {
        // A two-byte message holding the RTA input command and the channel index, which the caller
        // narrows to a byte.
        byte[] bytes = { StaticVars.CMD_APP_SET_RTA_INPUT, inCh };
        CommManager.sendDataToHardware(bytes);
    }

    private void sendRTAOutputChToDSPs(byte outCh)
    {
        byte[] bytes = { StaticVars.CMD_APP_SET_RTA_OUTPUT, outCh };
        CommManager.sendDataToHardware(bytes);
    }

    public static void sendChNameToMCU(string chName, bool isOutput, byte chIdx)
    {
        // Bytes 0 to 2 hold the command, the direction and the channel. The loop writes positions
        // 3 to cChNameMaxLength + 2, which must fit in the 27-byte buffer.
        byte[] bytes = new byte[27];
        bytes[0] = StaticVars.CMD_APP_SET_CH_NAME;
        bytes[1] = Convert.ToByte(isOutput); //bool value as byte | 0x00 = input.; 0x01 = output
        bytes[2] = chIdx; //channel index
        // ASCII encoding turns non-ASCII characters into question marks. Names longer than
        // cChNameMaxLength are cut off, and shorter ones are zero-padded.
        byte[] chNameBytes = Encoding.ASCII.GetBytes(chName);
        for (int i = 0; i < StaticVars.cChNameMaxLength; i++)
        {
            if (i < chNameBytes.Length)
            {
                bytes[i + 3] = chNameBytes[i];
            }
            else
            {
                bytes[i + 3] = 0;
            }
        }

        CommManager.sendDataToHardware(bytes, true);
    }
    #endregion
}
