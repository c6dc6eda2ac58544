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
    static T Private<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o); }

    /// <summary>From the map with the starting robot to the fight championship of the area, its registration over.</summary>
    static string EnterFight(int area, params string[] onMap)
    {
        return Play("Map", onMap) + Do("call Map.OpenChampFight " + area, "tap addRobotButton", "frames 1", "call RobotItem.ChooseRobot",
            "tap startButton", "wait 11", "click", "frames 5", "wait 13");
    }

    /// <summary>Draw, versus and the fight's start, until the Fight clip calls Battle.</summary>
    static void ToBattle() { Do("tap fightButton", "wait 3.5", "tap fightButton", "frames 1", "tap fightButton", "wait 4"); }

    /// <summary>Shoots at the enemy's wheels, weakened so that a hit on them or through the shield ends it.</summary>
    static void ShootWeakenedEnemy()
    {
        Do("set EnemyController.wheelsHealth 1", "set EnemyController.batteryHealth 1", "axis Vertical 0.3", "call PlayerController.RobotShootOn", "wait 8", "axis Vertical 0");
    }

    [Fact]
    public void FightRegistersThePlayerAndSevenBuiltRobots()
    {
        Assert.Contains("scene: ChampFight", EnterFight(2));
        List<ChampFight.Fighters> fighters = Fight().fighters;
        Assert.Equal(8, fighters.Count);
        Assert.True(fighters[0].isPlayer);
        Assert.Equal(Save().activeRobot.robotName, fighters[0].robotName);
        Assert.Equal(137f, fighters[0].overallRating);
        foreach (ChampFight.Fighters f in fighters.Skip(1))
        {
            Assert.False(f.isPlayer);
            Assert.NotEmpty(f.robotName);
            RobotParts[] parts = new[] { f.wheels, f.battery, f.gun, f.shield, f.other }.Where(p => p != null).ToArray();
            Assert.Equal(new[] { 0, 1, 3 }, new[] { f.wheels.id % 5, f.battery.id % 5, f.gun.id % 5 });
            Assert.All(parts, p => Assert.InRange(p.id / 5, 3, 5));
            Assert.Equal(parts.Length - 1, f.seams.Length);
            Assert.True(f.overallRating > 0);
        }
        ChampFightItem[] items = Fight().content.GetComponentsInChildren<ChampFightItem>();
        Assert.Equal(fighters.Select(f => f.robotName), items.Select(i => i.robotName.text));
        Assert.Equal(fighters.Select(f => f.overallRating.ToString()), items.Select(i => i.robotOverall.text));
        Assert.Equal(Color.green, items[0].GetComponent<Text>().color);
        Assert.Equal(0, Fight().spawnPoint.childCount);
    }

    static float Health(EnemyController e) { return e.wheelsHealth + e.batteryHealth + e.gunHealth + e.shieldHealth + e.otherHealth; }

    [Fact]
    public void DrawThenVersusThenTheFightByShooting()
    {
        EnterFight(1);
        ChampFight champ = Fight();
        Do("tap fightButton", "wait 3.5");
        Assert.Equal(Locale.GetDescription("champStage1").ToUpper(), champ.fightTitle.text);
        PlayoffItem[] pairs = champ.content.GetComponentsInChildren<PlayoffItem>();
        Assert.Equal(4, pairs.Length);
        PlayoffItem ours = pairs.Single(p => p.fighterOneName.color == Color.green || p.fighterTwoName.color == Color.green);
        bool first = ours.fighterOneName.color == Color.green;
        string name = Save().activeRobot.robotName, rival = first ? ours.fighterTwoName.text : ours.fighterOneName.text;
        Assert.Equal(name, first ? ours.fighterOneName.text : ours.fighterTwoName.text);

        Do("tap fightButton", "frames 1");
        Assert.Equal(name, champ.versusPlayer.robotName.text);
        Assert.Equal("137", champ.versusPlayer.overallRating.text);
        Assert.Equal("74%", champ.versusPlayer.healthRating.text);
        Assert.Equal(rival, champ.versusEnemy.robotName.text);
        Assert.NotNull(champ.versusEnemy.robotAva.sprite);
        Assert.Equal(Locale.GetDescription("fight").ToUpper(), champ.fightButton.transform.GetChild(1).GetComponent<Text>().text);

        Do("tap fightButton", "wait 3");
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
        Assert.Equal(2, Private<int>(champ, "round"));
        Assert.True(champ.champBlock.activeSelf);
        Assert.False(champ.completePanel.activeSelf);
        Assert.Equal(4, champ.fighters.Count);
        Assert.Contains(champ.fighters, f => f.isPlayer);
        Assert.All(champ.fighters, f => Assert.True(f.wheelsHealth > 0));
        Assert.Equal(0, champ.spawnPoint.childCount + champ.playerPoint.childCount);

        XML saved = new GameObject("saved").AddComponent<XML>();
        saved.Load();
        Assert.Equal(champ.player.gunHealth, saved.tbotxml.activeRobot.gunHealth);
        Assert.Equal(champ.player.wheelsHealth, saved.tbotxml.activeRobot.wheelsHealth);
        Assert.True(File.Exists(Path.Combine(dataDir, saved.tbotxml.activeRobot.avaFile + ".png")));

        Do("tap fightButton", "wait 2.5");
        Assert.Equal(Locale.GetDescription("champStage2").ToUpper(), champ.fightTitle.text);
        Assert.Equal(2, champ.content.GetComponentsInChildren<PlayoffItem>().Length);
    }

    [Fact]
    public void WinningTheFinalMakesTheChampion()
    {
        EnterFight(4);
        TbotXML before = Save();
        int bots = before.bots, kits = before.repairKits, coins = before.coins, parts = before.myParts.Count;
        ChampFight champ = Fight();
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
        Assert.InRange(save.bots - bots, 1, 11);
        Assert.InRange(save.repairKits - kits, 20, 119);
        Assert.InRange(save.coins - coins, 30, 199);
        Assert.InRange(save.myParts.Last().id, 60, 64);
        Assert.Equal(parts + 1, save.myParts.Count);
    }

    [Fact]
    public void LosingEndsTheChampionshipAndGoesToTheGarage()
    {
        EnterFight(1, "set XML.tbotxml.champFight1 2");
        ToBattle();
        Do("wait 60");
        ChampFight champ = Fight();
        Assert.True(champ.completePanel.activeSelf);
        Assert.Equal(Locale.GetDescription("champComplete1"), champ.completePlace.text);
        Assert.NotEqual("", champ.completeAwards.text);
        Assert.False(champ.enemy.enabled);
        XML saved = new GameObject("saved").AddComponent<XML>();
        saved.Load();
        Assert.Null(saved.tbotxml.activeRobot);
        Assert.Equal(2, saved.tbotxml.champFight1);

        Assert.Contains("scene: Loading", Do("call ChampFight.ToGarage", "frames 2"));
        Assert.Equal("Garage", Find<Loader>().level);
        Assert.True(Find<Loader>().back);
        Assert.Contains("scene: Garage", Do("wait 11", "click", "frames 5"));
    }
}
