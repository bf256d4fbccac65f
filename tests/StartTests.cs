/*
 * Checks that a fresh app reaches Level2 with DM-810's five input and six output channel buttons.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsIntoLevel2WithTheChannelsOfDM810()
    {
        using var app = new App();
        app.ToLevel2();
        var views = App.Find<ViewSelectorPanel>();
        Assert.Equal(5, views.inputChannelsCont.transform.childCount);
        Assert.Equal(6, views.outputChannelsCont.transform.childCount);
    }
}
