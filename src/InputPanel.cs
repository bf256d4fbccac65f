/*
 * Binds the gain and delay modifiers to an input channel and the RTA view to the persisted input
 * RTA.
 */
using UnityEngine;

public class InputPanel : MonoBehaviour
{

    public InputGainModifier gain;
    public InputDelayModifier delay;
    public RTABaseController rta;

    public void Initialize(InputChannel channel)
    {
        gain.Initialize(channel);
        delay.Initialize(channel);
        rta.Initialize(Persister.instance.inputRTA, false);
    }
}
