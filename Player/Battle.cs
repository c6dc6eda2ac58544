using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Where the truck sets the robot down; the fight lies ahead along +x.</summary>
    static readonly Vector3 robotPoint = new Vector3(3f, -3.5f, 0f);

    /// <summary>The battle scenes Battle11 to Battle44: the name gives the base, as Manager reads it.</summary>
    static void Battle(string name)
    {
        int number = int.Parse(name.Substring("Battle".Length));
        // the base's enemy has parts of its area's sets, the later bases the better ones
        int set = (number / 10 - 1) * 3 + Math.Min(number % 10 - 1, 2);
        Manager gm = Workshop(robotPoint, new Vector3(0.8f, -3.8f, 0f), new Vector3(1.3f, -3.8f, 0f), new Vector3(1.8f, -3.8f, 0f));
        BattlePanels(gm.ui);
        BattleTutorial tutorial = Lay.Add<BattleTutorial>("BattleTutorial");
        tutorial.tutorial = Tutorial(tutorial.transform, 5, -1, 4, "TutorialComplete");
        gm.truck = Truck(tutorial);
        gm.crab = Crab(gm.truck);
        gm.enemy = EnemyRobot(gm.parts, set, new Vector3(5.4f, -3.5f, 0f));
        gm.enemyBase = EnemyBase(new Vector3(6.5f, -3f, 0f));
        // behind the truck bed, clear of the parts the truck unloads at partsloadPoint
        Trigger<BackDoor>("BackDoor", gm.truck.transform, new Vector3(-3f, -3.5f, 0f));
        RobotActivator activator = Trigger<RobotActivator>("RobotActivator", gm.truck.transform, robotPoint);
        activator.startButton = Lay.Hidden("startButton", gm.ui.transform, typeof(Button));
        activator.startButton.GetComponent<Button>().onClick.AddListener(gm.svarka.StartRobot);
    }

    /// <summary>A trigger area in its place.</summary>
    static T Trigger<T>(string name, Transform parent, Vector3 position) where T : Component
    {
        BoxCollider2D area = Lay.Obj(name, parent, typeof(BoxCollider2D), typeof(T)).GetComponent<BoxCollider2D>();
        area.isTrigger = true;
        area.transform.position = position;
        return area.GetComponent<T>();
    }

    /// <summary>The pause, win and lose panels; the win panel lists the awards.</summary>
    static void BattlePanels(UI ui)
    {
        ui.pausePanel = Lay.Hidden("pausePanel", ui.transform);
        ui.winPanel = Lay.Hidden("winPanel", ui.transform);
        ui.losePanel = Lay.Hidden("losePanel", ui.transform);
        Label("pause", ui.pausePanel.transform);
        Label("victory", ui.winPanel.transform);
        Label("retreat", ui.losePanel.transform);
        ui.botsAwardContent.SetParent(ui.winPanel.transform, false);
    }

    /// <summary>
    /// The truck: riding in, it stops, loads the battle and opens to start the robot; closing, it
    /// takes the crab on its roof and ends the battle, then rides out.
    /// </summary>
    static Truck Truck(BattleTutorial tutorial)
    {
        Truck truck = Lay.Add<Truck>("Truck");
        truck.tutorial = tutorial;
        Animator anim = truck.gameObject.AddComponent<Animator>();
        string[] rideIn = { "TruckRideInEp1", "TruckRideInEp2", "TruckOpenEp1", "TruckOpenEp2", "TruckOpenEp3", "TruckOpenEp4" };
        string[] close = { "TruckCloseEp1", "TruckCloseEp2", "TruckCloseEp3", "TruckRideOutEp1", "TruckRideOutEp2" };
        for (int i = 0; i < rideIn.Length; i++) anim.AddClipEvent("", 0.1f + i * 0.5f, rideIn[i]);
        for (int i = 0; i < close.Length; i++) anim.AddClipEvent("Close", 0.5f + i * 0.5f, close[i]);
        truck.container = Lay.Obj("container", truck.transform).transform;
        truck.partsloadPoint = Lay.Obj("partsloadPoint", truck.transform).transform;
        truck.partsloadPoint.position = new Vector3(-1f, -3.5f, 0f);
        truck.robotloadPoint = Lay.Obj("robotloadPoint", truck.transform).transform;
        truck.robotloadPoint.position = robotPoint;
        truck.roof = Lay.Obj("roof", truck.transform).transform;
        truck.roof.position = new Vector3(-0.5f, -1.5f, 0f);
        return truck;
    }

    /// <summary>The crab on the truck's roof: jumps down, takes a part, brings it back and jumps up with it.</summary>
    static CrabController Crab(Truck truck)
    {
        CrabController crab = Lay.Add<CrabController>("Crab", truck.roof);
        crab.enabled = false;
        crab.anim = crab.gameObject.AddComponent<Animator>();
        crab.anim.AddClipEvent("Jump", 0.5f, "JumpEnd", "With", false);
        crab.anim.AddClipEvent("Jump", 0.2f, "JumpWith", "With", true);
        crab.anim.AddClipEvent("Jump", 0.5f, "DropPart", "With", true);
        crab.anim.AddClipEvent("Take", 0.5f, "TakePartEnd");
        crab.sr = crab.gameObject.AddComponent<SpriteRenderer>();
        crab.container = truck.container;
        crab.dropPoint = truck.roof;
        return crab;
    }

    /// <summary>The enemy robot: one part of each type from the set, waiting for LoadBattle to wake it.</summary>
    static EnemyController EnemyRobot(GameObject[] parts, int set, Vector3 position)
    {
        EnemyController enemy = Lay.Add<EnemyController>("EnemyRobot");
        enemy.transform.position = position;
        enemy.enabled = false;
        enemy.bullet = BulletPrefab<EnemyBullet>("EnemyBullet");
        // wheels at the bottom; above them battery, shield and other from the front (-x), the gun on top
        Vector3[] at = { Vector3.zero, new Vector3(-0.75f, 1.6f, 0f), new Vector3(0f, 1.6f, 0f), new Vector3(0.2f, 2.25f, 0f), new Vector3(0.7f, 1.4f, 0f) };
        for (int type = 0; type < 5; type++)
        {
            GameObject part = UnityEngine.Object.Instantiate(parts[set * 5 + type], enemy.transform);
            part.transform.localPosition = at[type];
        }
        return enemy;
    }

    /// <summary>The enemy base: a turret on its mount and a door in the building, each with its bar.</summary>
    static EnemyController EnemyBase(Vector3 position)
    {
        EnemyController enemyBase = Lay.Add<EnemyController>("EnemyBase");
        enemyBase.transform.position = position;
        enemyBase.enabled = false;
        enemyBase.isBase = true;
        enemyBase.turretHealth = 0f;
        enemyBase.baseHealth = 0f;
        enemyBase.bullet = BulletPrefab<EnemyBullet>("TurretBullet");
        enemyBase.turretBase = Lay.Obj("turretBase", enemyBase.transform);
        enemyBase.turretRotator = Lay.Obj("turretRotator", enemyBase.turretBase.transform).transform;
        enemyBase.turretRotator.localPosition = new Vector3(-0.7f, 1f, 0f);
        enemyBase.turret = Target("turret", enemyBase.turretRotator, Parts.PartType.EnemyTurret, new Vector2(1.2f, 0.5f));
        enemyBase.bulletPoint = Lay.Obj("bulletPoint", enemyBase.turret.transform).transform;
        enemyBase.bulletPoint.localPosition = new Vector3(-0.6f, 0f, 0f);
        Transform building = Lay.Obj("building", enemyBase.transform, typeof(SpriteRenderer)).transform;
        building.GetComponent<SpriteRenderer>().size = new Vector2(3f, 3f);
        enemyBase.baseDoor = Target("baseDoor", building, Parts.PartType.EnemyBase, new Vector2(0.4f, 2f));
        enemyBase.baseDoor.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        return enemyBase;
    }

    /// <summary>A piece of the base that the player's bullets hit: its sprite, collider and part type.</summary>
    static GameObject Target(string name, Transform parent, Parts.PartType type, Vector2 size)
    {
        GameObject go = Lay.Obj(name, parent, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Parts));
        go.layer = 9;
        go.GetComponent<SpriteRenderer>().size = size;
        go.GetComponent<BoxCollider2D>().size = size;
        go.GetComponent<Parts>().partType = type;
        return go;
    }
}
