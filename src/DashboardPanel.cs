using UnityEngine;

/// <summary>
/// Dashboard view: the selected input's gain panel and the selected output's summing/level panel
/// side by side.
/// </summary>
public class DashboardPanel : MonoBehaviour
{
    public InputGainModifier inputGain;
    public SummingModifier outputSumming;

    public void InitializeInput(InputChannel channel) {
        inputGain.Initialize(channel);
    }

    public void InitializeOutput(OutputChannel channel) {
        outputSumming.Initialize(channel);
    }
}
