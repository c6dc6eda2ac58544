/*
 * Lays each scene in code when the engine asks for it. Build picks a laying method by scene name,
 * sends any name starting with "Battle" on to Battle, and throws on anything else. Each laying
 * method creates components and wires them to each other. Lay.Fill then runs after every build and
 * supplies only what the wiring left unassigned. SetField assigns fields by name through
 * reflection, which lets numbered names such as bases1 to bases4 be built in a loop. Label pairs a
 * Text with a DescriptionLoader. Tutorial builds a tutorial master whose stage events send
 * messages to its owner.
 */
using System;
using System.Reflection;
using HardCodeLab.TutorialMaster;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene builder: lays for each scene what its scene file would hold, and no more. What a
/// scene leaves unassigned, Lay.Fill fills by one rule.
/// </summary>
public static partial class Scenes
{
    public static void Build(string name)
    {
        switch (name)
        {
            case "MainMenu": MainMenu(); break;
            case "Story": Story(); break;
            case "Loading": Loading(); break;
            case "Final": Final(); break;
            case "Map": Map(); break;
            case "Garage": Garage(); break;
            case "ChampFight": ChampFight(); break;
            case "ChampConstruct": ChampConstruct(); break;
            default:
                // Battle names pass on whole, so Battle can read the base number after the prefix.
                if (!name.StartsWith("Battle")) throw new ArgumentException("no scene " + name);
                Battle(name);
                break;
        }
        // Runs after laying, and Fill returns a field's non-null value unchanged, so explicit
        // wiring wins.
        Lay.Fill();
    }

    static void SetField(object target, string field, object value)
    {
        // Finds public and non-public instance fields; an unknown name gives null and SetValue
        // then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>A Text whose DescriptionLoader shows the code's text.</summary>
    static void Label(string code, Transform parent)
    {
        // Named after the code, as "playLabel"; the loader gets the same code and this Text.
        Text text = Lay.Add<Text>(code + "Label", parent);
        DescriptionLoader loader = text.gameObject.AddComponent<DescriptionLoader>();
        loader.descriptionCode = code;
        loader.currentText = text;
    }

    static void MainMenu()
    {
        // The one XML object, laid first so the menu can hold it.
        XML xml = Lay.Add<XML>("XML");
        MainMenu menu = Lay.Add<MainMenu>("MainMenu");
        Transform t = menu.transform;
        menu.xml = xml;
        menu.mainPanel = Lay.Obj("mainPanel", t);
        // The four main-panel labels, each reading its text by code.
        foreach (string code in new[] { "play", "settings", "help", "exit" }) Label(code, menu.mainPanel.transform);
        menu.settingsPanel = Lay.Hidden("settingsPanel", t);
        menu.infoPanel = Lay.Hidden("infoPanel", t);
        menu.helpPanel = Lay.Hidden("helpPanel", t);
        menu.shopPanel = Lay.Hidden("shopPanel", t);
        menu.feedPanel = Lay.Hidden("feedPanel", t);
        menu.clearPanel = Lay.Hidden("clearPanel", t);
        Transform settings = menu.settingsPanel.transform, shop = menu.shopPanel.transform;
        menu.sfxSlider = Lay.Add<Slider>("sfxSlider", settings);
        menu.musicSlider = Lay.Add<Slider>("musicSlider", settings);
        // Set before the listeners are added, so starting at 1 triggers neither volume method.
        menu.sfxSlider.value = menu.musicSlider.value = 1f;
        // The slider's value is dropped; the menu's no-argument method is called on every change.
        menu.sfxSlider.onValueChanged.AddListener(v => menu.VolumeSFX());
        menu.musicSlider.onValueChanged.AddListener(v => menu.VolumeMusic());
        menu.langDrop = Lay.Add<Dropdown>("langDrop", settings);
        menu.noadsButton = Lay.Add<Button>("noadsButton", shop);
        menu.noadsCost = Lay.Add<Text>("noadsCost", shop);
        menu.coins100Cost = Lay.Add<Text>("coins100Cost", shop);
        menu.coins300Cost = Lay.Add<Text>("coins300Cost", shop);
        menu.coins500Cost = Lay.Add<Text>("coins500Cost", shop);
        menu.helpPageCounter = Lay.Add<Text>("helpPageCounter", menu.helpPanel.transform);
        // All fifteen pages start inactive, and each gets a Text whose name matches its helpTexts
        // slot.
        menu.helpPages = Lay.Many("helpPages", 15, menu.helpPanel.transform, false);
        menu.helpTexts = new Text[15];
        for (int i = 0; i < 15; i++) menu.helpTexts[i] = Lay.Add<Text>("helpTexts[" + i + "]", menu.helpPages[i].transform);
        // Hidden and tagged "Loader", the tag Program.Start looks for.
        GameObject loader = Lay.Hidden("Loader", null, typeof(Loader));
        loader.tag = "Loader";
        menu.loader = loader.GetComponent<Loader>();
        menu.ads = Lay.Add<Ads>("Ads");
    }

    static void Story()
    {
        Story story = Lay.Add<Story>("Story");
        // Six slides, only the first active.
        story.slides = Lay.Many("slides", 6, story.transform);
        GameObject text = Lay.Obj("storyText", story.transform, typeof(Text), typeof(TW_Regular));
        story.storyText = text.GetComponent<Text>();
        story.typing = text.GetComponent<TW_Regular>();
    }

    static void Loading()
    {
        Loading loading = Lay.Add<Loading>("Loading");
        loading.truck = loading.transform;
        // A box 4.11 high with its centre 2.055 below the origin spans y from 0 down to -4.11,
        // hanging below the truck.
        BoxCollider2D reach = loading.gameObject.AddComponent<BoxCollider2D>();
        reach.isTrigger = true;
        reach.size = new Vector2(1f, 4.11f);
        reach.offset = new Vector2(0f, -4.11f / 2f);
        // The crab is a root object, not a child of the truck.
        loading.crab = Lay.Obj("crab", null).transform;
        loading.anytouch = Lay.Hidden("anytouch", loading.transform);
        // Empty three-slot arrays of clips are filled by Fill, slot by slot; the stones are
        // prefabs with polygon colliders.
        loading.dropClips = new AudioClip[3];
        loading.stones = new GameObject[3];
        for (int i = 0; i < 3; i++) loading.stones[i] = Lay.Prefab("Stone" + i, typeof(PolygonCollider2D));
    }

    static void Final()
    {
        Final final = Lay.Add<Final>("Final");
        GameObject text = Lay.Obj("typing", final.transform, typeof(Text), typeof(TW_Regular));
        final.typing = text.GetComponent<TW_Regular>();
        final.quitButton = Lay.Hidden("quitButton", final.transform, typeof(Button));
    }

    static void Map()
    {
        XML xml = Lay.Add<XML>("XML");
        Map map = Lay.Add<Map>("Map");
        Transform t = map.transform;
        map.xml = xml;
        map.ads = Lay.Add<Ads>("Ads");

        map.pages = Lay.Many("pages", 4, t);
        map.pagesCounter = Lay.Add<Text>("pagesCounter", t);
        // The counter starts on the first of the four pages.
        map.pagesCounter.text = "1/4";
        map.lockers = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            map.lockers[i] = Lay.Hidden("lockers[" + i + "]", t);
            Transform page = map.pages[i].transform;
            int area = i + 1;
            // Area numbers 1 to 4 build the field names, so bases1 gets four Texts on the first
            // page, bases2 on the second, and so on.
            SetField(map, "bases" + area, Lay.Many<Text>("bases" + area, 4, page));
            SetField(map, "champFight" + area, Lay.Add<Text>("champFight" + area, page));
            SetField(map, "champConstruct" + area, Lay.Add<Text>("champConstruct" + area, page));
            SetField(map, "trash" + area, Lay.Add<Text>("trash" + area, page));
        }

        map.basePanel = Lay.Hidden("basePanel", t);
        Transform panel = map.basePanel.transform;
        map.addRobotButton = Lay.Add<Button>("addRobotButton", panel);
        map.addRobotMinus = Lay.Hidden("addRobotMinus", panel);
        map.addRobotIcon = Lay.Hidden("addRobotIcon", panel, typeof(Image)).GetComponent<Image>();
        map.addPartButton = Lay.Many<Button>("addPartButton", 4, panel);
        map.addPartMinus = new GameObject[4];
        map.addPartIcon = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            map.addPartMinus[i] = Lay.Hidden("addPartMinus[" + i + "]", panel);
            map.addPartIcon[i] = Lay.Hidden("addPartIcon[" + i + "]", panel, typeof(Image)).GetComponent<Image>();
        }
        // Left as empty four-slot arrays; Fill gives each slot a child of Map named like
        // "addPartBG[0]".
        map.addPartBG = new GameObject[4];
        map.addPartPlus = new GameObject[4];
        map.startButton = Lay.Add<Button>("startButton", panel);

        map.robotsPanel = Lay.Hidden("robotsPanel", t);
        map.robotsContent = Lay.Obj("robotsContent", map.robotsPanel.transform).transform;
        GameObject robotsItem = Lay.Prefab("RobotItem", typeof(RectTransform), typeof(RobotItem));
        // Each RobotItem copy carries a ChooseButton child with its Button.
        Lay.Obj("ChooseButton", robotsItem.transform, typeof(RectTransform), typeof(Button));
        map.robotsItem = robotsItem;
        map.partsPanel = Lay.Hidden("partsPanel", t);
        map.partsContent = Lay.Obj("partsContent", map.partsPanel.transform).transform;
        map.partsItem = Lay.Prefab("SkladItem", typeof(RectTransform), typeof(SkladItem));
        map.champConstructPanel = Lay.Hidden("champConstructPanel", t);
        map.trashPanel = Lay.Hidden("trashPanel", t);
        map.botsSlider = Lay.Add<Slider>("botsSlider", map.trashPanel.transform);
        map.botsSlider.onValueChanged.AddListener(v => map.ChangeBots());

        MapTutorial tutorial = Lay.Add<MapTutorial>("MapTutorial");
        // Map and MapTutorial hold the same TutorialMasterManager. Stage 12 sends TutorialToBase
        // and then TutorialComplete, in the order they are listed.
        map.tutorial = tutorial;
        // the 13 instructions the map's code names: the last one points at the start button, and ends it
        map.tutorialMngr = tutorial.tutorial = Tutorial(tutorial.transform, 13, 11,
            1, "TutorialTrash", 5, "TutorialBase1", 10, "TutorialAddToTruck", 11, "TutorialChooseRobot", 12, "TutorialToBase", 12, "TutorialComplete");
        tutorial.smallModule = Lay.Hidden("smallModule", tutorial.transform);
        // These refer to the same button objects the map holds.
        tutorial.addrobot = map.addRobotButton;
        tutorial.part1 = map.addPartButton[0];
        tutorial.part2 = map.addPartButton[1];
        tutorial.part3 = map.addPartButton[2];
        tutorial.part4 = map.addPartButton[3];
        tutorial.truckyes = map.startButton;
    }

    /// <summary>
    /// A tutorial master with one tutorial of that many stages, an arrow on the stage given, and
    /// stage events as pairs (stage, message to the owner's object).
    /// </summary>
    static TutorialMasterManager Tutorial(Transform owner, int stages, int arrowStage, params object[] events)
    {
        // Laid under the owner, whose object receives the stage messages.
        TutorialMasterManager master = Lay.Add<TutorialMasterManager>("TutorialMaster", owner);
        Tutorial tutorial = new Tutorial();
        // Stages are numbered 0 to stages-1; an arrowStage below 0, as Battle's -1, lays no arrow.
        for (int i = 0; i < stages; i++) tutorial.Stages.Add(new Stage());
        if (arrowStage >= 0) tutorial.Stages[arrowStage].Modules.Arrows.Add(new ArrowModule());
        for (int i = 0; i < events.Length; i += 2)
        {
            // Copied inside the loop so each listener keeps its own message: pair (5,
            // "TutorialBase1") sends TutorialBase1 when stage 5 is entered.
            string message = (string)events[i + 1];
            tutorial.Stages[(int)events[i]].Events.OnStageEnter.AddListener(() => owner.gameObject.SendMessage(message));
        }
        master.Tutorials.Add(tutorial);
        return master;
    }
}
