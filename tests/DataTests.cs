/*
 * Checks the save that XML writes on a first run, and the localisation table. The first test loads
 * twice in one empty data folder. The first load must report firstRun and write an avatar image.
 * The second must read that save back with its starting coins, bots, kits and parts, one robot,
 * and four areas of four active bases each. Root and Codes gather every literal code the scripts
 * pass to GetDescription or Label, plus codes built from numbers, and the second test requires
 * each one to resolve in EN and RU.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class DataTests : Fixture
{
    [Fact]
    public void FirstLoadMakesTheFullSaveAndReadsItBack()
    {
        XML xml = new GameObject("XML").AddComponent<XML>();
        xml.Load();
        Assert.True(xml.firstRun);
        // The image sits in dataDir because Fixture points Application.dataPath there.
        Assert.True(File.Exists(Path.Combine(dataDir, "B79DA73F02443D9C18B393FB9D845A78.png")));

        // A second instance finds the file the first one wrote, so it reads that file instead of
        // creating one and reports no first run.
        XML other = new GameObject("XML").AddComponent<XML>();
        other.Load();
        TbotXML save = other.tbotxml;
        Assert.False(other.firstRun);
        Assert.Equal(75, save.coins);
        Assert.Equal(4, save.bots);
        Assert.Equal(100, save.repairKits);
        // Sums stack counts, since one entry may hold several identical parts.
        Assert.Equal(17, save.myParts.Sum(p => p.count));
        MyRobots robot = save.myRobots.Single();
        Assert.Equal("B79DA73F02443D9C18B393FB9D845A78", robot.avaFile);
        Assert.Equal(new[] { 0, 3, 2, 1 }, new[] { robot.wheels.id, robot.gun.id, robot.shield.id, robot.battery.id });
        Assert.Equal(5, robot.seams.Length);

        BaseData[][] areas = { save.bases1, save.bases2, save.bases3, save.bases4 };
        for (int area = 1; area <= 4; area++)
        {
            Assert.Equal(4, areas[area - 1].Length);
            foreach (BaseData b in areas[area - 1])
            {
                Assert.True(b.isActive);
                Assert.NotEmpty(b.droppedPartsID);
                for (int i = 0; i < b.droppedPartsID.Length; i++)
                {
                    // Ids come in sets of five, so id / 5 is the set; id 17, for example, is set
                    // 3. For area 2 the allowed sets are 0 to 5, and for area 1 only 0 to 2.
                    int set = b.droppedPartsID[i] / 5;
                    // a base holds its area's parts, and now and then the area's before it
                    Assert.InRange(set, 3 * (area - 1) - (area > 1 ? 3 : 0), 3 * area - 1);
                    float max = Helpers.GetMaxHealth(b.droppedPartsID[i]);
                    // Dropped parts start damaged but keep at least half their maximum health.
                    Assert.InRange(b.droppedPartsHealth[i], max / 2f, max);
                }
            }
        }
        Assert.Empty(save.trash1);
    }

    static string Root()
    {
        string dir = System.AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>Every code the scripts and the scenes ask Locale for.</summary>
    static IEnumerable<string> Codes()
    {
        HashSet<string> codes = new HashSet<string>();
        foreach (string file in Directory.GetFiles(Path.Combine(Root(), "src"), "*.cs").Concat(Directory.GetFiles(Path.Combine(Root(), "Player"), "*.cs")))
        {
            // Only a string literal of word characters given as the first argument is caught, so
            // codes built at runtime are added by the loops below.
            foreach (Match m in Regex.Matches(File.ReadAllText(file), "(?:GetDescription|Label)\\s*\\(\\s*\"(\\w+)\"\\s*[),]"))
            {
                codes.Add(m.Groups[1].Value);
            }
        }
        for (int i = 0; i < 65; i++)
        {
            codes.Add("itemname" + i);
            codes.Add("itemdesc" + i);
        }
        for (int i = 1; i <= 4; i++)
        {
            codes.Add("area" + i);
            codes.Add("base" + i);
            codes.Add("champStage" + i);
            codes.Add("champComplete" + i);
        }
        for (int i = 0; i <= 5; i++) codes.Add("story" + i);
        return codes;
    }

    [Fact]
    public void EveryCodeAnswersInBothLanguages()
    {
        string jsonText = Resources.Load<TextAsset>("Langbase").text;
        Locale.LoadLocalDescriptionData(JsonUtility.FromJson<DescriptionsData>(jsonText));
        foreach (Locale.Lang lang in new[] { Locale.Lang.EN, Locale.Lang.RU })
        {
            Locale.SetLocale(lang);
            // GetDescription returns the code itself when no text exists, so an unchanged result
            // marks a gap.
            List<string> missing = Codes().Where(c => Locale.GetDescription(c) == c).ToList();
            Assert.True(missing.Count == 0, lang + " lacks " + string.Join(", ", missing));
        }
    }
}
