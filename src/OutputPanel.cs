/*
 * Binds the summing, crossover-delay and AccuBass modifiers to an output channel, the RTA view to
 * the persisted output RTA, and the EQ to the channel and persisted EQ.
 */
using UnityEngine;

public class OutputPanel : MonoBehaviour
{
    public SummingModifier summing;
    public CrossoverOutDelayModifier crossover;
    public AccuBassModifier accuBass;
    public RTABaseController rta;
    public EQBaseController eq;

    public void Initialize(OutputChannel channel)
    {
        summing.Initialize(channel);
        crossover.Initialize(channel);
        accuBass.Initialize(channel);
        rta.Initialize(Persister.instance.outputRTA, true);
        eq.Initialize(channel, Persister.instance.eq);
    }
}
