/*
 * Checks the MainMenu scene: the first start with its story, kept language and volume settings,
 * clearing data, info, help pages, the shop, achievements, the feedback prompt, links and exit.
 * ProductId reads a private static product id from MainMenu by reflection, so a purchase event can
 * be built for it.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Purchasing;
using Xunit;

public class MenuTests : PlayerFixture
{
    static XML Save() { return Find<MainMenu>().xml; }
    static string ProductId(string field) { return (string)typeof(MainMenu).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }

    [Fact]
    public void FirstRunMakesTheSaveAndTellsTheStory()
    {
        string output = Play("MainMenu", "call MainMenu.StartGame", "wait 6");
        Assert.Contains("scene: Story", output);
        // The first start writes progress.tbot and goes through the Story scene.
        Assert.True(File.Exists(Path.Combine(dataDir, "progress.tbot")));

        Story story = Find<Story>();
        // Clicks up to 20 times until the load console gets text, which happens by the last slide.
        for (int i = 0; i < 20 && story.loadConsole.text == ""; i++) Do("click", "frames 1");
        Assert.True(story.slides[5].activeSelf);
        string loading = story.loadConsole.text;
        Do("click", "frames 1");
        // Once loading has begun, a click changes nothing.
        Assert.Equal(loading, story.loadConsole.text);
        Assert.Contains("scene: Garage", Do("wait 6"));

        // With a save present, a second start goes straight to Garage.
        string later = Play("MainMenu", "call MainMenu.StartGame", "wait 6");
        Assert.Contains("scene: Garage", later);
        Assert.DoesNotContain("scene: Story", later);
    }

    [Fact]
    public void LanguageAndVolumesAreKept()
    {
        // Language index 1 is RU; the music slider is set to half and the sfx slider to zero.
        Play("MainMenu", "call MainMenu.OpenSettings", "set MainMenu.langDrop.value 1",
            "set MainMenu.musicSlider.value 0.5", "set MainMenu.sfxSlider.value 0", "call MainMenu.CloseSettings");
        MainMenu menu = Find<MainMenu>();
        Assert.Contains("playLabel: " + Locale.GetDescription("play") + "\n", Do("texts"));
        Assert.Equal(Locale.Lang.RU, Locale.currentLanguage);
        Assert.Equal("RU", PlayerPrefs.GetString("Lang"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVol"));
        menu.musicMixer.GetFloat("Vol", out float music);
        menu.sfxMixer.GetFloat("Vol", out float sfx);
        // Half volume sets the music mixer to about -12.04, and zero sets the sfx mixer to -80.
        Assert.Equal(-12.04f, music, 2);
        Assert.Equal(-80f, sfx);

        // A fresh scene restores all three settings.
        Play("MainMenu");
        menu = Find<MainMenu>();
        Assert.Equal(1, menu.langDrop.value);
        Assert.Equal(0.5f, menu.musicSlider.value);
        Assert.True(menu.musicMixer.GetFloat("Vol", out music) && menu.sfxMixer.GetFloat("Vol", out sfx));
        Assert.Equal(-12.04f, music, 2);
        Assert.Equal(-80f, sfx);
    }

    [Fact]
    public void ClearDataStartsOver()
    {
        Play("MainMenu", "set XML.tbotxml.coins 900", "call XML.Save", "call MainMenu.OpenSettings", "call MainMenu.OpenClearData",
            "call MainMenu.ClearData");
        // ClearData resets the save to its 75 starting coins and deletes the kept music volume,
        // leaving settings open.
        Assert.Equal(75, Save().tbotxml.coins);
        Assert.False(PlayerPrefs.HasKey("MusicVol"));
        Assert.True(Find<MainMenu>().settingsPanel.activeSelf);
    }

    [Fact]
    public void InfoOpensAndCloses()
    {
        Play("MainMenu", "call MainMenu.OpenInfo");
        Assert.True(Find<MainMenu>().infoPanel.activeSelf);
        Assert.False(Find<MainMenu>().mainPanel.activeSelf);
        Do("call MainMenu.CloseInfo");
        Assert.True(Find<MainMenu>().mainPanel.activeSelf);
    }

    [Fact]
    public void HelpPagesStopAtBothEnds()
    {
        Play("MainMenu", "call MainMenu.OpenHelp", "call MainMenu.HelpPrev");
        MainMenu menu = Find<MainMenu>();
        // HelpPrev on page 1 stays there, and that page's text is tutorial1_9.
        Assert.Equal("1/15", menu.helpPageCounter.text);
        Assert.Equal(Locale.GetDescription("tutorial1_9"), menu.helpTexts[0].text);
        // Sixteen HelpNext calls stop at page 15, with page 14 hidden.
        for (int i = 0; i < 16; i++) Do("call MainMenu.HelpNext");
        Assert.Equal("15/15", menu.helpPageCounter.text);
        Assert.True(menu.helpPages[14].activeSelf);
        Assert.False(menu.helpPages[13].activeSelf);
        Do("call MainMenu.HelpPrev");
        Assert.Equal("14/15", menu.helpPageCounter.text);
    }

    [Fact]
    public void ShopPurchasesStayUnpaid()
    {
        // The buy buttons credit nothing: coins stay at 75 and noads stays off.
        Play("MainMenu", "call MainMenu.OpenShop", "call MainMenu.Buy100Coins", "call MainMenu.BuyNoAds");
        MainMenu menu = Find<MainMenu>();
        Assert.True(menu.shopPanel.activeSelf);
        Assert.Equal(75, Save().tbotxml.coins);
        Assert.False(Save().tbotxml.noads);

        // only a test pays
        menu.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition(ProductId("kProductIDCoins300"), ProductType.Consumable))));
        menu.ProcessPurchase(new PurchaseEventArgs(new Product(new ProductDefinition(ProductId("kProductIDNoAds"), ProductType.NonConsumable))));
        // ProcessPurchase pays 300 coins (75 to 375) and sets noads, which disables the no-ads
        // button.
        Assert.Equal(375, Save().tbotxml.coins);
        Assert.True(Save().tbotxml.noads);
        Do("call MainMenu.OpenShop");
        Assert.False(menu.noadsButton.enabled);
    }

    [Fact]
    public void AchievementsAreComputedAndLeftUnsent()
    {
        Play("MainMenu", "set XML.tbotxml.ordersComplete 50", "set XML.tbotxml.champConstruct1 1", "call XML.Save", "call MainMenu.OpenAchivs");
        Play("MainMenu");
        // After 50 orders and a first construct place in area 1, achievement 4 is complete but not
        // sent, and achievement 3 is not complete.
        Assert.True(Save().tbotxml.ach4complete);
        Assert.False(Save().tbotxml.ach4sent);
        Assert.False(Save().tbotxml.ach3complete);
    }

    [Fact]
    public void FeedbackChoiceIsKept()
    {
        Play("MainMenu");
        Play("MainMenu");
        // The prompt stays hidden on the first two visits and shows on the third.
        Assert.False(Find<MainMenu>().feedPanel.activeSelf);
        Play("MainMenu");
        Assert.True(Find<MainMenu>().feedPanel.activeSelf);
        string output = Do("call MainMenu.FeedbackYes");
        Assert.Contains("open: market://", output);
        // Yes opens a market link and sets Feedback, so the next visit keeps the prompt hidden.
        Assert.Equal(1, PlayerPrefs.GetInt("Feedback"));
        Play("MainMenu");
        Assert.False(Find<MainMenu>().feedPanel.activeSelf);
    }

    [Fact]
    public void LinksPrintTheirAddressAndExitQuits()
    {
        // VK prints an https address, and Exit sets Application.isQuitting.
        Assert.Contains("open: https://", Play("MainMenu", "call MainMenu.VK"));
        Do("call MainMenu.Exit");
        Assert.True(Application.isQuitting);
    }
}
