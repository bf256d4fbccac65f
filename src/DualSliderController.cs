using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The crossover's two sliders, low point and high point, both 0..1 (CrossoverOutDelayModifier maps
/// them onto 20..20000 Hz). The low point cannot pass the high one: a slider moved past the other
/// is held at the other's value.
/// </summary>
public class DualSliderController : MonoBehaviour
{
    public Slider minSlider;
    public Slider maxSlider;

    /// <summary>
    /// Called on every channel change, so the listeners are removed before they are added again.
    /// </summary>
    public void Initialize() {
        minSlider.onValueChanged.RemoveListener(onMinSliderChanged);
        minSlider.onValueChanged.AddListener(onMinSliderChanged);
        maxSlider.onValueChanged.RemoveListener(onMaxSliderChanged);
        maxSlider.onValueChanged.AddListener(onMaxSliderChanged);
    }

    // While a channel is loaded (updateInProgress) the low point is set before the high one, so the
    // previous channel's high point must not hold it back.
    private void onMinSliderChanged(float value) {
        if (!BaseChannelModifier.updateInProgress && value > maxSlider.value) {
            minSlider.value = maxSlider.value;
        }
    }

    private void onMaxSliderChanged(float value) {
        if (!BaseChannelModifier.updateInProgress && value < minSlider.value) {
            maxSlider.value = minSlider.value;
        }
    }
}
