// Texts and languages, and devices, through the app as the example builds it.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LanguageAndDeviceTests
{
    /// <summary>
    /// Items returns each option's displayed text in order, so the assertions compare whole menus,
    /// including leading spaces and the "--------" separator.
    /// </summary>
    static string[] Items(Dropdown d) => d.options.Select(o => o.text).ToArray();

    /// <summary>
    /// For each child of the row, in order, Titles takes the text of the first Text named "Label",
    /// searching inactive children too (the true argument); First throws if a child has no such
    /// Text.
    /// </summary>
    static string[] Titles(HorizontalLayoutGroup row) =>
        Enumerable.Range(0, row.transform.childCount)
            .Select(i => row.transform.GetChild(i).GetComponentsInChildren<Text>(true).First(t => t.name == "Label").text).ToArray();

    [Fact]
    public void SpanishShowsInTheMenusAndItsSiteFileItemsWork_EnglishComesBack()
    {
        using var app = new App();
        app.ToLevel2();
        // The language is picked by its English label, indented as it shows in the Tools menu, and
        // the menus are read only after three frames have run.
        App.Choose(App.Find<HeaderPanel>().ToolsDropdown, "    Spanish");
        app.Frames(3);
        // The header is looked up again after the switch instead of reusing an earlier reference.
        var header = App.Find<HeaderPanel>();
        // In Spanish the other language shows as "    Inglés", with the same indent, next to the
        // translated "Idioma..." header item.
        Assert.Contains("    Inglés", Items(header.ToolsDropdown));
        Assert.Contains("Idioma...", Items(header.ToolsDropdown));
        Assert.Equal(new[] { "Gestor de archivos de instalación", "    Nuevo", "    Abrir", "    Guardar como...", "--------",
            "Gestor de archivos RTA", "    Abrir archivo RTA...", "    Guardar como archivo RTA..." }, Items(header.SiteFileDropdown));
        Assert.Equal(new[] { "Ayuda", "Vídeos", "Política de privacidad", "Acerca de" }, Items(header.HelpDropdown));
        // The memory names follow the language too, so the first one reads "Memoria 1".
        Assert.Equal("Memoria 1", Persister.instance.memoriesNames[0]);

        // An empty typed line answers the file dialog, so only the Spanish dialog title written to
        // the log is checked.
        App.WillType("");
        App.Choose(header.SiteFileDropdown, "    Guardar como...");
        Assert.Contains("Guardar archivo de instalación WelneVan...", app.Log.ToString());

        // Switching back has to use the Spanish label, because that is the label now in the menu.
        App.Choose(header.ToolsDropdown, "    Inglés");
        app.Frames(3);
        header = App.Find<HeaderPanel>();
        Assert.Contains("    Spanish", Items(header.ToolsDropdown));
        Assert.Contains("    Save as...", Items(header.SiteFileDropdown));
        Assert.Equal("About", Items(header.HelpDropdown).Last());
    }

    // The English file holds no texts: every label is the code's default, leading spaces included.
    [Fact]
    public void AnIdWithoutTextInTheLanguageShowsTheCodesDefault()
    {
        using var app = new App();
        // Setting the "actual_lang" key before ToLevel2 makes the app start in English.
        PlayerPrefs.SetString("actual_lang", "EN");
        app.ToLevel2();
        var header = App.Find<HeaderPanel>();
        Assert.Equal(new[] { "Site file manager", "    New", "    Open", "    Save as...", "--------",
            "RTA file manager", "    Open RTA file...", "    Save as RTA file..." }, Items(header.SiteFileDropdown));
        Assert.Equal(new[] { "Help", "Videos", "Privacy policy", "About" }, Items(header.HelpDropdown));
        Assert.Equal("Memory 1", Persister.instance.memoriesNames[0]);
    }

    [Fact]
    public void ProductDropdownListsTheModels_DM608AsksFirst_YesBuildsItsChannels()
    {
        using var app = new App();
        app.ToLevel2();
        var header = App.Find<HeaderPanel>();
        // DM-810 is listed first; the other test expects it as the caption after a No.
        Assert.Equal(new[] { "DM-810", "DM-608", "D-6.1200", "D-4.800", "D-5.1300" }, Items(header.ProductDropdown));
        App.Choose(header.ProductDropdown, "DM-608");
        // Choosing a product only asks first; the channels are rebuilt after Yes.
        app.Answer("Changing product will reset current settings", "Yes").Frames(2);
        var views = App.Find<ViewSelectorPanel>();
        // Paired channels show one button titled "1-2", so DM-608 gives 4 input buttons and 5
        // output buttons.
        Assert.Equal(new[] { "1-2", "3-4", "5", "6" }, Titles(views.inputChannelsCont));
        Assert.Equal(new[] { "1-2", "3-4", "5-6", "7", "8" }, Titles(views.outputChannelsCont));
        Assert.Equal("DM-608", Persister.instance.currentDevice.name);
    }

    // Offline, HeaderPanel rebuilds the product list every frame; the choice must stay shown while the
    // dialog is up and after Yes, and a choice after No must ask again.
    [Fact]
    public void ProductDropdownKeepsTheChoiceAcrossFramesAndAsksAgainAfterNo()
    {
        using var app = new App();
        app.ToLevel2();
        var header = App.Find<HeaderPanel>();
        App.Choose(header.ProductDropdown, "DM-608");
        app.Frames(3);
        // The caption already shows the new choice while the confirmation dialog is still up.
        Assert.Equal("DM-608", header.ProductDropdown.captionText.text);
        app.Answer("Changing product will reset current settings", "No").Frames(3);
        Assert.Equal("DM-810", header.ProductDropdown.captionText.text);
        // After No, the input row keeps DM-810's 5 buttons.
        Assert.Equal(5, App.Find<ViewSelectorPanel>().inputChannelsCont.transform.childCount);

        App.Choose(header.ProductDropdown, "D-4.800");
        // Frames run before the answer so the choice must survive the per-frame rebuild while the
        // dialog waits.
        app.Frames(3).Answer("Changing product will reset current settings", "Yes").Frames(3);
        Assert.Equal("D-4.800", Persister.instance.currentDevice.name);
        Assert.Equal("D-4.800", header.ProductDropdown.captionText.text);
        // D-4.800 gives 3 input buttons.
        Assert.Equal(3, App.Find<ViewSelectorPanel>().inputChannelsCont.transform.childCount);
    }
}
