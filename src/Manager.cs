/*
 * Saves and restores the state of one battle scene in the save data held by `xml.tbotxml`.
 * `SaveBattle` branches on the outcome. A win stores leftover parts as truck cargo, rolls random
 * rewards, lists them in the award UI and adds them to the totals. A loss keeps or clears the
 * player robot, stows loose parts and records the enemy robot, base health and dropped parts.
 * `LoadBattle` rebuilds the saved robot from part prefabs at the truck's load point and applies
 * the saved base record to the enemy, turret, base and dropped parts. The scene name minus
 * "Battle" must parse to an integer, e.g. "Battle23" gives 23, which selects the base slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;

public class Manager : MonoBehaviour
{
    [Header("Controllers")]
    public UI ui;
    public Truck truck;
    public CrabController crab;
    public Manipulator kran;
    public Svarka svarka;
    public PlayerController player;
    public EnemyController enemy, enemyBase;
    public PlatformController platform;
    public Decal2D decal;
    public ChampFight champFight;
    public XML xml;
    /// <summary>
    /// Moved to the centre of the player robot and switched on only while `SaveRobotBattle`
    /// captures the robot's avatar image.
    /// </summary>
    public Transform rttCamera;
    /// <summary>
    /// `LoadBattle` parents each restored dropped part under a randomly chosen entry, so this needs
    /// at least one element whenever the saved base has dropped parts.
    /// </summary>
    public Transform[] dropPoints;
    /// <summary>
    /// Indexed by part ID: `LoadBattle` instantiates `parts[id]` for robot pieces and dropped
    /// parts, so the array order must match the `partID` values stored in the save data.
    /// </summary>
    [Header("Parts")]
    public GameObject[] parts;

    public void SaveBattle (bool win)
    {
        // The crane's rigidbody is made kinematic before any scene state is gathered, so physics
        // no longer moves it during or after saving.
        kran.kranRB.isKinematic = true;
        // Starts with default values. The win branch marks it inactive with no dropped parts. The
        // loss branch fills it with the enemy snapshot. Either way it is written to the scene's
        // slot by `SaveBase` at the end.
        BaseData basedata = new BaseData();

        // Loads the save data on first use so `tbotxml` exists before any field is written.
        if (!xml.isLoaded) xml.Load();

        if (win)
        {
            // On a win the robot is saved first. `SaveRobotBattle` clears `activeRobot` when the
            // player has no wheels.
            SaveRobotBattle();

            // Both kinds of loose parts become truck cargo on a win. Only the "Part"-tagged ones
            // are also frozen and reparented into the truck container below.
            GameObject[] dropped = GameObject.FindGameObjectsWithTag("DroppedPart");
            GameObject[] projected = GameObject.FindGameObjectsWithTag("Part");

            // A won base is recorded as cleared: no dropped parts and not active.
            basedata.droppedPartsID = null;
            basedata.droppedPartsHealth = null;
            basedata.isActive = false;

            if (dropped.Length > 0 || projected.Length > 0)
            {
                // A new list replaces any earlier cargo list rather than adding to it.
                xml.tbotxml.truckParts = new List<TruckParts>();

                for (int i = 0; i < dropped.Length; i++)
                {
                    TruckParts tp = new TruckParts();
                    Parts p = dropped[i].GetComponent<Parts>();
                    tp.id = p.partID;
                    tp.health = p.health;
                    xml.tbotxml.truckParts.Add(tp);
                }

                for (int i = 0; i < projected.Length; i++)
                {
                    TruckParts tp = new TruckParts();
                    Parts p = projected[i].GetComponent<Parts>();
                    tp.id = p.partID;
                    tp.health = p.health;
                    xml.tbotxml.truckParts.Add(tp);

                    projected[i].GetComponent<Rigidbody2D>().isKinematic = true;
                    projected[i].transform.parent = truck.container;
                }
            }
            else
            {
                xml.tbotxml.truckParts = null;
            }

            // Integer division keeps the tens digit: "Battle23" → 23 → 2. This base group scales
            // every reward below. `int.Parse` throws if the name holds anything besides "Battle"
            // and digits.
            int basenum = int.Parse(SceneManager.GetActiveScene().name.Replace("Battle", string.Empty)) / 10;
            int awardcoins = 0, awardrepairkits = 0, awardtrashbots = 0;
            List<int> parts = new List<int>();

            // Each reward is an independent roll. Repair kits come with about 75% chance, coins
            // with about 65% (`>= 0.35`) and trash bots with about 55% (`>= 0.45`).
            if (Random.value >= 0.25f)
            {
                // Integer `Random.Range` excludes its maximum, so group 2 gives 2 to 9 kits and
                // group 1 gives 1 to 4.
                awardrepairkits += Random.Range(basenum, basenum * 5);
            }

            if (Random.value >= 0.35f)
            {
                // Group 2 gives 10 to 59 coins.
                awardcoins += Random.Range(basenum * 5, basenum * 30);
            }

            if (Random.value >= 0.45f)
            {
                // Gives 0 to basenum−1, so group 1 always yields 0 and no trash-bot row is shown.
                awardtrashbots += Random.Range(0, basenum);
            }

            int rnd = 0;
            // One to three draws (the upper bound 4 is excluded). A draw returning
            // `Helpers.NoPart` is skipped, so 0 to 3 parts are awarded.
            int parts_count = Random.Range(1, 4);
            for (int i = 0; i < parts_count; i++)
            {

                rnd = Helpers.GetTrashAward(basenum);
                if (rnd != Helpers.NoPart)
                    parts.Add(rnd);
            }

            // Clears rows from an earlier award list. `Destroy` takes effect after the current
            // frame, so removing children while iterating the transform is fine.
            foreach(Transform x in ui.botsAwardContent)
            {
                Destroy(x.gameObject);
            }

            // A row is added only for a nonzero amount. Each reward kind has its own rich-text
            // colour.
            if (awardrepairkits > 0)
            {
                GameObject award = Instantiate(ui.botsAwardItem, ui.botsAwardContent);
                award.GetComponent<Text>().text = "<color=#92DDFF>" + Locale.GetDescription("repairkits") + " (x" + awardrepairkits + ")</color>";
            }

            if (awardcoins > 0)
            {
                GameObject award = Instantiate(ui.botsAwardItem, ui.botsAwardContent);
                award.GetComponent<Text>().text = "<color=#FFC500>" + Locale.GetDescription("coins") + " (x" + awardcoins + ")</color>";
            }

            if (awardtrashbots > 0)
            {
                GameObject award = Instantiate(ui.botsAwardItem, ui.botsAwardContent);
                award.GetComponent<Text>().text = "<color=#1DF591>" + Locale.GetDescription("trashbots") + " (x" + awardtrashbots + ")</color>";
            }

            for (int i = 0; i < parts.Count; i++)
            {
                GameObject award = Instantiate(ui.botsAwardItem, ui.botsAwardContent);
                // The part's display name comes from the locale key "itemname" plus its ID.
                award.GetComponent<Text>().text = "<color=#FDA439>" + Locale.GetDescription("itemname" + parts[i]) + "</color>";

                float h = Helpers.GetMaxHealth(parts[i]);
                // Float `Random.Range` is inclusive, so the part gets 10% to 50% of its maximum
                // health, e.g. max 200 gives 20 to 100.
                xml.MyPartsAdd(parts[i], Random.Range(h / 10, h / 2), 1);
            }


            // The totals are changed only in memory here and are persisted by `xml.Save` at the
            // end of the method.
            xml.tbotxml.coins += awardcoins;
            xml.tbotxml.repairKits += awardrepairkits;
            xml.tbotxml.bots += awardtrashbots;
        }
        else
        {
            // On a loss a robot with wheels is kept only when its wheels are at world x 5.5 or
            // less. Any farther and the active robot record is cleared.
            if (player.wheelsCtrl)
            {
                if (player.wheelsCtrl.transform.position.x <= 5.5f)
                {
                    SaveRobotBattle();
                }
                else
                {
                    xml.tbotxml.activeRobot = null;
                }
            }
            else if (svarka.project != null)
            {
                bool isbattery = false;
                bool iswheels = false;

                Parts[] _parts = svarka.project.GetComponentsInChildren<Parts>();

                for (int i = 0; i < _parts.Length; i++)
                {
                    if (_parts[i].partType == Parts.PartType.Battery) isbattery = true;
                    if (_parts[i].partType == Parts.PartType.Wheels) iswheels = true;
                }

                if (isbattery && iswheels)
                {
                    // `SaveRobotBattle` and the lines after it read `player.wheelsCtrl`, so they
                    // rely on `StartRobot` running first to give the player a wheel controller.
                    svarka.StartRobot();
                    SaveRobotBattle();

                    // The started robot is frozen, drawn on the "Truck" sorting layer and parented
                    // under the truck.
                    player.wheelsCtrl.GetComponent<Rigidbody2D>().isKinematic = true;
                    Helpers.SetSortingLayer("Truck", player.wheelsCtrl.transform);
                    player.transform.parent = truck.transform;
                }
                else
                {
                    xml.tbotxml.activeRobot = null;
                }
            }
            else
            {
                xml.tbotxml.activeRobot = null;
            }

            // On a loss only "Part"-tagged objects become truck cargo. "DroppedPart" objects stay
            // in the base record built further down.
            GameObject[] dropped = GameObject.FindGameObjectsWithTag("Part");

            if (dropped.Length > 0)
            {
                xml.tbotxml.truckParts = new List<TruckParts>();

                for (int i = 0; i < dropped.Length; i++)
                {
                    TruckParts tp = new TruckParts();
                    Parts p = dropped[i].GetComponent<Parts>();
                    tp.id = p.partID;
                    tp.health = p.health;
                    xml.tbotxml.truckParts.Add(tp);

                    // Unlike the win branch, a part without a `Rigidbody2D` is tolerated here.
                    if (dropped[i].GetComponent<Rigidbody2D>()) dropped[i].GetComponent<Rigidbody2D>().isKinematic = true;
                    dropped[i].transform.parent = truck.container;
                }
            }
            else
            {
                xml.tbotxml.truckParts = null;
            }

            //Save Enemy
            if (enemy.wheelsCtrl)
            {
                basedata.isActive = true;

                basedata.wheelsHealth = enemy.wheelsHealth;
                if (enemy.gunCtrl) basedata.gunHealth = enemy.gunHealth;
                if (enemy.shieldCtrl) basedata.shieldHealth = enemy.shieldHealth;
                if (enemy.batteryCtrl) basedata.batteryHealth = enemy.batteryHealth;
                if (enemy.otherCtrl) basedata.otherHealth = enemy.otherHealth;

                // Turret and base health with their maxima are stored in both branches so
                // `LoadBattle` can restore the health bars.
                basedata.turretHealth = enemyBase.turretHealth;
                basedata.turretMaxHealth = enemyBase.maxturretHealth;

                basedata.baseHealth = enemyBase.baseHealth;
                basedata.baseMaxHealth = enemyBase.maxbaseHealth;
            } 
            else
            {
                // With the enemy robot gone, all part health is zeroed so `LoadBattle` destroys
                // the enemy. The base stays active while either the base or the turret has health.
                basedata.wheelsHealth = 0;
                basedata.gunHealth = 0;
                basedata.shieldHealth = 0;
                basedata.batteryHealth = 0;
                basedata.otherHealth = 0;

                basedata.turretHealth = enemyBase.turretHealth;
                basedata.turretMaxHealth = enemyBase.maxturretHealth;

                basedata.baseHealth = enemyBase.baseHealth;
                basedata.baseMaxHealth = enemyBase.maxbaseHealth;

                if (enemyBase.baseHealth > 0 || enemyBase.turretHealth > 0) basedata.isActive = true;
            }

            // The remaining dropped parts are stored as two parallel arrays, where the ID and
            // health at the same index belong to one part.
            GameObject[] drops = GameObject.FindGameObjectsWithTag("DroppedPart");

            basedata.droppedPartsID = new int[drops.Length];
            basedata.droppedPartsHealth = new float[drops.Length];

            for (int i = 0; i < drops.Length; i++)
            {
                Parts p = drops[i].GetComponent<Parts>();

                basedata.droppedPartsID[i] = p.partID;
                basedata.droppedPartsHealth[i] = p.health;
            }
        }

        // Both outcomes end here: the record goes into the scene's slot and then everything is
        // written out.
        SaveBase(basedata);
        xml.Save();
    }

    public void LoadBattle()
    {
        // Loads the save data on first use, as `SaveBattle` does.
        if (!xml.isLoaded) xml.Load();
        //Load Player
        if (xml.tbotxml.activeRobot != null)
        {
            // An empty root tagged "Project" with its own `Rigidbody2D` holds the rebuilt robot.
            // Each part's own `Rigidbody2D` is destroyed below so the pieces move with the root.
            Transform project = new GameObject().transform;
            project.name = "RobotProject";
            project.gameObject.tag = "Project";
            project.gameObject.AddComponent<Rigidbody2D>();

            // The wheels are built first, using the saved position and rotation as their world
            // pose and the saved scale as local scale. Every other part is then created as a child
            // of the wheels.
            Transform wheelsProject = Instantiate(parts[xml.tbotxml.activeRobot.wheels.id], xml.tbotxml.activeRobot.wheels.partPos, xml.tbotxml.activeRobot.wheels.partRot).transform;
            wheelsProject.parent = project;
            wheelsProject.localScale = xml.tbotxml.activeRobot.wheels.partScale;
            wheelsProject.GetComponent<Parts>().health = xml.tbotxml.activeRobot.wheelsHealth;
            Destroy(wheelsProject.GetComponent<Rigidbody2D>());

            Transform gunProject = null;
            Transform shieldProject = null;
            Transform batteryProject = null;
            Transform otherProject = null;

            if (xml.tbotxml.activeRobot.gun != null)
            {
                // Parenting to the wheels lets the saved local position, rotation and scale
                // recreate the layout captured relative to the wheels.
                gunProject = Instantiate(parts[xml.tbotxml.activeRobot.gun.id], wheelsProject).transform;
                gunProject.localPosition = xml.tbotxml.activeRobot.gun.partPos;
                gunProject.localRotation = xml.tbotxml.activeRobot.gun.partRot;
                gunProject.localScale = xml.tbotxml.activeRobot.gun.partScale;
                gunProject.GetComponent<Parts>().health = xml.tbotxml.activeRobot.gunHealth;
                Destroy(gunProject.GetComponent<Rigidbody2D>());
            }

            if (xml.tbotxml.activeRobot.shield != null)
            {
                shieldProject = Instantiate(parts[xml.tbotxml.activeRobot.shield.id], wheelsProject).transform;
                shieldProject.localPosition = xml.tbotxml.activeRobot.shield.partPos;
                shieldProject.localRotation = xml.tbotxml.activeRobot.shield.partRot;
                shieldProject.localScale = xml.tbotxml.activeRobot.shield.partScale;
                shieldProject.GetComponent<Parts>().health = xml.tbotxml.activeRobot.shieldHealth;
                Destroy(shieldProject.GetComponent<Rigidbody2D>());
            }

            if (xml.tbotxml.activeRobot.battery != null)
            {
                batteryProject = Instantiate(parts[xml.tbotxml.activeRobot.battery.id], wheelsProject).transform;
                batteryProject.localPosition = xml.tbotxml.activeRobot.battery.partPos;
                batteryProject.localRotation = xml.tbotxml.activeRobot.battery.partRot;
                batteryProject.localScale = xml.tbotxml.activeRobot.battery.partScale;
                batteryProject.GetComponent<Parts>().health = xml.tbotxml.activeRobot.batteryHealth;
                Destroy(batteryProject.GetComponent<Rigidbody2D>());
            }

            if (xml.tbotxml.activeRobot.other != null)
            {
                otherProject = Instantiate(parts[xml.tbotxml.activeRobot.other.id], wheelsProject).transform;
                otherProject.localPosition = xml.tbotxml.activeRobot.other.partPos;
                otherProject.localRotation = xml.tbotxml.activeRobot.other.partRot;
                otherProject.localScale = xml.tbotxml.activeRobot.other.partScale;
                otherProject.GetComponent<Parts>().health = xml.tbotxml.activeRobot.otherHealth;
                Destroy(otherProject.GetComponent<Rigidbody2D>());
            }

            // Each seam is created under the part named by its saved `seamParent` type, using the
            // saved local pose, sprite size and scale.
            if (xml.tbotxml.activeRobot.seams != null)
            {
                for (int i = 0; i < xml.tbotxml.activeRobot.seams.Length; i++)
                {
                    Transform seamProject = null;
                    switch (xml.tbotxml.activeRobot.seams[i].seamParent)
                    {
                        case Parts.PartType.Wheels: seamProject = Instantiate(svarka.seam, wheelsProject).transform;break;
                        case Parts.PartType.Gun: seamProject = Instantiate(svarka.seam, gunProject).transform; break;
                        case Parts.PartType.Shield: seamProject = Instantiate(svarka.seam, shieldProject).transform; break;
                        case Parts.PartType.Battery: seamProject = Instantiate(svarka.seam, batteryProject).transform; break;
                        case Parts.PartType.Other: seamProject = Instantiate(svarka.seam, otherProject).transform; break;
                    }

                    seamProject.localPosition = xml.tbotxml.activeRobot.seams[i].seamPos;
                    seamProject.localRotation = xml.tbotxml.activeRobot.seams[i].seamRot;

                    // `SpriteRenderer.size` sets the drawn size of a sliced or tiled sprite, which
                    // restores the seam's stretched width and height.
                    seamProject.GetComponent<SpriteRenderer>().size = new Vector2(xml.tbotxml.activeRobot.seams[i].seamWidth, xml.tbotxml.activeRobot.seams[i].seamHeight);
                    seamProject.localScale = xml.tbotxml.activeRobot.seams[i].seamScale;
                }
            }

            // The wheels are moved to the origin. The other parts are then reparented to the root,
            // and setting `parent` keeps their world poses, so all parts become siblings.
            wheelsProject.position = Vector3.zero;
            if (gunProject != null) gunProject.parent = project;
            if (shieldProject != null) shieldProject.parent = project;
            if (batteryProject != null) batteryProject.parent = project;
            if (otherProject != null) otherProject.parent = project;



            // The whole robot is placed at the truck's load point, and `svarka.project` gets the
            // root so a later `SaveBattle` loss can find it.
            project.position = truck.robotloadPoint.position;
            svarka.project = project;
        }

        //Load Base
        BaseData savedbase = new BaseData();
        // Replaces the new `BaseData` from the line above. If the scene number matches no slot,
        // `LoadBase` returns a default record instead.
        savedbase = LoadBase();

        // The enemy robot survives only if its wheels had health. Its controllers are looked up in
        // its hierarchy, then each part saved with zero health is destroyed, mirroring the zeros
        // written by `SaveBattle`.
        if (savedbase.wheelsHealth > 0)
        {
            //Create Enemy
            enemy.wheelsCtrl = enemy.GetComponentInChildren<WheelController>();
            enemy.gunCtrl = enemy.GetComponentInChildren<GunController>();
            enemy.shieldCtrl = enemy.GetComponentInChildren<ShieldController>();
            enemy.batteryCtrl = enemy.GetComponentInChildren<BatteryController>();
            enemy.otherCtrl = enemy.GetComponentInChildren<OtherController>();

            enemy.wheelsCtrl.GetComponent<Parts>().health = savedbase.wheelsHealth;

            // A positive saved health means the part survived, so its health is restored. Zero
            // means the part was lost.
            if (savedbase.gunHealth > 0)
            {
                enemy.gunCtrl.GetComponent<Parts>().health = savedbase.gunHealth;
            }
            else if (enemy.gunCtrl)
            {
                Destroy(enemy.gunCtrl.gameObject);
            }

            if (savedbase.shieldHealth > 0)
            {
                enemy.shieldCtrl.GetComponent<Parts>().health = savedbase.shieldHealth;
            }
            else if (enemy.shieldCtrl)
            {
                Destroy(enemy.shieldCtrl.gameObject);
            }

            if (savedbase.batteryHealth > 0)
            {
                enemy.batteryCtrl.GetComponent<Parts>().health = savedbase.batteryHealth;
            }
            else if (enemy.batteryCtrl)
            {
                Destroy(enemy.batteryCtrl.gameObject);
            }

            if (savedbase.otherHealth > 0)
            {
                enemy.otherCtrl.GetComponent<Parts>().health = savedbase.otherHealth;
            }
            else if (enemy.otherCtrl)
            {
                Destroy(enemy.otherCtrl.gameObject);
            }

            // The enemy is enabled only after its part health has been restored.
            enemy.enabled = true;
        }
        else
        {
            Destroy(enemy.gameObject);
        }

        // A turret saved with zero health is destroyed outright.
        if (savedbase.turretHealth > 0)
        {
            enemyBase.turretHealth = savedbase.turretHealth;
            enemyBase.maxturretHealth = savedbase.turretMaxHealth;
        }
        else Destroy(enemyBase.turretBase);

        // Base health is copied in both cases. At zero the base door object is also destroyed.
        if (savedbase.baseHealth > 0)
        {
            enemyBase.baseHealth = savedbase.baseHealth;
            enemyBase.maxbaseHealth = savedbase.baseMaxHealth;
        }
        else
        {
            enemyBase.baseHealth = savedbase.baseHealth;
            enemyBase.maxbaseHealth = savedbase.baseMaxHealth;

            Destroy(enemyBase.baseDoor);
        }

        enemyBase.enabled = true;

        // Each saved dropped part is recreated under a random drop point, so two parts can share a
        // point. It gets a decal, layer 12, the "Crab" sorting layer, the "DroppedPart" tag and
        // its saved health. The tag lets the next `SaveBattle` find it again.
        for (int j =0; j<savedbase.droppedPartsID.Length; j++)
        {
            Transform dp = Instantiate(parts[savedbase.droppedPartsID[j]], dropPoints[Random.Range(0, dropPoints.Length)]).transform;
            decal.MakeDecal(dp.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, dp);
            dp.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", dp);
            dp.gameObject.GetComponent<Parts>().health = savedbase.droppedPartsHealth[j];
        }
    }

    /// <summary>
    /// Writes the player robot into `activeRobot`: part IDs, poses, health, seams and an avatar
    /// image, then derived ratings. A player without wheels clears the record.
    /// </summary>
    public void SaveRobotBattle ()
    {
        if (player.wheelsCtrl)
        {

            // A new record gets a unique avatar file ID and a generated upper-case name. An
            // existing record keeps both, so its avatar file is reused.
            if (xml.tbotxml.activeRobot == null)
            {
                xml.tbotxml.activeRobot = new MyRobots();
                xml.tbotxml.activeRobot.avaFile = Helpers.GenerateUniqueID();
                xml.tbotxml.activeRobot.robotName = NamesGenerator.gen_robotname(Locale.currentLanguage.ToString()).ToUpper();
            }

            xml.tbotxml.activeRobot.wheelsHealth = player.wheelsHealth;
            xml.tbotxml.activeRobot.wheels = new RobotParts();
            xml.tbotxml.activeRobot.wheels.id = player.wheelsCtrl.gameObject.GetComponent<Parts>().partID;

            Transform v = player.wheelsCtrl.transform;
            xml.tbotxml.activeRobot.wheels.partPos = v.localPosition;
            xml.tbotxml.activeRobot.wheels.partRot = v.localRotation;
            // The wheels store world scale (`lossyScale`), while every other part below stores
            // `localScale`.
            xml.tbotxml.activeRobot.wheels.partScale = v.lossyScale;

            if (player.gunCtrl)
            {
                xml.tbotxml.activeRobot.gunHealth = player.gunHealth;
                xml.tbotxml.activeRobot.gun = new RobotParts();
                xml.tbotxml.activeRobot.gun.id = player.gunCtrl.gameObject.GetComponent<Parts>().partID;

                v = player.gunCtrl.transform;
                xml.tbotxml.activeRobot.gun.partPos = v.localPosition;
                xml.tbotxml.activeRobot.gun.partRot = v.localRotation;
                xml.tbotxml.activeRobot.gun.partScale = v.localScale;
            }
            else
            {
                // A missing part is stored as null with zero health, which `LoadBattle` treats as
                // absent.
                xml.tbotxml.activeRobot.gun = null;
                xml.tbotxml.activeRobot.gunHealth = 0;
            }

            if (player.shieldCtrl)
            {
                xml.tbotxml.activeRobot.shieldHealth = player.shieldHealth;
                xml.tbotxml.activeRobot.shield = new RobotParts();
                xml.tbotxml.activeRobot.shield.id = player.shieldCtrl.gameObject.GetComponent<Parts>().partID;

                v = player.shieldCtrl.transform;
                xml.tbotxml.activeRobot.shield.partPos = v.localPosition;
                xml.tbotxml.activeRobot.shield.partRot = v.localRotation;
                xml.tbotxml.activeRobot.shield.partScale = v.localScale;
            }
            else
            {
                xml.tbotxml.activeRobot.shield = null;
                xml.tbotxml.activeRobot.shieldHealth = 0;
            }

            if (player.batteryCtrl)
            {
                xml.tbotxml.activeRobot.batteryHealth = player.batteryHealth;
                xml.tbotxml.activeRobot.battery = new RobotParts();
                xml.tbotxml.activeRobot.battery.id = player.batteryCtrl.gameObject.GetComponent<Parts>().partID;

                v = player.batteryCtrl.transform;
                xml.tbotxml.activeRobot.battery.partPos = v.localPosition;
                xml.tbotxml.activeRobot.battery.partRot = v.localRotation;
                xml.tbotxml.activeRobot.battery.partScale = v.localScale;
            }
            else
            {
                xml.tbotxml.activeRobot.battery = null;
                xml.tbotxml.activeRobot.batteryHealth = 0;
            }

            if (player.otherCtrl)
            {
                xml.tbotxml.activeRobot.otherHealth = player.otherHealth;
                xml.tbotxml.activeRobot.other = new RobotParts();
                xml.tbotxml.activeRobot.other.id = player.otherCtrl.gameObject.GetComponent<Parts>().partID;

                v = player.otherCtrl.transform;
                xml.tbotxml.activeRobot.other.partPos = v.localPosition;
                xml.tbotxml.activeRobot.other.partRot = v.localRotation;
                xml.tbotxml.activeRobot.other.partScale = v.localScale;
            }
            else
            {
                xml.tbotxml.activeRobot.other = null;
                xml.tbotxml.activeRobot.otherHealth = 0;
            }

            // Seams are found as child objects carrying `_2dxFX_BurningFX`. `GetComponentInParent`
            // also checks the object itself and returns the nearest `Parts` in the chain, whose
            // type is recorded as the seam's parent.
            _2dxFX_BurningFX[] sparks = player.GetComponentsInChildren<_2dxFX_BurningFX>();

            if (sparks.Length > 0) xml.tbotxml.activeRobot.seams = new Seams[sparks.Length];
            else xml.tbotxml.activeRobot.seams = null;

            for (int i = 0; i < sparks.Length; i++)
            {
                xml.tbotxml.activeRobot.seams[i] = new Seams();
                xml.tbotxml.activeRobot.seams[i].seamParent = sparks[i].GetComponentInParent<Parts>().partType;

                SpriteRenderer sprite = sparks[i].GetComponent<SpriteRenderer>();
                xml.tbotxml.activeRobot.seams[i].seamWidth = sprite.size.x;
                xml.tbotxml.activeRobot.seams[i].seamHeight = sprite.size.y;

                xml.tbotxml.activeRobot.seams[i].seamPos = sparks[i].transform.localPosition;
                xml.tbotxml.activeRobot.seams[i].seamRot = sparks[i].transform.localRotation;
                xml.tbotxml.activeRobot.seams[i].seamScale = sparks[i].transform.localScale;
            }

            // The camera aims at the average world position of the parts present. For example,
            // wheels at (0,0) and gun at (2,1) give (1, 0.5). `count` is at least 1 because this
            // branch requires wheels.
            Vector3 center = Vector3.zero;
            int count = 0;

            if (player.wheelsCtrl != null)
            {
                center += player.wheelsCtrl.transform.position;
                count++;
            }

            if (player.gunCtrl != null)
            {
                center += player.gunCtrl.transform.position;
                count++;
            }

            if (player.shieldCtrl != null)
            {
                center += player.shieldCtrl.transform.position;
                count++;
            }

            if (player.batteryCtrl != null)
            {
                center += player.batteryCtrl.transform.position;
                count++;
            }

            if (player.otherCtrl != null)
            {
                center += player.otherCtrl.transform.position;
                count++;
            }

            center /= count;
            // z is set to −1 so the camera sits in front of the robot.
            center.z = -1f;
            rttCamera.position = center;
            rttCamera.gameObject.SetActive(true);

            // The camera is switched on only for this capture and switched off right after.
            xml.SaveAvatar(xml.GetAvatar(rttCamera.GetComponent<Camera>()), xml.tbotxml.activeRobot.avaFile);

            rttCamera.gameObject.SetActive(false);

            // The ratings below are built from part stats looked up by ID together with the
            // robot's current part health.
            float weight = 0;
            float maximumHealth = 0;
            float realHealth = 0;
            float damage = 0;


            if (player.wheelsCtrl != null)
            {
                weight += Helpers.GetPartWeight(xml.tbotxml.activeRobot.wheels.id);
                realHealth += player.wheelsHealth;
                maximumHealth += Helpers.GetMaxHealth(xml.tbotxml.activeRobot.wheels.id);
            }

            if (player.gunCtrl != null)
            {
                weight += Helpers.GetPartWeight(xml.tbotxml.activeRobot.gun.id);

                xml.tbotxml.activeRobot.damageRating = Helpers.GetPartDamage(xml.tbotxml.activeRobot.gun.id);
                // Converts firerate to a per-60 figure: a firerate of 0.5 gives 120. A robot
                // without a gun gets zero for all three gun ratings.
                xml.tbotxml.activeRobot.firerateRating = 60 / Helpers.GetPartFirerate(xml.tbotxml.activeRobot.gun.id);
                xml.tbotxml.activeRobot.distanceRating = Helpers.GetPartDistance(xml.tbotxml.activeRobot.gun.id);
                realHealth += player.gunHealth;
                maximumHealth += Helpers.GetMaxHealth(xml.tbotxml.activeRobot.gun.id);
            }
            else
            {
                xml.tbotxml.activeRobot.damageRating = 0; xml.tbotxml.activeRobot.firerateRating = 0; xml.tbotxml.activeRobot.distanceRating = 0;
            }

            if (player.batteryCtrl != null)
            {
                weight += Helpers.GetPartWeight(xml.tbotxml.activeRobot.battery.id);
                realHealth += player.batteryHealth;
                maximumHealth += Helpers.GetMaxHealth(xml.tbotxml.activeRobot.battery.id);
            }

            // The shield adds weight and maximum health here, but its current health is added only
            // after `totalDefence` is first taken.
            if (player.shieldCtrl != null)
            {
                weight += Helpers.GetPartWeight(xml.tbotxml.activeRobot.shield.id);
                maximumHealth += Helpers.GetMaxHealth(xml.tbotxml.activeRobot.shield.id);
            }

            if (player.otherCtrl != null)
            {
                weight += Helpers.GetPartWeight(xml.tbotxml.activeRobot.other.id);
                realHealth += player.otherHealth;
                maximumHealth += Helpers.GetMaxHealth(xml.tbotxml.activeRobot.other.id);
            }

            xml.tbotxml.activeRobot.weightRating = weight;
            // Speed is wheel speed divided by total weight, e.g. 10 / 4 = 2.5.
            xml.tbotxml.activeRobot.speedRating = Helpers.GetPartSpeed(xml.tbotxml.activeRobot.wheels.id) / weight;

            // Without a shield, defence equals current health of wheels, gun, battery and other
            // parts.
            float totalDefence = realHealth;

            if (player.shieldCtrl != null)
            {
                realHealth += player.shieldHealth;
                // With a shield, defence is all current health plus ten times shield resistance.
                // For example, health 150 with resistance 3 gives 180.
                totalDefence = realHealth + Helpers.GetPartResistance(xml.tbotxml.activeRobot.shield.id) * 10;

                xml.tbotxml.activeRobot.resistanceRating = totalDefence;
            }
            else
            {
                xml.tbotxml.activeRobot.resistanceRating = realHealth;
            }

            // Health as a percentage of the maximum, e.g. 150 / 200 gives 75.
            xml.tbotxml.activeRobot.healthRating = realHealth / maximumHealth * 100;

            if (player.gunCtrl != null)
            {
                // Gun damage times distance over firerate, e.g. 20 × 5 / 0.5 = 200. Without a gun
                // this term stays 0.
                damage = Helpers.GetPartDamage(xml.tbotxml.activeRobot.gun.id) * Helpers.GetPartDistance(xml.tbotxml.activeRobot.gun.id) / Helpers.GetPartFirerate(xml.tbotxml.activeRobot.gun.id);                
            }

            // The overall rating is (damage + defence) / 6 rounded to an integer, e.g. (200 + 180)
            // / 6 = 63.33 → 63. `Mathf.RoundToInt` rounds exact halves to the even number.
            damage = (damage + totalDefence) / 6;
            xml.tbotxml.activeRobot.overallRating = Mathf.RoundToInt(damage);
        }
        else
        {
            xml.tbotxml.activeRobot = null;
        }
    }

    /// <summary>
    /// The tens digit of the scene number picks the group (`bases1` to `bases4`) and the units
    /// digit picks the index: 23 writes `bases2[2]`. Any number outside 11–44 with units 1–4 writes
    /// nothing.
    /// </summary>
    private void SaveBase(BaseData basedata)
    {
        int base_number = int.Parse(SceneManager.GetActiveScene().name.Replace("Battle", string.Empty));

        switch (base_number)
        {
            case 11: xml.tbotxml.bases1[0] = basedata; break;
            case 12: xml.tbotxml.bases1[1] = basedata; break;
            case 13: xml.tbotxml.bases1[2] = basedata; break;
            case 14: xml.tbotxml.bases1[3] = basedata; break;

            case 21: xml.tbotxml.bases2[0] = basedata; break;
            case 22: xml.tbotxml.bases2[1] = basedata; break;
            case 23: xml.tbotxml.bases2[2] = basedata; break;
            case 24: xml.tbotxml.bases2[3] = basedata; break;

            case 31: xml.tbotxml.bases3[0] = basedata; break;
            case 32: xml.tbotxml.bases3[1] = basedata; break;
            case 33: xml.tbotxml.bases3[2] = basedata; break;
            case 34: xml.tbotxml.bases3[3] = basedata; break;

            case 41: xml.tbotxml.bases4[0] = basedata; break;
            case 42: xml.tbotxml.bases4[1] = basedata; break;
            case 43: xml.tbotxml.bases4[2] = basedata; break;
            case 44: xml.tbotxml.bases4[3] = basedata; break;
        }
    }

    /// <summary>
    /// Uses the same scene-number mapping as `SaveBase`. An unmatched number returns the freshly
    /// built default record.
    /// </summary>
    private BaseData LoadBase ()
    {
        BaseData result = new BaseData();

        int base_number = int.Parse(SceneManager.GetActiveScene().name.Replace("Battle", string.Empty));

        switch (base_number)
        {
            case 11: result = xml.tbotxml.bases1[0]; break;
            case 12: result = xml.tbotxml.bases1[1]; break;
            case 13: result = xml.tbotxml.bases1[2]; break;
            case 14: result = xml.tbotxml.bases1[3]; break;

            case 21: result = xml.tbotxml.bases2[0]; break;
            case 22: result = xml.tbotxml.bases2[1]; break;
            case 23: result = xml.tbotxml.bases2[2]; break;
            case 24: result = xml.tbotxml.bases2[3]; break;

            case 31: result = xml.tbotxml.bases3[0]; break;
            case 32: result = xml.tbotxml.bases3[1]; break;
            case 33: result = xml.tbotxml.bases3[2]; break;
            case 34: result = xml.tbotxml.bases3[3]; break;

            case 41: result = xml.tbotxml.bases4[0]; break;
            case 42: result = xml.tbotxml.bases4[1]; break;
            case 43: result = xml.tbotxml.bases4[2]; break;
            case 44: result = xml.tbotxml.bases4[3]; break;
        }

        return result;
    }
}
