/*
 * Plays both championships through the fixture's commands and checks their panels, their private
 * state and the save. The fight championship is entered from the map with the starting robot;
 * ToBattle taps through draw, versus and start, and ShootWeakenedEnemy ends a bout by setting the
 * enemy's wheels and battery to 1 before shooting. The construction championship is entered from
 * the map; its tests either lay the task's parts in place with LayTask or carry one with the crane
 * in CarryTaskPart, then weld them and score the round. Private reads fields that are not public,
 * such as round, timer and project, by name through reflection, so renaming them breaks these
 * tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChampTests : PlayerFixture
{
    static TbotXML Save() { return Find<Manager>().xml.tbotxml; }
    static ChampFight Fight() { return Find<ChampFight>(); }
    static ChampConstruct Construct() { return Find<ChampConstruct>(); }
    /// <summary>
    /// A name that is not found makes GetField return null, and the GetValue call on it then
    /// throws.
    /// </summary>
    static T Private<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o); }

    /// <summary>From the map with the starting robot to the fight championship of the area, its registration over.</summary>
    static string EnterFight(int area, params string[] onMap)
    {
        // Joins Play's and Do's output, so the scene line can be found in either part.
        return Play("Map", onMap) + Do("call Map.OpenChampFight " + area, "tap addRobotButton", "frames 1", "call RobotItem.ChooseRobot",
            "tap startButton", "wait 11", "click", "frames 5", "wait 13");
    }

    /// <summary>Draw, versus and the fight's start, until the Fight clip calls Battle.</summary>
    static void ToBattle() { Do("tap fightButton", "wait 3.5", "tap fightButton", "frames 1", "tap fightButton", "wait 4"); }

    /// <summary>Shoots at the enemy's wheels, weakened so that a hit on them or through the shield ends it.</summary>
    static void ShootWeakenedEnemy()
    {
        // With both at 1, a hit on the wheels or through the shield ends the robot within the 8
        // seconds; the axis goes back to 0 afterwards.
        Do("set EnemyController.wheelsHealth 1", "set EnemyController.batteryHealth 1", "axis Vertical 0.3", "call PlayerController.RobotShootOn", "wait 8", "axis Vertical 0");
    }

    [Fact]
    public void FightRegistersThePlayerAndSevenBuiltRobots()
    {
        Assert.Contains("scene: ChampFight", EnterFight(2));
        List<ChampFight.Fighters> fighters = Fight().fighters;
        // Eight fighters, the player first.
        Assert.Equal(8, fighters.Count);
        Assert.True(fighters[0].isPlayer);
        Assert.Equal(Save().activeRobot.robotName, fighters[0].robotName);
        // 137 is the starting robot's overall rating, also shown on the versus panel.
        Assert.Equal(137f, fighters[0].overallRating);
        foreach (ChampFight.Fighters f in fighters.Skip(1))
        {
            Assert.False(f.isPlayer);
            Assert.NotEmpty(f.robotName);
            RobotParts[] parts = new[] { f.wheels, f.battery, f.gun, f.shield, f.other }.Where(p => p != null).ToArray();
            // An id mod 5 gives the slot (wheels 0, battery 1, gun 3) and id / 5 lies from 3 to 5;
            // id 21 gives slot 1 with 21 / 5 = 4.
            Assert.Equal(new[] { 0, 1, 3 }, new[] { f.wheels.id % 5, f.battery.id % 5, f.gun.id % 5 });
            Assert.All(parts, p => Assert.InRange(p.id / 5, 3, 5));
            // One seam for each part but one.
            Assert.Equal(parts.Length - 1, f.seams.Length);
            Assert.True(f.overallRating > 0);
        }
        ChampFightItem[] items = Fight().content.GetComponentsInChildren<ChampFightItem>();
        // The list shows fighters in registration order, by name and rating.
        Assert.Equal(fighters.Select(f => f.robotName), items.Select(i => i.robotName.text));
        Assert.Equal(fighters.Select(f => f.overallRating.ToString()), items.Select(i => i.robotOverall.text));
        // The player's line is green.
        Assert.Equal(Color.green, items[0].GetComponent<Text>().color);
        // No robot is spawned during registration.
        Assert.Equal(0, Fight().spawnPoint.childCount);
    }

    [Fact]
    public void FightRegistersARobotSavedWithoutSeams()
    {
        Play("Map");
        // The saved robot's seams are removed before entering.
        Find<XML>().tbotxml.myRobots[0].seams = null;
        Do("call XML.Save");
        EnterFight(1);
        Assert.Equal(8, Fight().fighters.Count);
        // The player's null seams stay null in the fighter list.
        Assert.Null(Fight().fighters[0].seams);
    }

    /// <summary>
    /// Sum of all five parts' health, so any hit lowers it.
    /// </summary>
    static float Health(EnemyController e) { return e.wheelsHealth + e.batteryHealth + e.gunHealth + e.shieldHealth + e.otherHealth; }

    [Fact]
    public void DrawThenVersusThenTheFightByShooting()
    {
        EnterFight(1);
        ChampFight champ = Fight();
        Do("tap fightButton", "wait 3.5");
        // Round 1's title is the localized champStage1 in upper case.
        Assert.Equal(Locale.GetDescription("champStage1").ToUpper(), champ.fightTitle.text);
        PlayoffItem[] pairs = champ.content.GetComponentsInChildren<PlayoffItem>();
        // Eight fighters make four pairs; the player's pair is the one with a green name, on
        // either side.
        Assert.Equal(4, pairs.Length);
        PlayoffItem ours = pairs.Single(p => p.fighterOneName.color == Color.green || p.fighterTwoName.color == Color.green);
        bool first = ours.fighterOneName.color == Color.green;
        string name = Save().activeRobot.robotName, rival = first ? ours.fighterTwoName.text : ours.fighterOneName.text;
        Assert.Equal(name, first ? ours.fighterOneName.text : ours.fighterTwoName.text);

        Do("tap fightButton", "frames 1");
        Assert.Equal(name, champ.versusPlayer.robotName.text);
        // The versus panel shows the player's rating and health as 137 and 74%.
        Assert.Equal("137", champ.versusPlayer.overallRating.text);
        Assert.Equal("74%", champ.versusPlayer.healthRating.text);
        Assert.Equal(rival, champ.versusEnemy.robotName.text);
        Assert.NotNull(champ.versusEnemy.robotAva.sprite);
        // The fight button's second child label changes to the localized fight text.
        Assert.Equal(Locale.GetDescription("fight").ToUpper(), champ.fightButton.transform.GetChild(1).GetComponent<Text>().text);

        Do("tap fightButton", "wait 3");
        // Three seconds after the tap the player is still disabled; one more second enables both
        // robots.
        Assert.False(champ.player.enabled);
        Do("wait 1");
        Assert.True(champ.player.enabled && champ.enemy.enabled);
        Assert.True(champ.playerControls.activeSelf);
        Assert.False(champ.champBlock.activeSelf);
        Assert.Equal(new Vector3(4.5f, -3.5f, 0f), champ.enemy.wheelsCtrl.transform.position);
        Assert.Equal(11, champ.player.gunCtrl.gameObject.layer);
        Assert.True(Find<UI>().enemySliderPanel.activeSelf);

        EnemyController enemy = champ.enemy;
        float before = Health(enemy);
        Do("axis Vertical 0.3", "call PlayerController.RobotShootOn", "wait 1", "axis Vertical 0");
        Assert.True(Health(enemy) < before);
    }

    [Fact]
    public void WinningARoundDropsTheLosersAndSavesTheRobot()
    {
        EnterFight(1);
        ToBattle();
        ShootWeakenedEnemy();
        ChampFight champ = Fight();
        // The private round counter has moved on to 2.
        Assert.Equal(2, Private<int>(champ, "round"));
        Assert.True(champ.champBlock.activeSelf);
        Assert.False(champ.completePanel.activeSelf);
        // Losers are removed, leaving four fighters, the player among them and all with wheels.
        Assert.Equal(4, champ.fighters.Count);
        Assert.Contains(champ.fighters, f => f.isPlayer);
        Assert.All(champ.fighters, f => Assert.True(f.wheelsHealth > 0));
        // Both spawn points are emptied between rounds.
        Assert.Equal(0, champ.spawnPoint.childCount + champ.playerPoint.childCount);

        // A fresh XML component loads the saved data anew, so these checks read what Load brings
        // back, not the live save.
        XML saved = new GameObject("saved").AddComponent<XML>();
        saved.Load();
        Assert.Equal(champ.player.gunHealth, saved.tbotxml.activeRobot.gunHealth);
        Assert.Equal(champ.player.wheelsHealth, saved.tbotxml.activeRobot.wheelsHealth);
        // The avatar image is written as well.
        Assert.True(File.Exists(Path.Combine(dataDir, saved.tbotxml.activeRobot.avaFile + ".png")));

        Do("tap fightButton", "wait 2.5");
        Assert.Equal(Locale.GetDescription("champStage2").ToUpper(), champ.fightTitle.text);
        // Round 2's draw has two pairs.
        Assert.Equal(2, champ.content.GetComponentsInChildren<PlayoffItem>().Length);
    }

    [Fact]
    public void WinningTheFinalMakesTheChampion()
    {
        EnterFight(4);
        TbotXML before = Save();
        // Values before the three rounds of area 4.
        int bots = before.bots, kits = before.repairKits, coins = before.coins, parts = before.myParts.Count;
        ChampFight champ = Fight();
        // Three wins take eight fighters to four, to two, to one.
        for (int round = 1; round <= 3; round++)
        {
            Assert.False(champ.completePanel.activeSelf);
            ToBattle();
            ShootWeakenedEnemy();
        }
        Assert.True(champ.completePanel.activeSelf);
        Assert.Equal(Locale.GetDescription("champComplete4"), champ.completePlace.text);
        TbotXML save = Save();
        Assert.Equal(4, save.champFight4);
        // Awards fall in ranges: 1 to 11 bots, 20 to 119 kits, 30 to 199 coins, and one new part
        // whose id / 5 is 12.
        Assert.InRange(save.bots - bots, 1, 11);
        Assert.InRange(save.repairKits - kits, 20, 119);
        Assert.InRange(save.coins - coins, 30, 199);
        Assert.InRange(save.myParts.Last().id, 60, 64);
        Assert.Equal(parts + 1, save.myParts.Count);
    }

    [Fact]
    public void LosingEndsTheChampionshipAndGoesToTheGarage()
    {
        // The area 1 counter is set to 2 on the map before entering.
        EnterFight(1, "set XML.tbotxml.champFight1 2");
        ToBattle();
        // Sixty seconds without shooting end the bout in a loss.
        Do("wait 60");
        ChampFight champ = Fight();
        Assert.True(champ.completePanel.activeSelf);
        Assert.Equal(Locale.GetDescription("champComplete1"), champ.completePlace.text);
        // Awards are listed even after a loss.
        Assert.NotEqual("", champ.completeAwards.text);
        Assert.False(champ.enemy.enabled);
        XML saved = new GameObject("saved").AddComponent<XML>();
        saved.Load();
        // The lost robot is gone from the reloaded save, and champFight1 keeps its 2.
        Assert.Null(saved.tbotxml.activeRobot);
        Assert.Equal(2, saved.tbotxml.champFight1);

        Assert.Contains("scene: Loading", Do("call ChampFight.ToGarage", "frames 2"));
        Assert.Equal("Garage", Find<Loader>().level);
        Assert.True(Find<Loader>().back);
        Assert.Contains("scene: Garage", Do("wait 11", "click", "frames 5"));
    }

    /// <summary>From the map, paying, to the construction championship of area 1, its registration over.</summary>
    static string EnterConstruct(params string[] onMap)
    {
        // Opens area 1 only; the 50 coins checked later are what is left once it is entered.
        return Play("Map", onMap) + Do("call Map.OpenChampConstruct 1", "call Map.StartChampConstruct", "wait 11", "click", "frames 5", "wait 10");
    }

    /// <summary>
    /// The round's task is the private project field, read again on each call.
    /// </summary>
    static ChampConstruct.ConstructProject Task() { return Private<ChampConstruct.ConstructProject>(Construct(), "project"); }

    /// <summary>Lays the field's parts where the task has them, as the crane would, and the task's wheels first.</summary>
    static Parts[] LayTask()
    {
        List<Parts> free = Object.FindObjectsOfType<Parts>().ToList();
        ChampConstruct.ProjectParts[] task = Task().parts.ToArray();
        Parts[] laid = new Parts[task.Length];
        for (int i = 0; i < task.Length; i++)
        {
            // Each field part is used once: the match is removed from free, so two task entries
            // with the same id take two different parts.
            laid[i] = free.First(p => p.partID == task[i].id);
            free.Remove(laid[i]);
            // The first entry, the wheels, stays where the field put it; every other part is moved
            // and turned to its pose in the task.
            if (i == 0) continue;
            laid[i].transform.position = task[i].partPos;
            laid[i].transform.rotation = task[i].partRot;
        }
        return laid;
    }

    /// <summary>
    /// Takes the field's copy of the task's first part on the wheels with the crane and sets it down on
    /// the wheels where the task has it; gives the wheels and the part.
    /// </summary>
    static Parts[] CarryTaskPart()
    {
        // Index 1 is the first part after the wheels at index 0.
        ChampConstruct.ProjectParts target = Task().parts[1];
        Parts[] field = Object.FindObjectsOfType<Parts>();
        Parts wheels = field.First(p => p.partType == Parts.PartType.Wheels);
        Parts part = field.First(p => p.partID == target.id);
        // nothing falls apart in the stand-in: what lies in the claws' reach is set aside first
        foreach (Parts other in field.Where(p => p != part && p != wheels && Mathf.Abs(p.transform.position.x - part.transform.position.x) < 1.5f))
        {
            other.transform.position += new Vector3(0f, 5f, 0f);
        }
        // Take is called once before moving and once over the part; only after the second is the
        // part held.
        Do("call Manipulator.Take", "frames 15");
        Crane(part.transform.position.x, part.transform.position.y);
        Do("call Manipulator.Take", "frames 15");
        Assert.Same(part.gameObject, Find<Manipulator>().pickedObject);
        // grip is the part's offset from the crane circle while held, subtracted from each target
        // so the part, not the circle, arrives there.
        Vector3 grip = part.transform.position - Find<Manipulator>().kranCircle.position;
        // Drop height: the top of the wheels' collider plus half the part's height, so the part's
        // centre ends where it rests on the wheels.
        float y = wheels.GetComponent<PolygonCollider2D>().bounds.max.y + part.GetComponent<PolygonCollider2D>().bounds.extents.y;
        // Lifted to y = -1 first, carried across at that height, then lowered.
        Crane(part.transform.position.x - grip.x, -1f);
        Crane(target.partPos.x - grip.x, -1f);
        Crane(target.partPos.x - grip.x, y - grip.y);
        Do("call Manipulator.Drop", "frames 15");
        return new[] { wheels, part };
    }

    /// <summary>Welds each laid part to an earlier one it stands on, from centre to centre.</summary>
    static void Weld(Parts[] laid)
    {
        // SwitchTools is called once, before any weld.
        Do("call UI.SwitchTools", "frames 1");
        for (int i = 1; i < laid.Length; i++)
        {
            PolygonCollider2D part = laid[i].GetComponent<PolygonCollider2D>();
            // Takes the first earlier part whose collider is within 0.01 of this one; in LayTask
            // order the wheels come first.
            Parts under = laid.Take(i).First(p => p.GetComponent<PolygonCollider2D>().Distance(part).distance <= 0.01f);
            Weld(under.GetComponent<PolygonCollider2D>().bounds.center, part.bounds.center);
        }
    }

    /// <summary>
    /// TB-8 is the player's builder, shown in green on every panel.
    /// </summary>
    static ChampConstruct.Constructors Player() { return Construct().constructors.Single(c => c.constructorName == "TB-8"); }

    [Fact]
    public void ConstructRegistersEightBuildersAndScattersTheTask()
    {
        Assert.Contains("scene: ChampConstruct", EnterConstruct());
        ChampConstruct champ = Construct();
        // 50 coins are left once the championship is entered.
        Assert.Equal(50, Save().coins);
        Text[] names = champ.content.GetComponentsInChildren<Text>();
        Assert.Equal(champ.constructors.Select(c => c.constructorName), names.Select(t => t.text));
        // The player is listed first, in green.
        Assert.Equal("TB-8", names[0].text);
        Assert.Equal(Color.green, names[0].color);

        Do("tap nextButton", "frames 1");
        // Before any round, all eight share place 1 and 0%.
        Assert.Equal(Enumerable.Repeat("1", 8), champ.groupPlaces.Select(t => t.text));
        Assert.Equal(champ.constructors.Select(c => c.constructorName), champ.groupNames.Select(t => t.text));
        Assert.Equal(Color.green, champ.groupNames[0].color);
        Assert.Equal(Enumerable.Repeat("0%", 8), champ.groupPercents.Select(t => t.text));

        Do("tap nextButton", "frames 1");
        // The second tap deals the task.
        List<ChampConstruct.ProjectParts> task = Task().parts;
        Assert.Equal(Parts.PartType.Wheels, task[0].partType);
        Assert.Contains(task, p => p.partType == Parts.PartType.Battery);
        // Task parts have id / 5 from 0 to 2, unlike the fighters' 3 to 5.
        Assert.All(task, p => Assert.InRange(p.id / 5, 0, 2));
        Assert.NotNull(champ.taskAva.sprite);
        Parts[] field = Object.FindObjectsOfType<Parts>();
        Parts wheels = field.Single(p => p.partType == Parts.PartType.Wheels);
        // Only the wheels sit at the centre drop point; the rest are scattered.
        Assert.Equal(champ.dropPointCenter.position, wheels.transform.position);
        Parts[] scattered = field.Where(p => p != wheels).ToArray();
        // The field holds the task's other parts plus up to three more.
        Assert.InRange(scattered.Length, task.Count - 1, task.Count + 2);
        Assert.All(task.Skip(1), p => Assert.Contains(scattered, s => s.partID == p.id));
        // Each scattered part is a child of one of the drop points.
        Assert.All(scattered, s => Assert.Contains(s.transform.parent, champ.dropPoints));
        foreach (Parts a in scattered)
        {
            // No two scattered colliders overlap by more than 0.01.
            foreach (Parts b in scattered.Where(b => b != a)) Assert.True(a.GetComponent<PolygonCollider2D>().Distance(b.GetComponent<PolygonCollider2D>()).distance >= -0.01f);
        }
    }

    [Fact]
    public void RoundRunsOnTheTimerAndScoresTheCopy()
    {
        EnterConstruct();
        ChampConstruct champ = Construct();
        Do("tap nextButton", "frames 1", "tap nextButton", "frames 1", "tap nextButton", "wait 3.5");
        // 3.5 seconds after the third tap the timer is not shown yet; 0.2 seconds more bring it.
        Assert.False(champ.timerText.gameObject.activeSelf);
        Do("wait 0.2");
        Assert.True(champ.timerText.gameObject.activeSelf && champ.taskConstant.activeSelf && champ.playerControls.activeSelf);
        Assert.False(champ.champBlock.activeSelf);
        Assert.Same(champ.taskAva.sprite, champ.taskAvaConstant.sprite);

        // The timer stands still while the robot start panel is open and runs again once it
        // closes: one second later it is one less.
        float paused = Private<float>(champ, "timer");
        Do("call ChampConstruct.OpenRobotStart", "wait 5");
        Assert.Equal(paused, Private<float>(champ, "timer"));
        Assert.True(champ.startrobotPanel.activeSelf);
        Do("call ChampConstruct.CloseRobotStart", "wait 1");
        Assert.Equal(paused - 1f, Private<float>(champ, "timer"), 2);
        // The timer text shows minutes and seconds of the 180-second round.
        Assert.Equal("02:58", champ.timerText.text);

        // One part carried and welded gives a score above zero.
        Weld(CarryTaskPart());
        // 180 seconds end the round by time.
        Do("wait 180");
        Assert.True(champ.champBlock.activeSelf);
        Assert.False(champ.timerText.gameObject.activeSelf);
        float percent = Player().roundPercent;
        Assert.True(percent > 0f);
        Assert.Equal(percent.ToString("F0") + "%", champ.resultPercent.text);
        // Round time is the full 180, and points are the percent times 5.01, so 40% gives 200.4.
        Assert.Equal(180f, Player().roundTime, 0);
        Assert.Equal(percent * 5.01, Player().roundPoints, 0.01);
        Assert.Equal(5.31903, Find<Manipulator>().kran.position.x, 0.01);
        Assert.All(champ.constructors.Where(c => c != Player()), c => Assert.InRange(c.roundPercent, 0f, 100f));
        // No piece tagged Part remains after the round.
        Assert.Empty(GameObject.FindGameObjectsWithTag("Part"));

        Do("tap nextButton", "frames 1");
        float[] points = champ.groupPoints.Select(t => float.Parse(t.text)).ToArray();
        // Standings points are in descending order.
        Assert.Equal(points.OrderByDescending(p => p), points);
        // The player's time reads as hours, minutes and seconds.
        Assert.Equal("00:03:00", champ.groupTimes[champ.groupNames.ToList().FindIndex(t => t.text == "TB-8")].text);
    }

    [Fact]
    public void ScoringCountsIdDistanceAndAngleByThirds()
    {
        EnterConstruct();
        Do("tap nextButton", "frames 1", "tap nextButton", "frames 1");
        Parts[] laid = LayTask();
        // The battery is shifted by 0.1 and turned 180 degrees.
        laid[1].transform.position += new Vector3(0.1f, 0f, 0f);
        laid[1].transform.rotation *= Quaternion.Euler(0f, 0f, 180f);
        Weld(laid.Take(2).ToArray());
        Do("call ChampConstruct.CompleteRound");
        // The id earns a full third and the distance a third less 3, with nothing for the angle;
        // for a 4-part task, third = 100 / 3 / 3 ≈ 11.11 and the expected percent ≈ 19.22.
        float third = 100f / (Task().parts.Count - 1) / 3f;
        Assert.Equal(Parts.PartType.Battery, Task().parts[1].partType);
        Assert.Equal(third + (third - 3f), Player().roundPercent, 2);
    }

    [Fact]
    public void StandingsSortByPointsWithArrowsFromRoundThree()
    {
        EnterConstruct();
        ChampConstruct champ = Construct();
        // Round 1 is completed with nothing built, and its standings show no arrows.
        Do("tap nextButton", "tap nextButton", "call ChampConstruct.CompleteRound", "tap nextButton", "tap nextButton", "frames 1");
        Assert.All(champ.groupUDs, u => Assert.False(u.enabled));
        Do("tap nextButton", "call ChampConstruct.CompleteRound", "frames 1");
        List<ChampConstruct.Constructors> all = champ.constructors;
        for (int i = 0; i < 8; i++)
        {
            // Points set by hand: overall 800 down to 100, round 10 * i, and the last builder
            // given 1000, so the last overall climbs to first.
            all[i].overallPoints = 100 * (8 - i);
            all[i].roundPoints = i == 7 ? 1000 : 10 * i;
        }
        string last = all[7].constructorName;

        Do("tap nextButton", "frames 1");
        // Round results sort by round points.
        Assert.Equal(new[] { "1000", "60", "50", "40", "30", "20", "10", "0" }, champ.groupPoints.Select(t => t.text));
        Assert.Equal(last, champ.groupNames[0].text);
        Do("tap nextButton", "frames 1");
        Assert.Equal(last, champ.groupNames[0].text);
        // Standings add round to overall: 100 + 1000 = 1100, 800 + 0 = 800, 700 + 10 = 710, and so
        // on.
        Assert.Equal(new[] { "1100", "800", "710", "620", "530", "440", "350", "260" }, champ.groupPoints.Select(t => t.text));
        // The climber gets a green arrow flipped by a y scale of -1; every other builder moved
        // down one place and gets a red arrow.
        Assert.True(champ.groupUDs[0].enabled);
        Assert.Equal(Color.green, champ.groupUDs[0].color);
        Assert.Equal(-1f, champ.groupUDs[0].transform.localScale.y);
        Assert.All(champ.groupUDs.Skip(1), u => Assert.True(u.enabled && u.color == Color.red && u.transform.localScale.y == 1f));
    }

    [Fact]
    public void FiveRoundsEndWithAwardsByPlaceAndGoToTheGarage()
    {
        EnterConstruct();
        Do("tap nextButton");
        // Each round is completed at once with no parts built, so the player scores nothing and
        // ends last.
        for (int round = 1; round <= 5; round++) Do("tap nextButton", "call ChampConstruct.CompleteRound", "tap nextButton", "tap nextButton", "frames 1");
        ChampConstruct champ = Construct();
        Assert.Equal("TB-8", champ.groupNames[7].text);
        // Eighth place brings no kits, coins or bots.
        int kits = Save().repairKits, coins = Save().coins, bots = Save().bots;
        Do("tap nextButton");
        Assert.True(champ.completePanel.activeSelf);
        Assert.Equal("8 " + Locale.GetDescription("champPlace"), champ.completePlace.text);
        // The place is saved as champConstruct1.
        Assert.Equal(8, Save().champConstruct1);
        Assert.Equal(new[] { kits, coins, bots }, new[] { Save().repairKits, Save().coins, Save().bots });

        Assert.Contains("scene: Loading", Do("call ChampConstruct.ToGarage", "frames 2"));
        Assert.True(Find<Loader>().back);
        Assert.Contains("scene: Garage", Do("wait 11", "click", "frames 5"));
    }

    [Fact]
    public void FirstPlaceWinsKitsAndAPartButNoBotsOrCoinsAndTheBestPlaceIsKept()
    {
        EnterConstruct();
        int kits = Save().repairKits, parts = Save().myParts.Count, bots = Save().bots, coins = Save().coins;
        // GetAwards takes the place; place 1 gives 20 to 29 kits and a part whose id / 5 is from 0
        // to 2.
        Do("call ChampConstruct.GetAwards 1");
        Assert.InRange(Save().repairKits - kits, 20, 29);
        Assert.Equal(new[] { bots, coins }, new[] { Save().bots, Save().coins });
        Assert.Equal(parts + 1, Save().myParts.Count);
        Assert.InRange(Save().myParts.Last().id / 5, 0, 2);
        Assert.Equal(1, Save().champConstruct1);
        // A worse later place leaves the stored best of 1.
        Do("call ChampConstruct.GetAwards 3");
        Assert.Equal(1, Save().champConstruct1);
    }
}
