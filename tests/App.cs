// Test helper: starts the app as the example host does (same scenes, same frames) in a clean state,
// and presses, types and reads what is on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class App : IDisposable
{
    static List<(FieldInfo field, object value)> initial;
    readonly Dictionary<string, string> savedEnv = new Dictionary<string, string>();
    readonly TextWriter savedOut = Console.Out;
    readonly TextReader savedIn = Console.In;
    public readonly StringWriter Log = new StringWriter();

    // env: NAME=value pairs for this run (DISABLE_AWS=1 unless the test names APP_BUCKET).
    public App(params string[] env)
    {
        RestoreStatics();
        Engine.Reset();
        var settings = env.Select(e => e.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
        if (!settings.ContainsKey("APP_BUCKET")) settings.TryAdd("DISABLE_AWS", "1");
        foreach (var name in new[] { "DSP_UNIT", "DSP_PIN", "DSP_FIRMWARE", "DATA_PATH", "S3_ROOT", "APP_BUCKET", "DISABLE_AWS", "BLE_PERIPHERALS" })
        {
            savedEnv[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, settings.TryGetValue(name, out var v) ? v : null);
        }
        Console.SetOut(Log);
        Scenes.Register();
        SceneManager.LoadScene("AppLoader");
        Frames(3);
    }

    public void Dispose()
    {
        Console.SetOut(savedOut);
        Console.SetIn(savedIn);
        foreach (var kv in savedEnv) Environment.SetEnvironmentVariable(kv.Key, kv.Value);
    }

    // Every static field of the app and the stand-ins back to its value at start, as in a new process.
    static void RestoreStatics()
    {
        var types = typeof(Persister).Assembly.GetTypes().Concat(typeof(Engine).Assembly.GetTypes())
            .Where(t => !t.IsDefined(typeof(CompilerGeneratedAttribute)) && !t.IsGenericTypeDefinition);
        if (initial == null)
        {
            initial = new List<(FieldInfo, object)>();
            foreach (var t in types) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            foreach (var t in types)
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral) initial.Add((f, Copy(f.GetValue(null))));
            return;
        }
        foreach (var (f, value) in initial)
        {
            if (!f.IsInitOnly) f.SetValue(null, Copy(value));
            else if (value is Array a) Array.Copy(a, (Array)f.GetValue(null), a.Length);
            else if (value is IList l && f.GetValue(null) is IList now) { now.Clear(); foreach (var x in l) now.Add(x); }
        }
    }

    static object Copy(object value) => value switch
    {
        Array a => a.Clone(),
        IList l when l.GetType().IsGenericType => Activator.CreateInstance(l.GetType(), l),
        _ => value,
    };

    public App Frames(int n = 1)
    {
        for (int i = 0; i < n; i++) Engine.Step(Host.FrameTime);
        return this;
    }

    public App Seconds(float s) => Frames((int)Math.Ceiling(s / Host.FrameTime));

    // Runs frames until the condition holds (at most the given seconds of app time).
    public App Until(Func<bool> condition, float seconds = 30)
    {
        for (float t = 0; !condition(); t += Host.FrameTime)
        {
            Assert.True(t < seconds, "condition not reached in " + seconds + " s; log:\n" + Tail());
            Engine.Step(Host.FrameTime);
        }
        return this;
    }

    public string Tail() { var s = Log.ToString(); return s.Length > 3000 ? s.Substring(s.Length - 3000) : s; }

    public static T Find<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>(true).First();

    // Level1 -> Start -> Level2, and the frames that build it.
    public App ToLevel2()
    {
        Press(Button("StartButton"));
        return Frames(5);
    }

    // Level2 with a simulated unit (its PIN entered) online and taking changes again (it holds them back for 6 s);
    // `unit` sets the unit's side before it connects.
    public static App Online(string model = "DM-810", Action<FTD2XX_NET.DspUnit> unit = null)
    {
        var app = new App("DSP_UNIT=" + model);
        unit?.Invoke(FTD2XX_NET.DspUnit.Current);
        app.ToLevel2();
        app.Enter("H/W detected", "1234");
        return app.Until(() => CommManager.currentState == CommManager.States.CheckCommTimeout && FTD2XX_NET.DspUnit.Current.online)
                  .Until(() => !BaseChannelModifier.updateInProgress && !CommManager.waitingForReplyFromHW);
    }

    public static Button Button(string name) =>
        UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name == name);

    public static void Press(Button b) => b.onClick.Invoke();

    // The dialog on screen whose text contains the words.
    public static MessageBox Dialog(string words) =>
        UnityEngine.Object.FindObjectsOfType<MessageBox>().FirstOrDefault(b => b.messageToShow.text.Contains(words));

    public App WaitDialog(string words, float seconds = 30) => Until(() => Dialog(words) != null, seconds);

    // Presses the dialog's button with that label.
    public App Answer(string words, string label)
    {
        WaitDialog(words);
        var box = Dialog(words);
        var button = new[] { box.leftButton, box.rightButton, box.centerButton }
            .First(b => b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text == label);
        button.onClick.Invoke();
        return Frames(2);
    }

    public static InputBoxModifier Form(string words) =>
        UnityEngine.Object.FindObjectsOfType<InputBoxModifier>().FirstOrDefault(f => f.promptText.text.Contains(words));

    // Waits for the form asking those words, types into it and presses Return.
    public App Enter(string words, string text)
    {
        Until(() => Form(words) != null);
        Host.Type(Form(words).inputFieldText, text);
        return Frames(2);
    }

    public static void Choose(Dropdown dropdown, string item)
    {
        int index = dropdown.options.FindIndex(o => o.text == item);
        Assert.True(index >= 0, item + " not in " + string.Join("|", dropdown.options.Select(o => o.text)));
        dropdown.value = index;
    }

    // What the file dialogs will read next, as a person would type the paths.
    public static void WillType(params string[] lines) => Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
}
