using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Analyzer view: one bar per band of its RTAObject, redrawn every frame, and beside them the bars of
/// the recalled RTA memory (Persister.RecallMemory, 8 rows of 30 bands). Store keeps the live bands
/// in the memory chosen in memorySelector; Recall shows that memory.
/// </summary>
public class RTABaseController : MonoBehaviour
{
    public RTAObject rta;

    public Image[] bars;
    public Image[] memoryBars;
    public Dropdown memorySelector;
    public Button storeBtn;
    public Button recallBtn;

    /// <summary>
    /// Set after an RTA file was read into RecallMemory: the next Update stops showing the recalled
    /// memory.
    /// </summary>
    public static bool clearMemoryRecall = false;

    private bool isOutput;

    public void Initialize(RTAObject rtaObject, bool isOutput) {
        rta = rtaObject;
        this.isOutput = isOutput;
    }

    void Start() {
        memorySelector.ClearOptions();
        var names = new List<string>();
        for (int m = 0; m < StaticVars.cMaxNumRTAMemories; m++) {
            names.Add(JsonController.GetText(TextID.memory_lowercase, "Memory") + " " + (m + 1));
        }
        memorySelector.AddOptions(names);

        storeBtn.onClick.AddListener(() => {
            int m = memorySelector.value;
            for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
                Persister.instance.RecallMemory[m, i] = rta.rtaData[i];
            }
            Persister.instance.memRTAStoredChange = true;
            Persister.instance.currentRecalledMemory = m;
        });

        recallBtn.onClick.AddListener(() => {
            Persister.instance.currentRecalledMemory = memorySelector.value;
        });
    }

    void Update() {
        if (clearMemoryRecall) {
            clearMemoryRecall = false;
            Persister.instance.currentRecalledMemory = -1;
        }

        if (rta == null) {
            return;
        }

        // Bands arrive as 0..255; the default scale of 2 shows 255 as a full bar, a higher scale
        // magnifies.
        float scale = (isOutput ? Persister.instance.outputRTAScale : Persister.instance.inputRTAScale) / 2f;
        int recalled = Persister.instance.currentRecalledMemory;

        for (int i = 0; i < StaticVars.cMaxNumRTABands; i++) {
            bars[i].fillAmount = Mathf.Clamp01(rta.rtaData[i] / 255f * scale);
            memoryBars[i].fillAmount = (recalled < 0) ? 0f : Mathf.Clamp01((float)Persister.instance.RecallMemory[recalled, i] / 255f * scale);
        }
    }

    #region Messages To Hardware
    public static void sendRTA_RMS_TC_ToDSPs(byte rmsTC, bool isOutput) {
        byte[] data = new[] { isOutput ? StaticVars.CMD_APP_SET_OUTPUT_RTA_RMS_TC : StaticVars.CMD_APP_SET_INPUT_RTA_RMS_TC, rmsTC };
        CommManager.sendDataToHardware(data);
    }

    /// <summary>
    /// The response time is the analyzer's RMS time constant; auto-EQ puts it back with this after
    /// measuring with its own.
    /// </summary>
    public static void sendRTAResponseTimeToHardware(bool isOutput) {
        sendRTA_RMS_TC_ToDSPs((byte)Persister.instance.outputRTAResponseTime, isOutput);
    }
    #endregion
}
