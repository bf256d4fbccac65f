using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsIntoLevel2WithTheProductsAndTheChannelsOfDM810()
    {
        using var app = new App();
        app.ToLevel2();
        var header = App.Find<HeaderPanel>();
        Assert.Equal(new[] { "DM-810", "DM-608", "D-6.1200", "D-4.800", "D-5.1300" }, header.ProductDropdown.options.Select(o => o.text));
        var views = App.Find<ViewSelectorPanel>();
        Assert.Equal(5, views.inputChannelsCont.transform.childCount);
        Assert.Equal(6, views.outputChannelsCont.transform.childCount);
    }
}
