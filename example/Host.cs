// The host program that Unity would be: loads AppLoader, runs frames, shows what the dialogs say and
// takes the keyboard from standard input: a typed line goes to the input field on screen, then Return; with no
// field on screen, a line that names a button on screen (its label or name) clicks it, as the mouse would.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public const float FrameTime = 1f / 30f;
    static readonly Dictionary<Component, string> shown = new Dictionary<Component, string>();

    public static void Main()
    {
        var lines = new BlockingCollection<string>();
        var keyboard = Console.In;
        new Thread(() =>
        {
            string line;
            while ((line = keyboard.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        Console.SetIn(new LineQueueReader(lines)); // the file dialogs read their paths from the same keyboard

        Scenes.Register();
        SceneManager.LoadScene("AppLoader");
        float idle = 0;
        string typed = null;
        while (idle < 5f)
        {
            Engine.Step(FrameTime);
            ShowDialogs();
            if (typed == null) lines.TryTake(out typed);
            if (typed != null && InputField.focused != null && InputField.focused.gameObject.activeInHierarchy)
            {
                Type(InputField.focused, typed);
                typed = null;
            }
            else if (typed != null && Click(typed)) typed = null;
            idle = lines.IsCompleted && lines.Count == 0 && typed == null ? idle + FrameTime : 0;
            Thread.Sleep((int)(FrameTime * 1000));
        }
    }

    // Types a line into a field and presses Return, as the keyboard would.
    public static void Type(InputField field, string text)
    {
        field.ActivateInputField();
        Engine.Step(FrameTime);
        field.text = text;
        InputField.focused = null;
        field.onEndEdit.Invoke(text);
        Input.SetKey(KeyCode.Return, true);
        Engine.Step(FrameTime);
        Input.SetKey(KeyCode.Return, false);
        Engine.Step(FrameTime);
    }

    // Clicks the button on screen with that label or name.
    public static bool Click(string label)
    {
        foreach (var button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            var text = button.GetComponentInChildren<Text>();
            if (button.name == label || (text != null && text.text == label))
            {
                Console.WriteLine("[click] " + label);
                button.onClick.Invoke();
                return true;
            }
        }
        return false;
    }

    // Prints each dialog when it comes on screen or its text changes.
    public static void ShowDialogs()
    {
        foreach (var box in UnityEngine.Object.FindObjectsOfType<MessageBox>())
            Show(box, box.messageToShow.text);
        foreach (var form in UnityEngine.Object.FindObjectsOfType<InputBoxModifier>())
            Show(form, form.promptText.text);
        foreach (var key in new List<Component>(shown.Keys))
            if (key == null || !key.gameObject.activeInHierarchy) shown.Remove(key);
    }

    static void Show(Component dialog, string text)
    {
        if (shown.TryGetValue(dialog, out var last) && last == text) return;
        shown[dialog] = text;
        Console.WriteLine("[" + dialog.GetType().Name + "] " + text.Replace("\n", " / "));
    }

    class LineQueueReader : TextReader
    {
        readonly BlockingCollection<string> lines;
        public LineQueueReader(BlockingCollection<string> lines) { this.lines = lines; }
        public override string ReadLine() => lines.TryTake(out var line, Timeout.Infinite) ? line : null;
    }
}
