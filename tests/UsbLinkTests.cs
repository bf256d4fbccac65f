// The USB link and the DSP unit: connecting with the PIN, losing and finding the unit, settings reaching it,
// its status frames, the PIN tools and ADS, through the app as the example builds it.
using System;
using System.Linq;
using FTD2XX_NET;
using UnityEngine.UI;
using Xunit;

public class UsbLinkTests
{
    /// <summary>
    /// Online is true only when the comm state machine sits in CheckCommTimeout and the simulated
    /// unit reports itself online; tests use it as an Until condition.
    /// </summary>
    static bool Online() => CommManager.currentState == CommManager.States.CheckCommTimeout && DspUnit.Current.online;

    // The unit is attached before Level2 so a test can set what it holds; then the PIN and the data load.
    static App Connect(Action<DspUnit> unit = null, string model = "DM-810")
    {
        return App.Online(model, unit);
    }

    /// <summary>
    /// Shown reads the "HoverText" label of the ch-th channel button, including inactive Texts,
    /// where the unit's channel names appear.
    /// </summary>
    static string Shown(HorizontalLayoutGroup row, int ch) =>
        row.transform.GetChild(ch).GetComponentsInChildren<Text>(true).First(t => t.name == "HoverText").text;

    /// <summary>
    /// Sent counts the messages the unit received whose first byte is the command; the tests count
    /// 16 after PIN changes and 29 after renames.
    /// </summary>
    static int Sent(byte command) => DspUnit.Current.received.Count(m => m[0] == command);

    static void Pick(Dropdown menu, string item)
    {
        App.Choose(menu, "Language..."); // a header item that does nothing, so the next pick is a change
        App.Choose(menu, item);
    }

    /// <summary>
    /// Input1 opens the input view, selects the first input channel and waits a second before
    /// returning that view's gain modifier.
    /// </summary>
    static InputGainModifier Input1(App app)
    {
        var views = App.Find<ViewSelectorPanel>();
        App.Press(views.inputViewBtn);
        App.Press(views.inputChannelsCont.transform.GetChild(0).GetComponent<Button>());
        app.Seconds(1); // choosing a channel holds changes back for 0.5 s
        return views.inputPanel.gain;
    }

    /// <summary>
    /// Rename types into the InputField inside the ch-th input channel button, found even when
    /// inactive.
    /// </summary>
    static void Rename(int ch, string name) =>
        Host.Type(App.Find<ViewSelectorPanel>().inputChannelsCont.transform.GetChild(ch).GetComponentInChildren<InputField>(true), name);

    static void ChangePin(App app, string first, string again)
    {
        Pick(App.Find<HeaderPanel>().ToolsDropdown, "Change PIN...");
        // The three prompts are answered in this order; 1234 is the PIN the connected unit starts
        // with.
        app.Enter("Please enter current PIN:", "1234").Enter("Please enter new PIN:", first).Enter("Please enter new PIN again:", again);
    }

    [Fact]
    public void Connect_ThePinLoadsTheUnitsNamesIntoTheMainScreen()
    {
        // The argument attaches a DM-810 unit before Level2, so its names can be set before the
        // PIN loads them.
        using var app = new App("DSP_UNIT=DM-810");
        DspUnit.Current.inputNames[0] = "Sub In";
        DspUnit.Current.outputNames[5] = "Tweeter";
        DspUnit.Current.memoryNames[2] = "Night";
        app.ToLevel2();
        app.Enter("H/W detected! Please enter PIN (1234 is default):", "1234");
        Assert.NotNull(App.Dialog("Please wait while data is loaded into the app..."));
        // The test waits for Online, then ten more frames, before reading the screen.
        app.Until(Online).Frames(10);
        var views = App.Find<ViewSelectorPanel>();
        Assert.Equal("Sub In", Shown(views.inputChannelsCont, 0));
        Assert.Equal("Tweeter", Shown(views.outputChannelsCont, 5));
        Assert.Equal("Night", App.Find<MemoriesModifier>().textMem3.text);
    }

    // Some units report their model without the hyphen.
    [Theory]
    [InlineData("DM-608")]
    [InlineData("DM608")]
    public void Connect_DM608UnitMakesTheProductDM608WithItsChannels(string reported)
    {
        // Whichever spelling the unit reports, the product becomes "DM-608" and the product menu
        // holds only that entry.
        using var app = Connect(u => u.model = reported, "DM-608");
        Assert.Equal("DM-608", Persister.instance.currentDevice.name);
        Assert.Equal(new[] { "DM-608" }, App.Find<HeaderPanel>().ProductDropdown.options.Select(o => o.text));
        var views = App.Find<ViewSelectorPanel>();
        Assert.Equal(4, views.inputChannelsCont.transform.childCount);
        Assert.Equal(5, views.outputChannelsCont.transform.childCount);
    }

    [Fact]
    public void WrongPin_OkSearchesAgainAndAsksAgain_CancelSaysNotConnectedAndOkAsksAgain()
    {
        // The unit's PIN is 4321, so the entered 1234 is wrong.
        using var app = new App("DSP_UNIT=DM-810", "DSP_PIN=4321");
        app.ToLevel2();
        app.Enter("H/W detected", "1234");
        app.Answer("Wrong PIN!\nPlease try again.", "OK");
        app.Until(() => App.Form("H/W detected") != null);
        // Two "USB hardware found!" entries show that OK started a second search.
        Assert.Equal(2, app.Log.ToString().Split("USB hardware found!").Length - 1);
        // Cancelling the PIN form gives the not-connected message, and its OK brings the form
        // back.
        App.Press(App.Form("H/W detected").CancelButton);
        app.Answer("Hardware has not been connected.", "OK");
        app.Until(() => App.Form("H/W detected") != null);
    }

    [Fact]
    public void UnitVanishes_LostAfter15s_OkFindsItAgainWithoutAPin()
    {
        using var app = Connect();
        DspUnit.Current.Vanish();
        // No dialog at 14 s but one within 2 s more, so loss is declared after about 15 s.
        app.Seconds(14);
        Assert.Null(App.Dialog("Connection with hardware has been lost!"));
        app.WaitDialog("Connection with hardware has been lost!", 2);
        app.Answer("Connection with hardware has been lost!\nPlease check your connections.", "OK");
        Assert.False(Online());
        DspUnit.Current.Return();
        app.Until(Online);
        // Only one logged "userEnteredCorrectPIN == false" means finding the unit again did not
        // ask for the PIN.
        Assert.Equal(1, app.Log.ToString().Split("userEnteredCorrectPIN == false").Length - 1);
    }

    [Fact]
    public void StatusFrames_RtaPresetAndLevelFromTheUnitReachTheApp()
    {
        // Memory 3's input gain byte is 100, and preset 2 selects it: 32/255·100 − 20 ≈ −7.45 dB.
        using var app = Connect(u => u.memories[2].inputGain[0] = 100);
        var unit = DspUnit.Current;
        unit.inputRTA[3] = 200;
        unit.outputRTA[7] = 90;
        unit.preset = 2;
        app.Frames(10);
        Assert.Equal(200, Persister.instance.inputRTA.rtaData[3]);
        Assert.Equal(90, Persister.instance.outputRTA.rtaData[7]);
        Assert.Equal(32 / 255f * 100 - 20, Persister.instance.currentDevice.inputChannels[0].inputGain, 2);
        unit.settings.levelLeft[1] = 128;
        app.Frames(10);
        // A level byte of 128 gives (128 − 255)/255·48 ≈ −23.9 dB.
        Assert.Equal((128 - 255) / 255f * 48, Persister.instance.currentDevice.outputChannels[1].levelLeft, 2);
    }

    [Fact]
    public void ChangePin_NewPinTwiceChangesTheUnits_DifferentPinsDont()
    {
        using var app = Connect();
        ChangePin(app, "5678", "8765");
        app.Answer("PINs don't match! Please try again.", "OK");
        // Mismatched new PINs leave the unit's PIN at 1234.
        Assert.Equal("1234", DspUnit.Current.pin);
        ChangePin(app, "5678", "5678");
        app.Answer("PIN has been changed successfully!", "OK");
        // Until is needed because the new PIN reaches the unit only after the success message.
        app.Until(() => DspUnit.Current.pin == "5678");
    }

    [Fact]
    public void ResetHardwareSettings_UnitResetsAndTheAppGoesBackToDefaults()
    {
        using var app = Connect();
        // The gain and the crossover are changed first so the reset visibly restores them.
        Input1(app).inputGainSlider.value = 6;
        app.Frames(5);
        var views = App.Find<ViewSelectorPanel>();
        App.Press(views.outputViewBtn);
        app.Seconds(1);
        Host.Type(views.outputPanel.crossover.highFreqText, "5000");
        app.Frames(5);
        Pick(App.Find<HeaderPanel>().ToolsDropdown, "Reset hardware settings...");
        app.Enter("Please enter PIN:", "1234");
        app.Answer("Are you sure you'd like to reset H/W to factory settings?", "Yes");
        app.Until(() => app.Log.ToString().Contains("CMD_MCU_RESET_HW_SETTINGS_SUCCESS")).Frames(5);
        // The reset is checked on both sides, in the unit's byte scale and in the app's gain.
        Assert.Equal(159, DspUnit.Current.settings.inputGain[0]);
        Assert.Equal(0, Persister.instance.currentDevice.inputChannels[0].inputGain);
        // The crossover, which the reset of the channel values leaves alone, comes back from the devices file.
        Assert.Equal(20000, Persister.instance.currentDevice.outputChannels[0].xoverHighFreq);
    }

    [Fact]
    public void AdsOnline_ShowsDetected_SetsTheAdsDefaultGain_NoAdsModeInTools()
    {
        // A gain byte of 200 makes the app's gain nonzero, so the later switch to the ADS default
        // can be seen.
        using var app = Connect(u => u.memories[0].inputGain[0] = 200);
        var tools = App.Find<HeaderPanel>().ToolsDropdown;
        Assert.Contains("Enter ADS Maestro mode...", tools.options.Select(o => o.text));
        Assert.NotEqual(0, Persister.instance.currentDevice.inputChannels[0].inputGain);
        DspUnit.Current.adsOnline = true;
        app.WaitDialog("ADS Maestro hardware has been detected!").Frames(5);
        Assert.Equal(Persister.instance.currentDevice.default_ads_gain_input, Persister.instance.currentDevice.inputChannels[0].inputGain);
        // Once ADS is online, the Tools menu no longer offers the ADS mode item.
        Assert.DoesNotContain(tools.options, o => o.text.Contains("ADS Maestro mode"));
    }

    // Rules the link rests on: a command waiting for a reply is sent again while unanswered (up to 5 times), then given up
    // so later ones go out; one sent while another waits is queued and goes out after it.
    [Fact]
    public void UnansweredCommandIsSentAgainThenGivenUp_LaterOnesStillGoOut()
    {
        using var app = Connect();
        DspUnit.Current.Vanish();
        ChangePin(app, "5678", "5678");
        app.Seconds(10);
        // With the unit gone, command 16 goes out 3 to 6 times in 10 s; the range allows for the
        // resend timing.
        Assert.InRange(Sent(16), 3, 6);
        DspUnit.Current.Return();
        // This second change reaching the unit shows the first command was given up.
        ChangePin(app, "8765", "8765");
        app.Until(() => DspUnit.Current.pin == "8765");
    }

    [Fact]
    public void CommandSentWhileAnotherWaitsIsQueuedAndSentAfter()
    {
        using var app = Connect();
        Rename(0, "Bass");
        Rename(1, "Mid");
        Rename(2, "High");
        // Right after three renames only one command 29 has reached the unit; the rest wait for
        // its reply.
        Assert.Equal(1, Sent(29));
        app.Seconds(5);
        // After five seconds all three names have arrived.
        Assert.Equal(new[] { "Bass", "Mid", "High" }, DspUnit.Current.inputNames.Take(3));
        // in the order they were made
        Assert.Equal(new byte[] { 0, 1, 2 }, DspUnit.Current.received.Where(m => m[0] == 29).Select(m => m[2]));
    }
}
