/*
 * Builds the shared workshop objects in code, from the part prefabs up to the whole garage. Part
 * turns each id from 0 to 64 into a prefab: its figures come from Helpers, and id % 5 chooses its
 * size, its colliders and one controller. PartPrefabs hands the finished array to
 * ManagerWithCameras, and Workshop wraps that Manager with its UI, crane, welder and drop-point
 * transforms. Garage must call Workshop before Platform, because Platform reads the gm.dropPoints
 * array that Workshop fills, and the hologram room reuses the Manager's avatar camera.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// What the garage, the battles and the championships share: the part prefabs built from Helpers'
/// table, the Manager with its UI, crane, welder and robot.
/// </summary>
public static partial class Scenes
{
    /// <summary>The parts' art is 0.35 of its size in the world, as the saved robots are.</summary>
    const float PartScale = 0.35f;

    /// <summary>Each type's sprite and collider size before PartScale: wheels, battery, shield, gun, other.</summary>
    static readonly Vector2[] partSize = { new Vector2(6f, 2f), new Vector2(1.8f, 3f), new Vector2(1.8f, 3.2f), new Vector2(5.7f, 1.4f), new Vector2(2f, 2f) };

    /// <summary>
    /// Indexed by id % 5 in the same order as partSize and Helpers' type numbers, so part 18 (18 %
    /// 5 = 3) gets Gun and the gun's 5.7 x 1.4 size.
    /// </summary>
    static readonly Parts.PartType[] partTypes = { Parts.PartType.Wheels, Parts.PartType.Battery, Parts.PartType.Shield, Parts.PartType.Gun, Parts.PartType.Other };

    /// <summary>
    /// Gives the four corners counter-clockwise from bottom-left, centred on the origin; size (6,
    /// 2) gives (-3,-1), (3,-1), (3,1), (-3,1).
    /// </summary>
    static Vector2[] Box(Vector2 size)
    {
        Vector2 h = size / 2f;
        return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
    }

    /// <summary>
    /// The extra systems are children named name plus an index, so a gun flash with two children
    /// has "flash0" and "flash1" under "flash".
    /// </summary>
    static GameObject Particles(string name, Transform parent, int children = 0)
    {
        GameObject go = Lay.Obj(name, parent, typeof(ParticleSystem));
        for (int i = 0; i < children; i++) Lay.Obj(name + i, go.transform, typeof(ParticleSystem));
        return go;
    }

    /// <summary>A bullet prefab of the type, with its hit sparks.</summary>
    static GameObject BulletPrefab<T>(string name) where T : Component
    {
        // The bullet and its sparks are separate prefabs, and both are built whenever this runs.
        GameObject go = Lay.Prefab(name, typeof(T));
        go.transform.localScale = new Vector3(PartScale, PartScale, 1f);
        ParticleSystem hit = Lay.Prefab(name + "Hit", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        // Only Bullet and EnemyBullet have a bulletHit field to link. For HoloBullet neither
        // pattern matches, so its "HoloBulletHit" prefab is built but never assigned.
        if (go.GetComponent<T>() is Bullet b) b.bulletHit = hit;
        if (go.GetComponent<T>() is EnemyBullet e) e.bulletHit = hit;
        return go;
    }

    /// <summary>The 65 part prefabs: id = 5 x set + type, every figure from Helpers.</summary>
    static GameObject[] PartPrefabs()
    {
        // Every gun part gets this one bullet prefab, so its figures come from each GunController
        // rather than from the bullet.
        GameObject bullet = BulletPrefab<Bullet>("Bullet");
        // 65 is 13 sets of 5 types, so sets 0 to 12 are covered, and the last five ids (60 to 64)
        // are the champions' set that GetChampAward hands out.
        GameObject[] parts = new GameObject[65];
        for (int id = 0; id < parts.Length; id++) parts[id] = Part(id, bullet);
        return parts;
    }

    static GameObject Part(int id, GameObject bullet)
    {
        // For id 18 this gives type 3 (gun) and set 3; Helpers then returns grade 2.5, health 500,
        // damage 37.5 and distance 5.75.
        int type = id % 5, set = id / 5;
        GameObject go = Lay.Prefab("Part" + id, typeof(SpriteRenderer), typeof(PolygonCollider2D), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(Parts));
        Transform t = go.transform;
        go.tag = "Part";
        // This sets only the root's layer; the children made in the switch below get layer 8 at
        // the end of the method.
        go.layer = 8;
        t.localScale = new Vector3(PartScale, PartScale, 1f);
        Vector2 size = partSize[type];
        go.GetComponent<SpriteRenderer>().size = size;
        go.GetComponent<PolygonCollider2D>().points = Box(size);
        go.GetComponent<BoxCollider2D>().size = size;
        // The polygon collider has the same box shape and stays on; the box collider is kept but
        // starts disabled.
        go.GetComponent<BoxCollider2D>().enabled = false;

        Parts p = go.GetComponent<Parts>();
        p.partID = id;
        p.partType = partTypes[type];
        // A new part starts at full health, because health and maxhealth get the same Helpers
        // value.
        p.health = p.maxhealth = Helpers.GetMaxHealth(id);
        p.weight = Helpers.GetPartWeight(id);
        p.resistance = Helpers.GetPartResistance(id);
        // Every part gets a reload time of 1 here; Helpers gives no reload figure.
        p.reloadtime = 1f;
        p.distance = Helpers.GetPartDistance(id);
        p.firerate = Helpers.GetPartFirerate(id);
        p.damage = Helpers.GetPartDamage(id);
        p.speed = Helpers.GetPartSpeed(id);

        Behaviour controller = null;
        switch (p.partType)
        {
            case Parts.PartType.Wheels:
                WheelController wheels = go.AddComponent<WheelController>();
                wheels.wheelPlatform = go;
                wheels.fakeWheelL = Lay.Obj("fakeWheelL", t, typeof(SpriteRenderer));
                wheels.fakeWheelR = Lay.Obj("fakeWheelR", t, typeof(SpriteRenderer));
                wheels.wheelL = Lay.Hidden("wheelL", t, typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(WheelJoint2D));
                wheels.wheelR = Lay.Hidden("wheelR", t, typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(WheelJoint2D));
                // Each wheel sits a third of the width out from the centre and a quarter of the
                // height down. For the 6 x 2 wheels that is (±2, -0.5) locally, or (±0.7, -0.175)
                // in the world after PartScale.
                wheels.fakeWheelL.transform.localPosition = wheels.wheelL.transform.localPosition = new Vector3(-size.x / 3f, -size.y / 4f, 0f);
                wheels.fakeWheelR.transform.localPosition = wheels.wheelR.transform.localPosition = new Vector3(size.x / 3f, -size.y / 4f, 0f);
                wheels.leftJoint = wheels.wheelL.GetComponent<WheelJoint2D>();
                wheels.rightJoint = wheels.wheelR.GetComponent<WheelJoint2D>();
                controller = wheels;
                break;
            case Parts.PartType.Gun:
                GunController gun = go.AddComponent<GunController>();
                // The gun kind cycles with the set, so each area's three sets (3 to 5, for
                // example) hold one gun of each of the three kinds.
                gun.gunType = (GunController.GunType)(set % 3);
                gun.rotator = Lay.Obj("rotator", t).transform;
                gun.dulo = Lay.Obj("dulo", gun.rotator, typeof(PolygonCollider2D)).transform;
                // The barrel's box is half the gun's width and a third of its height; for 5.7 x
                // 1.4 that is 2.85 x about 0.47.
                gun.dulo.GetComponent<PolygonCollider2D>().points = Box(new Vector2(size.x / 2f, size.y / 3f));
                gun.dulo.GetComponent<PolygonCollider2D>().enabled = false;
                gun.bulletPoint = Lay.Obj("bulletPoint", gun.dulo).transform;
                // The muzzle is on the negative-x end, the side HoloBullet flies toward with
                // Vector3.left.
                gun.bulletPoint.localPosition = new Vector3(-size.x / 2f, 0f, 0f);
                // Shotguns get four child flash systems and every other gun type gets two.
                gun.flash = Particles("flash", gun.bulletPoint, gun.gunType == GunController.GunType.Shotgun ? 4 : 2).GetComponent<ParticleSystem>();
                gun.bullet = bullet;
                // the prefab holds its part's figures, as PlayerController sets them when the robot starts
                gun.fireRate = p.firerate;
                gun.shootDistance = p.distance;
                gun.damage = p.damage;
                controller = gun;
                break;
            case Parts.PartType.Shield:
                ShieldController shield = go.AddComponent<ShieldController>();
                // The aura object carries its own Parts component, typed ShieldAura, with the
                // shield's partID. It is set to layer 8 here as well as in the final loop.
                shield.shieldGO = Lay.Hidden("aura", t, typeof(CircleCollider2D), typeof(SpriteRenderer), typeof(Parts));
                shield.shieldGO.layer = 8;
                shield.shieldCol = shield.shieldGO.GetComponent<CircleCollider2D>();
                // The radius equals the shield's height of 3.2 local units. Under the 0.35 scale
                // that is about 1.12 in the world.
                shield.shieldCol.radius = size.y;
                shield.shieldGO.GetComponent<Parts>().partType = Parts.PartType.ShieldAura;
                shield.shieldGO.GetComponent<Parts>().partID = id;
                shield.hologram = shield.shieldGO.GetComponent<SpriteRenderer>();
                controller = shield;
                break;
            case Parts.PartType.Battery:
                BatteryController battery = go.AddComponent<BatteryController>();
                battery.energyGO = Lay.Hidden("energy", t, typeof(_2dxFX_EnergyBar));
                battery.energyBar = battery.energyGO.GetComponent<_2dxFX_EnergyBar>();
                controller = battery;
                break;
            default:
                controller = go.AddComponent<OtherController>();
                break;
        }
        // Every branch assigns controller, the default included, so it is never null here. Each
        // prefab leaves its controller disabled.
        controller.enabled = false;
        // Passing true includes inactive children, so the hidden wheels, the aura and the energy
        // object also end up on layer 8.
        foreach (Transform child in go.GetComponentsInChildren<Transform>(true)) child.gameObject.layer = 8;
        return go;
    }

    /// <summary>The welder's seam: a sprite the welder stretches between its two ends.</summary>
    static GameObject SeamPrefab()
    {
        GameObject seam = Lay.Prefab("Seam", typeof(SpriteRenderer), typeof(_2dxFX_BurningFX));
        seam.tag = "Seam";
        // The seam's sprite is one unit wide, and this height is its fixed thickness.
        seam.GetComponent<SpriteRenderer>().size = new Vector2(1f, 0.2149905f);
        return seam;
    }

    /// <summary>A prefab of a list item: a UI element with the component.</summary>
    static GameObject Item<T>(string name) where T : Component
    {
        return Lay.Prefab(name, typeof(RectTransform), typeof(T));
    }

    /// <summary>
    /// The Manager (tag Manager) with the XML service, the part prefabs, decals and the avatar
    /// camera, which photographs robots into a texture and is off until asked; and the main camera.
    /// </summary>
    static Manager ManagerWithCameras(out Camera main)
    {
        // The Manager is given this XML object directly, with no lookup.
        XML xml = Lay.Add<XML>("XML");
        // The last argument is "MainCamera", the tag Unity's Camera.main searches for. The camera
        // sits at z = -10, in front of the z = 0 plane where the parts lie.
        main = Lay.Add<Camera>("Main Camera", null, "MainCamera");
        main.transform.position = new Vector3(0f, 0f, -10f);
        Manager gm = Lay.Add<Manager>("Manager", null, "Manager");
        gm.xml = xml;
        // All 65 part prefabs are built here, so every scene that uses ManagerWithCameras pays
        // that cost once.
        gm.parts = PartPrefabs();
        GameObject avatar = Lay.Hidden("AvatarCamera", null, typeof(Camera));
        // The avatar camera draws into a 256 x 256 texture with a 24-bit depth buffer. The Manager
        // keeps only its transform, which Garage shares with HoloProject.
        avatar.GetComponent<Camera>().targetTexture = new RenderTexture(256, 256, 24);
        gm.rttCamera = avatar.transform;
        gm.decal = Lay.Add<Decal2D>("Decal2D");
        return gm;
    }

    /// <summary>Where the crane's body parks, as Manipulator.Return brings it back.</summary>
    const float CraneParking = 5.31903f;

    /// <summary>
    /// The Manager with its UI, crane, welder and robot. Parts come down at dropCenter and
    /// dropPoints; the crane waits at its parking spot with its claws raised.
    /// </summary>
    static Manager Workshop(Vector3 dropCenter, params Vector3[] dropPoints)
    {
        Manager gm = ManagerWithCameras(out Camera main);
        gm.player = Lay.Add<PlayerController>("Player");

        UI ui = Lay.Add<UI>("UI");
        gm.ui = ui;
        ui.mainCamera = main.transform;
        Transform u = ui.transform;
        ui.robotControls = Lay.Hidden("robotControls", u);
        // The content objects below read skladPanel, robotsPanel and the other panels, which only
        // this loop fills. Each string must therefore match a UI field name, and the loop must run
        // before those reads.
        foreach (string panel in new[] { "partsPanel", "skladPanel", "repairAsk", "disasPartAsk", "disasAsk", "robotsPanel", "addRobotPanel",
            "botsPanel", "botsAwardPanel", "ordersPanel", "ordersRobotsPanel", "adsAwardPanel", "truckControls", "rightButton", "pauseButton",
            "runawayButton", "enemySliderPanel" })
        {
            SetField(ui, panel, Lay.Hidden(panel, u));
        }
        ui.skladContent = Lay.Obj("skladContent", ui.skladPanel.transform).transform;
        ui.robotsContent = Lay.Obj("robotsContent", ui.robotsPanel.transform).transform;
        ui.addRobotContent = Lay.Obj("addRobotContent", ui.addRobotPanel.transform).transform;
        ui.botsContent = Lay.Obj("botsContent", ui.botsPanel.transform).transform;
        ui.botsAwardContent = Lay.Obj("botsAwardContent", ui.botsAwardPanel.transform).transform;
        ui.ordersContent = Lay.Obj("ordersContent", ui.ordersPanel.transform).transform;
        ui.ordersRobotsContent = Lay.Obj("ordersRobotsContent", ui.ordersRobotsPanel.transform).transform;
        ui.repairYesButton = Lay.Add<Button>("repairYesButton", ui.repairAsk.transform);
        ui.disasPartYesButton = Lay.Add<Button>("disasPartYesButton", ui.disasPartAsk.transform);
        ui.disasRobotYesButton = Lay.Add<Button>("disasRobotYesButton", ui.disasAsk.transform);
        ui.partsText = Lay.Add<Text>("partsText", ui.partsPanel.transform);
        ui.adsAwardText = Lay.Add<Text>("adsAwardText", ui.adsAwardPanel.transform);
        ui.enemySlider = Lay.Add<Slider>("enemySlider", ui.enemySliderPanel.transform);
        ui.skladItem = Item<SkladItem>("SkladItem");
        ui.robotItem = Item<RobotItem>("RobotItem");
        ui.addRobotItem = Item<AddRobotItem>("AddRobotItem");
        ui.botItem = Item<BotItem>("BotItem");
        // The award list's items are plain Text elements, with no item component of their own.
        ui.botsAwardItem = Item<Text>("AwardItem");
        ui.orderItem = Item<OrdersItem>("OrdersItem");

        Manipulator kran = Lay.Add<Manipulator>("Kran");
        gm.kran = kran;
        kran.kran = Lay.Obj("kran", kran.transform, typeof(Rigidbody2D)).transform;
        kran.kran.localPosition = new Vector3(CraneParking, 0f, 0f);
        kran.kranRB = kran.kran.GetComponent<Rigidbody2D>();
        // full joystick drives the body at 50000 x deltaTime / (mass x drag), about 1.7 units a second
        kran.kranRB.mass = 100f;
        kran.kranRB.drag = 10f;
        kran.kranCircle = Lay.Obj("kranCircle", kran.kran, typeof(HingeJoint2D)).transform;
        kran.kranJoint = kran.kranCircle.GetComponent<HingeJoint2D>();
        kran.kranJoint.connectedBody = kran.kranRB;
        // The anchor height is read from the Manipulator's own maxY before anything here changes
        // it, so the claw hub hangs that far from the crane body.
        kran.kranJoint.connectedAnchor = new Vector2(0f, kran.maxY);
        kran.tubeSR = Lay.Add<SpriteRenderer>("tube", kran.kran);
        kran.tube = kran.tubeSR.transform;
        kran.leftIK = Lay.Obj("leftIK", kran.kranCircle).transform;
        kran.rightIK = Lay.Obj("rightIK", kran.kranCircle).transform;
        // The left IK point sits at +0.08 and the right one at -0.08, mirrored about the hub. The
        // ray points reuse these two transforms rather than separate ones.
        kran.leftIK.localPosition = new Vector3(0.08f, 0f, 0f);
        kran.rightIK.localPosition = new Vector3(-0.08f, 0f, 0f);
        kran.rayLeftPoint = kran.leftIK;
        kran.rayRightPoint = kran.rightIK;
        kran.isActive = true;

        Svarka svarka = Lay.Add<Svarka>("Svarka");
        gm.svarka = svarka;
        svarka.enabled = false;
        // The welder base is placed at 6.2008, just under this 6.3 limit.
        svarka.maxX = 6.3f;
        svarka.svarkaBase = Lay.Obj("svarkaBase", svarka.transform).transform;
        svarka.svarkaBase.localPosition = new Vector3(6.2008f, 0f, 0f);
        svarka.svarkaTube = Lay.Obj("svarkaTube", svarka.svarkaBase).transform;
        svarka.svarkaTool = Lay.Obj("svarkaTool", svarka.svarkaBase).transform;
        // This is in the base's local space. With the garage's centre y of -4, the tool sits at
        // -3.5, the same y as the three drop points.
        svarka.svarkaTool.localPosition = new Vector3(0f, dropCenter.y + 0.5f, 0f);
        svarka.svarkaPoint = Lay.Obj("svarkaPoint", svarka.svarkaTool).transform;
        svarka.soundSparks = Lay.Add<AudioSource>("soundSparks", svarka.transform);
        svarka.soundSparks.clip = new AudioClip();
        svarka.seam = SeamPrefab();

        // The array has one transform per dropPoints argument, made at the root and placed at the
        // given world positions. The garage passes three.
        gm.dropPoints = new Transform[dropPoints.Length];
        for (int i = 0; i < dropPoints.Length; i++)
        {
            gm.dropPoints[i] = Lay.Obj("dropPoints[" + i + "]", null).transform;
            gm.dropPoints[i].position = dropPoints[i];
        }
        return gm;
    }

    /// <summary>The garage's platform, where parts come down at the drop points.</summary>
    static PlatformController Platform(Manager gm, Vector3 dropCenter)
    {
        PlatformController platform = Lay.Add<PlatformController>("Platform");
        gm.platform = platform;
        platform.anim = platform.gameObject.AddComponent<Animator>();
        // The Down clip gets three events in time order: PlatformDownEnd at 1 s, PlatformUpStart
        // at 1.5 s and PlatformUpEnd at 2.5 s.
        platform.anim.AddClipEvent("Down", 1f, "PlatformDownEnd");
        platform.anim.AddClipEvent("Down", 1.5f, "PlatformUpStart");
        platform.anim.AddClipEvent("Down", 2.5f, "PlatformUpEnd");
        platform.dropPointCenter = Lay.Obj("dropPointCenter", platform.transform).transform;
        platform.dropPointCenter.position = dropCenter;
        // This assigns the same array the Manager holds, so the platform and the Manager refer to
        // the same drop transforms.
        platform.dropPoints = gm.dropPoints;
        return platform;
    }

    /// <summary>
    /// Assembles the garage scene: the workshop, its platform, ads, the hologram test room and the
    /// tutorial.
    /// </summary>
    static void Garage()
    {
        Vector3 center = new Vector3(3f, -4f, 0f);
        // The three drop points are at x 2.4, 3.3 and 4.6, half a unit above the centre's y of -4.
        Manager gm = Workshop(center, new Vector3(2.4f, -3.5f, 0f), new Vector3(3.3f, -3.5f, 0f), new Vector3(4.6f, -3.5f, 0f));
        Platform(gm, center);
        Lay.Add<Ads>("Ads");

        // the hologram room: HoloProject destroys its own children (the robot copies) after each test,
        // so the screens, lights and sound stand beside it
        Transform room = Lay.Obj("HoloRoom", null).transform;
        HoloProject holo = Lay.Add<HoloProject>("HoloProject", room);
        holo.transform.position = new Vector3(13.5f, -4f, 0f);
        holo.holoLight = Lay.Obj("holoLight", room, typeof(SpriteRenderer));
        holo.holoLightPlayer = Lay.Add<SpriteRenderer>("holoLightPlayer", room);
        holo.holoLightEnemy = Lay.Add<SpriteRenderer>("holoLightEnemy", room);
        holo.sound = Lay.Add<AudioSource>("sound", room);
        holo.rttCamera = gm.rttCamera;
        holo.bullet = BulletPrefab<HoloBullet>("HoloBullet");
        holo.enemybullet = BulletPrefab<EnemyBullet>("EnemyBullet");
        holo.enemybullet.GetComponent<EnemyBullet>().distance = 15f; // from the turrets past the hologram robot
        holo.turrets = Lay.Obj("turrets", null).transform;
        // The turrets stand 12.15 units right of the hologram at 13.5, so a 15-unit enemy bullet
        // carries about 2.85 units past it.
        holo.turrets.position = new Vector3(25.65f, -2.3f, 0f);
        holo.turretOne = Lay.Obj("turretOne", holo.turrets, typeof(Animator), typeof(SpriteRenderer)).GetComponent<Animator>();
        holo.turretTwo = Lay.Obj("turretTwo", holo.turrets, typeof(Animator), typeof(SpriteRenderer)).GetComponent<Animator>();
        holo.turretThree = Lay.Obj("turretThree", holo.turrets, typeof(Animator), typeof(SpriteRenderer)).GetComponent<Animator>();
        holo.turretOneFlash = Lay.Add<ParticleSystem>("turretOneFlash", holo.turretOne.transform);
        holo.turretTwoFlash = Lay.Add<ParticleSystem>("turretTwoFlash", holo.turretTwo.transform);
        holo.turretThreeFlash = Lay.Add<ParticleSystem>("turretThreeFlash", holo.turretThree.transform);
        holo.testUI = Lay.Hidden("testUI", room);
        // As with the UI panels, each string is both the object's name and the HoloProject field
        // it fills.
        foreach (string text in new[] { "speedText", "damageText", "firerateText", "distanceText", "resistanceText", "weightText" })
        {
            SetField(holo, text, Lay.Hidden(text, holo.testUI.transform, typeof(Text)).GetComponent<Text>());
        }
        holo.robotdataPanel = Lay.Hidden("robotdataPanel", room);
        holo.robotdataWindow = Lay.Obj("robotdataWindow", holo.robotdataPanel.transform);
        holo.robotnameWindow = Lay.Hidden("robotnameWindow", holo.robotdataPanel.transform);
        foreach (string text in new[] { "overallRating", "speedRating", "damageRating", "firerateRating", "distanceRating", "resistanceRating", "weightRating", "healthRating", "robotName" })
        {
            SetField(holo, text, Lay.Add<Text>(text, holo.robotdataWindow.transform));
        }
        holo.robotAvatar = Lay.Add<Image>("robotAvatar", holo.robotdataWindow.transform);
        holo.robotNameInput = Lay.Add<Text>("robotNameInput", holo.robotnameWindow.transform);

        GarageTutorial tutorial = Lay.Add<GarageTutorial>("GarageTutorial");
        // The tutorial's steps come from the shared Tutorial builder, with these arguments passed
        // through unchanged.
        tutorial.tutorial = Tutorial(tutorial.transform, 16, -1, 1, "LockButtons", 15, "TutorialComplete");
        tutorial.handle = Lay.Obj("handle", tutorial.transform, typeof(Joystick));
    }
}
