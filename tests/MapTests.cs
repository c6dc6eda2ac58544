/*
 * Checks the Map scene: counters and base states read from the save, page turning, loading a robot
 * and parts onto a base's truck, champ fights and constructs, sending bots to an area's trash, and
 * the first-visit tutorial. A move into a level shows up as a Loading scene in the output, with
 * Loader holding level, areaID and back.
 */
using System;
using UnityEngine;
using Xunit;

public class MapTests : PlayerFixture
{
    static Map Map() { return Find<Map>(); }
    static TbotXML Save() { return Find<Map>().xml.tbotxml; }

    [Fact]
    public void CountersStatesAndResultsShow()
    {
        Play("Map");
        Assert.Equal("75", Map().coinsCounter.text);
        Assert.Equal("4", Map().botsCounter.text);
        Assert.Equal(Locale.GetDescription("active"), Map().bases1[0].text);
        // An active base shows red and an inactive one green; --- means there is no champ fight
        // result yet.
        Assert.Equal(Color.red, Map().bases1[0].color);
        Assert.Equal("---", Map().champFight1.text);
        Assert.Equal("0", Map().trash1.text);
        Assert.True(Map().lockers[1].activeSelf);

        for (int i = 0; i < 4; i++) Do("set XML.tbotxml.bases1[" + i + "].isActive false");
        // The values are saved and the scene is played again, so they are read at start.
        Do("set XML.tbotxml.champFight1 2", "set XML.tbotxml.champConstruct1 3", "call XML.Save");
        Play("Map");
        Assert.Equal(Locale.GetDescription("inactive"), Map().bases1[0].text);
        Assert.Equal(Color.green, Map().bases1[3].color);
        Assert.Equal(Locale.GetDescription("champStage2"), Map().champFight1.text);
        // A construct place shows as the number followed by the champPlace text.
        Assert.Equal("3 " + Locale.GetDescription("champPlace"), Map().champConstruct1.text);
        // all of area 1 waiting opens area 2's page
        Assert.True(Map().pages[1].activeSelf);
        Assert.Equal("2/4", Map().pagesCounter.text);
    }

    [Fact]
    public void PagesTurnWithinTheirCount()
    {
        // PrevPage on the first page and NextPage past the last page are held at 1 and 4.
        Play("Map", "call Map.PrevPage");
        Assert.Equal("1/4", Map().pagesCounter.text);
        for (int i = 0; i < 5; i++) Do("call Map.NextPage");
        Assert.Equal("4/4", Map().pagesCounter.text);
        Assert.True(Map().pages[3].activeSelf);
        // The header is the area's name in upper case.
        Assert.Equal(Locale.GetDescription("area4").ToUpper(), Map().locationHeader.text);
        Do("call Map.PrevPage");
        Assert.Equal("3/4", Map().pagesCounter.text);
    }

    [Fact]
    public void BaseMissionLoadsTheTruckAndStarts()
    {
        // 12 is the second base of area 1, which was just made inactive, so its panel stays shut.
        Play("Map", "set XML.tbotxml.bases1[1].isActive false", "call Map.OpenBase 12");
        Assert.False(Map().basePanel.activeSelf);

        Do("call Map.OpenBase 11", "tap addRobotButton", "frames 1", "call RobotItem.ChooseRobot");
        Assert.True(Map().basePanel.activeSelf);
        Assert.NotNull(Save().activeRobot);
        // Choosing a robot moves it out of myRobots into activeRobot, and its avatar shows in a
        // sprite 256 pixels wide.
        Assert.Empty(Save().myRobots);
        Assert.True(Map().addRobotIcon.gameObject.activeSelf);
        Assert.Equal(256, Map().addRobotIcon.sprite.texture.width);

        int parts = Save().myParts.Count;
        Do("tap addPartButton[0]", "frames 1", "call SkladItem.ChoosePart");
        Assert.Single(Save().truckParts);
        Assert.True(Map().addPartMinus[0].activeSelf);
        Do("tap addPartButton[0]");
        Assert.Empty(Save().truckParts);
        // Tapping a filled slot gives the part back, and it returns as an added entry in myParts.
        Assert.Equal(parts + 1, Save().myParts.Count);

        Do("tap addPartButton[1]", "frames 1", "call SkladItem.ChoosePart", "call Map.CloseBase");
        // CloseBase returns the robot and any loaded parts.
        Assert.Empty(Save().truckParts);
        Assert.Null(Save().activeRobot);
        Assert.Single(Save().myRobots);

        string output = Do("call Map.OpenBase 11", "tap addRobotButton", "frames 1", "call RobotItem.ChooseRobot",
            "tap addPartButton[2]", "frames 1", "call SkladItem.ChoosePart", "tap startButton", "frames 2");
        Assert.Contains("scene: Loading", output);
        // Base 11 starts level Battle11, with back false.
        Assert.Equal("Battle11", Find<Loader>().level);
        Assert.False(Find<Loader>().back);
    }

    [Fact]
    public void ChampFightNeedsARobot()
    {
        // Without a robot, the start button loads nothing.
        Assert.DoesNotContain("scene: Loading", Play("Map", "call Map.OpenChampFight 2", "tap startButton", "frames 2"));
        string output = Do("tap addRobotButton", "frames 1", "call RobotItem.ChooseRobot", "tap startButton", "frames 2");
        Assert.Contains("scene: Loading", output);
        Assert.Equal("ChampFight", Find<Loader>().level);
        Assert.Equal(2, Find<Loader>().areaID);
    }

    [Fact]
    public void ChampConstructIsPaidFor()
    {
        Play("Map", "call Map.OpenChampConstruct 3");
        // Area 3's construct costs 55, so 54 coins are refused and nothing is charged.
        Assert.Equal("55", Map().champConstructCost.text);
        Do("set XML.tbotxml.coins 54");
        Assert.DoesNotContain("scene: Loading", Do("call Map.StartChampConstruct", "frames 2"));
        Assert.Equal(54, Save().coins);

        Do("set XML.tbotxml.coins 75", "call Map.OpenChampConstruct 4");
        Assert.Contains("scene: Loading", Do("call Map.StartChampConstruct", "frames 2"));
        Assert.Equal("ChampConstruct", Find<Loader>().level);
        Assert.Equal(4, Find<Loader>().areaID);
    }

    [Fact]
    public void BotsGoToTheTrashForTheAreasHours()
    {
        // With the slider untouched, AddBots sends no bots.
        Play("Map", "call Map.OpenTrash 2", "call Map.AddBots");
        Assert.Empty(Save().trash2);
        Do("set Map.botsSlider.value 3");
        Assert.Equal("3/4", Map().botsCurrentCounter.text);
        Do("call Map.AddBots");
        Assert.Equal(3, Save().trash2.Count);
        // Three of the four bots leave, and one stays home.
        Assert.Equal(1, Save().bots);
        Assert.Equal("3", Map().trash2.text);
        double hours = (Convert.ToDateTime(Save().trash2[0]) - DateTime.Now).TotalHours;
        // Area 2's bots are due back about four hours later.
        Assert.InRange(hours, 3.99, 4.01);
        Do("call Map.OpenTrash 2");
        Assert.Equal("3", Map().botsActiveCounter.text);
        // A moment has passed, so the countdown shows just under four hours.
        Assert.StartsWith("03:59:", Map().botsReturnTime.text);
    }

    [Fact]
    public void TutorialLeadsToTheFirstBaseOnTheFirstVisitOnly()
    {
        Play("Map");
        Assert.Equal(0, Map().tutorialMngr.ActiveTutorialIndex);
        for (int i = 0; i < 5; i++) Do("call TutorialMasterManager.NextStage");
        Do("call Map.OpenBase 11");
        for (int i = 0; i < 5; i++) Do("call TutorialMasterManager.NextStage");
        // the truck waits for a robot: its start button is locked
        Assert.DoesNotContain("scene: Loading", Do("tap startButton", "frames 2"));
        Do("tap addRobotButton", "frames 1");
        // Tapping the robot slot moves the tutorial to stage 11, and choosing a robot moves it to
        // stage 12, which sets Tutorial2 and unlocks start.
        Assert.Equal(11, Map().tutorialMngr.ActiveStageIndex);
        Do("call RobotItem.ChooseRobot");
        Assert.Equal(12, Map().tutorialMngr.ActiveStageIndex);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial2"));
        Assert.Contains("scene: Loading", Do("tap startButton", "frames 2"));

        Play("Map");
        // With Tutorial2 set, the next visit shows no tutorial.
        Assert.Equal(-1, Map().tutorialMngr.ActiveTutorialIndex);
    }
}
