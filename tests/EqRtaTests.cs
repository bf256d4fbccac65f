// The EQ panel, its popup and the RTA views on Level2 with a simulated DM-810.
using System;
using System.Linq;
using FTD2XX_NET;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tests share no fields. Each one builds its app through Online or RunAutoEQ and disposes it
/// with `using`.
/// </summary>
public class EqRtaTests
{
    // Level2 online with the unit (PIN entered, app online), Output view showing its first channel, once the
    // app takes changes again (it holds them back for a while after going online and after a channel is chosen).
    static App Online()
    {
        var app = App.Online();
        App.Press(App.Find<ViewSelectorPanel>().outputViewBtn);
        // Two frames let the view press take effect before the wait on
        // BaseChannelModifier.updateInProgress begins.
        return app.Frames(2).Until(() => !BaseChannelModifier.updateInProgress);
    }

    static OutputPanel Output => App.Find<ViewSelectorPanel>().outputPanel;
    static DspUnit Unit => DspUnit.Current;
    /// <summary>
    /// The band index is the child position in SlidersContainer. Passing true finds the slider even
    /// when its band is hidden.
    /// </summary>
    static Slider Band(EQBaseController eq, int band) => eq.SlidersContainer.GetChild(band).GetComponentInChildren<Slider>(true);
    /// <summary>
    /// Returns the most recent received frame with that command, or null if there is none.
    /// </summary>
    static byte[] LastSent(byte cmd) => Unit.received.LastOrDefault(m => m[0] == cmd);
    // The one-band frame without its value byte: command, channel, band, link state.
    static byte[] Header(byte[] m) => new[] { m[0], m[1], m[2], m[4] };

    [Fact]
    public void RtaBandsFromTheUnitShowAndAStoredMemoryKeepsThem()
    {
        using var app = Online();
        // Input band i gets i × 5 and output band i gets 255 − i × 5. The output bars therefore
        // fall from 255/255 at band 0 to 110/255 at band 29, and the input bars rise from 0 to
        // 145/255.
        for (int i = 0; i < 30; i++) { Unit.inputRTA[i] = (byte)(i * 5); Unit.outputRTA[i] = (byte)(255 - i * 5); }
        app.Frames(15);
        var rta = Output.rta;
        Assert.Equal(1f, rta.bars[0].fillAmount, 3);
        Assert.Equal(110 / 255f, rta.bars[29].fillAmount, 3);
        // Nothing counts as stored until the store button is pressed.
        Assert.False(Persister.instance.memRTAStoredChange);

        rta.memorySelector.value = 2;
        App.Press(rta.storeBtn);
        app.Frames(2);
        Assert.True(Persister.instance.memRTAStoredChange);
        // After storing into slot 2, each of the 30 memory values equals the output level at the
        // time of the store, as a double.
        Assert.Equal(Enumerable.Range(0, 30).Select(i => (double)(255 - i * 5)),
                     Enumerable.Range(0, 30).Select(i => Persister.instance.RecallMemory[2, i]));
        Assert.Equal(110 / 255f, rta.memoryBars[29].fillAmount, 3);

        App.Press(App.Find<ViewSelectorPanel>().inputViewBtn);
        app.Frames(5);
        var input = App.Find<ViewSelectorPanel>().inputPanel.rta;
        // The input view's bars follow the input levels, so band 29 is 145/255 and band 0 is
        // empty.
        Assert.Equal(145 / 255f, input.bars[29].fillAmount, 3);
        Assert.Equal(0f, input.bars[0].fillAmount);
    }

    [Fact]
    public void MovingABandSendsThatBandForTheLinkStateAndBandButtonsSwitchTheType()
    {
        using var app = Online();
        var eq = Output.eq;
        var channel = eq.channel;
        // The link state starts at 1, and in that state a band move reaches both sides.
        Assert.Equal(1, channel.EQLinkState);

        Band(eq, 5).value = 6;
        app.Frames(6);
        Assert.Equal(6f, channel.EQValuesLeft[5]);
        Assert.Equal(6f, channel.EQValuesRight[5]);
        // Header leaves out the value byte, so this checks command 41, channel 0, band 5 and link
        // state 1.
        Assert.Equal(new byte[] { 41, 0, 5, 1 }, Header(LastSent(41)));
        // The keyboard moves the selected band by 0.5 dB: 6.5 dB is sent as 196.
        Host.Fire(Band(eq, 5).gameObject, EventTriggerType.Select);
        Input.SetKey(KeyCode.UpArrow, true);
        app.Frames(1);
        Input.SetKey(KeyCode.UpArrow, false);
        app.Frames(6);
        Assert.Equal(6.5f, channel.EQValuesRight[5]);
        Assert.Equal(new byte[] { 41, 0, 5, 196, 1 }, LastSent(41));
        Assert.Equal(196, Unit.settings.eqLeft[0, 5]);
        Assert.Equal(196, Unit.settings.eqRight[0, 5]);

        // After the even button, band 7 changes only on the right side and the frame carries link
        // state 2.
        App.Press(eq.evenEQBtn);
        app.Frames(6);
        Band(eq, 7).value = -6;
        app.Frames(6);
        Assert.Equal(-6f, channel.EQValuesRight[7]);
        Assert.Equal(0f, channel.EQValuesLeft[7]);
        Assert.Equal(new byte[] { 41, 0, 7, 2 }, Header(LastSent(41)));

        // After the odd button, only the left side changes and the link state byte is 0.
        App.Press(eq.oddEQBtn);
        app.Frames(6);
        Band(eq, 8).value = 12;
        app.Frames(6);
        Assert.Equal(12f, channel.EQValuesLeft[8]);
        Assert.Equal(0f, channel.EQValuesRight[8]);
        Assert.Equal(new byte[] { 41, 0, 8, 0 }, Header(LastSent(41)));

        // Lists the indices of the shown bands. With 10 bands every third one from index 1 shows;
        // with 14 bands, fourteen show; with 30, all show.
        var active = (Func<int[]>)(() => Enumerable.Range(0, 30).Where(i => Band(eq, i).gameObject.activeSelf).ToArray());
        App.Press(eq.bands10Btn);
        app.Frames(6);
        // Unit.eqType follows the band count: 1 for 10 bands, 2 for 14 and 0 for 30.
        Assert.Equal(1, Unit.eqType);
        Assert.Equal(new[] { 1, 4, 7, 10, 13, 16, 19, 22, 25, 28 }, active());
        App.Press(eq.bands14Btn);
        app.Frames(6);
        Assert.Equal(2, Unit.eqType);
        Assert.Equal(14, active().Length);
        App.Press(eq.bands30Btn);
        app.Frames(6);
        Assert.Equal(0, Unit.eqType);
        Assert.Equal(30, active().Length);
    }

    [Fact]
    public void FlatAsksFirstBypassTogglesAndLinkCopiesTheOddChannel()
    {
        using var app = Online();
        var eq = Output.eq;
        var channel = eq.channel;
        Band(eq, 3).value = 4;
        app.Frames(6);

        App.Press(eq.flatBtn);
        // Answering No leaves the band at 4 dB. Only the second press, answered Yes, flattens it.
        app.Answer("reset the current EQ settings", "No");
        Assert.Equal(4f, channel.EQValuesLeft[3]);
        App.Press(eq.flatBtn);
        app.Answer("reset the current EQ settings", "Yes").Frames(40);
        Assert.Equal(0f, channel.EQValuesLeft[3]);
        Assert.Equal(0f, Band(eq, 3).value);
        // Flat sends the single frame 20, 0, 1, and the unit stores 127 for band 3. That is the
        // byte for 0 dB: (0 + 12) / 24 × 255 = 127.5, truncated.
        Assert.Equal(new byte[] { 20, 0, 1 }, LastSent(20));
        Assert.Equal(127, Unit.settings.eqLeft[0, 3]);

        // Each bypass press flips both the channel flag and the unit's stored byte.
        App.Press(eq.bypassBtn);
        app.Frames(6);
        Assert.True(channel.EQBypass);
        Assert.Equal(1, Unit.settings.eqBypass[0]);
        App.Press(eq.bypassBtn);
        app.Frames(6);
        Assert.False(channel.EQBypass);
        Assert.Equal(0, Unit.settings.eqBypass[0]);

        App.Press(eq.oddEQBtn);
        app.Frames(6);
        // In odd mode, band 9 at 3 dB changes only the left side, which the link then copies to
        // the right.
        Band(eq, 9).value = 3;
        app.Frames(6);
        App.Press(eq.linkEQBtn);
        app.Answer("copy settings from the odd channel", "Yes").Seconds(1);
        Assert.Equal(1, channel.EQLinkState);
        Assert.Equal(3f, channel.EQValuesRight[9]);
        Assert.Equal(1, Unit.settings.eqLinkState[0]);
        Assert.Equal(Unit.settings.eqLeft[0, 9], Unit.settings.eqRight[0, 9]);
        // Both sides end at 159, from (3 + 12) / 24 × 255 = 159.4 truncated.
        Assert.Equal(159, Unit.settings.eqRight[0, 9]);
    }

    // Pink noise measured flat but for band 10 at half the level: auto-EQ lifts band 10 by about 6 dB.
    static App RunAutoEQ(string accept)
    {
        var app = Online();
        // Every band measures 100 except band 10, which measures 50, half the level.
        for (int i = 0; i < 30; i++) Unit.outputRTA[i] = 100;
        Unit.outputRTA[10] = 50;
        app.Frames(10);
        App.Press(Output.eq.autoEQBtn);
        app.Answer("Would you like to continue?", "Yes");
        // The calculation runs before the accept dialog appears. The test waits for it with a
        // limit of 30 and then checks that a 33, 10 frame went out meanwhile.
        app.WaitDialog("Do you accept the new EQ settings?", 30);
        Assert.Contains(Unit.received, m => m.SequenceEqual(new byte[] { 33, 10 }));
        // Whichever answer is given, one second follows so the bands can be written or put back.
        return app.Answer("Do you accept the new EQ settings?", accept).Seconds(1);
    }

    [Fact]
    public void AutoEQSetsTheBandsFromTheMeasuredResponseOnYes()
    {
        using var app = RunAutoEQ("Yes");
        var channel = Output.eq.channel;
        // Band 10 rises to between 5.7 and 6.0 dB, band 5 dips slightly below zero, and band 0
        // stays at 0.
        Assert.InRange(channel.EQValuesLeft[10], 5.7f, 6.0f);
        Assert.InRange(channel.EQValuesLeft[5], -0.2f, -0.1f);
        Assert.Equal(0f, channel.EQValuesLeft[0]);
        Assert.Equal(channel.EQValuesLeft[10], Band(Output.eq, 10).value);
        Assert.Equal(0, EQObject.eqType);
        Assert.Equal(1, channel.EQLinkState);
        // The stored byte maps the band's dB value from −12…12 onto 0…255 and casts it to byte.
        // For 6.5 dB that is 18.5 / 24 × 255 = 196.6, stored as 196.
        Assert.Equal((byte)((channel.EQValuesLeft[10] + 12) / 24 * 255), Unit.settings.eqRight[0, 10]);
        // The last 33 frame ends in 0, after the 33, 10 seen during the run.
        Assert.Equal(new byte[] { 33, 0 }, LastSent(33));
    }

    [Fact]
    public void AutoEQPutsTheBandsBackOnNo()
    {
        using var app = RunAutoEQ("No");
        // new float[30] is all zeros, so answering No returns every band to 0 dB. The unit holds
        // 127 for band 10 again.
        Assert.Equal(new float[30], Output.eq.channel.EQValuesLeft);
        Assert.Equal(0f, Band(Output.eq, 10).value);
        Assert.Equal(127, Unit.settings.eqLeft[0, 10]);
    }

    [Fact]
    public void PopupShowsTheSameChannelDisablesTheSmallOnesAndHandsTheChangesBack()
    {
        using var app = Online();
        // With every output band at 200, the popup's RTA bars can be checked against 200/255.
        for (int i = 0; i < 30; i++) Unit.outputRTA[i] = 200;
        var eq = Output.eq;
        var channel = eq.channel;
        Host.Fire(eq.tapToExpand.gameObject, EventTriggerType.PointerClick);
        app.Frames(10);
        var popup = App.Find<PopupEQ_RTA>();
        Assert.True(popup.gameObject.activeInHierarchy);
        // The popup edits the same channel object and reads the same output RTA data. Its EQ draws
        // against the popup's own RTA view.
        Assert.Same(channel, popup.EQ.channel);
        Assert.Same(Persister.instance.outputRTA, popup.RTA.rta);
        Assert.Same(popup.RTA, popup.EQ.outputRTA);
        Assert.Equal(200 / 255f, popup.RTA.bars[4].fillAmount, 3);
        // While the popup is open, the panel's own EQ and RTA components are disabled.
        Assert.False(eq.enabled);
        Assert.False(Output.rta.enabled);

        // A band moved in the popup sends the same frame header the panel would, with link state
        // 1.
        Band(popup.EQ, 12).value = -3;
        app.Frames(6);
        Assert.Equal(-3f, channel.EQValuesRight[12]);
        Assert.Equal(new byte[] { 41, 0, 12, 1 }, Header(LastSent(41)));
        App.Press(App.Button("CloseButton"));
        app.Frames(6);
        Assert.False(popup.gameObject.activeInHierarchy);
        // After closing, the panel is enabled again and still on the same channel, and its slider
        // shows the change made in the popup.
        Assert.True(eq.enabled && Output.rta.enabled);
        Assert.Same(channel, eq.channel);
        Assert.Equal(-3f, channel.EQValuesLeft[12]);
        Assert.Equal(-3f, Band(eq, 12).value);
    }

    // ---- the rules these rest on ----

    // The error exit still puts back the RTA time constant and the AccuBass bypass, and a new run waits between its steps.
    [Fact]
    public void AutoEQWithoutSignalStopsWithAnErrorAndKeepsTheBands()
    {
        // Unlike RunAutoEQ, no RTA levels are set here, and the run ends in the error dialog.
        using var app = Online();
        var eq = Output.eq;
        Band(eq, 4).value = 2;
        app.Frames(6);
        App.Press(eq.autoEQBtn);
        app.Answer("Would you like to continue?", "Yes");
        app.Answer("error while calculating the Auto EQ values", "OK");
        Assert.Equal(2f, eq.channel.EQValuesLeft[4]);
        Assert.Equal(0f, eq.channel.EQValuesLeft[5]);
        Assert.Null(App.Dialog("Do you accept the new EQ settings?"));
        // Even five seconds later, the accept dialog has not appeared.
        app.Seconds(5);
        Assert.Null(App.Dialog("Do you accept the new EQ settings?"));
        Assert.False(eq.eq.autoEQOn);
        // The error exit still sends 33, 0 and leaves the unit's AccuBass bypass for channel 0 at
        // 0.
        Assert.Equal(new byte[] { 33, 0 }, LastSent(33));
        Assert.Equal(0, Unit.settings.accubassBypass[0]);

        Unit.received.Clear();
        App.Press(eq.autoEQBtn);
        app.Answer("Would you like to continue?", "Yes").Seconds(0.5f);
        // Within half a second the new run has sent exactly one frame, 23, 0, 1. That is the same
        // command the AccuBass bypass button sends.
        Assert.Equal(new byte[] { 23, 0, 1 }, Assert.Single(Unit.received));
    }
}
