// The host's part of a scene load: builds the objects of each scene the way Unity would load them
// from the scene files (GameObjects, components, inspector fields, prefabs and inspector-wired events).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Each Build method runs when SceneManager loads the name it is registered under. It creates the
/// root components inactive through Make, fills and wires their widgets as the scene files and
/// inspector would, and only then switches the roots on with Activate.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Must run before the first LoadScene; Host.Main calls it just before loading "AppLoader".
        // ChangeLanguage loads "Level2" by this same name.
        SceneManager.RegisterScene("AppLoader", BuildAppLoader);
        SceneManager.RegisterScene("Level1", BuildLevel1);
        SceneManager.RegisterScene("Level2", BuildLevel2);
    }

    // ---- AppLoader: the persistent singletons --------------------------------------------------
    static void BuildAppLoader()
    {
        var persister = Make<Persister>(null);
        // Unset APP_BUCKET and MASTER_PIN become empty strings. DISABLE_AWS turns the features off
        // whenever the variable is set, whatever its value.
        persister.AppBucketName = Environment.GetEnvironmentVariable("APP_BUCKET") ?? "";
        persister.DisableAWSFeatures = Environment.GetEnvironmentVariable("DISABLE_AWS") != null;
        persister.MasterPIN = Environment.GetEnvironmentVariable("MASTER_PIN") ?? "";
        // Activate switches the roots on in list order, so Persister comes first.
        var roots = new List<Component> { persister };
        roots.Add(Make<CommManager>(null));
        roots.Add(Make<USB_FTDI>(null));
        roots.Add(Make<FWBinaryManager>(null));
        roots.Add(Make<ChangeLanguage>(null));
        roots.Add(Make<JSONReader>(null));
        Activate(roots);
    }

    // ---- Level1: the BLE scan ------------------------------------------------------------------
    static void BuildLevel1()
    {
        var level1 = Make<Level1Script>(null);
        var found = Make<FoundDeviceListScript>(null);
        var list = Make<BluetoothDeviceList>(null);
        // The buttons become children of the Level1Script object, so activating that root also
        // activates them.
        var scan = Widget<Button>(level1.transform, "ScanButton");
        scan.onClick.AddListener(level1.OnScanClick);
        var start = Widget<Button>(level1.transform, "StartButton");
        start.onClick.AddListener(level1.OnStartLevel2);
        Activate(new List<Component> { level1, found, list });
    }

    // ---- Level2: the main screen ---------------------------------------------------------------
    static void BuildLevel2()
    {
        var header = Make<HeaderPanel>(null);
        // Each listener ignores the new index v and passes the dropdown itself, which is what the
        // header's handlers take.
        header.SiteFileDropdown.onValueChanged.AddListener(v => header.OnValueChangeSiteFileDropdown(header.SiteFileDropdown));
        header.ToolsDropdown.onValueChanged.AddListener(v => header.OnValueChangedToolsDropdown(header.ToolsDropdown));
        header.HelpDropdown.onValueChanged.AddListener(v => header.OnValueChangeHelpDropdown(header.HelpDropdown));

        var popup = Make<PopupEQ_RTA>(null);
        // Make has already filled popup.RTA. Fill skips EQBaseController fields, so the EQ is
        // built here with the popup and RTA it needs.
        popup.EQ = EQPanel(popup.transform, popup, popup.RTA);
        Widget<Button>(popup.transform, "CloseButton").onClick.AddListener(popup.HidePopup);

        var views = Make<ViewSelectorPanel>(null);
        // The field name ends in "Pref", so Fill gave it a plain button prefab. It is replaced by
        // the channel prefab, which carries the hover text and the rename field.
        views.channelPref = ChannelPrefab();
        WireMoves(views.inputPanel.delay);
        foreach (var gain in new[] { views.inputPanel.gain, views.dashboardPanel.inputGain })
        {
            // Widget leaves sliders at their default range, so the gain limits are set here for
            // both gain panels.
            gain.inputGainSlider.minValue = StaticVars.cMinInputGain;
            gain.inputGainSlider.maxValue = StaticVars.cMaxInputGain;
            // Host's key command fires Move entries on the last clicked object, so arrow keys
            // reach this handler after the slider is clicked.
            Trigger(gain.inputGainSlider.gameObject, EventTriggerType.Move, gain.sliderMove);
        }
        var output = views.outputPanel;
        // The output EQ shares the one popup built above, so both EQ panels open the same popup.
        output.eq = EQPanel(output.transform, popup, output.rta);
        WireSumming(output.summing);
        WireSumming(views.dashboardPanel.outputSumming);
        WireMoves(output.crossover);

        var memories = Make<MemoriesModifier>(null);
        var memoryButtons = new[] { memories.memory1Btn, memories.memory2Btn, memories.memory3Btn, memories.memory4Btn };
        var memoryTexts = new[] { memories.textMem1, memories.textMem2, memories.textMem3, memories.textMem4 };
        for (int i = 0; i < StaticVars.cMaxNumPresets; i++)
        {
            // The copy gives each lambda its own slot; capturing i would leave every lambda with
            // the value i had when the loop ended.
            int slot = i;
            Trigger(memoryButtons[i].gameObject, EventTriggerType.PointerDown, () => memories.OnPointerDown(slot));
            Trigger(memoryTexts[i].gameObject, EventTriggerType.PointerClick, () => memories.clickOnTextBox(slot));
        }

        // The popup is kept out of the roots, and the About panel is switched off, so both start
        // hidden until a button or the Help menu opens them.
        popup.gameObject.SetActive(false);
        header.aboutMenu.gameObject.SetActive(false);
        Activate(new List<Component> { header, views, memories });
    }

    // The EQ panel with its 30 band sliders and the curve renderer.
    static EQBaseController EQPanel(Transform parent, PopupEQ_RTA popup, RTABaseController rta)
    {
        // The names make up the paths that typed lines address; for example, `Band3/Slider`
        // matches the fourth band's slider by the last parts of its path.
        var go = Child(parent, "EQ");
        var sliders = new GameObject("SlidersContainer");
        sliders.transform.SetParent(go.transform, false);
        sliders.AddComponent<HorizontalLayoutGroup>();
        var lines = new GameObject("LinesContainer");
        lines.transform.SetParent(go.transform, false);
        lines.AddComponent<UILineRenderer>();
        var eq = go.AddComponent<EQBaseController>();
        eq.SlidersContainer = sliders.transform;
        eq.LinesContainer = lines.transform;
        eq.popupPanel = popup;
        eq.outputRTA = rta;
        for (int band = 0; band < StaticVars.cMaxNumEQBands; band++)
        {
            var holder = new GameObject("Band" + band);
            holder.transform.SetParent(sliders.transform, false);
            var slider = Widget<Slider>(holder.transform, "Slider");
            slider.minValue = StaticVars.cMinEQGain;
            slider.maxValue = StaticVars.cMaxEQGain;
            // Each band's handlers get their own copy of the index, for the same reason as the
            // memory slots.
            int idx = band;
            // Host.Press fires Deselect on the previously selected object, then Select on the new
            // one. Clicking band 3 after band 1 therefore calls sliderEQOnDeselect, then
            // sliderEQOnSelect(3).
            Trigger(slider.gameObject, EventTriggerType.Select, () => eq.sliderEQOnSelect(idx));
            Trigger(slider.gameObject, EventTriggerType.Deselect, () => eq.sliderEQOnDeselect());
            Trigger(slider.gameObject, EventTriggerType.PointerClick, () => eq.sliderEQOnClick(idx));
        }
        // Fill runs after the four fields are set by hand, since it skips fields that already hold
        // an object. It creates the remaining widgets, such as DrawEQArea and tapToExpand, which
        // the next lines wire.
        Fill(eq, go.transform);
        Trigger(eq.DrawEQArea.gameObject, EventTriggerType.PointerDown, eq.PointerDownOnDrawEQArea);
        Trigger(eq.DrawEQArea.gameObject, EventTriggerType.PointerUp, eq.PointerUpOnDrawEQArea);
        Trigger(eq.tapToExpand.gameObject, EventTriggerType.PointerClick, eq.Maximize);
        return eq;
    }

    // One channel button of the input/output rows: label, name (hover text) and the rename field.
    static GameObject ChannelPrefab()
    {
        var root = ButtonPrefab("Channel");
        root.GetComponentInChildren<Text>(true).name = "Label";
        // The empty EventTrigger also makes HoverText count as clickable in Host's lookups.
        Widget<Text>(root.transform, "HoverText").gameObject.AddComponent<EventTrigger>();
        Widget<InputField>(root.transform, "NameField");
        return root;
    }

    // The plain channel button that SummingModifier lists the inputs with.
    static GameObject ButtonPrefab(string name)
    {
        var root = GameObject.CreatePrefab(name);
        root.AddComponent<Button>().image = root.AddComponent<Image>();
        Widget<Text>(root.transform, "Text");
        return root;
    }

    static void WireSumming(SummingModifier s)
    {
        s.ADSRoutingLeft.onValueChanged.AddListener(v => s.OnValueChangedADSRoutingLeftDropdown());
        s.ADSRoutingRight.onValueChanged.AddListener(v => s.OnValueChangedADSRoutingRightDropdown());
        // Host fires Drag entries when a `Name=value` line sets a slider, right after the new
        // value is stored.
        Trigger(s.levelStereoSlider.gameObject, EventTriggerType.Drag, s.sliderOutputLevelStereoOnDrag);
        Trigger(s.levelLeftSlider.gameObject, EventTriggerType.Drag, s.sliderOutputLevelLeftOnDrag);
        Trigger(s.levelRightSlider.gameObject, EventTriggerType.Drag, s.sliderOutputLevelRightOnDrag);
        Trigger(s.levelLeftSlider.gameObject, EventTriggerType.Move, s.sliderOutputLevelLeftOnMove);
        Trigger(s.levelRightSlider.gameObject, EventTriggerType.Move, s.sliderOutputLevelRightOnMove);
        foreach (var level in new[] { s.levelStereoSlider, s.levelLeftSlider, s.levelRightSlider })
        {
            level.minValue = StaticVars.cMinOutputLevel;
            level.maxValue = StaticVars.cMaxOutputLevel;
        }
    }

    /// <summary>
    /// Only Move entries are wired; arrow keys fire them after a click selects one of the sliders.
    /// </summary>
    static void WireMoves(InputDelayModifier d)
    {
        Trigger(d.monoDelaySlider.gameObject, EventTriggerType.Move, d.sliderDelayMonoMove);
        Trigger(d.leftDelaySlider.gameObject, EventTriggerType.Move, d.sliderDelayLeftMove);
        Trigger(d.rightDelaySlider.gameObject, EventTriggerType.Move, d.sliderDelayRightMove);
    }

    static void WireMoves(CrossoverOutDelayModifier c)
    {
        Trigger(c.monoDelaySlider.gameObject, EventTriggerType.Move, c.sliderMonoDelayMove);
        Trigger(c.leftDelaySlider.gameObject, EventTriggerType.Move, c.sliderLeftDelayMove);
        Trigger(c.rightDelaySlider.gameObject, EventTriggerType.Move, c.sliderRightDelayMove);
        Trigger(c.monoDelaySlider.gameObject, EventTriggerType.Drag, c.sliderDelayMonoDrag);
        Trigger(c.leftDelaySlider.gameObject, EventTriggerType.Drag, c.sliderDelayLeftDrag);
        Trigger(c.rightDelaySlider.gameObject, EventTriggerType.Drag, c.sliderDelayRightDrag);
        Trigger(c.crossoverSlider.minSlider.gameObject, EventTriggerType.Move, c.sliderXOverLowMove);
        Trigger(c.crossoverSlider.maxSlider.gameObject, EventTriggerType.Move, c.sliderXOverHighMove);
        // The crossover frequencies are sent when the pointer is released, which Host does at the
        // end of a click or slider drag.
        Trigger(c.crossoverSlider.minSlider.gameObject, EventTriggerType.PointerUp, c.sendXOverLowFreqToDSPs);
        Trigger(c.crossoverSlider.maxSlider.gameObject, EventTriggerType.PointerUp, c.sendXOverHighFreqToDSPs);
    }

    // ---- building blocks -----------------------------------------------------------------------
    static readonly Dictionary<Type, Component> prefabs = new Dictionary<Type, Component>();

    // A component on a new (inactive) GameObject with every widget its inspector names.
    public static T Make<T>(Transform parent, string name = null) where T : Component
    {
        // With no name given, the object takes the type's name; roots such as "HeaderPanel" can
        // then be addressed by that name.
        var go = new GameObject(name ?? typeof(T).Name);
        // A root starts inactive, so its scripts stay off until Fill has set every field and
        // Activate switches it on. Children are parented instead and follow their root.
        if (parent == null) go.SetActive(false);
        else go.transform.SetParent(parent, false);
        var component = go.AddComponent<T>();
        Fill(component, go.transform);
        return component;
    }

    // Fills the empty inspector fields: widgets become children named after the field, prefabs are built once a scene.
    static void Fill(Component component, Transform parent)
    {
        // Only public instance fields are filled; private serialized fields are left as they are.
        foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Fields already holding an object, whether set by hand or by the caller, keep it;
            // fields marked HideInInspector are never filled.
            if (field.GetValue(component) as UnityEngine.Object != null || field.IsDefined(typeof(HideInInspector), false)) continue;
            Type type = field.FieldType;
            object value = null;
            if (type == typeof(EQBaseController) || type == typeof(PopupEQ_RTA)) continue;
            // A GameObject field ending in "Pref" gets a button prefab; any other GameObject field
            // gets an empty child named after the field.
            if (type == typeof(GameObject)) value = field.Name.EndsWith("Pref") ? ButtonPrefab(field.Name) : Child(parent, field.Name);
            else if (type == typeof(Transform)) value = Child(parent, field.Name).transform;
            else if (field.Name.EndsWith("Prefab") || field.Name.EndsWith("MessageBox") || field.Name.EndsWith("Message")) value = Prefab(type);
            else if (type.Namespace == "UnityEngine.UI" && field.Name.EndsWith("Pref"))
                value = Widget(type, GameObject.CreatePrefab(field.Name).transform, "Item");
            else if (type.Namespace == "UnityEngine.UI" && !type.IsArray) value = Widget(type, parent, field.Name);
            else if (type.IsArray && type.GetElementType().Namespace == "UnityEngine.UI")
            {
                // Every widget array gets cMaxNumRTABands elements, named after the field with an
                // index: a field X gives children X0, X1, and so on.
                var widgets = Array.CreateInstance(type.GetElementType(), StaticVars.cMaxNumRTABands);
                for (int i = 0; i < widgets.Length; i++) widgets.SetValue(Widget(type.GetElementType(), parent, field.Name + i), i);
                value = widgets;
            }
            else if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly == typeof(Persister).Assembly)
                value = MakeChild(type, parent, field.Name);
            // Types that match no rule, such as numbers or strings, leave the field untouched.
            if (value != null) field.SetValue(component, value);
        }
    }

    static Component MakeChild(Type type, Transform parent, string name)
    {
        // Make's type parameter is known only at run time here, so Make is called through
        // reflection. Both arguments must be passed, because reflection does not fill in the
        // optional name.
        var make = typeof(Scenes).GetMethod(nameof(Make)).MakeGenericMethod(type);
        return (Component)make.Invoke(null, new object[] { parent, name });
    }

    static Component Prefab(Type type)
    {
        // One prefab per type is shared by every field asking for it until Activate clears the
        // cache at the end of the scene build.
        if (prefabs.TryGetValue(type, out var cached) && cached != null) return cached;
        var go = GameObject.CreatePrefab(type.Name);
        // The template stays inactive, so its own scripts don't run on it.
        go.SetActive(false);
        var component = go.AddComponent(type);
        Fill(component, go.transform);
        if (component is MessageBox box)
        {
            box.leftButton.onClick.AddListener(box.LeftButtonOnPointerUp);
            box.rightButton.onClick.AddListener(box.RightButtonOnPointerUp);
            // The centre button runs the same handler as the left one.
            box.centerButton.onClick.AddListener(box.LeftButtonOnPointerUp);
        }
        // The assignment's value is the component, so it is cached and returned in one step.
        return prefabs[type] = component;
    }

    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    public static T Widget<T>(Transform parent, string name) where T : Component => (T)Widget(typeof(T), parent, name);

    // A UI widget as its Unity default: buttons carry an Image and a label, dropdowns a caption, sliders a handle.
    static Component Widget(Type type, Transform parent, string name)
    {
        var go = Child(parent, name);
        // The Image is added before the Button so that button.image can point to it.
        if (type == typeof(Button)) go.AddComponent<Image>();
        var widget = go.AddComponent(type);
        if (widget is Button button)
        {
            button.image = go.GetComponent<Image>();
            // Host reads this "Text" child as the button's label and falls back to the object's
            // name when the label is empty.
            Child(go.transform, "Text").AddComponent<Text>();
        }
        if (widget is Dropdown dropdown)
        {
            dropdown.captionText = Child(go.transform, "Label").AddComponent<Text>();
            Child(go.transform, "Arrow");
        }
        if (widget is Slider slider) slider.handleRect = (RectTransform)Child(go.transform, "Handle").transform;
        return widget;
    }

    static void Trigger(GameObject target, EventTriggerType type, Action call)
    {
        // One EventTrigger per object collects every entry. Host.Fire runs the entries of the
        // fired type in the order they were added.
        var trigger = target.GetComponent<EventTrigger>() ?? target.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry { eventID = type };
        // The event data is ignored; the wired handlers take no arguments.
        entry.callback.AddListener(data => call());
        trigger.triggers.Add(entry);
    }

    static void Activate(List<Component> roots)
    {
        // Clearing the cache makes the next scene build its own prefabs. The roots are then
        // switched on in list order.
        prefabs.Clear();
        foreach (var c in roots) c.gameObject.SetActive(true);
    }
}
