using Xunit;

public class StartTests
{
    [Fact]
    public void FirstLaunchShowsStartingCashAndTheFirstShaftPrice()
    {
        using Play play = new Play();

        Assert.Equal("Game", UnityEngine.Engine.sceneName);
        Assert.Equal("100", play.Label("Graphic/mainScreen.cash"));
        Assert.Equal("0", play.Label("Graphic/mainScreen.superCash"));
        Assert.Equal("10", play.Label("Controller/barrier/unlockPriceLabel"));

        play.Run("wait 10");
        Assert.Empty(UnityEngine.Engine.exceptions);
    }
}
