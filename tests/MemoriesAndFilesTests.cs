// The memory buttons, the site-file and RTA-file menu and the upload of a loaded site file to the unit.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using FTD2XX_NET;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MemoriesAndFilesTests
{
    static DspUnit Unit => DspUnit.Current;
    static MemoriesModifier Memories => App.Find<MemoriesModifier>();
    static HeaderPanel Header => App.Find<HeaderPanel>();
    static InputGainModifier InputGain => App.Find<ViewSelectorPanel>().inputPanel.gain;
    static Memory Memory(int m) => MemoriesModifier.memories[m];
    static InputChannel Input1(int m) => MemoriesModifier.memories[m].inputChannelMemories[0];
    static Button[] Buttons => new[] { Memories.memory1Btn, Memories.memory2Btn, Memories.memory3Btn, Memories.memory4Btn };
    static int Selected() => Array.FindIndex(Buttons, b => b.image.color == StaticVars.UI_GRAY);
    static bool Got(params byte[] message) => Unit.received.Any(m => m.SequenceEqual(message));

    // A file path in the temp folder (with a space, as paths typed into the file dialogs may have), deleted at the end.
    sealed class TempFile : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "site files " + Guid.NewGuid().ToString("N"));
        public void Dispose() => File.Delete(Path);
    }

    // Level2 with the unit online (its PIN entered) once the app takes changes again; `before` plays the unit's side first.
    static App Online(Action<DspUnit> before = null) => App.Online(unit: before);

    static App Offline() => new App().ToLevel2().Frames(3);

    // Mouse down on the memory button (its EventTrigger), held for the seconds, then up.
    static App PressMemory(App app, int slot, float seconds)
    {
        Input.SetMouseButton(0, true);
        Host.Fire(Buttons[slot].gameObject, EventTriggerType.PointerDown);
        app.Seconds(seconds);
        Input.SetMouseButton(0, false);
        return app.Frames(3);
    }

    // Picks an item of the site-file menu (as a person would open the menu and click it).
    static App Menu(App app, string item, params string[] typed)
    {
        if (typed.Length > 0) App.WillType(typed);
        Header.SiteFileDropdown.value = 0;
        App.Choose(Header.SiteFileDropdown, item);
        return app.Frames(3);
    }

    static App Mute(App app)
    {
        App.Press(App.Find<ViewSelectorPanel>().inputViewBtn);
        app.Frames(2).Until(() => !BaseChannelModifier.updateInProgress);
        App.Press(InputGain.muteBtn);
        return app.Frames(3);
    }

    // Each memory different: input 1's gain, mute and name, output 2's level, output 3's EQ band 4; the memory names.
    static void FillMemories()
    {
        for (int m = 0; m < 4; m++)
        {
            Input1(m).inputGain = m - 3;
            Input1(m).muteOn = m % 2 == 1;
            Memory(m).outputChannelMemories[1].levelLeft = -6 * m;
            Memory(m).outputChannelMemories[2].EQValuesLeft[3] = m + 0.5f;
            Persister.instance.memoriesNames[m] = "Mem " + (char)('A' + m);
        }
        Input1(0).chName = "Mic";
        Persister.instance.globalParamChanged = true;
    }

    // What a site file keeps of it: product, input 1's name (shared by the memories), then each memory.
    static string Kept() => Persister.instance.currentDevice.name + " " + Input1(0).chName +
        string.Concat(Enumerable.Range(0, 4).Select(m => $"|{Persister.instance.memoriesNames[m]} {Input1(m).inputGain} " +
            $"{Input1(m).muteOn} {Memory(m).outputChannelMemories[1].levelLeft} {Memory(m).outputChannelMemories[2].EQValuesLeft[3]}"));

    [Fact]
    public void AShortPressRecallsAHoldOverwritesANameIsKeptAndTheUnitsPresetIsFollowed()
    {
        using var app = Online(unit => { unit.memories[1].inputMute[0] = 1; unit.memories[1].levelLeft[1] = 200; });
        Assert.True(Input1(1).muteOn);

        PressMemory(app, 1, 0.3f);
        Assert.Equal(1, MemoriesModifier.currentPreset);
        Assert.True(Persister.instance.currentDevice.inputChannels[0].muteOn);
        Assert.Equal(48 * (200 / 255f - 1), Persister.instance.currentDevice.outputChannels[1].levelLeft, 2);
        Assert.Equal(1, Selected());
        app.Until(() => Got(13, 1, 1) && Unit.settings.inputMute[0] == 1);
        Mute(app.Seconds(7)); // shows muted: this unmutes

        // Hold memory 3 for 2 s: asked, Yes stores the live values there and in the unit.
        app.Until(() => Unit.settings.inputMute[0] == 0);
        PressMemory(app, 2, 2.5f);
        app.Answer("Are you sure you wish to overwrite memory location 3?", "Yes, overwrite settings");
        Assert.False(Input1(2).muteOn);
        app.Until(() => Unit.preset == 2 && MemoriesModifier.currentPreset == 2);
        Assert.True(Got(18, 2) && Unit.memories[2].inputMute[0] == 0);

        // A name typed into memory 3's field.
        Host.Fire(Memories.textMem3.gameObject, EventTriggerType.PointerClick);
        Host.Type(Memories.inputField_mem3, "Stage");
        app.Until(() => Unit.memoryNames[2] == "Stage");
        Assert.Equal("Stage", Persister.instance.memoriesNames[2]);
        Assert.Equal("Stage", Memories.textMem3.text);

        // The unit switches to memory 2 by itself: the app follows.
        app.Seconds(7);
        Unit.preset = 1;
        app.Until(() => MemoriesModifier.currentPreset == 1);
        app.Frames(3);
        Assert.True(Persister.instance.currentDevice.inputChannels[0].muteOn);
        Assert.Equal(1, Selected());
    }

    [Fact]
    public void SaveAsThenOpenGivesBackMemoriesNamesAndProductSaveRewritesAndChangesAskFirst()
    {
        using var file = new TempFile();
        using var app = Offline();
        App.Choose(Header.ProductDropdown, "DM-608");
        app.Answer("Changing product", "Yes").Frames(3);
        FillMemories();
        Menu(app, "    Save as...", file.Path);
        app.Answer("Parameters have changed!", "No");
        Assert.Equal(file.Path, Persister.instance.currentFileName);

        // Save writes the current file again (a name changed since), here where a comma is the decimal sign; any
        // place reads it back.
        Persister.instance.memoriesNames[3] = "Last";
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Menu(app, "    Save");
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string written = Kept();
        Assert.StartsWith("DM-608 Mic|Mem A -3 False 0 0.5|Mem B -2 True -6 1.5", written);

        // Another product and other values, then Open: asked first, then all comes back.
        App.Choose(Header.ProductDropdown, "DM-810");
        app.Answer("Changing product", "Yes").Frames(3);
        Mute(app);
        Assert.NotEqual(written, Kept());
        Menu(app, "    Open", file.Path);
        app.Answer("Parameters have changed!", "No").Frames(3);
        Assert.Equal(written, Kept());
        Assert.Equal("DM-608", Header.ProductDropdown.captionText.text);
        Assert.Equal("Mem C", Memories.textMem3.text);
        Assert.False(Persister.instance.memParamChanged || Persister.instance.globalParamChanged);
    }

    // A site file written by the app without a unit: FillMemories' values, product DM-810.
    static TempFile SiteFile()
    {
        var file = new TempFile();
        using var app = Offline();
        FillMemories();
        Persister.instance.globalParamChanged = false;
        Menu(app, "    Save as...", file.Path);
        return file;
    }

    [Fact]
    public void ASiteFileOpenedWithTheUnitConnectedIsSentToItStepByStep()
    {
        using var file = SiteFile();
        using var app = Online();
        PressMemory(app, 2, 0.3f).Seconds(7); // on memory 3
        int first = Unit.received.Count;
        Menu(app, "    Open", file.Path);
        Assert.True(Persister.instance.sendingLoadedFileToHW);
        // Once on memory 1 the app stays there.
        bool onMemory1 = false;
        bool Track()
        {
            onMemory1 |= MemoriesModifier.currentPreset == 0;
            Assert.False(onMemory1 && MemoriesModifier.currentPreset != 0, "back to memory 3");
            return true;
        }
        app.Until(() => Track() && !Persister.instance.sendingLoadedFileToHW, 120);
        // Mute, memories 1..4, recall of memory 1, unmute, in this order.
        var sent = Unit.received.Skip(first).Select(m => string.Join(",", m)).ToList();
        int at = -1;
        foreach (var step in new[] { "37,1,1", "13,0,0", "13,1,0", "13,2,0", "13,3,0", "13,0,0", "19", "37,0,0" })
            Assert.True((at = sent.IndexOf(step, at + 1)) > 0, step);
        // The unit keeps the file (levels and EQ as the app's byte scales give them back).
        Assert.Equal(0, Unit.preset);
        for (int m = 0; m < 4; m++)
        {
            Assert.Equal((byte)(255 * (m + 17) / 32.0), Unit.memories[m].inputGain[0]);
            Assert.Equal(m % 2, Unit.memories[m].inputMute[0]);
            Assert.InRange(48 * (Unit.memories[m].levelLeft[1] / 255f - 1) + 6 * m, -0.2f, 0);
            Assert.InRange(Unit.memories[m].eqLeft[2, 3] * 24 / 255f - 12 - (m + 0.5f), -0.1f, 0);
            Assert.Equal("Mem " + (char)('A' + m), Unit.memoryNames[m]);
        }
        Assert.Equal("Mic", Unit.inputNames[0]);
        Assert.Equal(Unit.memories[0].inputGain[0], Unit.settings.inputGain[0]);
        // The app goes to memory 1 with the unit and shows it.
        float t = 0;
        app.Until(() => Track() && (t += Host.FrameTime) > 3);
        Assert.Equal(0, MemoriesModifier.currentPreset);
        Assert.Equal(0, Selected());
        Assert.Equal(-3, Persister.instance.currentDevice.inputChannels[0].inputGain, 3);
    }

    [Fact]
    public void ASiteFileForAnotherProductIsRefusedWithTheUnitConnected()
    {
        using var file = SiteFile();
        File.WriteAllText(file.Path, File.ReadAllText(file.Path).Replace("product=\"DM-810\"", "product=\"DM-608\""));
        using var app = Online();
        Menu(app, "    Open", file.Path);
        app.WaitDialog("The product specified in the site file (DM-608) doesn't match the hardware currently connected (DM-810).");
        Assert.Contains("File loading aborted!", App.Dialog("The product specified").messageToShow.text);
        Assert.False(Persister.instance.sendingLoadedFileToHW);
        Assert.Equal("Preset 1", Persister.instance.memoriesNames[0]);
        Assert.DoesNotContain(Header.SiteFileDropdown.options, o => o.text == "    Save");
    }

    [Fact]
    public void NewWithoutAUnitResetsAfterAskingAndWithAUnitAsksThePinThenResetsTheUnit()
    {
        using var file = SiteFile();
        using (var app = Offline())
        {
            Menu(app, "    Open", file.Path);
            Assert.Equal("Mem A", Persister.instance.memoriesNames[0]);
            Mute(app);
            Menu(app, "    New");
            app.Answer("Parameters have changed!", "No");
            Assert.Equal("Memory 1", Memories.textMem1.text);
            Assert.DoesNotContain(Header.SiteFileDropdown.options, o => o.text == "    Save");
        }
        using (var app = Online(unit => { unit.memories[0].inputMute[0] = 1; unit.memoryNames[0] = "Old"; }))
        {
            Assert.True(Input1(0).muteOn);
            Menu(app, "    New");
            app.Enter("Please enter PIN:", "1234");
            app.Answer("This will reset the current hardware settings", "Yes");
            app.Until(() => Got(15, 0) && !Input1(0).muteOn);
            Assert.Equal(0, Unit.memories[0].inputMute[0]);
            Assert.Equal("Memory 1", Persister.instance.memoriesNames[0]);
        }
    }

    [Fact]
    public void AStoredRtaMemorySavedAsRtaFileComesBackFromOpenRtaFileAndReadingItDropsTheShownMemory()
    {
        using var file = new TempFile();
        using var app = Online();
        Menu(app, "    Save as RTA file...");
        app.Answer("There is no memory stored!", "Ok");
        Assert.False(File.Exists(file.Path));

        for (int i = 0; i < 30; i++) Unit.outputRTA[i] = (byte)(8 * i + 1);
        App.Press(App.Find<ViewSelectorPanel>().outputViewBtn);
        app.Frames(15);
        var rta = App.Find<ViewSelectorPanel>().outputPanel.rta;
        rta.memorySelector.value = 4;
        App.Press(rta.storeBtn);
        Menu(app, "    Save as RTA file...", file.Path);
        var kept = (double[,])Persister.instance.RecallMemory.Clone();

        // Stored again since the file was written: Open asks first.
        Unit.outputRTA[29] = 99;
        app.Frames(10);
        App.Press(rta.storeBtn);
        app.Frames(2);
        Assert.Equal(99 / 255f, rta.memoryBars[29].fillAmount, 3);
        Menu(app, "    Open RTA file...", file.Path);
        app.Answer("Saved RTA memories have changed!", "Yes");
        Assert.Equal(8 * 29 + 1, Persister.instance.RecallMemory[4, 29]);
        Assert.Equal(kept.Cast<double>().Take(6 * 30), Persister.instance.RecallMemory.Cast<double>().Take(6 * 30));
        Assert.Equal(0f, rta.memoryBars[29].fillAmount);
    }

    [Fact]
    public void ChangedParametersAskBeforeARecallAndNoKeepsThemAsNoKeepsAMemoryFromOverwrite()
    {
        using var app = Offline();
        Mute(app);
        Assert.True(Persister.instance.memParamChanged);
        var live = Persister.instance.currentDevice.inputChannels[0];
        live.inputGain = 5;

        PressMemory(app, 1, 0.3f);
        app.Answer("Current changes will be discarded", "No, do not continue");
        Assert.Equal(0, MemoriesModifier.currentPreset);
        Assert.Equal(5, live.inputGain);
        PressMemory(app, 1, 0.3f);
        app.Answer("Current changes will be discarded", "Yes, discard my settings");
        Assert.NotEqual(5, live.inputGain);

        live.inputGain = 7;
        PressMemory(app, 3, 2.5f);
        app.Answer("overwrite memory location 4?", "No, do not overwrite");
        Assert.NotEqual(7, Input1(3).inputGain);
        Assert.Equal(1, Selected());

        // Open cancelled (an empty line) leaves all as it was.
        Menu(app, "    Open", "");
        Assert.Equal(7, live.inputGain);
    }
}
