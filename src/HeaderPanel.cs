/*
 * Runs the application's header bar, which has four dropdowns for product, site/RTA files, tools
 * and help, plus dialogs cloned from prefabs under the scene root. Menu handlers find the picked
 * entry by comparing the dropdown caption with the same localized text used to build that menu.
 * They then either act at once or open a confirmation dialog whose button delegates finish the
 * job. Private *WasSelected flags carry the pending choice from a menu handler to its dialog
 * callback. Update polls the shared Persister state every frame to refresh the connection
 * indicator and product list, and to show warnings requested through the public static flags.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System;
using System.Text;
using UnityEngine.SceneManagement;

public class HeaderPanel : MonoBehaviour
{
    /// <summary>
    /// Language code read in Awake from the "actual_lang" player preference, falling back to "EN"
    /// when that key has never been stored.
    /// </summary>
    private static string currentLang;
    
    /// <summary>
    /// Template cloned twice in InitPanel: once into pinForm for PIN entry and once into inputForm
    /// for the Bluetooth name prompt.
    /// </summary>
    public InputBoxModifier inputBoxPrefab;
    /// <summary>
    /// One PIN dialog shared by the new-file, reset-hardware and change-PIN flows. Each flow
    /// rebinds the prompt and OK/Cancel delegates before Show, so whichever flow configured it last
    /// decides what OK does.
    /// </summary>
    private InputBoxModifier pinForm;
    private InputBoxModifier inputForm;
    
    public Dropdown ProductDropdown;
    public Dropdown SiteFileDropdown;
    public Dropdown ToolsDropdown;
    public Dropdown HelpDropdown;
    /// <summary>
    /// Template cloned six times in InitPanel, one clone for each MessageBox field below.
    /// </summary>
    public MessageBox messageBoxPrefab;
    /// <summary>
    /// Its right (Yes) button is bound once in InitPanel to yesBtnResetHWSettingsMsg. Both the
    /// PIN-checked and the offline reset paths show it.
    /// </summary>
    private MessageBox resetHWSettingsMessage;
    /// <summary>
    /// Shared "parameters changed" dialog for every site-file and RTA action. Its Yes/No callbacks
    /// branch on whichever *WasSelected flag the menu handler set.
    /// </summary>
    private MessageBox paramsChangedMessage;
    private MessageBox autoconnectAudioStreamMessage;
    private MessageBox hardwareWentOfflineMessage;
    /// <summary>
    /// Static so other code can reach it. It is shown with no button captions while a hardware
    /// reset is sent, and this class never hides it.
    /// </summary>
    public static MessageBox pleaseWaitMessage;
    /// <summary>
    /// General-purpose dialog. Button delegates persist between Show calls, so several callers set
    /// them to null first to keep an earlier binding from firing.
    /// </summary>
    private MessageBox messageBox;
    public BluetoothDeviceList BTDeviceList;
    public AboutMenuModifier aboutMenu;

    /// <summary>
    /// Consumed and cleared by resetDeviceSettings, which sends the reset command only while this
    /// is true and the hardware is alive.
    /// </summary>
    private bool _mustResetHardwareSettings;
    /// <summary>
    /// Chooses whether the reset command also resets the PIN: true from the Yes button of the reset
    /// dialog, false from the new-file path.
    /// </summary>
    private bool _mustResetPIN;

    /// <summary>
    /// These flags remember which site-file or RTA action is waiting on paramsChangedMessage. They
    /// are cleared at the start of each site-file menu pick and after either dialog button runs.
    /// </summary>
    private bool _newFileOptionWasSelected;
    private bool _openOptionWasSelected;
    private bool _saveOptionWasSelected;
    private bool _saveAsOptionWasSelected;

    private bool _openRTAOptionWasSelected;
    private bool _saveRTAOptionWasSelected;
    private bool _saveAsRTAOptionWasSelected;
    
    /// <summary>
    /// Pending choice for autoconnectAudioStreamMessage. Both of its buttons clear these flags.
    /// </summary>
    private bool _enableAudioStreamerAutoconnectWasSelected;
    private bool _disableAudioStreamerAutoconnectWasSelected;

    /// <summary>
    /// Kept between showFWBinaryOpenDialog and updateFirmwareYesMessageBox because the confirmation
    /// dialog separates choosing the file from using it.
    /// </summary>
    private string[] binaryPaths;

    /// <summary>
    /// Raised by ChangeProduct with the newly selected device. It starts as an empty delegate so
    /// invoking it with no subscribers does not throw.
    /// </summary>
    public static Action<Device> onDeviceSelected = delegate { };

    /// <summary>
    /// Arms the connection-lost dialog. Update shows it once and clears the flag, and the dialog's
    /// OK button sets it again before asking for a reconnect.
    /// </summary>
    public static bool mustShowHardwareOfflineMessage = false;

    public Image bluetoothStatusImage;

    /// <summary>
    /// Counts new-PIN entries in the change-PIN flow. The first entry is stored and the second is
    /// compared with it. It is zeroed when the flow opens or is cancelled.
    /// </summary>
    private byte _timesPINEntered;

    /// <summary>
    /// Without a JSONReader instance there is no device list for InitPanel, so control goes back to
    /// the loader scene instead of initialising the panel.
    /// </summary>
    void Start()
    {
        if (JSONReader.instance == null)
        {
            SceneManager.LoadScene("AppLoader");
        }
        else
        {
            InitPanel();
        }
    }

    /// <summary>
    /// Awake runs before Start, so currentLang is set before InitPanel builds any menu.
    /// </summary>
    void Awake()
    {
        if (PlayerPrefs.HasKey("actual_lang"))
        {
            currentLang = PlayerPrefs.GetString("actual_lang");
        }
        else
        {
            currentLang = "EN";
        }
    }

    void Update()
    {
        // Hidden shortcut (Left Command + A + C) that only works while hardware is connected and
        // the master PIN has been entered. GetKey reports held keys, so this runs on every frame
        // the combination stays down.
        if (Persister.instance != null && Persister.instance.hardwareIsAlive && Persister.instance.masterPINWasEntered && Input.GetKey(KeyCode.LeftCommand) && Input.GetKey("a") && Input.GetKey("c"))
        {
            // Cancel gets no delegate, so cancelling just closes the prompt. OK hands the text to
            // changeNameBluetoothDevice.
            inputForm.setOKBtnDelegate(changeNameBluetoothDevice);
            inputForm.setCancelBtnDelegate(null);
            inputForm.setPromptText(JsonController.GetText(TextID.bluetooth_serial_number, "Please enter the Bluetooth module serial number:\n(7 chars max)"));
            inputForm.Show();
        }

        if (Persister.instance != null)
        {
            if (Persister.instance.hardwareIsAlive)
            {
                // Connected state: the status image gets the active LED texture, built into a
                // full-size sprite pivoted at its bottom-left corner.
                Texture2D tex = Resources.Load("ledAccuBassActive") as Texture2D;
                Sprite spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                bluetoothStatusImage.sprite = spr;

                // The Arrow children are hidden, and the options are replaced by the connected
                // device's name alone, so while hardware is alive the product can't be picked from
                // the list.
                foreach (var child in ProductDropdown.GetComponentsInChildren<RectTransform>())
                {
                    if (child.name == "Arrow")
                    {
                        child.gameObject.SetActive(false);
                    }
                }
                ProductDropdown.ClearOptions();
                List<string> itemsList = new List<string>();
                itemsList.Add(Persister.instance.currentDevice.name);

                ProductDropdown.AddOptions(itemsList);

                // Other code can ask for a tools-menu rebuild through this Persister flag. It is
                // honoured once and then cleared so the rebuild doesn't repeat every frame.
                if (Persister.instance.mustUpdateToolsMenu)
                {
                    updateToolsMenu();
                    Persister.instance.mustUpdateToolsMenu = false;
                }
            }
            else
            {
                // Disconnected state: inactive texture, arrows shown again, and the full product
                // list restored from JSONReader on every frame.
                Texture2D tex = Resources.Load("ledAccuBassInactive") as Texture2D;
                Sprite spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                bluetoothStatusImage.sprite = spr;

                foreach (var child in ProductDropdown.GetComponentsInChildren<RectTransform>())
                {
                    if (child.name == "Arrow")
                    {
                        child.gameObject.SetActive(true);
                    }
                }
                loadProductNamesInDropdown();
            }
        }

        // Shows the connection-lost dialog only when the USB layer exists, CommManager reports the
        // hardware went offline, and the dialog is armed. Disarming it right away keeps the dialog
        // from reopening every frame.
        if (USB_FTDI.instance != null && CommManager.didHardwareGoOffline() && mustShowHardwareOfflineMessage)
        {
            hardwareWentOfflineMessage.Show(JsonController.GetText(TextID.connection_hardware_lost, "Connection with hardware has been lost!\nPlease check your connections."), JsonController.GetText(TextID.ok, "OK"), "");
            mustShowHardwareOfflineMessage = false;
        }

        // Static request slot where -1 means nothing is pending. Going through
        // updateProductDropdownIndex sets the ignore flag, so the change skips the "change
        // product" confirmation.
        if (newProductDropdownIndex != -1)
        {
            updateProductDropdownIndex(newProductDropdownIndex);
            newProductDropdownIndex = -1;
        }

        // Static request to report a product mismatch between a site file and the hardware. The
        // message names both products, and clearing currentFileName removes the Save entry when
        // the menu is rebuilt.
        if (mustShowFileNotLoadedWarning)
        {
            messageBox.setLeftBtnDelegate(null);
            messageBox.setRightBtnDelegate(null);
            messageBox.Show(JsonController.GetText(TextID.file_not_loaded_warning_1, "The product specified in the site file") + " (" + Persister.instance.siteFileProduct + ") " + JsonController.GetText(TextID.file_not_loaded_warning_2, "doesn't match the hardware currently connected") + " (" + Persister.instance.hardwareProduct + ").\n\n" + JsonController.GetText(TextID.file_not_loaded_warning_3, "File loading aborted!"), JsonController.GetText(TextID.ok, "OK"), "");
            Persister.instance.currentFileName = "";
            updateSiteFileMenu();
            mustShowFileNotLoadedWarning = false;
        }
    }

    /// <summary>
    /// First of the two new-PIN entries, kept until the second entry is compared with it.
    /// </summary>
    private string _firstNewPIN = "";

    /// <summary>
    /// One-time setup. It builds the menus, creates every dialog, and then starts from a fresh
    /// file. Persister.updateMenu is set to updateToolsMenu so code holding the Persister can
    /// rebuild the tools menu without a reference to this panel.
    /// </summary>
    private void InitPanel()
    {
        SiteFileDropdown.ClearOptions();
        updateSiteFileMenu();

        ToolsDropdown.ClearOptions();
        HelpDropdown.ClearOptions();

        loadProductNamesInDropdown();
        updateToolsMenu();
        Persister.instance.updateMenu = updateToolsMenu;

        var itemsHelpList = new List<string>();
        itemsHelpList.Add(JsonController.GetText(TextID.help, "Help"));
        itemsHelpList.Add(JsonController.GetText(TextID.videos, "Videos"));
        itemsHelpList.Add(JsonController.GetText(TextID.privacy_policy, "Privacy policy"));
        itemsHelpList.Add(JsonController.GetText(TextID.about, "About"));
        HelpDropdown.AddOptions(itemsHelpList);

        // Only the product dropdown's listener is added in code. The other dropdowns call their
        // public OnValueChange… handlers through bindings not shown here.
        ProductDropdown.onValueChanged.AddListener(delegate {
            OnValueChangedProductDropdown(ProductDropdown);
        });

        // Each clone is parented to the scene root with worldPositionStays false, so it keeps the
        // prefab's local layout and can draw above the header.
        resetHWSettingsMessage = Instantiate(messageBoxPrefab);
        resetHWSettingsMessage.gameObject.transform.SetParent(this.transform.root, false);
        resetHWSettingsMessage.setRightBtnDelegate(yesBtnResetHWSettingsMsg);

        paramsChangedMessage = Instantiate(messageBoxPrefab);
        paramsChangedMessage.gameObject.transform.SetParent(this.transform.root, false);
        paramsChangedMessage.setRightBtnDelegate(yesBtnParamsChangedMsg);
        paramsChangedMessage.setLeftBtnDelegate(noBtnParamsChangedMsg);

        autoconnectAudioStreamMessage = Instantiate(messageBoxPrefab);
        autoconnectAudioStreamMessage.gameObject.transform.SetParent(this.transform.root, false);
        autoconnectAudioStreamMessage.setRightBtnDelegate(yesBtnAutoconnChangedMsg);
        autoconnectAudioStreamMessage.setLeftBtnDelegate(noBtnAutoconnChangedMsg);
        
        hardwareWentOfflineMessage = Instantiate(messageBoxPrefab);
        hardwareWentOfflineMessage.gameObject.transform.SetParent(this.transform.root, false);
        hardwareWentOfflineMessage.setLeftBtnDelegate(OKBtnHardwareWentOfflineMessage);

        messageBox = Instantiate(messageBoxPrefab);
        messageBox.gameObject.transform.SetParent(this.transform.root, false);

        pleaseWaitMessage = Instantiate(messageBoxPrefab);
        pleaseWaitMessage.gameObject.transform.SetParent(this.transform.root, false);

        pinForm = Instantiate(inputBoxPrefab);
        pinForm.gameObject.transform.SetParent(this.transform.root, false);
        pinForm.setOKBtnDelegate(changePINFormOKButton);
        pinForm.setCancelBtnDelegate(changePINFormCancelButton);
        pinForm.setPromptText(JsonController.GetText(TextID.enter_new_pin, "Please enter new PIN:"));

        inputForm = Instantiate(inputBoxPrefab);
        inputForm.gameObject.transform.SetParent(this.transform.root, false);
        
        // With _mustResetHardwareSettings still false, the startup createNewFile only renames
        // memories and clears change flags. It sends nothing to the hardware.
        _newFileOptionWasSelected = false;
        _saveAsOptionWasSelected = false;

        createNewFile();
    }

    /// <summary>
    /// Options are added in JSONReader.devices order, so a dropdown index is also a device index,
    /// which ChangeProduct and currentDeviceIndex rely on.
    /// </summary>
    private void loadProductNamesInDropdown()
    {
        ProductDropdown.options.Clear();
        List<string> itemsList = new List<string>();
        for (int i = 0; i < JSONReader.instance.devices.Count; i++)
        {
            itemsList.Add(JSONReader.instance.devices[i].name);
        }
        ProductDropdown.AddOptions(itemsList);
    }

    /// <summary>
    /// OK handler for the Bluetooth-name prompt. Names longer than
    /// StaticVars.cMaxBluetoothNameLength are rejected with an error, and nothing is sent. Accepted
    /// names are encoded with Encoding.ASCII, which turns any non-ASCII character into '?', before
    /// they go to the hardware.
    /// </summary>
    private void changeNameBluetoothDevice()
    {
        string result = inputForm.getUserInput();
        inputForm.Hide();
        if (result.Length > StaticVars.cMaxBluetoothNameLength)
        {
            messageBox.Show(JsonController.GetText(TextID.change_bluetooth_name_error, "ERROR!\nBluetooth device's name can't have more than 7 characters.\nDevice's name not updated!"), JsonController.GetText(TextID.ok, "OK"), "");
        }
        else
        {
            messageBox.Show(JsonController.GetText(TextID.change_bluetooth_name_ok, "Bluetooth device's name changed to: ") + result, JsonController.GetText(TextID.ok, "OK"), "");
            byte[] BTName = Encoding.ASCII.GetBytes(result);
            sendBluetoothDeviceNameToHardware(BTName);
        }
    }

    /// <summary>
    /// First step of "New" while hardware is connected. Either the stored hardware PIN or a master
    /// PIN is accepted. On success, messageBox's Yes is bound to
    /// resetHardwareSettingsAndCreateNewFile. When hardwarePIN is still null, nothing is shown at
    /// all.
    /// </summary>
    private void validatePINFormOKButtonNewFile()
    {
        string result = pinForm.getUserInput();
        Debug.Log("PIN entered.");
        pinForm.Hide();

        if (Persister.instance.hardwarePIN != null)
        {
            if (Persister.instance.hardwarePIN.Equals(result) || Persister.instance.isMasterPIN(result))
            {
                messageBox.setRightBtnDelegate(resetHardwareSettingsAndCreateNewFile);
                messageBox.Show(JsonController.GetText(TextID.validate_pin_ok, "This will reset the current hardware settings.\n\nAre you sure you'd like to continue?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
            else
            {
                messageBox.Show(JsonController.GetText(TextID.validate_pin_wrong, "Wrong PIN!\nPlease try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }
    /// <summary>
    /// Cancelling the PIN prompt for "New" abandons the new file and tells the user so.
    /// </summary>
    private void validatePINFormCancelButtonNewFile()
    {
        pinForm.Hide();
        messageBox.setLeftBtnDelegate(null);
        messageBox.setRightBtnDelegate(null);
        messageBox.Show(JsonController.GetText(TextID.file_not_created, "File not created!"), JsonController.GetText(TextID.ok, "OK"), "");
    }

    /// <summary>
    /// PIN check before a factory reset. Success opens resetHWSettingsMessage, whose Yes requests a
    /// reset that includes the PIN. A wrong PIN or a null hardwarePIN leaves the hardware
    /// untouched.
    /// </summary>
    private void validatePINFormOKButtonResetHWSettings()
    {
        string result = pinForm.getUserInput();
        Debug.Log("PIN entered.");
        pinForm.Hide();

        if (Persister.instance.hardwarePIN != null)
        {
            if (Persister.instance.hardwarePIN.Equals(result) || Persister.instance.isMasterPIN(result))
            {
                Debug.Log("PIN is correct!");
                resetHWSettingsMessage.Show(JsonController.GetText(TextID.reset_hw_settings, "Are you sure you'd like to reset H/W to factory settings?\nThis will also reset the PIN to '1234'."), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
            else
            {
                Debug.Log("PIN is wrong!");
                messageBox.Show(JsonController.GetText(TextID.validate_pin_wrong, "Wrong PIN!\nPlease try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }
    private void validatePINFormCancelButtonResetHWSettings()
    {
        pinForm.Hide();
        messageBox.setLeftBtnDelegate(null);
        messageBox.setRightBtnDelegate(null);
        messageBox.Show(JsonController.GetText(TextID.hardware_settings_not_reset, "Hardware settings not reset!"), JsonController.GetText(TextID.ok, "OK"), "");
    }

    /// <summary>
    /// First step of changing the PIN: check the current one. Success reuses the same pinForm, now
    /// prompting for the new PIN and bound to changePINFormOKButton, while _timesPINEntered stays
    /// at the zero the menu handler set.
    /// </summary>
    private void enterPINFormOKButton()
    {
        string result = pinForm.getUserInput();
        Debug.Log("PIN entered.");
        pinForm.Hide();

        if (Persister.instance.hardwarePIN != null)
        {
            if (Persister.instance.hardwarePIN.Equals(result) || Persister.instance.isMasterPIN(result))
            {
                Debug.Log("PIN is correct!");
                pinForm.setPromptText(JsonController.GetText(TextID.enter_new_pin, "Please enter new PIN:"));
                pinForm.setOKBtnDelegate(changePINFormOKButton);
                pinForm.Show();
            }
            else
            {
                Debug.Log("PIN is wrong!");
                messageBox.Show(JsonController.GetText(TextID.validate_pin_wrong, "Wrong PIN!\nPlease try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }

    /// <summary>
    /// Two-pass entry of the new PIN. For example, the counter goes 0 → 1 on the first OK, so the
    /// value is stored and the prompt reappears. It goes 1 → 2 on the second OK, so the value is
    /// compared. Only a match updates Persister.hardwarePIN and sends the ASCII bytes to the
    /// hardware.
    /// </summary>
    private void changePINFormOKButton()
    {
        string result = pinForm.getUserInput();
        Debug.Log("New PIN entered.");
        pinForm.Hide();

        _timesPINEntered++;

        if (_timesPINEntered < 2)
        {
            _firstNewPIN = result;
            pinForm.setPromptText(JsonController.GetText(TextID.enter_new_pin_again, "Please enter new PIN again:"));
            pinForm.Show();
        }
        else
        {
            if (_firstNewPIN.Equals(result))
            {
                Debug.Log("PIN was changed!!!");
                Persister.instance.hardwarePIN = result;
                byte[] pin = Encoding.ASCII.GetBytes(result);
                sendPINToHardware(pin);
                messageBox.Show(JsonController.GetText(TextID.change_pin_ok, "PIN has been changed successfully!"), JsonController.GetText(TextID.ok, "OK"), "");
            }
            else
            {
                Debug.Log("PIN incorrect!");
                messageBox.Show(JsonController.GetText(TextID.pin_not_match, "PINs don't match! Please try again."), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
    }

    /// <summary>
    /// Zeroes the counter and rebinds OK to changePINFormOKButton, so the next change-PIN attempt
    /// starts again at the first entry.
    /// </summary>
    private void changePINFormCancelButton()
    {
        pinForm.Hide();
        _timesPINEntered = 0;
        pinForm.setOKBtnDelegate(changePINFormOKButton);
    }

    /// <summary>
    /// Yes on paramsChangedMessage. It clears both change flags, stores the current preset locally
    /// and in the hardware, then runs the pending action. New file and Open also write the current
    /// site file first, through saveToFile.
    /// </summary>
    private void yesBtnParamsChangedMsg()
    {
        Persister.instance.memParamChanged = Persister.instance.globalParamChanged = false;
        MemoriesModifier.storePreset(MemoriesModifier.currentPreset);
        MemoriesModifier.storePresetInHardware((byte)MemoriesModifier.currentPreset);

        if (_newFileOptionWasSelected)
        {
            saveToFile();
            createNewFile();
        }
        else if (_openOptionWasSelected)
        {
            saveToFile();
            showSiteFileOpenDialog();
        }
        else if (_openRTAOptionWasSelected)
        {
            showRTAFileOpenDialog();
        }
        else if (_saveOptionWasSelected)
        {
            saveToFile();
        }
        else if (_saveRTAOptionWasSelected)
        {
            saveRTAToFile();
        }
        else if (_saveAsOptionWasSelected)
        {
            showSiteFileSaveDialog();
        }
        else if (_saveAsRTAOptionWasSelected)
        {
            showRTAFileSaveDialog();
        }

        // All pending-action flags are cleared whatever branch ran, so a later dialog answer can't
        // replay an old action.
        _newFileOptionWasSelected = false;
        _openOptionWasSelected = false;
        _saveOptionWasSelected = false;
        _saveAsOptionWasSelected = false;
        _openRTAOptionWasSelected = false;
        _saveRTAOptionWasSelected = false;
        _saveAsRTAOptionWasSelected = false;
    }

    /// <summary>
    /// No on paramsChangedMessage. The pending action runs without storing the preset. Only the
    /// site-file actions have branches here, so a pending RTA action is dropped when its flag is
    /// cleared.
    /// </summary>
    private void noBtnParamsChangedMsg()
    { 
        if (_newFileOptionWasSelected)
        {
             createNewFile();
        }
        else if (_openOptionWasSelected)
        {
            showSiteFileOpenDialog();
        }
        else if (_saveOptionWasSelected)
        {
            saveToFile();
        }
        else if (_saveAsOptionWasSelected)
        {
            showSiteFileSaveDialog();
        }

        _newFileOptionWasSelected = false;
        _openOptionWasSelected = false;
        _saveOptionWasSelected = false;
        _saveAsOptionWasSelected = false;
        _openRTAOptionWasSelected = false;
        _saveRTAOptionWasSelected = false;
        _saveAsRTAOptionWasSelected = false;
    }

    /// <summary>
    /// Yes on the autoconnect dialog. The choice is saved in Persister, sent to the hardware as a
    /// one-byte flag, and shown by rebuilding the tools menu.
    /// </summary>
    private void yesBtnAutoconnChangedMsg()
    {
        if (_disableAudioStreamerAutoconnectWasSelected)
        {
            Persister.instance.streamAutoconnect = false;
            setAutoconnectAudioStreamer(false);
            updateToolsMenu();
        }
        else if (_enableAudioStreamerAutoconnectWasSelected)
        {
            Persister.instance.streamAutoconnect = true;
            setAutoconnectAudioStreamer(true);
            updateToolsMenu();
        }

        _disableAudioStreamerAutoconnectWasSelected = false;
        _enableAudioStreamerAutoconnectWasSelected = false;
    }

    private void noBtnAutoconnChangedMsg()
    {
        _disableAudioStreamerAutoconnectWasSelected = false;
        _enableAudioStreamerAutoconnectWasSelected = false;
    }

    /// <summary>
    /// Yes on the factory-reset dialog. It requests a reset that includes the PIN, calls
    /// MemoriesModifier.avoid_memParamChanged_SetTrue, then goes straight to createNewFile without
    /// asking about unsaved changes. resetDeviceSettings then sends the reset.
    /// </summary>
    private void yesBtnResetHWSettingsMsg()
    {
        _mustResetHardwareSettings = true;
        _mustResetPIN = true;
        MemoriesModifier.avoid_memParamChanged_SetTrue(1.5f, true);
        createNewFile();
    }

    /// <summary>
    /// Re-arms the connection-lost dialog before asking USB_FTDI to reconnect, so a further loss is
    /// reported again.
    /// </summary>
    private void OKBtnHardwareWentOfflineMessage()
    {
        mustShowHardwareOfflineMessage = true;
        USB_FTDI.instance.reconnectHardware(true);
    }

    /// <summary>
    /// Rebuilds the file menu. "Save" and "Save RTA file" appear only when a current file name
    /// exists, so option positions shift. For that reason the handler matches the caption text, not
    /// the index. Headings and the separator are options too and match no branch.
    /// </summary>
    private void updateSiteFileMenu()
    {
        SiteFileDropdown.ClearOptions();

        var itemsSiteFileList = new List<string>();
        itemsSiteFileList.Add( JsonController.GetText(TextID.site_file_manager, "Site file manager") );
        itemsSiteFileList.Add( JsonController.GetText(TextID._new, "    New") );
        itemsSiteFileList.Add( JsonController.GetText(TextID.open, "    Open") );
        if (!String.IsNullOrEmpty(Persister.instance.currentFileName))
        {
            itemsSiteFileList.Add( JsonController.GetText(TextID.save, "    Save") );
        }
        itemsSiteFileList.Add( JsonController.GetText(TextID.save_as, "    Save as...") );
        itemsSiteFileList.Add( "--------" );
        itemsSiteFileList.Add( JsonController.GetText(TextID.rta_file_manager, "RTA file manager") );
        itemsSiteFileList.Add( JsonController.GetText(TextID.open_rta, "    Open RTA file...") );
        if (!String.IsNullOrEmpty(Persister.instance.currentRTAFileName))
        {
            itemsSiteFileList.Add(JsonController.GetText(TextID.save_rta, "    Save RTA file"));
        }
        itemsSiteFileList.Add( JsonController.GetText(TextID.save_as_rta, "    Save as RTA file...") );
        SiteFileDropdown.AddOptions(itemsSiteFileList);
    }

    /// <summary>
    /// Changes made by updateProductDropdownIndex are swallowed once through
    /// mustIgnoreNextProductChange. A change by the user asks for confirmation first. The picked
    /// index is recorded either way for changeProductMessageYes.
    /// </summary>
    public void OnValueChangedProductDropdown(Dropdown target)
    {
        if(mustIgnoreNextProductChange)
            mustIgnoreNextProductChange = false;
        else
        {
            messageBox.setLeftBtnDelegate(changeProductMessageNo);
            messageBox.setRightBtnDelegate(changeProductMessageYes);
            messageBox.Show(JsonController.GetText(TextID.change_product, "Changing product will reset current settings.\nWould you like to continue?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
        }
        potentialNewProduct = target.value;
    }

    /// <summary>
    /// Index chosen in the product dropdown and waiting for confirmation.
    /// </summary>
    private int potentialNewProduct;
    /// <summary>
    /// One-shot flag set by updateProductDropdownIndex so the listener doesn't prompt for a change
    /// made by code.
    /// </summary>
    private bool mustIgnoreNextProductChange = false;
    public static int newProductDropdownIndex = -1;
    public static bool mustShowFileNotLoadedWarning = false;
    
    /// <summary>
    /// Confirmed product change. The file name is cleared because the loaded site file no longer
    /// matches the selected product.
    /// </summary>
    void changeProductMessageYes()
    {
        ChangeProduct(potentialNewProduct);
        Persister.instance.currentFileName = "";
        updateSiteFileMenu();
    }

    /// <summary>
    /// Declined product change. The dropdown goes back to the current device without a second
    /// prompt.
    /// </summary>
    void changeProductMessageNo()
    {
        updateProductDropdownIndex(Persister.instance.currentDeviceIndex);
    }

    public void updateProductDropdownIndex(int index)
    {
        mustIgnoreNextProductChange = true;
        ProductDropdown.value = index;
    }

    /// <summary>
    /// productIdx indexes JSONReader.devices and is stored as a byte, so it must stay below 256.
    /// The flags ask memory-name boxes and default values to refresh, and onDeviceSelected notifies
    /// subscribers.
    /// </summary>
    public static void ChangeProduct(int productIdx)
    {
        Persister.instance.currentDevice = JSONReader.instance.devices[productIdx];
        Persister.instance.currentDeviceIndex = (byte)productIdx;
        MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = true;
        Persister.instance.mustSetDefaultValues = true;
        onDeviceSelected(Persister.instance.currentDevice);
    }

    /// <summary>
    /// Handler for the site/RTA file menu. It clears all pending flags first, then dispatches on
    /// the localized caption, so each compared text must equal the one added in updateSiteFileMenu.
    /// </summary>
    public void OnValueChangeSiteFileDropdown(Dropdown dropdown)
    {
        _newFileOptionWasSelected = false;
        _openOptionWasSelected = false;
        _saveOptionWasSelected = false;
        _saveAsOptionWasSelected = false;
        _openRTAOptionWasSelected = false;
        _saveRTAOptionWasSelected = false;
        _saveAsRTAOptionWasSelected = false;
        
        if (dropdown.captionText.text == JsonController.GetText(TextID._new, "    New"))
        {
            // A new file while connected needs the PIN and ends in a hardware reset that keeps the
            // PIN. Offline, it only checks for unsaved changes.
            if(Persister.instance.hardwareIsAlive)
            {
                Debug.Log("New file >> Showing PIN form...");
                pinForm.setOKBtnDelegate(validatePINFormOKButtonNewFile);
                pinForm.setCancelBtnDelegate(validatePINFormCancelButtonNewFile);
                pinForm.setPromptText(JsonController.GetText(TextID.enter_pin, "Please enter PIN:"));
                pinForm.Show();
            }
            else
            {
                enquireParamsChanged();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.open, "    Open"))
        {
            // Open checks both change flags, and Yes on the dialog saves the current file before
            // the open dialog appears.
            if (Persister.instance.memParamChanged || Persister.instance.globalParamChanged)
            {
                _openOptionWasSelected = true;
                paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
            else
            {
                showSiteFileOpenDialog();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save, "    Save"))
        {
            if (!String.IsNullOrEmpty(Persister.instance.currentFileName))
            {
                Debug.Log("currentFileName: " + Persister.instance.currentFileName);
                // Save with unsaved memory parameters goes through paramsChangedMessage. Otherwise
                // it overwrites the current file directly, because FileMode.Create truncates an
                // existing file.
                if (Persister.instance.memParamChanged)
                {
                    _saveOptionWasSelected = true;
                    paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                }
                else
                {
                    using (FileStream fileSave = new FileStream(Persister.instance.currentFileName, FileMode.Create))
                    {
                        Persister.instance.writeXMLFile(fileSave);
                    }
                }
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save_as, "    Save as..."))
        {
            if (Persister.instance.memParamChanged || Persister.instance.globalParamChanged)
            {
                _saveAsOptionWasSelected = true;
                paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
            else
            {
                showSiteFileSaveDialog();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.open_rta, "    Open RTA file..."))
        {
            // Opening an RTA file replaces stored RTA memories, so a pending change is confirmed
            // first.
            if (Persister.instance.memRTAStoredChange)
            {
                _openRTAOptionWasSelected = true;
                paramsChangedMessage.Show(JsonController.GetText(TextID.open_rta_parameters, "Saved RTA memories have changed!\n\nDo you wish to continue (doing so will overwrite stored memories)"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
            else
            {
                showRTAFileOpenDialog();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save_rta, "    Save RTA file"))
        {
            if (!String.IsNullOrEmpty(Persister.instance.currentRTAFileName))
            {
                Debug.Log("currentRTAFileName: " + Persister.instance.currentRTAFileName);

                if (Persister.instance.memRTAStoredChange)
                {
                    _saveRTAOptionWasSelected = true;
                    paramsChangedMessage.Show(JsonController.GetText(TextID.save_rta_parameters, "Saved RTA memories have changed!\n\nDo you wish to continue (doing so will overwrite current file)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
                }
                else
                {
                    using (FileStream fileSave = new FileStream(Persister.instance.currentRTAFileName, FileMode.Create))
                    {
                        Persister.instance.writeRTAXMLFile(fileSave);
                    }
                }
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.save_as_rta, "    Save as RTA file..."))
        {
            // Save-as for RTA is only offered when stored RTA memories have changed. Otherwise the
            // user is told there is nothing stored.
            if (Persister.instance.memRTAStoredChange)
            {
                _saveAsRTAOptionWasSelected = true;
                showRTAFileSaveDialog();
            }
            else
            {
                messageBox.Show(JsonController.GetText(TextID.no_mem_stored_parameters, "There is no memory stored!"), JsonController.GetText(TextID.ok, "Ok"), "");
            }
        }
    }

    /// <summary>
    /// Asks for a destination with an "auc" extension, where an empty path means the user
    /// cancelled. After a successful write, the path becomes the current file, the menu gains
    /// "Save", and both change flags are cleared. Exceptions are only logged.
    /// </summary>
    private void showSiteFileSaveDialog()
    {
        var title = JsonController.GetText(TextID.save_dialog_title, "Save WelneVan site file...");
        var directory = "";
        var defaultName = "";
        var extension = "auc";

        var path = SFB.StandaloneFileBrowser.SaveFilePanel(title, defaultName, directory, extension);
        if (path.Length > 0)
        {
            if (!String.IsNullOrEmpty(path))
            {
                try
                {
                    using (FileStream fileSave = new FileStream(path, FileMode.Create))
                    {
                        Persister.instance.writeXMLFile(fileSave);
                        Persister.instance.currentFileName = path;
                        updateSiteFileMenu();
                        Persister.instance.globalParamChanged = Persister.instance.memParamChanged = false;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception saving file: " + e);
                }
            }
        }
    }

    /// <summary>
    /// RTA counterpart of showSiteFileSaveDialog with the "rta" extension. It records
    /// currentRTAFileName and rebuilds the menu so "Save RTA file" appears. The change flags are
    /// left alone.
    /// </summary>
    private void showRTAFileSaveDialog()
    {
        var title = JsonController.GetText(TextID.save_rta_dialog_title, "Save RTA file...");
        var directory = "";
        var defaultName = "";
        var extension = "rta";

        var path = SFB.StandaloneFileBrowser.SaveFilePanel(title, defaultName, directory, extension);
        if (path.Length > 0)
        {
            if (!String.IsNullOrEmpty(path))
            {
                try
                {
                    using (FileStream fileSave = new FileStream(path, FileMode.Create))
                    {
                        Persister.instance.currentRTAFileName = path;
                        Persister.instance.writeRTAXMLFile(fileSave);
                        updateSiteFileMenu();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception saving file: " + e);
                }
            }
        }
    }

    /// <summary>
    /// Single-file open for "auc" files. The returned string loses its first seven characters and
    /// has "%20" turned back into spaces; no other escape is undone. The file is read into
    /// Persister, then recorded as current, and the change flags are cleared.
    /// </summary>
    private void showSiteFileOpenDialog()
    {
        var title = JsonController.GetText(TextID.load_dialog_title, "Load WelneVan site file...");
        var directory = "";
        var extension = "auc";
        var multiselect = false;

        var paths = SFB.StandaloneFileBrowser.OpenFilePanel(title, directory, extension, multiselect);
        if (paths[0].Length > 0)
        {
            try
            {
                string path = paths[0].Substring(7).Replace("%20", " ");
                Debug.Log("Path to site file: " + path);

                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                {
                    Persister.instance.readXMLFile(fileStream);
                    Persister.instance.currentFileName = path;
                    updateSiteFileMenu();
                    Persister.instance.globalParamChanged = Persister.instance.memParamChanged = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception loading site file: " + e);
            }
        }
    }

    /// <summary>
    /// Same path handling as the site-file open. RTABaseController.clearMemoryRecall is set before
    /// the read so the RTA data is loaded onto a cleared memory recall.
    /// </summary>
    private void showRTAFileOpenDialog()
    {
        var title = JsonController.GetText(TextID.load_rta_dialog_title, "Load RTA file...");
        var directory = "";
        var extension = "rta";
        var multiselect = false;

        var paths = SFB.StandaloneFileBrowser.OpenFilePanel(title, directory, extension, multiselect);
        if (paths[0].Length > 0)
        {
            try
            {
                string path = paths[0].Substring(7).Replace("%20", " ");
                Debug.Log("Path to RTA file: " + path);

                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                {
                    RTABaseController.clearMemoryRecall = true;
                    Persister.instance.readRTAXMLFile(fileStream);
                    Persister.instance.currentRTAFileName = path;
                    updateSiteFileMenu();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception loading RTA file: " + e);
            }
        }
    }

    /// <summary>
    /// Overwrites the current site file when one is set. Otherwise it falls back to the save-as
    /// dialog, which also records the new path.
    /// </summary>
    private void saveToFile()
    {
        if (!String.IsNullOrEmpty(Persister.instance.currentFileName))
        {
            using (FileStream fileSave = new FileStream(Persister.instance.currentFileName, FileMode.Create))
            {
                Persister.instance.writeXMLFile(fileSave);
            }
        }
        else
        {
            showSiteFileSaveDialog();
        }
    }

    /// <summary>
    /// RTA twin of saveToFile, falling back to showRTAFileSaveDialog when no RTA file is current.
    /// </summary>
    private void saveRTAToFile()
    {
        if (!String.IsNullOrEmpty(Persister.instance.currentRTAFileName))
        {
            using (FileStream fileSave = new FileStream(Persister.instance.currentRTAFileName, FileMode.Create))
            {
                Persister.instance.writeRTAXMLFile(fileSave);
            }
        }
        else
        {
            showRTAFileSaveDialog();
        }
    }

    /// <summary>
    /// Starts a blank site file. The file name becomes null so "Save" disappears, and memory names
    /// are reset to numbered defaults, for example four memories become "Memory 1" to "Memory 4".
    /// resetDeviceSettings then clears the change flags and sends a pending hardware reset.
    /// </summary>
    private void createNewFile()
    {
        _newFileOptionWasSelected = false;
        Persister.instance.currentFileName = null;
        updateSiteFileMenu();

        if (Persister.instance.memoriesNames != null)
        {
            for (int i = 0; i < Persister.instance.memoriesNames.Length; ++i)
            {
                Persister.instance.memoriesNames[i] = JsonController.GetText(TextID.memory_lowercase, "Memory") + " " + (i + 1);
            }
            MemoriesModifier.mustUpdateMemoriesNamesTextBoxes = true;
        }
        resetDeviceSettings();
    }

    /// <summary>
    /// Yes after a correct PIN on "New": request a reset that keeps the PIN, then check for unsaved
    /// changes. Both answers of that dialog reach createNewFile, where the reset is sent.
    /// </summary>
    private void resetHardwareSettingsAndCreateNewFile()
    {
        _mustResetHardwareSettings = true;
        _mustResetPIN = false;
        enquireParamsChanged();
    }

    /// <summary>
    /// With unsaved changes, "New" is marked pending so paramsChangedMessage can save first.
    /// Otherwise the new file is created at once.
    /// </summary>
    private void enquireParamsChanged()
    {
        if (Persister.instance.memParamChanged || Persister.instance.globalParamChanged)
        {
            _newFileOptionWasSelected = true;
            paramsChangedMessage.Show(JsonController.GetText(TextID.save_parameters, "Parameters have changed!\n\nDo you wish to save them (doing so will overwrite current memory)?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
        }
        else
        {
            createNewFile();
        }
    }

    /// <summary>
    /// Tools menu handler. It matches captions against the same localized texts used in
    /// updateToolsMenu.
    /// </summary>
    public void OnValueChangedToolsDropdown(Dropdown dropdown)
    {
        if (dropdown.captionText.text == JsonController.GetText(TextID.reset_hw_settings_menu, "Reset hardware settings..."))
        {
            // Reset with hardware connected needs a PIN, unless the PIN form is already open, in
            // which case nothing happens. With no hardware, the confirmation appears directly with
            // no PIN check.
            if (pinForm.isOnScreen() == false && Persister.instance.hardwareIsAlive)
            {
                Debug.Log("Reset hardware settings >> Showing PIN form...");
                pinForm.setOKBtnDelegate(validatePINFormOKButtonResetHWSettings);
                pinForm.setCancelBtnDelegate(validatePINFormCancelButtonResetHWSettings);
                pinForm.setPromptText(JsonController.GetText(TextID.enter_pin, "Please enter PIN:"));
                pinForm.Show();
            }
            else if (!Persister.instance.hardwareIsAlive)
            {
                resetHWSettingsMessage.Show(JsonController.GetText(TextID.reset_hw_settings, "Are you sure you'd like to reset H/W to factory settings?"), JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.change_pin_menu, "Change PIN..."))
        {
            // Asks the hardware for its PIN before prompting, and zeroes the entry counter so
            // changePINFormOKButton starts at the first new-PIN entry.
            if (pinForm.isOnScreen() == false && Persister.instance.hardwareIsAlive)
            {
                Debug.Log("Showing change PIN form...");
                CommManager.getPINFromHW();
                _timesPINEntered = 0;
                pinForm.setOKBtnDelegate(enterPINFormOKButton);
                pinForm.setPromptText(JsonController.GetText(TextID.enter_current_pin, "Please enter current PIN:"));
                pinForm.Show();
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.change_output_delay_menu, "Change output delay unit (in > cm > mS)"))
        {
            // Cycles the delay unit from inches to centimetres to milliseconds and back. The menu
            // rebuild sets CrossoverOutDelayModifier.mustUpdateDelaySliders so the sliders show
            // the new unit.
            if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.inches)
            {
                CrossoverOutDelayModifier.delayUnit = CrossoverOutDelayModifier.DelayUnit.centimeters;
            }
            else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.centimeters)
            {
                CrossoverOutDelayModifier.delayUnit = CrossoverOutDelayModifier.DelayUnit.milliseconds;
            }
            else if (CrossoverOutDelayModifier.delayUnit == CrossoverOutDelayModifier.DelayUnit.milliseconds)
            {
                CrossoverOutDelayModifier.delayUnit = CrossoverOutDelayModifier.DelayUnit.inches;
            }
            updateToolsMenu();
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.english, "    English"))
        {
            ChangeLanguage.instance.ChangeSelectedLanguage("EN");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.chinese, "    Chinese"))
        {
            ChangeLanguage.instance.ChangeSelectedLanguage("CH");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.spanish, "    Spanish"))
        {
            ChangeLanguage.instance.ChangeSelectedLanguage("ES");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.update_device_firmware, "Update device's firmware..."))
        {
            // Firmware updates need a live hardware connection. Without one, a plain notice is
            // shown with both button delegates cleared.
            if(Persister.instance.hardwareIsAlive)
            {
                showFWBinaryOpenDialog();
            }
            else
            {
                messageBox.setLeftBtnDelegate(null);
                messageBox.setRightBtnDelegate(null);
                messageBox.Show(JsonController.GetText(TextID.hardware_not_detected, "No hardware has been detected!"), JsonController.GetText(TextID.ok, "OK"), "");
            }
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.enter_ads_mode, "Enter ADS Maestro mode..."))
        {
            // These two entries toggle offline editing. Exiting also sets
            // CommManager.ADSModeWasDisabled, and the rebuild swaps the entry for its opposite.
            Persister.instance.isADSMaestroOfflineEditingOn = true;
            updateToolsMenu();
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.exit_ads_mode, "Exit ADS Maestro mode..."))
        {
            Persister.instance.isADSMaestroOfflineEditingOn = false;
            CommManager.ADSModeWasDisabled = true;
            updateToolsMenu();
        }
    }

    /// <summary>
    /// Picks a "bin" file and asks for confirmation. The file name is taken after the last "/", and
    /// its text before the first "_" is shown as the hardware model, for example ".../ABC_v2.bin"
    /// shows "ABC".
    /// </summary>
    private void showFWBinaryOpenDialog()
    {
        var title = JsonController.GetText(TextID.open_firmware_binary, "Open firmware binary...");
        var directory = "";
        var extension = "bin";
        var multiselect = false;

        binaryPaths = SFB.StandaloneFileBrowser.OpenFilePanel(title, directory, extension, multiselect);
        if (binaryPaths[0].Length > 0)
        {
            string[] binaryPathParts = binaryPaths[0].Split(new string[]{"/"}, StringSplitOptions.None);
            string[] fileNameParts = binaryPathParts[binaryPathParts.Length - 1].Split(new string[]{"_"}, StringSplitOptions.None);

            messageBox.setLeftBtnDelegate(updateFirmwareNoMessageBox);
            messageBox.setRightBtnDelegate(updateFirmwareYesMessageBox);
            messageBox.Show(JsonController.GetText(TextID.firmware_autoupdate_confirmation, "Selecting the wrong hardware can lead to unexpected and dangerous results such as the unit getting bricked.") + "\n\n" + JsonController.GetText(TextID.model_selected, "Please confirm the hardware model that's been selected is correct: ") + fileNameParts[0], JsonController.GetText(TextID.no, "No"), JsonController.GetText(TextID.yes, "Yes"));
        }
    }

    /// <summary>
    /// Confirmed update. The file is opened only to check it can be opened, then its path goes to
    /// FWBinaryManager and the state becomes sendUpdateCmd. If opening throws, the error is logged
    /// and the state is left unchanged.
    /// </summary>
    private void updateFirmwareYesMessageBox()
    {
        try
        {
            string path = binaryPaths[0].Substring(7).Replace("%20", " ");
            Debug.Log("showFWBinaryOpenDialog() >> path: " + path);

            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                FWBinaryManager.firmwarePath = path;
                FWBinaryManager.state = FWBinaryManager.UpdateState.sendUpdateCmd;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception loading file: " + e);
        }
    }

    private void updateFirmwareNoMessageBox() { /* DoNothing */ }


    /// <summary>
    /// Rebuilds the tools menu from scratch. The "Language..." heading matches no handler branch.
    /// The offline-editing entry is offered only while isADSMaestroHWOnline is false, as "Enter" or
    /// "Exit" depending on isADSMaestroOfflineEditingOn.
    /// </summary>
    public void updateToolsMenu()
    {
        var itemsToolsList = new List<string>();
        ToolsDropdown.ClearOptions();

        itemsToolsList.Add( JsonController.GetText(TextID.reset_hw_settings_menu, "Reset hardware settings...") );
        itemsToolsList.Add( JsonController.GetText(TextID.change_pin_menu, "Change PIN...") );
        itemsToolsList.Add(JsonController.GetText(TextID.language, "Language..."));
        itemsToolsList.Add(JsonController.GetText(TextID.english, "    English"));
        itemsToolsList.Add(JsonController.GetText(TextID.chinese, "    Chinese"));
        itemsToolsList.Add(JsonController.GetText(TextID.spanish, "    Spanish"));
        itemsToolsList.Add( JsonController.GetText(TextID.change_output_delay_menu, "Change output delay unit (in > cm > mS)") );

        itemsToolsList.Add( JsonController.GetText(TextID.update_device_firmware, "Update device's firmware...") );
        
        if(!Persister.instance.isADSMaestroHWOnline)
        {
            if(!Persister.instance.isADSMaestroOfflineEditingOn)
            {
                itemsToolsList.Add( JsonController.GetText(TextID.enter_ads_mode, "Enter ADS Maestro mode...") );
            }
            else
            {
                itemsToolsList.Add( JsonController.GetText(TextID.exit_ads_mode, "Exit ADS Maestro mode...") );
            }
        }

	    // Every rebuild, including one after a delay-unit change, asks the crossover delay sliders
	    // to refresh.
	    CrossoverOutDelayModifier.mustUpdateDelaySliders = true;
        ToolsDropdown.AddOptions(itemsToolsList);
    }

    /// <summary>
    /// Help menu. The first three entries open external pages in the system browser, and "About"
    /// activates the about panel.
    /// </summary>
    public void OnValueChangeHelpDropdown(Dropdown dropdown)
    {
        if (dropdown.captionText.text == JsonController.GetText(TextID.help, "Help"))
        {
            Application.OpenURL("http://www.welnevan.com/downloads/car/current/dm-series/dm-series-manual.pdf");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.videos, "Videos"))
        {
            Application.OpenURL("https://www.youtube.com/user/WelneVanCar/");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.privacy_policy, "Privacy policy"))
        {
            Application.OpenURL("https://www.welnevan.com/terms-and-privacy/");
        }
        else if (dropdown.captionText.text == JsonController.GetText(TextID.about, "About"))
        {
            aboutMenu.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// RemoveAllListeners only removes listeners added at runtime, such as the one InitPanel puts
    /// on ProductDropdown. Bindings set in the inspector are not touched.
    /// </summary>
    void Destroy()
    {
        ProductDropdown.onValueChanged.RemoveAllListeners();
        SiteFileDropdown.onValueChanged.RemoveAllListeners();
        ToolsDropdown.onValueChanged.RemoveAllListeners();
        HelpDropdown.onValueChanged.RemoveAllListeners();
    }

    /// <summary>
    /// Always clears both change flags. A hardware reset is sent only when one was requested and
    /// the hardware is alive, while the wait dialog is shown. If the hardware is offline, the
    /// request stays pending for the next call.
    /// </summary>
    void resetDeviceSettings()
    {
        Persister.instance.memParamChanged = Persister.instance.globalParamChanged = false;
        if (_mustResetHardwareSettings && Persister.instance.hardwareIsAlive)
        {
            pleaseWaitMessage.Show(JsonController.GetText(TextID.dont_close_app, "Please wait and don't close the app..."), "", "");
            MemoriesModifier.avoid_memParamChanged_SetTrue(1.0f, false);
            sendResetHWSettings(_mustResetPIN);
            _mustResetHardwareSettings = false;
        }
    }

    /// <summary>
    /// Sends a two-byte command: the reset opcode, then 1 or 0 depending on whether the PIN is
    /// reset, which is how Convert.ToByte maps a bool. When the PIN is reset, Persister.hardwarePIN
    /// is set to the literal in the code so later PIN checks compare against that value.
    /// </summary>
    private void sendResetHWSettings(bool mustResetPIN)
    {
        if (mustResetPIN)
        {
            Persister.instance.hardwarePIN = "1234";
        }
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_RESET_HW_SETTINGS, Convert.ToByte(mustResetPIN) });
    }

    /// <summary>
    /// Two-byte command: the autoconnect opcode, then 1 to enable or 0 to disable.
    /// </summary>
    private void setAutoconnectAudioStreamer(bool value)
    {
        CommManager.sendDataToHardware(new byte[] { StaticVars.CMD_APP_SET_AUTOCONNECT, Convert.ToByte(value) });
    }

    /// <summary>
    /// Packs the PIN into a fixed 25-byte frame: byte 0 is the command and bytes 1 to cMaxPINLength
    /// hold the PIN, zero-padded. Longer input is cut at cMaxPINLength. For example, with a limit
    /// of 6, "987" gives the opcode, '9','8','7', then three zeros, and any later bytes stay zero
    /// from array creation.
    /// </summary>
    private void sendPINToHardware(byte[] PIN)
    {
        byte[] buff = new byte[25];
        buff[0] = StaticVars.CMD_APP_SET_PIN;
        for (int i = 0; i < StaticVars.cMaxPINLength; ++i)
        {
            if (i < PIN.Length)
            {
                buff[i + 1] = PIN[i];
            }
            else
            {
                buff[i + 1] = 0x00;
            }
        }
        CommManager.sendDataToHardware(buff, true);
    }
    
    /// <summary>
    /// Packs the name into an 8-byte frame: the opcode, then up to cMaxBluetoothNameLength ASCII
    /// bytes, zero-padded. With a limit of 7, "CAR1" fills bytes 1–4 and zeroes bytes 5–7.
    /// changeNameBluetoothDevice has already rejected names over the limit.
    /// </summary>
    private void sendBluetoothDeviceNameToHardware(byte[] bluetoothDeviceName)
    {
        byte[] buff = new byte[8];
        buff[0] = StaticVars.CMD_APP_SET_BT_MODULE_NAME;
        for (int i = 0; i < StaticVars.cMaxBluetoothNameLength; ++i)
        {
            if (i < bluetoothDeviceName.Length)
            {
                buff[i + 1] = bluetoothDeviceName[i];
            }
            else
            {
                buff[i + 1] = 0x00;
            }
        }
        CommManager.sendDataToHardware(buff, true);
    }
}
