// The input and output channel panels on Level2 with a simulated DM-810 connected.
using System;
using System.Collections.Generic;
using System.Linq;
using FTD2XX_NET;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using DU = CrossoverOutDelayModifier.DelayUnit;

/// <summary>
/// Each test builds its own connected app with `using var`, so the app is disposed when the test
/// ends. The helpers below read the unit and device again on every access.
/// </summary>
public class ChannelPanelTests
{
    /// <summary>
    /// Waits until no "Please wait" dialog is found, then runs 20 more frames, so a test starts
    /// only after the connect sequence has closed its waiting dialog.
    /// </summary>
    static App Connected()
    {
        return App.Online().Until(() => App.Dialog("Please wait") == null).Frames(20);
    }

    /// <summary>
    /// Expression-bodied, so each access reads DspUnit.Current at that moment rather than a value
    /// captured once.
    /// </summary>
    static DspUnit Unit => DspUnit.Current;
    static Device Dev => Persister.instance.currentDevice;
    static ViewSelectorPanel Views => App.Find<ViewSelectorPanel>();

    // The frames the unit received while the action ran and some frames after it.
    static List<string> Sent(App app, Action action, int frames = 10)
    {
        // Clearing first keeps frames from earlier steps out of the result, so each assertion sees
        // only what this action caused.
        Unit.received.Clear();
        action();
        app.Frames(frames);
        // Each frame becomes its bytes joined by commas, the same text F builds, so a frame check
        // is a string comparison: bytes 1, 0, 127 become "1,0,127".
        return Unit.received.Select(m => string.Join(",", m)).ToList();
    }

    static string F(params int[] bytes) => string.Join(",", bytes);

    /// <summary>
    /// Takes the i-th child of the row, counting from zero, so index 2 is the third channel button.
    /// </summary>
    static Button ChannelButton(HorizontalLayoutGroup row, int i) => row.transform.GetChild(i).GetComponent<Button>();

    // Pressing a view or channel button holds the panels' sends back for half a second.
    static void Press(Button button, App app)
    {
        // Waiting a full second lets the half-second hold run out before the test's next action.
        App.Press(button);
        app.Seconds(1);
    }

    // 1. view selector
    [Fact]
    public void ViewButtonsSwitchPanelsAndChannelButtonsFillThemAndSendTheRTAChannel()
    {
        using var app = Connected();
        var v = Views;
        Assert.True(v.inputPanel.gameObject.activeSelf);
        Press(v.outputViewBtn, app);
        Assert.True(v.outputPanel.gameObject.activeSelf && !v.inputPanel.gameObject.activeSelf);

        // The device values are set directly, without the UI, so the asserts after the view switch
        // show the dashboard loading its sliders from the device.
        Dev.inputChannels[0].inputGain = -7;
        Dev.outputChannels[0].levelLeft = -12;
        Press(v.dashboardViewBtn, app);
        Assert.True(v.dashboardPanel.gameObject.activeSelf && !v.outputPanel.gameObject.activeSelf);
        Assert.Equal(-7, v.dashboardPanel.inputGain.inputGainSlider.value);
        Assert.Equal(-12, v.dashboardPanel.outputSumming.levelStereoSlider.value);
        // On the dashboard, -4 dB on the gain slider is expected as 1, 0, 127, the same frame the
        // input panel sends for -4 dB.
        Assert.Contains(F(1, 0, 127), Sent(app, () => v.dashboardPanel.inputGain.inputGainSlider.value = -4));
        Press(v.inputViewBtn, app);
        Assert.True(v.inputPanel.gameObject.activeSelf && !v.dashboardPanel.gameObject.activeSelf);

        Dev.inputChannels[2].inputGain = -5;
        // App.Press is used instead of Press so the channel frame falls inside the frames Sent
        // collects. The expected frame is 0x1B followed by the channel index 2, and the panel then
        // shows that channel's -5 dB.
        Assert.Contains(F(0x1B, 2), Sent(app, () => App.Press(ChannelButton(v.inputChannelsCont, 2))));
        Assert.Equal(-5, v.inputPanel.gain.inputGainSlider.value);

        Press(v.outputViewBtn, app);
        Dev.outputChannels[3].levelLeft = -12;
        // On the output view the channel buttons send 0x1C instead of 0x1B, again followed by the
        // channel index.
        Assert.Contains(F(0x1C, 3), Sent(app, () => App.Press(ChannelButton(v.outputChannelsCont, 3))));
        Assert.Equal(-12, v.outputPanel.summing.levelStereoSlider.value);
    }

    [Fact]
    public void RenamingAChannelSendsTheNameAndShowsItAndAnEmptyNameKeepsTheOld()
    {
        using var app = Connected();
        // Passing true finds the field even while it is inactive.
        InputField Field() => ChannelButton(Views.inputChannelsCont, 1).GetComponentInChildren<InputField>(true);
        Text Hover() => ChannelButton(Views.inputChannelsCont, 1).GetComponentsInChildren<Text>(true).First(t => t.name == "HoverText");
        // Counts MessageBox objects, inactive ones included, before and after one view press. The
        // difference is how many boxes one panel fill creates.
        int Made(Button view) { int n = UnityEngine.Object.FindObjectsOfType<MessageBox>(true).Length; Press(view, app); return UnityEngine.Object.FindObjectsOfType<MessageBox>(true).Length - n; }
        Press(Views.outputViewBtn, app);
        // The baseline is taken before any rename so it can be compared with the count after the
        // rows are rebuilt.
        int before = Made(Views.outputViewBtn);
        Press(Views.inputViewBtn, app);

        // The expected frame is 0x1D, 0, 1, then the character codes of "Kick" (the chars widen to
        // int in the array), then twenty zeros from the zero-filled new int[20].
        Assert.Contains(F(new[] { 0x1D, 0, 1, 'K', 'i', 'c', 'k' }.Concat(new int[20]).ToArray()), Sent(app, () => Host.Type(Field(), "Kick")));
        Assert.Equal("Kick", Dev.inputChannels[1].chName);
        Assert.Equal("Kick", Unit.inputNames[1]);
        Assert.Equal("Kick", Hover().text);

        // 29 is 0x1D, so this checks that an empty name sends no rename frame at all.
        Assert.DoesNotContain(Sent(app, () => Host.Type(Field(), "")), f => f.StartsWith("29,"));
        Assert.Equal("Kick", Dev.inputChannels[1].chName);
        // The hover text stays shown with the old name rather than being cleared.
        Assert.True(Hover().gameObject.activeSelf);

        // A rename rebuilds the rows; one click of a view button still fills its panel once (each fill makes the EQ's dialogs).
        Assert.Equal(before, Made(Views.outputViewBtn));
    }

    // 2. input gain and mute
    [Fact]
    public void InputGainSliderAndTypedGainAndMuteAreSent()
    {
        using var app = Connected();
        var gain = Views.inputPanel.gain;
        var ch = Dev.inputChannels[0];

        // The slider's -4 dB is expected as byte 127 and the typed 3 dB as 183. The unit then
        // stores 183 for channel 0.
        Assert.Contains(F(1, 0, 127), Sent(app, () => gain.inputGainSlider.value = -4));
        Assert.Equal(-4, ch.inputGain);
        Assert.Contains(F(1, 0, 183), Sent(app, () => Host.Type(gain.gainText, "3")));
        Assert.Equal(3, ch.inputGain);
        // Accepted text is rewritten with one decimal and a "dB" suffix.
        Assert.Equal("3.0dB", gain.gainText.text);
        Assert.Equal(183, Unit.settings.inputGain[0]);

        // Each press flips the mute, so the last byte goes to 1 and then back to 0 on the second
        // press.
        Assert.Contains(F(36, 0, 1), Sent(app, () => App.Press(gain.muteBtn)));
        Assert.True(ch.muteOn);
        Assert.Contains(F(36, 0, 0), Sent(app, () => App.Press(gain.muteBtn)));
        Assert.False(ch.muteOn);
    }

    // 3. input delay and polarity
    [Fact]
    public void InputDelayLayoutFollowsMonoAndSlidersAndPolaritySend()
    {
        using var app = Connected();
        var v = Views;
        var delay = v.inputPanel.delay;
        // Channel 0 shows the stereo delay layout. Selecting channel 3 later switches to the mono
        // one.
        Assert.True(delay.stereo.activeSelf && !delay.mono.activeSelf);

        // A left slider at 0.5 is expected to end with 0xFF, 0x7F, and a right slider at 0.25 with
        // 0xFF, 0x3F.
        Assert.Contains(F(2, 0, 0, 0xFF, 0x7F), Sent(app, () => delay.leftDelaySlider.value = 0.5f));
        Assert.Contains(F(25, 0, 0, 0xFF, 0x3F), Sent(app, () => delay.rightDelaySlider.value = 0.25f));
        Assert.Equal(0.25f, Dev.inputChannels[0].rightDelay);
        // The left and right polarity buttons send the same command and differ only in the last
        // byte.
        Assert.Contains(F(3, 0, 0, 1, 0), Sent(app, () => App.Press(delay.left180Btn)));
        Assert.Contains(F(3, 0, 0, 1, 1), Sent(app, () => App.Press(delay.right180Btn)));
        Assert.Equal(1, Unit.settings.input180Right[0]);

        Press(ChannelButton(v.inputChannelsCont, 3), app);
        Assert.True(delay.mono.activeSelf && !delay.stereo.activeSelf);
        // In the mono layout the single slider and button use the same commands as the stereo
        // ones, with 3 as the channel byte.
        Assert.Contains(F(2, 0, 3, 0xFF, 0x7F), Sent(app, () => delay.monoDelaySlider.value = 0.5f));
        Assert.Contains(F(3, 0, 3, 1, 1), Sent(app, () => App.Press(delay.mono180degBtn)));
        Assert.True(Dev.inputChannels[3].mono180degOn);
    }

    // 4. output summing, level, mute, mono, ACR-3, 180°
    [Fact]
    public void OutputButtonsLevelAndRoutingChangeTheChannelAndSendTheirFrames()
    {
        using var app = Connected();
        Press(Views.outputViewBtn, app);
        var s = Views.outputPanel.summing;
        var ch = Dev.outputChannels[0];

        // Pressing the third button of the summing row enables input 2 for output channel 0, which
        // is checked through OutputChannel.IsInputChannelEnabled.
        Assert.Contains(F(4, 0, 0, 0, 255, 0, 0), Sent(app, () => App.Press(ChannelButton(s.inputChannelsCont, 2))));
        Assert.True(OutputChannel.IsInputChannelEnabled(2, ch.inputSummingChannels));
        // The value is set and then a Drag event is fired on the slider, as a user drag would do.
        // Both sides take -24, and the frame carries 127 for each side.
        Assert.Contains(F(5, 0, 127, 127), Sent(app, () => { s.levelStereoSlider.value = -24; Host.Fire(s.levelStereoSlider.gameObject, EventTriggerType.Drag); }));
        Assert.True(ch.levelLeft == -24 && ch.levelRight == -24);
        // Typing 10 leaves the channel level at 0, and the frame carries 255 for both sides.
        Assert.Contains(F(5, 0, 255, 255), Sent(app, () => Host.Type(s.levelStereoText, "10")));
        Assert.Equal(0, ch.levelLeft);

        Assert.Contains(F(38, 0, 1, 1), Sent(app, () => App.Press(s.muteStereoBtn)));
        Assert.True(ch.muteOnLeft && ch.muteOnRight);
        Assert.Contains(F(7, 0, 1), Sent(app, () => App.Press(s.monoBtn)));
        Assert.True(ch.monoOn);
        Assert.Contains(F(6, 0, 1), Sent(app, () => App.Press(s.ACR3LevelBtn)));
        Assert.True(ch.ACR3LevelOn);
        // Output polarity also uses command 3, but with 1 as the second byte where the input
        // frames carry 0.
        Assert.Contains(F(3, 1, 0, 1, 1), Sent(app, () => App.Press(s.degBtn)));
        Assert.True(ch._180degOn);
        Assert.Equal(1, Unit.settings.output180Left[0]);

        // The ADS routing dropdowns show in ADS Maestro mode.
        App.Choose(App.Find<HeaderPanel>().ToolsDropdown, "Enter ADS Maestro mode...");
        app.Answer("You have entered ADS Maestro mode!", "OK");
        Assert.True(s.ADSRoutingLeft.gameObject.activeSelf);
        Assert.Contains(F(44, 0, 0, 0x2B), Sent(app, () => App.Choose(s.ADSRoutingLeft, "Front Left Tweeter")));
        // "Front Left Tweeter" on the left goes out as 0x2B. "Sub-Woofer" on the right goes out as
        // 0x80, while the channel stores 20 for it.
        Assert.Contains(F(44, 0, 1, 0x80), Sent(app, () => App.Choose(s.ADSRoutingRight, "Sub-Woofer")));
        Assert.Equal(20, Dev.outputChannels[0].ADSOutputRoutingRight);
    }

    [Fact]
    public void LinkingAPairAsksThenCopiesTheSettingsToTheLinkedChannel()
    {
        using var app = Connected();
        Press(Views.outputViewBtn, app);
        var s = Views.outputPanel.summing;
        // Mono is turned on for channel 0 first, so the link has a setting to copy to channel 1.
        App.Press(s.monoBtn);
        app.Frames(5);

        // The press and the Yes answer run inside one Sent of 90 frames. That is long enough to
        // catch the copy frames that follow the link frame.
        var sent = Sent(app, () => { App.Press(s.linkBtn); app.Answer("This will overwrite ch 3-4", "Yes"); }, 90);
        Assert.True(MemoriesModifier.currentChLinking.link12_34);
        Assert.Contains(F(43, 0, 1), sent);
        Assert.Contains(F(7, 1, 1), sent);
        Assert.Equal(1, Unit.settings.mono[1]);
        Assert.True(Dev.outputChannels[1].monoOn);

        // Pressed again, the pair is unlinked at once without asking.
        Assert.Contains(F(43, 0, 0), Sent(app, () => App.Press(s.linkBtn)));
        Assert.False(MemoriesModifier.currentChLinking.link12_34);
        Assert.Null(App.Dialog("This will overwrite"));
    }

    // 5. crossover and output delay
    [Fact]
    public void CrossoverPointsSlopesAndTypedFrequenciesAreSent()
    {
        using var app = Connected();
        Press(Views.outputViewBtn, app);
        var c = Views.outputPanel.crossover;
        var ch = Dev.outputChannels[0];

        // The min slider is moved, one frame runs, then PointerUp is fired. The frame ends 3, 232,
        // and 3 × 256 + 232 = 1000, the stored low frequency.
        Assert.Contains(F(9, 0, 3, 232), Sent(app, () => { c.crossoverSlider.minSlider.value = 0.6f; app.Frames(1); Host.Fire(c.crossoverSlider.minSlider.gameObject, EventTriggerType.PointerUp); }));
        Assert.Equal(1000, ch.xoverLowFreq, 0);
        // The low and high slope buttons send the same command and differ in the expected last
        // byte, 24 and then 12.
        Assert.Contains(F(8, 0, 12, 24), Sent(app, () => App.Press(c.lowSlopeBtn)));
        Assert.Contains(F(8, 0, 12, 12), Sent(app, () => App.Press(c.highSlopeBtn)));

        // 0x13, 0x88 is 0x1388 = 5000 read as a high byte then a low byte, which matches the typed
        // frequency.
        Assert.Contains(F(24, 0, 0x13, 0x88), Sent(app, () => Host.Type(c.highFreqText, "5000")));
        Assert.Equal(5000, ch.xoverHighFreq, 0);
        Assert.Equal(5000, Unit.settings.highFreq[0]);

        // A non-numeric value is refused: the parse error is logged, nothing is sent, the field shows the frequency again.
        Assert.DoesNotContain(Sent(app, () => Host.Type(c.lowFreqText, "abc")), f => f.StartsWith("9,"));
        Assert.Equal(1000, ch.xoverLowFreq, 0);
        Assert.Contains("'abc' was not in a correct format", app.Log.ToString());
        // The field is refilled from the unchanged 1000 Hz, shown as "1.0KHz".
        Assert.Equal("1.0KHz", c.lowFreqText.text);
    }

    [Fact]
    public void ChangeOutputDelayUnitCyclesAndTheDelayTextsFollow()
    {
        using var app = Connected();
        Press(Views.outputViewBtn, app);
        var c = Views.outputPanel.crossover;
        // A fixed delay of 0.75 gives the three expected texts. As a check, 72.0 in × 2.54 =
        // 182.88, shown as 182.9 cm.
        Dev.outputChannels[0].leftDelay = 0.75f;
        var cycle = new[] { DU.inches, DU.centimeters, DU.milliseconds };
        Assert.Equal(DU.milliseconds, CrossoverOutDelayModifier.delayUnit); // as declared: only the menu item changes it
        var shown = new[] { "72.0in", "182.9cm", "16.0mS" };
        for (int i = 0; i < 3; i++)
        {
            // The expected next unit comes from the current one. Starting from milliseconds (index
            // 2), the loop expects inches, then centimeters, then milliseconds again.
            int next = (Array.IndexOf(cycle, CrossoverOutDelayModifier.delayUnit) + 1) % 3;
            App.Choose(App.Find<HeaderPanel>().ToolsDropdown, "Change output delay unit (in > cm > mS)");
            app.Frames(2);
            Assert.Equal(cycle[next], CrossoverOutDelayModifier.delayUnit);
            Assert.Equal(shown[next], c.leftDelayOutputsText.text);
        }
        // After the full cycle the unit is back at milliseconds. A left output delay of 0.5 goes
        // out as 2, 1, 0, 0xFF, 0x7F, which is the input delay command with 1 as its second byte.
        Assert.Contains(F(2, 1, 0, 0xFF, 0x7F), Sent(app, () => { c.leftDelaySlider.value = 0.5f; Host.Fire(c.leftDelaySlider.gameObject, EventTriggerType.Drag); }));
    }

    // 6. AccuBass
    [Fact]
    public void AccuBassThresholdLevelAndBypassAreSentAndStored()
    {
        using var app = Connected();
        Press(Views.outputViewBtn, app);
        Press(ChannelButton(Views.outputChannelsCont, 4), app);
        var a = Views.outputPanel.accuBass;
        var ch = Dev.outputChannels[4];

        // 0.5 goes out as 127 and 0.25 as 63. Both equal the value times 255 with the fraction
        // dropped.
        Assert.Contains(F(10, 4, 127), Sent(app, () => a.thresholdSlider.value = 0.5f));
        Assert.Equal(0.5f, ch.accubassThres);
        Assert.Contains(F(11, 4, 63), Sent(app, () => a.levelSlider.value = 0.25f));
        Assert.Equal(0.25f, ch.accubassLevel);
        Assert.Contains(F(23, 4, 1), Sent(app, () => App.Press(a.bypassBtn)));
        Assert.True(ch.accubassBypassOn);
        Assert.Equal(new byte[] { 127, 63, 1 }, new[] { Unit.settings.accubassThres[4], Unit.settings.accubassLevel[4], Unit.settings.accubassBypass[4] });

        // Setting the unit's LED flag and waiting 15 frames lets the panel pick up the flag and
        // swap the LED sprite.
        Unit.accubassLEDs[4] = true;
        app.Frames(15);
        Assert.Equal("ledAccuBassActive", a.accuBassLED.sprite.texture.name);
    }

    // rules the jobs rest on
    // Loading a channel into the panels must not echo its values to the unit (only the RTA channel goes out).
    [Fact]
    public void SelectingAChannelSendsOnlyTheRTAChannel()
    {
        using var app = Connected();
        Press(Views.outputViewBtn, app);
        var ch = Dev.outputChannels[2];
        // These values are set on the device before the channel is chosen, so any echo while the
        // panels load would show up as extra frames.
        ch.levelLeft = ch.levelRight = -10;
        ch.accubassThres = 0.5f;
        ch.accubassLevel = 0.7f;
        ch.xoverLowFreq = 500;
        ch.leftDelay = 0.3f;
        // The result must be exactly the one RTA frame over 40 frames. Any other send fails the
        // test.
        Assert.Equal(new[] { F(0x1C, 2) }, Sent(app, () => App.Press(ChannelButton(Views.outputChannelsCont, 2)), 40));
        // The level slider showing 0.7 proves the channel was loaded even though only the RTA
        // frame went out.
        Assert.Equal(0.7f, Views.outputPanel.accuBass.levelSlider.value);
    }

    // The crossover's low point cannot pass the high one, nor the high point go below the low one.
    [Fact]
    public void CrossoverLowPointCannotPassTheHighOne()
    {
        using var app = Connected();
        Press(Views.outputViewBtn, app);
        var x = Views.outputPanel.crossover.crossoverSlider;
        // With the max at 0.5, asking the min for 0.8 leaves it at 0.5. The second half checks the
        // mirror case: with the min at 0.2, the max is held at 0.2 when asked for 0.1.
        x.maxSlider.value = 0.5f;
        x.minSlider.value = 0.8f;
        Assert.Equal(0.5f, x.minSlider.value);
        x.minSlider.value = 0.2f;
        x.maxSlider.value = 0.1f;
        Assert.Equal(0.2f, x.maxSlider.value);
    }
}
