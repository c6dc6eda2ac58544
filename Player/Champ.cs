using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The championships: ChampFight, where eight robots fight a play-off, and ChampConstruct, where
/// eight builders copy a task robot in five timed rounds.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// What both championships lay alike: the block with its title and list, the player's controls,
    /// the result panel, the area decals, and the menu music, playing, and the fight music they
    /// fade between. Gives the block.
    /// </summary>
    static Transform ChampParts(MonoBehaviour champ)
    {
        Transform t = champ.transform;
        GameObject champBlock = Lay.Obj("champBlock", t);
        SetField(champ, "champBlock", champBlock);
        SetField(champ, "fightTitle", Lay.Add<Text>("fightTitle", champBlock.transform));
        SetField(champ, "content", Lay.Obj("content", champBlock.transform).transform);
        SetField(champ, "playerControls", Lay.Hidden("playerControls", t));
        GameObject complete = Lay.Hidden("completePanel", t);
        SetField(champ, "completePanel", complete);
        SetField(champ, "completePlace", Lay.Add<Text>("completePlace", complete.transform));
        SetField(champ, "completeAwards", Lay.Add<Text>("completeAwards", complete.transform));
        SetField(champ, "decals", new Sprite[4]);
        AudioSource menu = Lay.Add<AudioSource>("menuMusic", t);
        menu.loop = true;
        menu.Play();
        AudioSource fight = Lay.Add<AudioSource>("fightMusic", t);
        fight.loop = true;
        SetField(champ, "menuMusic", menu);
        SetField(champ, "fightMusic", fight);
        return champBlock.transform;
    }

    static Animator ClipEvents<T>(Transform parent, params object[] events) where T : Component
    {
        Animator anim = Lay.Obj("anim", parent, typeof(Animator), typeof(T)).GetComponent<Animator>();
        for (int i = 0; i < events.Length; i += 3) anim.AddClipEvent((string)events[i], (float)events[i + 1], (string)events[i + 2]);
        return anim;
    }

    /// <summary>
    /// The fight championship: the player's robot stands at the player point, the enemy's is
    /// built at the spawn point, 3 units to its right, within each other's gun reach.
    /// </summary>
    static void ChampFight()
    {
        Manager gm = ManagerWithCameras(out _);
        gm.ui = Lay.Add<UI>("UI");
        gm.ui.enemySliderPanel = Lay.Hidden("enemySliderPanel", gm.ui.transform);
        gm.ui.enemySlider = Lay.Add<Slider>("enemySlider", gm.ui.enemySliderPanel.transform);

        PlayerController player = Lay.Add<PlayerController>("Player");
        player.isChamp = true;
        player.enabled = false;
        gm.player = player;
        EnemyController enemy = Lay.Add<EnemyController>("Enemy");
        enemy.isChamp = true;
        enemy.enabled = false;
        enemy.bullet = BulletPrefab<EnemyBullet>("EnemyBullet");
        gm.enemy = enemy;

        ChampFight champ = Lay.Add<ChampFight>("ChampFight");
        Transform t = champ.transform;
        gm.champFight = champ;
        champ.playerPoint = Lay.Obj("playerPoint", player.transform).transform;
        champ.playerPoint.position = new Vector3(1.5f, -3.5f, 0f);
        champ.spawnPoint = Lay.Obj("spawnPoint", enemy.transform).transform;
        champ.spawnPoint.position = new Vector3(4.5f, -3.5f, 0f);
        champ.tempPoint = Lay.Obj("tempPoint", null).transform;
        champ.tempPoint.position = new Vector3(-30f, 10f, 0f);
        champ.rttCamera = gm.rttCamera;
        champ.seam = SeamPrefab();
        champ.fightItem = Lay.Prefab("ChampFightItem", typeof(RectTransform), typeof(Text), typeof(ChampFightItem));
        champ.playoffItem = Item<PlayoffItem>("PlayoffItem");

        Transform block = ChampParts(champ);
        champ.fightButton = Lay.Add<Button>("fightButton", block);
        Lay.Add<Text>("fightButtonShadow", champ.fightButton.transform);
        Lay.Add<Text>("fightButtonText", champ.fightButton.transform);
        champ.versusPlayer = Lay.Add<VersusBlock>("versusPlayer", block);
        champ.versusEnemy = Lay.Add<VersusBlock>("versusEnemy", block);
        champ.anim = ClipEvents<ChampFightEvents>(t, "Versus", 0.5f, "VSsound",
            "Fight", 0.5f, "CounterSound", "Fight", 1.5f, "CounterSound", "Fight", 2.5f, "CounterSound",
            "Fight", 3.5f, "FightSound", "Fight", 3.6f, "Battle");
    }

    /// <summary>
    /// The construction championship: the workshop's crane and welder over a field where the task
    /// robot stands on the centre and its parts lie on drop points apart from it and each other.
    /// </summary>
    static void ChampConstruct()
    {
        Vector3 center = new Vector3(0.5f, -3.5f, 0f);
        Manager gm = Workshop(center, new Vector3(-4.2f, -3.5f, 0f), new Vector3(-2.4f, -3.5f, 0f), new Vector3(3.3f, -3.5f, 0f), new Vector3(5.31903f, -3.5f, 0f));
        gm.svarka.maxY = 0.5f; // up to the top part of the tallest task
        ChampConstruct champ = Lay.Add<ChampConstruct>("ChampConstruct");
        Transform t = champ.transform;
        champ.seam = gm.svarka.seam;
        champ.dropPoints = gm.dropPoints;
        champ.dropPointCenter = Lay.Obj("dropPointCenter", null).transform;
        champ.dropPointCenter.position = center;
        champ.tempPoint = Lay.Obj("tempPoint", null).transform;
        champ.tempPoint.position = new Vector3(30f, 10f, 0f);
        champ.rttCamera = gm.rttCamera;

        Transform block = ChampParts(champ);
        champ.roundState = Lay.Add<Text>("roundState", block);
        champ.constructItem = Item<Text>("ConstructItem");
        champ.nextButton = Lay.Add<Button>("nextButton", block);
        champ.nextButtonText = Lay.Add<Text>("nextButtonText", champ.nextButton.transform);
        champ.taskAva = Lay.Add<Image>("taskAva", block);
        champ.resultAva = Lay.Add<Image>("resultAva", block);
        champ.resultPercent = Lay.Add<Text>("resultPercent", block);
        Transform group = Lay.Obj("group", block).transform;
        champ.groupPlaces = Lay.Many<Text>("groupPlaces", 8, group);
        champ.groupNames = Lay.Many<Text>("groupNames", 8, group);
        champ.groupTimes = Lay.Many<Text>("groupTimes", 8, group);
        champ.groupPercents = Lay.Many<Text>("groupPercents", 8, group);
        champ.groupPoints = Lay.Many<Text>("groupPoints", 8, group);
        champ.groupUDs = Lay.Many<Image>("groupUDs", 8, group);
        champ.defNameColor = Color.white;

        champ.timerText = Lay.Hidden("timerText", t, typeof(Text)).GetComponent<Text>();
        champ.taskConstant = Lay.Hidden("taskConstant", t);
        champ.taskAvaConstant = Lay.Add<Image>("taskAvaConstant", champ.taskConstant.transform);
        champ.startrobotPanel = Lay.Hidden("startrobotPanel", t);
        champ.anim = ClipEvents<ChampConstructEvents>(t, "ShowGroup", 0.5f, "GroupSound", "Checking", 0.5f, "CheckSound",
            "StartCounter", 0.5f, "CounterSound", "StartCounter", 1.5f, "CounterSound", "StartCounter", 2.5f, "CounterSound",
            "StartCounter", 3.5f, "FightSound", "StartCounter", 3.6f, "StartRound");
    }
}
