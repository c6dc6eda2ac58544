/*
 * Drives battle scenes through the fixture's scripted commands (taps, waits, calls, sets and axes)
 * and checks what the game leaves in its UI, its scene objects and the saved TbotXML. Helpers put
 * a robot on the truck from the map and save, start a fight past the tutorial, gather parts by
 * tag, read award counts off the win panel, and set a loose crate beside a point. Most tests first
 * choose a robot for a base and then fight, so Save() read afterwards shows what the battle wrote.
 * Tests cover winning, the final, losing the robot, running away, the start button, shield drain,
 * the enemy bar, wreckage, the tutorial and pause.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests : PlayerFixture
{
    static Manager Gm() { return Find<Manager>(); }
    /// <summary>
    /// Looked up anew on each call, so after a scene load the assertions read the Manager of the
    /// current scene.
    /// </summary>
    static TbotXML Save() { return Find<Manager>().xml.tbotxml; }

    /// <summary>On the map, puts the first robot (and the first warehouse part) on the truck for the base, and saves.</summary>
    static void Choose(int baseId, bool part = false)
    {
        // The base id here matches the battle scene the tests then fight in, 11 with Battle11 and
        // 44 with Battle44.
        Play("Map", "call Map.OpenBase " + baseId, "tap addRobotButton", "frames 1", "call RobotItem.ChooseRobot");
        // Only the lost-robot test asks for the part, with base 44.
        if (part) Do("tap addPartButton[0]", "frames 1", "call SkladItem.ChoosePart");
        // The choice is written to the save before any battle scene is played.
        Do("call XML.Save");
    }

    /// <summary>Lays the battle: the truck rides in and opens, and the tutorial is ended.</summary>
    static void Fight(string scene) { Play(scene, "wait 3", "call BattleTutorial.TutorialComplete"); }

    /// <summary>
    /// Checks every Parts component in the scene; wreckage on the ground carries the DroppedPart
    /// tag and collected pieces carry Part.
    /// </summary>
    static Parts[] Tagged(string tag) { return UnityEngine.Object.FindObjectsOfType<Parts>().Where(p => p.CompareTag(tag)).ToArray(); }

    /// <summary>The count an award line of the win panel shows, 0 when none.</summary>
    static int Listed(string code)
    {
        // The line is the first whose text holds the localized description followed by " (x".
        Text line = Gm().ui.botsAwardContent.GetComponentsInChildren<Text>().FirstOrDefault(t => t.text.Contains(Locale.GetDescription(code) + " (x"));
        // For a line ending in "(x25)" the regex group is "25", parsed to 25.
        return line == null ? 0 : int.Parse(Regex.Match(line.text, @"\(x(\d+)\)").Groups[1].Value);
    }

    /// <summary>A loose body with drag, 1.5 to the right of the point, where a blast there lifts it as it pushes it away.</summary>
    static Transform Crate(Vector3 beside)
    {
        GameObject crate = new GameObject("crate");
        crate.AddComponent<BoxCollider2D>();
        // With a collider and a body of its own, the crate is moved by a blast like other loose
        // bodies; drag 1 slows it afterwards.
        crate.AddComponent<Rigidbody2D>().drag = 1f;
        // Offset only in x, so the crate starts level with the point and any later rise in y shows
        // it was lifted.
        crate.transform.position = beside + new Vector3(1.5f, 0f, 0f);
        return crate.transform;
    }

    [Fact]
    public void ShootingDownRobotTurretAndBaseWinsAndLeadsHome()
    {
        // As with the Garage later in this test, the wait and click pass the loading screen, and
        // the returned log names the scene reached.
        Assert.Contains("scene: Battle11", Play("Map", "call Map.OpenBase 11", "tap addRobotButton", "frames 1", "call RobotItem.ChooseRobot",
            "tap startButton", "frames 2", "wait 11", "click", "frames 2"));
        // The rest of Fight, done by hand because this test reaches the battle from the map.
        Do("wait 3", "call BattleTutorial.TutorialComplete");
        Manager gm = Gm();
        Assert.True(gm.ui.runawayButton.activeSelf);
        Assert.NotNull(gm.player.wheelsCtrl);
        // the save gives base 11's robot no shield and no other part
        Assert.True(gm.enemy.shieldCtrl == null && gm.enemy.otherCtrl == null);
        // The avatar file is deleted so that finding it after the win shows it was written anew.
        string ava = Path.Combine(dataDir, Save().activeRobot.avaFile + ".png");
        File.Delete(ava);
        // Counts before the fight; the award lines on the win panel must account for every change.
        int coins = Save().coins, kits = Save().repairKits, parts = Save().myParts.Sum(p => p.count);

        // RobotShootOn starts the player's gun; five seconds bring the enemy battery to zero or
        // below.
        Do("call PlayerController.RobotShootOn", "wait 5");
        Assert.True(gm.enemy.batteryHealth <= 0f);
        // Die drops the robot's wheels and gun, unhurt, where they stood
        Assert.Equal(new[] { "0:120", "3:120" }, Tagged("DroppedPart").Where(p => p.transform.position.x > 4f).Select(p => p.partID + ":" + p.health).OrderBy(s => s));
        // Not won yet: 24 more seconds of shooting are needed for what is left at the base.
        Assert.False(gm.ui.winPanel.activeSelf);

        Do("wait 24");
        Assert.True(gm.ui.winPanel.activeSelf);
        Assert.False(gm.ui.runawayButton.activeSelf);
        // bases1[0] holds base 11, and a win marks it inactive.
        Assert.False(Save().bases1[0].isActive);
        Assert.Equal(gm.player.shieldHealth, Save().activeRobot.shieldHealth);
        // The robot took damage: its rating falls below the 74 the starting robot shows on the
        // champ versus panel.
        Assert.True(Save().activeRobot.healthRating < 74f);
        Assert.True(File.Exists(ava));
        Assert.Equal(coins + Listed("coins"), Save().coins);
        Assert.Equal(kits + Listed("repairkits"), Save().repairKits);
        // Part award lines are told apart by their leading colour tag, and each adds one to the
        // part count.
        int partLines = gm.ui.botsAwardContent.GetComponentsInChildren<Text>().Count(t => t.text.StartsWith("<color=#FDA439>"));
        Assert.Equal(parts + partLines, Save().myParts.Sum(p => p.count));

        // ToGarage loads the Loading scene first, with Garage as the level to reach and back set.
        Assert.Contains("scene: Loading", Do("call UI.ToGarage", "frames 2"));
        Assert.Equal("Garage", Find<Loader>().level);
        Assert.True(Find<Loader>().back);
        Assert.Contains("scene: Garage", Do("wait 11", "click", "frames 2"));
    }

    [Fact]
    public void WinningTheLastActiveBaseLeadsToTheFinal()
    {
        Play("Map");
        // Every base of areas 1 to 4 but bases1[0] is made inactive, so base 11 is the last active
        // one.
        foreach (string area in new[] { "1", "2", "3", "4" })
        {
            // For area 1 the loop starts at index 1, which leaves bases1[0] as it was.
            for (int i = area == "1" ? 1 : 0; i < 4; i++) Do("set XML.tbotxml.bases" + area + "[" + i + "].isActive false");
        }
        // the base's robot was destroyed on an earlier visit: turret and base are left
        Do("set XML.tbotxml.bases1[0].wheelsHealth 0", "call XML.Save");
        Choose(11);
        Fight("Battle11");
        // With the wheels' health saved as 0, the base fields no enemy robot.
        Assert.True(Gm().enemy == null);

        // 24 seconds of shooting bring down the turret and base alone.
        Do("call PlayerController.RobotShootOn", "wait 24");
        Assert.True(Gm().ui.winPanel.activeSelf);
        Do("call UI.ToGarage", "frames 2");
        // With no active base left, the level after the loading screen is Final instead of Garage.
        Assert.Equal("Final", Find<Loader>().level);
        Assert.Contains("scene: Final", Do("wait 11", "click", "frames 2"));
    }

    [Fact]
    public void LostRobotDropsItsPartsAndRunningAwayBringsHomeWhatIsAtTheTruck()
    {
        Choose(44, part: true);
        Fight("Battle44");
        // The crate sits beside the player's wheels, which are gone within 6 seconds, and their
        // end lifts it.
        Transform crate = Crate(Gm().player.wheelsCtrl.transform.position);
        float ground = crate.position.y;
        Do("wait 6");
        Manager gm = Gm();
        Assert.True(gm.player.wheelsCtrl == null);
        Assert.True(crate.position.y > ground);
        // The lost robot is out of the save already, before Runaway is called.
        Assert.Null(Save().activeRobot);
        Assert.False(gm.ui.robotControls.activeSelf);
        // WheelsDie dropped the gun and the battery with their health; the crab may have them by now
        Parts[] loose = Tagged("DroppedPart").Concat(Tagged("Part")).ToArray();
        Assert.Contains(loose, p => p.partID == 3 && p.health == gm.player.gunHealth);
        Assert.Contains(loose, p => p.partID == 1 && p.health == gm.player.batteryHealth);
        // No object keeps the Player tag once the robot is lost.
        Assert.Empty(Tagged("Player"));

        // Runaway with no robot writes what lies at the truck into truckParts.
        Do("call UI.Runaway");
        Assert.Null(Save().activeRobot);
        // Every piece tagged Part, by id and health, is in truckParts, and nothing more.
        Assert.Equal(Tagged("Part").Select(p => p.partID + ":" + p.health).OrderBy(s => s), Save().truckParts.Select(p => p.id + ":" + p.health).OrderBy(s => s));
        Assert.Contains(Save().truckParts, p => p.id == 0 && p.health == 200f);
        // Base 44's record is bases4[3], left active because the robot was lost.
        Assert.True(Save().bases4[3].isActive);
        // Parts still on the ground are stored on the base's record, compared here by id only.
        Assert.Equal(Tagged("DroppedPart").Select(p => p.partID).OrderBy(i => i), Save().bases4[3].droppedPartsID.OrderBy(i => i));
        Do("wait 2");
        // As with the retreat text, the lose panel is checked two seconds after Runaway.
        Assert.True(gm.ui.losePanel.activeSelf);
    }

    [Fact]
    public void RunningAwayKeepsTheBaseActiveWithItsDamageAndTheRobotAtTheTruck()
    {
        Choose(11);
        Fight("Battle11");
        // a count changed in memory since the last save is not lost to it
        Do("call PlayerController.RobotShootOn", "wait 2", "set XML.tbotxml.repairKits 7", "call UI.Runaway");
        Manager gm = Gm();
        // The 7 set just before Runaway reaches the save, so Runaway writes the in-memory counts
        // too.
        Assert.Equal(7, Save().repairKits);
        BaseData saved = Save().bases1[0];
        Assert.True(saved.isActive);
        // Two seconds of shooting lowered the enemy battery from 90, and Runaway wrote that value
        // to the base.
        Assert.True(gm.enemy.batteryHealth < 90f);
        Assert.Equal(gm.enemy.batteryHealth, saved.batteryHealth);
        // The rest of the base keeps its starting values: wheels 120, no shield, turret and base
        // at 275.
        Assert.Equal(120f, saved.wheelsHealth);
        Assert.Equal(0f, saved.shieldHealth);
        Assert.Equal(275f, saved.turretHealth);
        Assert.Equal(275f, saved.baseMaxHealth);
        Assert.Equal(gm.player.wheelsHealth, Save().activeRobot.wheelsHealth);
        Assert.False(gm.ui.runawayButton.activeSelf);

        // The texts command returns the shown strings, which must include the localized retreat
        // message.
        Assert.Contains(Locale.GetDescription("retreat"), Do("wait 2", "texts"));
        Assert.True(gm.ui.losePanel.activeSelf);
        Assert.Contains("scene: Loading", Do("call UI.ToGarage", "frames 2"));
        Assert.Equal("Garage", Find<Loader>().level);
    }

    [Fact]
    public void StartButtonShowsWhileTheRobotIsAtTheTruckAndARobotAwayIsLostOnRunningAway()
    {
        Choose(11);
        // Played without Fight so the button can be seen before the tutorial ends.
        Play("Battle11", "wait 2");
        GameObject start = Find<RobotActivator>().startButton;
        Assert.NotNull(Gm().svarka.project);
        // Two seconds in, the button is still hidden; after one more and the tutorial's end it
        // shows.
        Assert.False(start.activeSelf);
        Do("wait 1", "call BattleTutorial.TutorialComplete");
        Assert.NotNull(Gm().player.wheelsCtrl);
        Assert.True(start.activeSelf);
        // The first tap takes the robot away (no wheels controller), the second brings it back;
        // the button shows through both.
        Do("tap startButton", "frames 1");
        Assert.True(Gm().player.wheelsCtrl == null);
        Assert.True(start.activeSelf);
        Do("tap startButton", "frames 1");
        Assert.NotNull(Gm().player.wheelsCtrl);
        Assert.True(start.activeSelf);

        // where driving would have taken it; the stand-in moves nothing
        Do("set PlayerController.wheelsCtrl.transform.position (6, -3.5, 0)", "frames 1");
        // Moved to x = 6, away from the truck, the robot no longer shows the button.
        Assert.False(start.activeSelf);
        // Running away with the robot away from the truck loses it from the save, while the base
        // stays active.
        Do("call UI.Runaway");
        Assert.Null(Save().activeRobot);
        Assert.True(Save().bases1[0].isActive);
    }

    [Fact]
    public void ShieldAuraPassesATenthToShieldAndBatteryAndPartsSmokeOncePastHalf()
    {
        Choose(11);
        Fight("Battle11");
        PlayerController player = Gm().player;
        Do("call PlayerController.RobotShieldOn");
        // Waits up to 90 frames for the aura's first drain of the battery from its full 150.
        for (int i = 0; i < 90 && player.batteryHealth == 150f; i++) Do("frames 1");
        float lost = 150f - player.batteryHealth;
        Assert.InRange(lost, 0.4f, 1.5f);
        // The shield, starting at 92, loses the same amount as the battery, to three decimals.
        Assert.Equal(92f - player.shieldHealth, lost, 3);
        // The energy bar shows the battery's fraction of 150; a battery at 149 gives about 0.9933.
        Assert.Equal(player.batteryHealth / 150f, player.batteryCtrl.energyBar.BarProgress, 4);

        Transform shield = player.shieldCtrl.transform;
        Assert.DoesNotContain(shield.Cast<Transform>(), c => c.name == "smoke(Clone)");
        // Runs up to 600 frames until the shield is under 75, then waits for its next drop, so one
        // more drain passes before smoke is counted.
        for (int i = 0; i < 600 && player.shieldHealth >= 75f; i++) Do("frames 1");
        float crossed = player.shieldHealth;
        for (int i = 0; i < 300 && player.shieldHealth == crossed; i++) Do("frames 1");
        Assert.True(player.shieldHealth < crossed && player.shieldHealth > 0f);
        // Still one smoke clone after more drains, so it is added once; a Decal child is under the
        // shield as well.
        Assert.Single(shield.Cast<Transform>(), c => c.name == "smoke(Clone)");
        Assert.Contains(shield.Cast<Transform>(), c => c.name == "Decal");
    }

    [Fact]
    public void EnemyBarFollowsItsRobotAndWheelsDieDropsTheOtherParts()
    {
        Choose(11);
        Fight("Battle11");
        Manager gm = Gm();
        EnemyController enemy = gm.enemy;
        Transform crate = Crate(enemy.wheelsCtrl.transform.position);
        float ground = crate.position.y;
        // The vertical axis at 0.3 while shooting aims at the enemy's wheels.
        Do("axis Vertical 0.3", "call PlayerController.RobotShootOn", "wait 1.5");
        Assert.True(enemy.wheelsHealth < 120f);
        Assert.True(gm.ui.enemySliderPanel.activeSelf);
        // The bar is wheels plus battery 90 plus gun 120 over 550; wheels at 60 give 270 / 550 ≈
        // 0.4909.
        Assert.Equal((enemy.wheelsHealth + 120f + 90f) / 550f, gm.ui.enemySlider.value, 4);
        Assert.Equal(enemy.wheelsCtrl.transform.position, gm.ui.enemySliderPanel.transform.position);

        Do("wait 4", "axis Vertical 0");
        Assert.True(enemy.wheelsHealth <= 0f);
        Assert.True(crate.position.y > ground);
        // With the wheels gone, the battery reads exactly 0.
        Assert.Equal(0f, enemy.batteryHealth);
        Assert.False(gm.ui.enemySlider.gameObject.activeSelf);
        // Battery (id 1, 90) and gun (id 3, 120) lie right of x = 4 at full health; the wheels are
        // not among them.
        Assert.Equal(new[] { "1:90", "3:120" }, Tagged("DroppedPart").Where(p => p.transform.position.x > 4f).Select(p => p.partID + ":" + p.health).OrderBy(s => s));
        Assert.False(gm.ui.winPanel.activeSelf);
    }

    [Fact]
    public void CrabBringsWreckageToTheTruckButNotPastAnEnemy()
    {
        Choose(11);
        // Wreckage lies on the field before the fight starts, each piece with a Decal child.
        Play("Battle11", "wait 2.5");
        Parts[] wreckage = Tagged("DroppedPart");
        Assert.NotEmpty(wreckage);
        Assert.All(wreckage, p => Assert.Contains(p.transform.Cast<Transform>(), c => c.name == "Decal"));
        // one piece lies beyond the enemy robot and its base
        wreckage[0].transform.position = new Vector3(8f, -3.8f, 0f);

        // The crab works for 15 seconds after the tutorial ends.
        Do("wait 0.5", "call BattleTutorial.TutorialComplete", "wait 15");
        // The piece beyond the enemy stays on the ground.
        Assert.True(wreckage[0].CompareTag("DroppedPart"));
        foreach (Parts p in wreckage.Skip(1))
        {
            Assert.True(p.CompareTag("Part"));
            // Collected pieces are parented to the truck's container and lose their decal.
            Assert.Same(Gm().truck.container, p.transform.parent);
            Assert.DoesNotContain(p.transform.Cast<Transform>(), c => c.name == "Decal");
        }
    }

    [Fact]
    public void BattleTutorialStopsTimeOnTheFirstBattleOnly()
    {
        Choose(11);
        Play("Battle11", "wait 3");
        BattleTutorial tutorial = Find<BattleTutorial>();
        // The first tutorial stage is active and time is stopped, so a second of waiting leaves
        // Time.time unchanged.
        Assert.Equal(0, tutorial.tutorial.ActiveTutorialIndex);
        Assert.Equal(0f, Time.timeScale);
        float time = Time.time;
        Do("wait 1");
        Assert.Equal(time, Time.time);

        // Four NextStage calls finish the tutorial, bring the time scale back to 1 and set
        // Tutorial3 in PlayerPrefs.
        for (int i = 0; i < 4; i++) Do("call TutorialMasterManager.NextStage");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial3"));
        Play("Battle11", "wait 3");
        // With that key set, a second battle starts no tutorial: index -1.
        Assert.Equal(-1, Find<BattleTutorial>().tutorial.ActiveTutorialIndex);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PauseStopsTheFightUntilResumed()
    {
        Choose(11);
        Fight("Battle11");
        // UI.Pause shows the localized pause text.
        Assert.Contains(Locale.GetDescription("pause"), Do("call UI.Pause", "frames 1", "texts"));
        Do("call PlayerController.RobotShootOn", "wait 2");
        // While paused, two seconds of shooting leave the enemy battery at its 90.
        Assert.Equal(90f, Gm().enemy.batteryHealth);
        Do("call UI.Resume", "wait 2");
        Assert.False(Gm().ui.pausePanel.activeSelf);
        Assert.True(Gm().enemy.batteryHealth < 90f);
    }
}
