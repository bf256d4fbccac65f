/*
 * Lets the user pick a firmware image and confirm it before an update starts. Start creates the
 * confirmation box, wires the OK button and fills the dropdown from the .bin files in
 * Application.dataPath. OK shows a confirmation that names the selected model. Yes hands the
 * matching path to FWBinaryManager and moves it to sendUpdateCmd. Either answer hides the panel
 * and clears CommManager._runFirmwareAutoUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;



public class FWAutoUpdateModifier : MonoBehaviour {


    public Text PromptText;
    public Dropdown FirmareList;
    public Button OkBtn;
    private List<string> firmwareNameList = new List<string>();
    private int firmwareProductSelected = 0;
    private string[] firmwareFullPath;

    public MessageBox messageBoxPrefab;
    /// <summary>
    /// Static, so every instance shares one box, and each Start replaces it with a fresh instance.
    /// </summary>
    private static MessageBox genericMessageBox;

    int firmwareIdx = 0;


    // Use this for initialization
    public void Start () {

        genericMessageBox = Instantiate(messageBoxPrefab);
        // Passing false for worldPositionStays makes the box take its layout from the root instead
        // of keeping its world coordinates.
        genericMessageBox.gameObject.transform.SetParent(transform.root, false);

        OkBtn.onClick.AddListener (() => {
            OkButtonCallback();
        });

        FillFirmwareList();
    }

    public void FillFirmwareList() {

        FirmareList.ClearOptions();
        string[] files = Directory.GetFiles(Application.dataPath, "*.bin");

        // Dropdown index firmwareIdx and firmwareFullPath[firmwareIdx] must stay aligned, because the Yes handler maps
        // the dropdown value straight back to a path.
        firmwareFullPath = new string[files.Length];

        firmwareIdx = 0;
        foreach (var file in files) {
            string[] words = file.Split('/', '\\');
            // The label is the file name up to its first underscore, so a file named X200_v3.bin
            // is listed as X200. The path is split on both separator kinds so either path style
            // works.
            string firmwareName = words[words.Length - 1].Split('_')[0];
            firmwareNameList.Add(firmwareName);
            firmwareFullPath[firmwareIdx] = file;
            firmwareIdx++;
        }

        FirmareList.AddOptions(firmwareNameList);
    }


    public void OkButtonCallback() {

        genericMessageBox.setLeftBtnDelegate(updateFirmwareNoMessageBox);
        genericMessageBox.setRightBtnDelegate(updateFirmwareYesMessageBox);
        // The message ends with the selected option's label, so the user confirms the model name
        // rather than the file.
        genericMessageBox.Show(  JsonController.GetText(TextID.firmware_autoupdate_confirmation,"Selecting the wrong hardware can lead to unexpected and dangerous results such as the unit getting bricked.") +
            "\n\n" + JsonController.GetText(TextID.model_selected, "Please confirm the hardware model that's been selected is correct: ") + FirmareList.options[FirmareList.value].text,
            JsonController.GetText(TextID.no,"No"),
            JsonController.GetText(TextID.yes,"Yes"));
    }

    private void updateFirmwareYesMessageBox() {

        firmwareProductSelected = FirmareList.value;

        gameObject.SetActive(false);
        FWBinaryManager.firmwarePath = firmwareFullPath[firmwareProductSelected];
        FWBinaryManager.state = FWBinaryManager.UpdateState.sendUpdateCmd;
        CommManager._runFirmwareAutoUpdate = false;

    }

    private void updateFirmwareNoMessageBox() {

        gameObject.SetActive(false);
        CommManager._runFirmwareAutoUpdate = false;


    }

    public void Show() {
        gameObject.SetActive(true);
    }



}
