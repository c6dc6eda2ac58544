using System.Linq;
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
        // the truck rides to the far side, facing the way it goes: back to the garage it rides left
        float ahead = back ? -1f : 1f;
        Assert.Equal(21.8f * ahead, loading.truck.position.x, 3);
        Assert.Equal(ahead, loading.truck.localScale.x);
        Assert.Equal(1f, loading.progressBar.fillAmount, 3);
        // the truck jumps on each stone ahead of it, switching its collider off, and the crab sets off after it
        PolygonCollider2D[] stones = Object.FindObjectsOfType<PolygonCollider2D>();
        Assert.InRange(stones.Length, 3, 5);
        Assert.All(stones.Where(s => s.transform.position.x * ahead > 0f), s => Assert.False(s.enabled));
        Assert.Equal(stones.Any(s => !s.enabled) ? 21.8f * ahead : 0f, loading.crab.position.x, 3);
        Assert.Contains("scene: Final", Do("click", "frames 5"));
    }
}
