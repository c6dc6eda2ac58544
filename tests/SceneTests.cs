using UnityEngine;
using Xunit;

public class SceneTests : PlayerFixture
{
    [Fact]
    public void FinalTypesItsTextThenQuitsToTheMenu()
    {
        Play("Final", "frames 1");
        Final final = Find<Final>();
        Assert.False(final.quitButton.activeSelf);
        Do("wait 20");
        Assert.Equal(Locale.GetDescription("final"), final.typing.GetComponent<UnityEngine.UI.Text>().text);
        Assert.True(final.quitButton.activeSelf);
        Assert.Contains("scene: MainMenu", Do("call Final.Quit", "wait 11"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LoadingWaitsForATouch(bool back)
    {
        Play("Final", "set Loader.level Final", "set Loader.back " + back);
        Play("Loading", "wait 15");
        Loading loading = Find<Loading>();
        Assert.True(loading.anytouch.activeSelf);
        Assert.Equal(back, loading.backMove);
        Assert.Equal(1f, loading.progressBar.fillAmount, 3);
        Assert.Contains("scene: Final", Do("click", "frames 5"));
    }
}
