// Firmware: the version check on connect, the transfer, the auto-update dialog and Tools -> Update.
using System;
using System.IO;
using System.Linq;
using FTD2XX_NET;
using Xunit;

/// <summary>
/// Each test gets a fresh temporary folder for its firmware files, and the app is pointed at it
/// through DATA_PATH.
/// </summary>
public class FirmwareTests : IDisposable
{
    /// <summary>
    /// "N" formats the GUID as 32 hex digits without hyphens, giving each test instance its own
    /// folder name.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "fwtests-" + Guid.NewGuid().ToString("N"));

    public FirmwareTests() => Directory.CreateDirectory(dir);

    /// <summary>
    /// Deletes the folder together with all its files and subfolders.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    // A firmware file holding its version text, as a real image does.
    string Bin(string name, string folder = "")
    {
        // With the default empty folder, the file sits directly in dir.
        string path = Path.Combine(dir, folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The file is 3000 'x' characters followed by the name without its extension, for example
        // "DM-810_TIVA_v1.29", so the version text is inside the image.
        File.WriteAllText(path, new string('x', 3000) + Path.GetFileNameWithoutExtension(name));
        return path;
    }

    App Connect(params string[] env)
    {
        // DATA_PATH is added after the caller's settings. The app then reaches Level2, and the PIN
        // 1234 is entered at the "H/W detected" prompt.
        var app = new App(env.Append("DATA_PATH=" + dir).ToArray());
        app.ToLevel2();
        app.Enter("H/W detected", "1234");
        return app;
    }

    /// <summary>
    /// Empty frames are skipped before the command byte is read.
    /// </summary>
    static bool Sent(byte command) => DspUnit.Current.received.Any(m => m.Length > 0 && m[0] == command);

    // The loading goes on to the end: presets, names, online.
    static void LoadsToTheEnd(App app) => app.Until(() => CommManager.currentState == CommManager.States.CheckCommTimeout
                                                          && Sent(StaticVars.GET_APP_PRESETS_DATA));

    // The image reached the unit whole, and after reconnecting the app reads the unit's new version.
    static void Updated(App app, string path, string version)
    {
        // Waits for the reported version first, then compares the image the unit received with the
        // file, byte for byte.
        app.Until(() => Persister.instance.hardwareFirmwareVersion == version);
        Assert.Equal(File.ReadAllBytes(path), DspUnit.Current.image);
    }

    [Fact]
    public void NewerFileOnConnect_YesSendsTheImageShowingProgress_UnitThenReportsTheNewVersion()
    {
        // v1.29 is newer than the unit's v1.00, the version the No test still sees afterwards, so
        // connecting offers the update.
        string path = Bin("DM-810_TIVA_v1.29.bin");
        using var app = Connect("DSP_UNIT=DM-810");
        app.Answer("There's a new firmware version ready", "Yes");
        app.WaitDialog("% loaded");
        Updated(app, path, "v1.29");
        LoadsToTheEnd(app);
        Assert.Null(App.Dialog("new firmware version"));
    }

    [Fact]
    public void NewerFileOnConnect_NoAsksToUpdateSoon_OkGoesOnLoading()
    {
        Bin("DM-810_TIVA_v1.29.bin");
        using var app = Connect("DSP_UNIT=DM-810");
        app.Answer("There's a new firmware version ready", "No");
        app.Answer("Please update the device firmware as soon as possible!", "OK");
        LoadsToTheEnd(app);
        Assert.False(Sent(StaticVars.CMD_APP_UPDATE_FIRMWARE));
        // Declining keeps the unit on v1.00, and no update command is sent.
        Assert.Equal("v1.00", Persister.instance.hardwareFirmwareVersion);
    }

    [Fact]
    public void OlderFileWarns_OkGoesOnLoading()
    {
        // v0.90 is older than the unit's v1.00, which brings a warning instead of an offer.
        Bin("DM-810_TIVA_v0.90.bin");
        using var app = Connect("DSP_UNIT=DM-810");
        app.Answer("not the one the app expects", "OK");
        LoadsToTheEnd(app);
        Assert.False(Sent(StaticVars.CMD_APP_UPDATE_FIRMWARE));
    }

    // Only a file of the unit's own model counts, and only a different version asks anything.
    [Theory]
    [InlineData("DM-608_TIVA_v1.29.bin")]
    [InlineData("DM-810_TIVA_v1.00.bin")]
    public void NoFileForTheModelOrTheSameVersionGoesStraightOn(string file)
    {
        // A DM-608 file does not match the DM-810 unit, and v1.00 equals its version, so neither
        // case shows any firmware dialog.
        Bin(file);
        using var app = Connect("DSP_UNIT=DM-810");
        LoadsToTheEnd(app);
        Assert.Null(App.Dialog("firmware"));
    }

    [Fact]
    public void FailedEarlierUpdate_DialogListsModels_OkConfirmsModel_YesSendsTheChosenImage()
    {
        Bin("DM-608_TIVA_v1.10.bin");
        string path = Bin("DM-810_TIVA_v1.29.bin");
        // With DSP_FIRMWARE=corrupt, the auto-update dialog appears before any PIN is entered. The
        // PIN prompt comes only after the model is confirmed.
        using var app = new App("DSP_UNIT=DM-810", "DSP_FIRMWARE=corrupt", "DATA_PATH=" + dir);
        app.ToLevel2();
        app.Until(() => App.Find<FWAutoUpdateModifier>().gameObject.activeSelf).Frames(2);
        var dialog = App.Find<FWAutoUpdateModifier>();
        // The list is sorted before the comparison, so only the set of models found among the
        // files is checked.
        Assert.Equal(new[] { "DM-608", "DM-810" }, dialog.FirmareList.options.Select(o => o.text).OrderBy(t => t));
        App.Choose(dialog.FirmareList, "DM-810");
        App.Press(dialog.OkBtn);
        app.Answer("Please confirm the hardware model that's been selected is correct: DM-810", "Yes");
        Assert.False(dialog.gameObject.activeSelf);
        app.Enter("H/W detected", "1234");
        Updated(app, path, "v1.29");
        LoadsToTheEnd(app);
    }

    [Fact]
    public void FailedEarlierUpdate_NoClosesTheDialog()
    {
        Bin("DM-810_TIVA_v1.29.bin");
        using var app = new App("DSP_UNIT=DM-810", "DSP_FIRMWARE=corrupt", "DATA_PATH=" + dir);
        app.ToLevel2();
        app.Until(() => App.Find<FWAutoUpdateModifier>().gameObject.activeSelf).Frames(2);
        var dialog = App.Find<FWAutoUpdateModifier>();
        App.Press(dialog.OkBtn);
        // Answering No on the model check closes the dialog, and no update command follows in the
        // next two seconds.
        app.Answer("Please confirm the hardware model", "No");
        app.Seconds(2);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.False(Sent(StaticVars.CMD_APP_UPDATE_FIRMWARE));
    }

    [Fact]
    public void ToolsUpdateWithAUnit_FileDialogThenModelConfirmationThenTransfer()
    {
        string path = Bin("DM-810_TIVA_v1.31.bin", "picked files"); // the dialog answers the space as %20
        using var app = Connect("DSP_UNIT=DM-810");
        LoadsToTheEnd(app);
        // Queues the path as the answer to the file dialog that the menu item opens.
        App.WillType(path);
        App.Choose(App.Find<HeaderPanel>().ToolsDropdown, "Update device's firmware...");
        // This log line shows that the file dialog was opened.
        Assert.Contains("Open firmware binary...", app.Log.ToString());
        app.Answer("Please confirm the hardware model that's been selected is correct: DM-810", "Yes");
        app.WaitDialog("% loaded");
        Updated(app, path, "v1.31");
    }

    [Fact]
    public void ToolsUpdateWithoutAUnitSaysNoHardware()
    {
        using var app = new App("DATA_PATH=" + dir);
        app.ToLevel2();
        // Even with a path queued, no unit means no file dialog; only the warning shows.
        App.WillType(Bin("DM-810_TIVA_v1.31.bin"));
        App.Choose(App.Find<HeaderPanel>().ToolsDropdown, "Update device's firmware...");
        app.Answer("No hardware has been detected!", "OK");
        Assert.DoesNotContain("Open firmware binary...", app.Log.ToString());
    }
}
