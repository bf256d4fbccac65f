/*
 * Runs the app through App, with a fresh temporary folder standing in for HOME and for the local
 * S3 root. WithBucket fills a bucket folder with release-named files and starts the app pointed at
 * it, so the update tests can answer its dialogs and then check that it goes on to look for
 * hardware. The BLE tests set BLE_PERIPHERALS before pressing ScanButton. The Help test reads the
 * logged OpenURL lines and the About panel's state.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The app update through S3, the BLE scan on Level1, the Help menu and the About panel.
public class AppUpdateBleHelpTests : IDisposable
{
    /// <summary>
    /// Names carry a month-first date, 01-01-2090 for Newer and 12-31-2000 for Older; the tests
    /// expect the app to offer Newer as an update and to ignore Older.
    /// </summary>
    const string Newer = "dm-smart-dsp_osx_01-01-2090_10-00.dmg", Older = "dm-smart-dsp_osx_12-31-2000_10-00.dmg";
    /// <summary>
    /// Each test gets its own instance and so its own folder, which Dispose deletes with everything
    /// written under it.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "aws-" + Guid.NewGuid().ToString("N"));
    readonly string savedHome = Environment.GetEnvironmentVariable("HOME");

    public AppUpdateBleHelpTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "Documents")); // MyDocuments is "" unless HOME/Documents exists
        Environment.SetEnvironmentVariable("HOME", root);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", savedHome);
        Directory.Delete(root, true);
    }

    // A bucket folder holding files named as given, each holding its own name.
    App WithBucket(params string[] files)
    {
        // S3_ROOT is root/s3 and APP_BUCKET is apps, so the bucket is the folder root/s3/apps;
        // since APP_BUCKET is named, App does not add DISABLE_AWS.
        Directory.CreateDirectory(Path.Combine(root, "s3", "apps"));
        // Each file holds its own name, so the download test can compare the contents of the copy.
        foreach (var f in files) File.WriteAllText(Path.Combine(root, "s3", "apps", f), f);
        return new App("APP_BUCKET=apps", "S3_ROOT=" + Path.Combine(root, "s3"));
    }

    /// <summary>
    /// Runs one more second of frames, then searches the whole log for the RESET resend, the sign
    /// that the app went on to look for hardware.
    /// </summary>
    static bool LooksForHardware(App app) => app.Seconds(1).Log.ToString().Contains("Re-sending RESET command");

    [Fact]
    public void NoToTheNewAppAsksToUpdateSoonThenLooksForHardware()
    {
        using var app = WithBucket(Newer);
        app.Answer("There's a new version of the app ready", "No").Answer("Please update the application as soon as possible!", "OK");
        Assert.True(LooksForHardware(app), app.Tail());
    }

    [Theory]
    [InlineData(Older)]
    [InlineData]
    public void AnOlderAppOrAnEmptyBucketGoesOnToLookForHardware(params string[] files)
    {
        using var app = WithBucket(files);
        Assert.True(LooksForHardware(app), app.Tail());
        Assert.Null(App.Dialog("new version"));
    }

    [Fact]
    public void NoBucketSaysItCannotConnectThenLooksForHardware()
    {
        // S3_ROOT is root itself, and no apps folder is made there, so the bucket is missing.
        using var app = new App("APP_BUCKET=apps", "S3_ROOT=" + root);
        app.Answer("Can't connect with the server", "OK");
        Assert.True(LooksForHardware(app), app.Tail());
    }

    [Fact]
    public void DisableAwsSkipsTheCheck()
    {
        // Makes the bucket holding Newer and disposes its App at once; the second App adds
        // DISABLE_AWS=1 explicitly.
        WithBucket(Newer).Dispose();
        using var app = new App("APP_BUCKET=apps", "S3_ROOT=" + Path.Combine(root, "s3"), "DISABLE_AWS=1");
        app.Seconds(1);
        Assert.DoesNotContain("Fetching all the objects", app.Log.ToString());
        Assert.Null(App.Dialog("new version"));
    }

    // The bucket keeps past releases; listed by name, month first, older ones (than this build, than the newest) may
    // come after the newest.
    [Fact]
    public void YesDownloadsTheNewerReleaseEvenWhenAnOlderIsListedAfterIt()
    {
        // Sorted by name, 01-01-2090 comes before 12-31-2000 and 12-31-2080, so both older
        // releases are listed after the newest.
        using var app = WithBucket(Newer, Older, "dm-smart-dsp_osx_12-31-2080_10-00.dmg");
        app.Answer("There's a new version of the app ready", "Yes").WaitDialog("downloaded successfully");
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WelneVan");
        // HOME was redirected in the constructor, so Documents, and the download folder in it, lie
        // under root.
        Assert.StartsWith(root, folder);
        Assert.Equal(new[] { Newer }, Directory.GetFiles(folder).Select(Path.GetFileName));
        Assert.Equal(Newer, File.ReadAllText(Path.Combine(folder, Newer)));
        // OK would start the .dmg and kill this process (installAppOkMessageBox): not pressed here.
    }

    static string[] Shown() =>
        App.Find<BluetoothDeviceList>().container.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

    [Fact]
    public void ScanListsThePeripheralsByNameWithoutRadioLogsTheErrorAndStartLoadsLevel2()
    {
        // Peripherals are written as address=name pairs joined by ';'.
        using var app = new App("BLE_PERIPHERALS=AA:01=DM-810;AA:02=DM-608");
        App.Press(App.Button("ScanButton"));
        app.Frames(2);
        Assert.Equal(new[] { "DM-810", "DM-608" }, Shown());

        // With the variable cleared, the next scan fails; the error is logged and the list keeps
        // its earlier entries.
        Environment.SetEnvironmentVariable("BLE_PERIPHERALS", null);
        App.Press(App.Button("ScanButton"));
        app.Frames(2);
        Assert.Contains("BLE Error: ", app.Log.ToString());
        Assert.Equal(new[] { "DM-810", "DM-608" }, Shown());

        app.ToLevel2();
        // Includes inactive objects, so this checks that the Level1 script was destroyed and not
        // just hidden.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Level1Script>(true));
    }

    [Fact]
    public void ASecondScanShowsTheNewPeripheralsEvenWhenAsMany()
    {
        using var app = new App("BLE_PERIPHERALS=AA:01=DM-810");
        App.Press(App.Button("ScanButton"));
        app.Frames(2);
        // One peripheral replaces another, keeping the count at one; the list must still show the
        // new name.
        Environment.SetEnvironmentVariable("BLE_PERIPHERALS", "AA:03=D-4.800");
        App.Press(App.Button("ScanButton"));
        app.Frames(2);
        Assert.Equal(new[] { "D-4.800" }, Shown());
    }

    [Fact]
    public void HelpVideosAndPrivacyOpenTheirUrlsAndAboutShowsThePanelItsButtonCloses()
    {
        using var app = new App();
        app.ToLevel2();
        var help = App.Find<HeaderPanel>().HelpDropdown;
        // Each item differs from the one before it, so every choice sets a new index and fires
        // onValueChanged; the stub's setter ignores an index that has not changed.
        foreach (var item in new[] { "Videos", "Privacy policy", "Help" }) App.Choose(help, item);
        Assert.Equal(new[] {
            "OpenURL: https://www.youtube.com/user/WelneVanCar/",
            "OpenURL: https://www.welnevan.com/terms-and-privacy/",
            "OpenURL: http://www.welnevan.com/downloads/car/current/dm-series/dm-series-manual.pdf" },
            app.Log.ToString().Split('\n').Where(l => l.StartsWith("OpenURL")).Select(l => l.TrimEnd()));

        // Found before About is chosen; FindObjectsOfType(true) also returns the panel while it is
        // inactive.
        var about = App.Find<AboutMenuModifier>();
        App.Choose(help, "About");
        app.Frames(1);
        Assert.True(about.gameObject.activeInHierarchy);
        Assert.Contains("Build date: " + BuildDate.Date().ToString("MM-dd-yyyy HH:mm"), about.aboutText.text);
        // The close button hides the panel; its inactive state is checked after one frame.
        App.Press(about.closeBtn);
        app.Frames(1);
        Assert.False(about.gameObject.activeInHierarchy);
    }
}
