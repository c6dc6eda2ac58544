/*
 * Checks the Garage scene's storage, repair, disassembly, bots, orders, ads and tutorial against
 * the save. Each test starts the scene with Play, sends commands with Do, and then reads the save
 * through Manager's XML and the UI objects. The first-run save gives 75 coins, 4 bots, 100 kits
 * and one robot, and the expected numbers build on these. Count sums the stack counts of parts
 * with one id at an exact health; PutInTrash writes return times into an area's trash list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GarageTests : PlayerFixture
{
    static UI Ui() { return Find<UI>(); }
    static TbotXML Save() { return Find<Manager>().xml.tbotxml; }
    static int Count(int id, float health) { return Save().myParts.Where(p => p.id == id && p.health == health).Sum(p => p.count); }

    [Fact]
    public void ChosenPartsComeDownOnThePlatform()
    {
        Play("Garage", "call UI.OpenSklad", "frames 1");
        SkladItem[] items = UnityEngine.Object.FindObjectsOfType<SkladItem>();
        Assert.Equal(Save().myParts.Count, items.Length);
        int row = Array.FindIndex(items, i => i.id == 1);
        SkladItem battery = items[row];
        Assert.Equal("2", battery.maxCount.ToString());
        Assert.Equal(Locale.GetDescription("health") + ": 100%", battery.itemHealth.text);
        string tap = "call SkladItem[" + row + "].";
        // Minus at zero stays at zero, and the third Plus is held at maxCount, leaving 2/2.
        Do(tap + "Minus", tap + "Plus", tap + "Plus", tap + "Plus");
        Assert.Equal("2/2", battery.itemCounter.text);
        // One part with id 0 joins the two batteries, making three parts in all.
        Do("call SkladItem[" + Array.FindIndex(items, i => i.id == 0) + "].Plus");

        Do("call UI.SkladToPlatform", "wait 1.2");
        // Shield aura objects are not chosen parts, so they are left out of the count.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Parts>().Count(p => p.partType != Parts.PartType.ShieldAura));
        Assert.False(Ui().mainControls.activeSelf);
        Do("wait 2");
        Assert.True(Ui().mainControls.activeSelf);
    }

    [Fact]
    public void PartRepairCostsAKitAPointAndNeedsEnough()
    {
        // Id 2 repairs up to 150 health at one kit per point, so a part at 92 needs 58 kits; 57
        // kits is short, and nothing changes.
        Play("Garage", "set XML.tbotxml.repairKits 57", "call UI.OpenRepairPart 2 92", "tap repairYesButton");
        Assert.Equal(57, Save().repairKits);
        Assert.Equal(3, Count(2, 92f));

        Do("set XML.tbotxml.repairKits 100", "call UI.OpenRepairPart 2 92", "tap repairYesButton");
        // 100 - 58 leaves 42, and one part moves from the 92 stack to the 150 stack.
        Assert.Equal(42, Save().repairKits);
        Assert.Equal(2, Count(2, 92f));
        Assert.Equal(4, Count(2, 150f));
        // Reloading the scene shows that the kits were saved.
        Play("Garage");
        Assert.Equal("42", Ui().kitsText.text);
    }

    [Fact]
    public void PartDisassemblyGivesATenthOfItsHealthInKits()
    {
        Play("Garage", "call UI.OpenDisasPart 2 92", "tap disasPartYesButton");
        // A tenth of 92 is 9.2, which pays 9 kits: 100 + 9 = 109.
        Assert.Equal(109, Save().repairKits);
        Assert.Equal(2, Count(2, 92f));
    }

    [Fact]
    public void RobotRepairRecomputesItsRatings()
    {
        Play("Garage", "call UI.OpenRobots", "frames 1", "call RobotItem.RepairRobot", "tap repairYesButton");
        // With 100 kits the robot's repair is refused, and no kits are spent.
        Assert.Equal(100, Save().repairKits);
        Assert.Equal(74f, Save().myRobots[0].healthRating, 0);

        Do("set XML.tbotxml.repairKits 200", "call RobotItem.RepairRobot", "tap repairYesButton");
        MyRobots robot = Save().myRobots[0];
        // The repair took 180 of the 200 kits. With the gun back at 200 health, the health,
        // resistance and overall ratings are computed again.
        Assert.Equal(20, Save().repairKits);
        Assert.Equal(200f, robot.gunHealth);
        Assert.Equal(100f, robot.healthRating);
        Assert.Equal(850f, robot.resistanceRating);
        Assert.Equal(167f, robot.overallRating);
    }

    [Fact]
    public void DisassembledRobotGivesItsPartsBack()
    {
        Play("Garage", "call UI.OpenRobots", "frames 1", "call RobotItem.DisasRobot");
        Assert.True(Ui().disasAsk.activeSelf);
        Do("tap disasRobotYesButton", "frames 1");
        Assert.Empty(Save().myRobots);
        // The robot's wheels (id 0), gun (3), shield (2) and battery (1) come back at the health
        // they had on it; the id 2 stack at 92 grows from 3 to 4.
        Assert.Equal(2, Count(0, 178f));
        Assert.Equal(3, Count(3, 100f));
        Assert.Equal(4, Count(2, 92f));
        Assert.Equal(3, Count(1, 150f));
        Assert.Empty(Ui().robotsContent.GetComponentsInChildren<RobotItem>());
    }

    [Fact]
    public void RobotComesDownForRework()
    {
        Play("Garage", "call UI.OpenAddRobot", "frames 1", "call AddRobotItem.AddRobot", "wait 1.2");
        Manager gm = Find<Manager>();
        Assert.Same(Save().myRobots[0], gm.platform.myRobot);
        Assert.NotNull(gm.svarka.project);
        // Five burning effects match the robot's five seams, and four parts match its four slots.
        Assert.Equal(5, gm.svarka.project.GetComponentsInChildren<_2dxFX_BurningFX>().Length);
        Assert.Equal(4, gm.svarka.project.GetComponentsInChildren<Parts>().Length);
    }

    static void PutInTrash(double hours, int count, int area = 1)
    {
        // The stamp is the bots' return time as local text; a negative number of hours puts it in
        // the past.
        string stamp = DateTime.Now.AddHours(hours).ToString();
        // area picks trash1 or trash2, so only 1 and 2 are valid.
        for (int i = 0; i < count; i++) new[] { Save().trash1, Save().trash2 }[area - 1].Add(stamp);
    }

    [Fact]
    public void BotsSpeedUpForTheirPrice()
    {
        Play("Garage");
        PutInTrash(1.5, 3);
        Do("set XML.tbotxml.coins 3", "call UI.OpenBots", "frames 1");
        BotItem item = Ui().botsContent.GetComponentInChildren<BotItem>();
        Assert.Equal(3, item.count);
        // Three bots with 1.5 hours left cost 4 coins to bring back, which is more than the 3
        // held, so SpeedUp does nothing.
        Assert.Equal("4", item.cost.text);
        Do("call BotItem.SpeedUp");
        Assert.Equal(3, Save().trash1.Count);

        Do("set XML.tbotxml.coins 5", "call BotItem.SpeedUp");
        // With 5 coins, the price of 4 leaves 1, the trash empties, and bots go from 4 to 7.
        Assert.Equal(1, Save().coins);
        Assert.Empty(Save().trash1);
        Assert.Equal(7, Save().bots);
        Assert.True(Ui().botsAwardPanel.activeSelf);
        // Each award shown as a child of the award panel adds one part to the 17 in the starting
        // save.
        Assert.Equal(17 + Ui().botsAwardContent.childCount, Save().myParts.Sum(p => p.count));
    }

    [Fact]
    public void BotsComeBackFreeWhenTheirTimeIsUpWithFindsOfTheirArea()
    {
        Play("Garage");
        PutInTrash(-0.001, 2);
        Do("call UI.OpenBots", "frames 2");
        Assert.Empty(Save().trash1);
        // Bots whose time has passed come back at no charge: coins stay at 75 and bots grow from 4
        // to 6.
        Assert.Equal(75, Save().coins);
        Assert.Equal(6, Save().bots);

        // each area's trash holds the first two of its three sets: ids 0-9 in area 1, 15-24 in area 2
        foreach (int area in new[] { 1, 2 })
        {
            int known = Save().myParts.Count;
            PutInTrash(-0.001, 20, area);
            Do("call UI.OpenBots", "frames 2");
            // Parts found on return are expected after the entries known before.
            List<MyParts> found = Save().myParts.Skip(known).ToList();
            Assert.NotEmpty(found);
            Assert.All(found, p => Assert.InRange(p.id, (area - 1) * 15, (area - 1) * 15 + 9));
        }
    }

    [Fact]
    public void OrdersTakeOnlyRobotsThatMeetThem()
    {
        Play("Garage");
        Assert.Equal(3, Save().orders.Count);
        Orders order = Save().orders[0];
        order.overallRating = 138;
        order.speedRating = order.damageRating = order.distanceRating = order.resistanceRating = order.weightRating = order.healthRating = 0;
        // An overall demand of 138, with every other demand cleared, is more than the robot meets,
        // so both the robot and the order stay.
        Do("call UI.OpenOrders", "frames 1", "call OrdersItem.CompleteOrder", "frames 1", "call RobotItem.CompleteOrder");
        Assert.Single(Save().myRobots);
        Assert.Equal(3, Save().orders.Count);

        // At 137 overall and 56 weight the robot qualifies. The robot and the order are removed,
        // and the order's coins and kits are paid.
        order.overallRating = 137;
        order.weightRating = 56;
        Do("call RobotItem.CompleteOrder");
        Assert.Empty(Save().myRobots);
        Assert.Equal(2, Save().orders.Count);
        Assert.Equal(1, Save().ordersComplete);
        Assert.Equal(75 + order.awardCoins, Save().coins);
        Assert.Equal(100 + order.awardKits, Save().repairKits);
    }

    [Fact]
    public void WatchedAdPaysAFewCoins()
    {
        Play("Garage", "call UI.ShowRewardAds");
        Assert.False(Ui().adsAwardPanel.activeSelf);
        // A skipped ad pays nothing; a finished one pays 10 (75 to 85) and shows the award panel.
        Do("call Ads.RewardAdsResult Skipped");
        Assert.Equal(75, Save().coins);
        Do("call Ads.RewardAdsResult Finished");
        Assert.Equal(85, Save().coins);
        Assert.Equal("85", Ui().coinsText.text);
        Assert.True(Ui().adsAwardPanel.activeSelf);
    }

    [Fact]
    public void TutorialRunsOnTheFirstVisitOnly()
    {
        Play("Garage", "frames 1");
        GarageTutorial tutorial = Find<GarageTutorial>();
        // Index 0 means the garage tutorial is running; after its first stage, sklad is disabled.
        Assert.Equal(0, tutorial.tutorial.ActiveTutorialIndex);
        Do("call TutorialMasterManager.NextStage");
        Assert.False(tutorial.sklad.enabled);
        // Fifteen stages in all finish the tutorial and set Tutorial1, so the next visit shows
        // none (-1).
        for (int i = 0; i < 14; i++) Do("call TutorialMasterManager.NextStage");
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial1"));
        Play("Garage", "frames 1");
        Assert.Equal(-1, Find<GarageTutorial>().tutorial.ActiveTutorialIndex);
    }

    [Fact]
    public void MapAndBackThroughTheLoadingAnimation()
    {
        // The output of Play and Do is searched for the scene each move reached.
        Assert.Contains("scene: Map", Play("Garage", "call UI.ToMap", "wait 6"));
        Assert.Contains("scene: Garage", Do("call Map.BackToGarage", "wait 6"));
    }
}
