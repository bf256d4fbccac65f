// The host program that Unity would be: loads AppLoader, runs frames, shows what the dialogs say and
// takes the mouse and keyboard from standard input, a line each (README.md lists the forms): a line goes to the
// input field on screen, then Return, unless it names a dialog's button; `Name` clicks, `hold Name S` holds,
// `Name=value` drags a slider, types into a field or picks a dropdown item, `key K1+K2` presses keys, `show Name`
// prints a widget's value, a dropdown's items or an object's texts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    public const float FrameTime = 1f / 30f;
    static readonly Dictionary<Component, string> shown = new Dictionary<Component, string>();
    static GameObject selected; // the object last clicked or dragged: the arrow keys' Move event goes to it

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
        float idle = 0, waited = 0, pause = 0;
        string typed = null;
        while (idle < 5f)
        {
            Engine.Step(FrameTime);
            ShowDialogs();
            if (typed == null && (pause -= FrameTime) <= 0 && lines.TryTake(out typed)) waited = 0;
            if (typed != null && Do(typed))
            {
                typed = null;
                pause = 1f; // a line a second at most, a person's pace
            }
            else if (typed != null && !Busy() && (waited += FrameTime) > 10f) // a line waits up to 10 s for its target
            {
                Console.WriteLine("[matched nothing on screen] " + typed);
                typed = null;
            }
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

    // One typed line; false when it matched nothing on screen.
    public static bool Do(string line)
    {
        int space = line.LastIndexOf(' '), equals = line.IndexOf('=');
        if (line.StartsWith("hold ") && space > 5 && float.TryParse(line.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            return Click(line.Substring(5, space - 5), seconds);
        if (line.StartsWith("key ")) return Keys(line.Substring(4).Split('+'));
        if (line.StartsWith("show ")) return Show(line.Substring(5));
        if (equals > 0 && Set(line.Substring(0, equals), line.Substring(equals + 1))) return true;
        if (InputField.focused != null && InputField.focused.gameObject.activeInHierarchy && !(Dialogs().Any() && OnScreen(line).Any(Clickable)))
        {
            Type(InputField.focused, line);
            return true;
        }
        return Click(line, FrameTime);
    }

    // The objects on screen with that name, with that path's last parts (`Band3/Slider`) or clickable ones with
    // that label; while a dialog is on screen, it covers the rest.
    static List<GameObject> OnScreen(string name)
    {
        string[] path = name.Split('/');
        var dialogs = Dialogs().Select(d => d.transform).ToList();
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t =>
            (dialogs.Count == 0 || dialogs.Any(d => Within(t, d))) &&
            (Within(t, path) || Clickable(t.gameObject) && t.GetComponentInChildren<Text>()?.text == name)).Select(t => t.gameObject).ToList();
    }

    static bool Within(Transform t, Transform dialog)
    {
        for (; t != null; t = t.parent) if (t == dialog) return true;
        return false;
    }

    static bool Within(Transform t, string[] path)
    {
        for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
            if (t == null || t.name != path[i]) return false;
        return true;
    }

    static bool Clickable(GameObject go) => go.GetComponent<Button>() != null || go.GetComponent<EventTrigger>() != null;

    static IEnumerable<Component> Dialogs() => UnityEngine.Object.FindObjectsOfType<MessageBox>()
        .Concat<Component>(UnityEngine.Object.FindObjectsOfType<InputBoxModifier>());

    // A box with no button on screen: the app is busy, and typed lines wait for it.
    static bool Busy() => UnityEngine.Object.FindObjectsOfType<MessageBox>()
        .Any(b => !b.leftButton.gameObject.activeSelf && !b.rightButton.gameObject.activeSelf && !b.centerButton.gameObject.activeSelf);

    // Clicks the button or pointer-wired object on screen with that label or name: mouse
    // down on it, held for the seconds, then up, with the pointer events that the scene wires on it.
    public static bool Click(string label, float seconds)
    {
        var target = OnScreen(label).FirstOrDefault(Clickable);
        if (target == null) return false;
        Console.WriteLine("[click] " + label);
        Press(target);
        for (float t = 0; t < seconds; t += FrameTime)
        {
            Engine.Step(FrameTime);
            ShowDialogs();
        }
        Release(target);
        Fire(target, EventTriggerType.PointerClick);
        target.GetComponent<Button>()?.onClick.Invoke();
        return true;
    }

    // `Name=value`: drags a slider to the value, types the value into a field, or picks the dropdown item.
    static bool Set(string name, string value)
    {
        foreach (var go in OnScreen(name))
        {
            if (go.GetComponent<Slider>() is Slider slider && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                Press(go);
                slider.value = v;
                Fire(go, EventTriggerType.Drag);
                Engine.Step(FrameTime);
                Release(go);
            }
            else if (go.GetComponent<InputField>() is InputField field) Type(field, value);
            else if (go.GetComponent<Dropdown>() is Dropdown dropdown && dropdown.options.FindIndex(o => o.text.Trim() == value.Trim()) is int item && item >= 0)
                dropdown.value = item;
            else continue;
            Console.WriteLine("[set] " + name + " = " + value);
            return true;
        }
        return false;
    }

    // Holds the keys down for one frame; the arrow keys also move the selected object.
    static bool Keys(string[] names)
    {
        var keys = new List<KeyCode>();
        foreach (string name in names)
            if (Enum.TryParse(name, true, out KeyCode key)) keys.Add(key); else return false;
        keys.ForEach(k => Input.SetKey(k, true));
        if (selected != null && selected.activeInHierarchy && keys.Any(k => k >= KeyCode.UpArrow && k <= KeyCode.LeftArrow))
            Fire(selected, EventTriggerType.Move);
        Engine.Step(FrameTime);
        keys.ForEach(k => Input.SetKey(k, false));
        Console.WriteLine("[key] " + string.Join("+", names));
        return true;
    }

    // Prints the value of each widget on screen with that name: a dropdown's items (the chosen one marked *), or
    // each text the object holds.
    static bool Show(string name)
    {
        var found = OnScreen(name);
        foreach (var go in found)
        {
            var dropdown = go.GetComponent<Dropdown>();
            string value = go.GetComponent<Slider>()?.value.ToString(CultureInfo.InvariantCulture) ?? go.GetComponent<InputField>()?.text
                ?? (dropdown != null ? string.Join(" | ", dropdown.options.Select((o, i) => (i == dropdown.value ? "*" : "") + o.text))
                : string.Join(" | ", go.GetComponentsInChildren<Text>().Select(t => t.text)));
            Console.WriteLine("[show] " + name + " = " + value.Replace("\n", " / "));
        }
        return found.Count > 0;
    }

    // Mouse down on the object: it becomes the selected one (Deselect/Select entries), then its PointerDown entries.
    static void Press(GameObject target)
    {
        Input.SetMouseButton(0, true);
        if (selected != target)
        {
            if (selected != null) Fire(selected, EventTriggerType.Deselect);
            selected = target;
            Fire(target, EventTriggerType.Select);
        }
        Fire(target, EventTriggerType.PointerDown);
    }

    static void Release(GameObject target)
    {
        Input.SetMouseButton(0, false);
        Fire(target, EventTriggerType.PointerUp);
    }

    // Calls the entries of that kind that the scene wired on the object, as Unity's event system does.
    public static void Fire(GameObject target, EventTriggerType type)
    {
        foreach (var entry in target.GetComponent<EventTrigger>()?.triggers.ToArray() ?? new EventTrigger.Entry[0])
            if (entry.eventID == type) entry.callback.Invoke(new PointerEventData());
    }

    // Prints each dialog, with the labels of its buttons on screen, when it comes on screen or they change.
    public static void ShowDialogs()
    {
        foreach (var dialog in Dialogs())
        {
            var box = dialog as MessageBox;
            var buttons = box != null ? new[] { box.leftButton, box.centerButton, box.rightButton } : dialog.GetComponentsInChildren<Button>();
            Show(dialog, (box != null ? box.messageToShow.text : ((InputBoxModifier)dialog).promptText.text) + string.Concat(buttons
                .Where(b => b.gameObject.activeInHierarchy).Select(b => " [" + Label(b) + "]")));
        }
        foreach (var key in new List<Component>(shown.Keys))
            if (key == null || !key.gameObject.activeInHierarchy) shown.Remove(key);
    }

    // A button's label, or its name when the scene gives it none (the PIN form's OkButton, CancelButton).
    static string Label(Button button) => button.GetComponentInChildren<Text>().text is string label && label != "" ? label : button.name;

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
