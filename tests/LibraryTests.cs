/*
 * Checks smaller pieces on their own. The XML save must not hold the robot name as plain text, yet
 * must read back whole. NamesGenerator must yield capitalised names with a vowel. Locale must fall
 * back to the code and refresh DescriptionLoader text when the language changes.
 * LoopingAudioSource must fade its volume toward a target after Play and away from it after Stop.
 */
using System.Collections.Generic;
using System.IO;
using DigitalRuby.RainMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LibraryTests : Fixture
{
    [Fact]
    public void SaveIsEncryptedAndReadsBack()
    {
        XML xml = new GameObject("XML").AddComponent<XML>();
        xml.tbotxml.coins = 75;
        xml.tbotxml.myParts = new List<MyParts> { new MyParts { id = 3, health = 100f, count = 2 } };
        MyRobots robot = new MyRobots { robotName = "BOLT", avaFile = "AVA" };
        robot.wheels = new RobotParts { id = 0, partPos = new Vector3(2.46f, -3.5f, -0.18f), partRot = new Quaternion(0f, 0f, -0.0084f, 0.99996f), partScale = new Vector3(-0.35f, 0.35f, 1f) };
        robot.seams = new Seams[] { new Seams { seamParent = Parts.PartType.Gun, seamWidth = 0.83f } };
        xml.tbotxml.myRobots = new List<MyRobots> { robot };
        // Save writes progress.tbot into dataDir, the folder Fixture set.
        xml.Save();

        string raw = File.ReadAllText(Path.Combine(dataDir, "progress.tbot"));
        Assert.DoesNotContain("BOLT", raw);

        XML other = new GameObject("XML").AddComponent<XML>();
        // A second instance loading the same file must restore the vectors, the quaternion parts
        // and the seam's enum value.
        other.Load();
        Assert.Equal(75, other.tbotxml.coins);
        Assert.Equal(2, other.tbotxml.myParts[0].count);
        MyRobots back = other.tbotxml.myRobots[0];
        Assert.Equal("BOLT", back.robotName);
        Assert.Equal(new Vector3(2.46f, -3.5f, -0.18f), back.wheels.partPos);
        Assert.Equal(-0.0084f, back.wheels.partRot.z);
        Assert.Equal(0.99996f, back.wheels.partRot.w);
        Assert.Equal(-0.35f, back.wheels.partScale.x);
        Assert.Equal(Parts.PartType.Gun, back.seams[0].seamParent);
    }

    [Theory]
    [InlineData("EN", "aeiouy")]
    [InlineData("RU", "аеиоуыэюя")]
    public void RobotNamesAreCapitalisedWithAVowel(string lang, string vowels)
    {
        // Each of 200 names must have at least three letters, an upper-case first letter, and a
        // vowel of that language after it.
        for (int i = 0; i < 200; i++)
        {
            string name = NamesGenerator.gen_robotname(lang);
            Assert.True(name.Length >= 3, name);
            Assert.True(char.IsUpper(name[0]), name);
            Assert.True(name.Substring(1).IndexOfAny(vowels.ToCharArray()) >= 0, name);
        }
    }

    [Fact]
    public void LocaleFallsBackToTheCodeAndReloadsLoaders()
    {
        // The JSON holds one code with an EN text and an RU text.
        DescriptionsData data = JsonUtility.FromJson<DescriptionsData>(
            "{\"descriptions\":[{\"descriptionCode\":\"coins\",\"descriptionItems\":[{\"language\":\"EN\",\"descriptionItem\":\"Coins\"},{\"language\":\"RU\",\"descriptionItem\":\"Монеты\"}]}]}");
        Locale.LoadLocalDescriptionData(data);
        Locale.SetLocale(Locale.Lang.EN);
        Assert.Equal("Coins", Locale.GetDescription("coins"));
        Assert.Equal("nosuchcode", Locale.GetDescription("nosuchcode"));

        GameObject label = new GameObject("Label");
        Text text = label.AddComponent<Text>();
        DescriptionLoader loader = label.AddComponent<DescriptionLoader>();
        loader.descriptionCode = "coins";
        loader.upper = true;
        // One frame lets the loader write its text, upper-cased because upper is set.
        Engine.Frame();
        Assert.Equal("COINS", text.text);

        // ReloadLang switches the language and rewrites text that loaders already show.
        Locale.ReloadLang(Locale.Lang.RU);
        Assert.Equal("МОНЕТЫ", text.text);
    }

    [Fact]
    public void LoopingAudioFadesInAfterPlayAndOutAfterStop()
    {
        // Loader serves here only as the MonoBehaviour the constructor takes.
        MonoBehaviour script = new GameObject("Rain").AddComponent<Loader>();
        LoopingAudioSource loop = new LoopingAudioSource(script, new AudioClip());
        Assert.False(loop.AudioSource.isPlaying);

        loop.Play(0.8f);
        float before = loop.AudioSource.volume;
        for (int i = 0; i < 30; i++) loop.Update();
        Assert.True(loop.AudioSource.isPlaying);
        // Thirty updates after Play(0.8) raise the volume but stay short of 0.8, so the sound
        // fades in rather than jumping.
        Assert.True(loop.AudioSource.volume > before && loop.AudioSource.volume < 0.8f);

        float up = loop.AudioSource.volume;
        loop.Stop();
        for (int i = 0; i < 30; i++) loop.Update();
        // After Stop, the same number of updates lowers the volume again.
        Assert.True(loop.AudioSource.volume < up);
    }
}
