/*
 * Drives the garage and battle screens over one save object reached through gm.xml.tbotxml. Panels
 * are rebuilt from the save's lists each time they open, and the actions that change the save then
 * write it with gm.xml.Save and refresh the counters. Parts are kept as stacks keyed by id and
 * exact health, robots and orders by their list index, and bots that are away by timestamp
 * strings. The question panels share Ask, which rebinds one yes button to the chosen action. The
 * workshop methods switch between gm.kran and gm.svarka, and the battle methods move the enemy's
 * bar, stop time and settle a win or a flight through gm.SaveBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The screen manager of the garage and the battles: the lists and questions of the garage, the
/// controls of the workshop, and the battle's buttons, bars and endings.
/// </summary>
public class UI : MonoBehaviour
{
    /// <summary>
    /// Source of the save, the platform, the tools, the truck and the enemy; nearly every method
    /// reads through it, so it must be set before Start runs.
    /// </summary>
    public Manager gm;
    public Ads ads;

    [Header("Audio")]
    public AudioSource sound;
    public AudioClip click;
    public AudioClip cancelClip;
    public AudioClip coinsClip;

    [Header("Misc")]
    public Animator anim;
    public Text loadConsole;
    public Text coinsText;
    public Text kitsText;
    public Text botsText;

    [Header("Controls")]
    public GameObject mainControls;
    public GameObject toolControls;
    public GameObject robotControls;
    public Transform mainCamera;
    public float holoCameraX = 13.5f;

    [Header("Crane and welder")]
    public GameObject partsPanel;
    public Text partsText;
    public Text svarkaWarning;

    [Header("Warehouse")]
    public GameObject skladPanel;
    public Transform skladContent;
    public GameObject skladItem;

    [Header("Questions")]
    public GameObject repairAsk;
    public Text repairText;
    public Button repairYesButton;
    public GameObject disasPartAsk;
    public Button disasPartYesButton;
    public GameObject disasAsk;
    public Button disasRobotYesButton;

    [Header("Robots")]
    public GameObject robotsPanel;
    public Transform robotsContent;
    public GameObject robotItem;
    public GameObject addRobotPanel;
    public Transform addRobotContent;
    public GameObject addRobotItem;

    [Header("Bots")]
    public GameObject botsPanel;
    public Transform botsContent;
    public GameObject botItem;
    public GameObject botsAwardPanel;
    public Transform botsAwardContent;
    public GameObject botsAwardItem;

    [Header("Orders")]
    public GameObject ordersPanel;
    public Transform ordersContent;
    public GameObject orderItem;
    public GameObject ordersRobotsPanel;
    public Transform ordersRobotsContent;

    [Header("Ads")]
    public GameObject adsAwardPanel;
    public Text adsAwardText;
    /// <summary>
    /// Coins added by each call to GetAdsAward.
    /// </summary>
    public int adsAwardCoins = 10;

    [Header("Battle")]
    public GameObject truckControls;
    public GameObject rightButton;
    public GameObject pauseButton;
    public GameObject runawayButton;
    public GameObject pausePanel;
    public GameObject winPanel;
    public GameObject losePanel;
    public GameObject enemySliderPanel;
    public Slider enemySlider;
    /// <summary>
    /// The point in the scene that the enemy's health bar follows in Update.
    /// </summary>
    public Transform enemyPos;

    /// <summary>
    /// Index into save.orders, set by OpenOrdersRobots and read by CompleteOrder, so the robot list
    /// must be opened from an order before a robot is handed in.
    /// </summary>
    int currentOrder;

    /// <summary>
    /// Read again on every access rather than cached, so the methods always work on whatever object
    /// gm.xml holds at that moment.
    /// </summary>
    TbotXML save { get { return gm.xml.tbotxml; } }

    void Start()
    {
        // The save is loaded here first because CheckOrders and ShowCounters both read it.
        if (!gm.xml.isLoaded)
        {
            gm.xml.Load();
        }
        CheckOrders();
        ShowCounters();
    }

    void ShowCounters()
    {
        coinsText.text = save.coins.ToString();
        kitsText.text = save.repairKits.ToString();
        botsText.text = save.bots.ToString();
    }

    void Clear(Transform content)
    {
        // Destroy takes effect at the end of the frame, so removing children while looping over
        // them does not disturb the loop, but the old items stay under the content until then.
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>Asks a question whose yes button runs the action.</summary>
    void Ask(GameObject panel, Button yes, UnityEngine.Events.UnityAction action)
    {
        sound.PlayOneShot(click);
        // Old listeners are removed first because the same yes button serves many questions;
        // without this, every earlier action would run again along with the new one.
        yes.onClick.RemoveAllListeners();
        yes.onClick.AddListener(action);
        panel.SetActive(true);
    }

    /// <summary>
    /// Health is compared exactly, so two parts with the same id but different health are separate
    /// stacks, and the caller must pass the health exactly as stored.
    /// </summary>
    MyParts FindPart(int id, float health)
    {
        return save.myParts.Find(p => p.id == id && p.health == health);
    }

    /// <summary>Takes one of the part out of the warehouse.</summary>
    void TakePart(MyParts part)
    {
        // A stack that reaches zero is removed from the list, so no empty stacks are kept.
        part.count--;
        if (part.count <= 0)
        {
            save.myParts.Remove(part);
        }
    }

    #region Warehouse
    public void OpenSklad()
    {
        sound.PlayOneShot(click);
        Clear(skladContent);
        for (int i = 0; i < save.myParts.Count; i++)
        {
            MyParts part = save.myParts[i];
            // The prefab must carry a SkladItem, because the result of GetComponent is used
            // directly.
            SkladItem item = Instantiate(skladItem, skladContent).GetComponent<SkladItem>();
            item.id = part.id;
            item.health = part.health;
            // Each item starts with none chosen out of the whole stack; SkladToPlatform later
            // reads currentCount.
            item.maxCount = part.count;
            item.currentCount = 0;
            item.itemIcon.sprite = Resources.Load<Sprite>("ItemIcons/Icon_" + part.id);
            item.itemName.text = Locale.GetDescription("itemname" + part.id);
            item.itemDesc.text = Locale.GetDescription("itemdesc" + part.id);
            // Health is shown as a rounded percentage of the part's maximum: health 45 of a
            // maximum 60 gives 75%.
            item.itemHealth.text = Locale.GetDescription("health") + ": " + Mathf.RoundToInt(part.health / Helpers.GetMaxHealth(part.id) * 100f) + "%";
            item.itemCounter.text = item.currentCount + "/" + item.maxCount;
        }
        skladPanel.SetActive(true);
    }

    public void CloseSklad()
    {
        sound.PlayOneShot(click);
        skladPanel.SetActive(false);
    }

    /// <summary>Puts the chosen counts of parts on the platform and brings it down.</summary>
    public void SkladToPlatform()
    {
        List<MyParts> chosen = new List<MyParts>();
        // Only items with a chosen count above zero become entries, each a new MyParts with that
        // count; if none are chosen, the cancel sound plays and the panel stays open.
        foreach (SkladItem item in skladContent.GetComponentsInChildren<SkladItem>())
        {
            if (item.currentCount > 0)
            {
                chosen.Add(new MyParts { id = item.id, health = item.health, count = item.currentCount });
            }
        }
        if (chosen.Count == 0)
        {
            sound.PlayOneShot(cancelClip);
            return;
        }
        skladPanel.SetActive(false);
        gm.platform.myParts = chosen;
        gm.platform.PlatformDownStart();
    }

    public void OpenRepairPart(int id, float health)
    {
        // One repair kit per missing point, rounded: with a maximum of 100 and health 63.4 the
        // cost is 37.
        int cost = Mathf.RoundToInt(Helpers.GetMaxHealth(id) - health);
        repairText.text = Locale.GetDescription("repairkits") + ": " + cost;
        Ask(repairAsk, repairYesButton, () => RepairPartYes(id, health));
    }

    /// <summary>Repairs one of the part to its maximum for one repair kit per missing point.</summary>
    public void RepairPartYes(int id, float health)
    {
        float max = Helpers.GetMaxHealth(id);
        int cost = Mathf.RoundToInt(max - health);
        // The stack is looked up again here, so if it has gone since the question was asked the
        // repair is refused like a lack of kits.
        MyParts part = FindPart(id, health);
        if (part == null || save.repairKits < cost)
        {
            sound.PlayOneShot(cancelClip);
            return;
        }
        save.repairKits -= cost;
        // One part leaves its damaged stack and a copy at full health joins the stack for that id
        // at its maximum, which may be a different entry.
        TakePart(part);
        gm.xml.MyPartsAdd(id, max, 1);
        gm.xml.Save();
        repairAsk.SetActive(false);
        ShowCounters();
        // The warehouse list is rebuilt so that the item counts match the changed stacks.
        OpenSklad();
    }

    public void OpenDisasPart(int id, float health)
    {
        Ask(disasPartAsk, disasPartYesButton, () => DisasPartYes(id, health));
    }

    /// <summary>Takes the part apart for repair kits: a tenth of its health, at least 1.</summary>
    public void DisasPartYes(int id, float health)
    {
        MyParts part = FindPart(id, health);
        if (part == null)
        {
            return;
        }
        TakePart(part);
        // Rounded tenth of the part's health, never below one: health 37 gives 4 kits, health 4
        // gives round(0.4) = 0, which is raised to 1.
        save.repairKits += Mathf.Max(1, Mathf.RoundToInt(health / 10f));
        gm.xml.Save();
        disasPartAsk.SetActive(false);
        ShowCounters();
        OpenSklad();
    }
    #endregion

    #region Robots
    /// <summary>Lists the robots in the content as RobotItems, each with its id and index.</summary>
    void ListRobots(Transform content)
    {
        // Each item stores its index in save.myRobots as robotID; AddRobot and CompleteOrder use
        // that index, so it only holds until the list changes and the list is rebuilt after each
        // removal.
        Clear(content);
        for (int i = 0; i < save.myRobots.Count; i++)
        {
            RobotItem item = Instantiate(robotItem, content).GetComponent<RobotItem>();
            item.id = save.myRobots[i].avaFile;
            item.robotID = i;
            item.gm = gm;
            item.ui = this;
            ShowRobot(item, save.myRobots[i]);
        }
    }

    void ShowRobot(RobotItem item, MyRobots robot)
    {
        // Every figure except the overall one is shown with no decimals, and health also gets a
        // percent sign.
        item.ava.sprite = gm.xml.LoadAvatar(robot.avaFile);
        item.robotName.text = robot.robotName;
        item.robotSpeed.text = Locale.GetDescription("speed") + ": " + robot.speedRating.ToString("F0");
        item.robotDamage.text = Locale.GetDescription("damage") + ": " + robot.damageRating.ToString("F0");
        item.robotFirerate.text = Locale.GetDescription("firerate") + ": " + robot.firerateRating.ToString("F0");
        item.robotDistance.text = Locale.GetDescription("distance") + ": " + robot.distanceRating.ToString("F0");
        item.robotResistance.text = Locale.GetDescription("resistance") + ": " + robot.resistanceRating.ToString("F0");
        item.robotWeight.text = Locale.GetDescription("weight") + ": " + robot.weightRating.ToString("F0");
        item.robotHealth.text = Locale.GetDescription("health") + ": " + robot.healthRating.ToString("F0") + "%";
        item.robotOverall.text = robot.overallRating.ToString();
    }

    public void OpenRobots()
    {
        sound.PlayOneShot(click);
        ListRobots(robotsContent);
        robotsPanel.SetActive(true);
    }

    public void CloseRobots()
    {
        sound.PlayOneShot(click);
        robotsPanel.SetActive(false);
    }

    MyRobots FindRobot(string id)
    {
        return save.myRobots.Find(r => r.avaFile == id);
    }

    static IEnumerable<RobotParts> PartsOf(MyRobots robot)
    {
        // The slots are visited in this order, and empty slots are skipped, so callers only see
        // the parts that are fitted.
        foreach (RobotParts part in new[] { robot.wheels, robot.gun, robot.shield, robot.battery, robot.other })
        {
            if (part != null)
            {
                yield return part;
            }
        }
    }

    static float HealthOf(MyRobots robot, RobotParts part)
    {
        // Compares object references: the first slot holding this very part gives its health, and
        // anything matching none of the first four falls back to otherHealth.
        if (part == robot.wheels) return robot.wheelsHealth;
        if (part == robot.gun) return robot.gunHealth;
        if (part == robot.shield) return robot.shieldHealth;
        if (part == robot.battery) return robot.batteryHealth;
        return robot.otherHealth;
    }

    static int RepairCost(MyRobots robot)
    {
        float missing = 0;
        foreach (RobotParts part in PartsOf(robot))
        {
            missing += Helpers.GetMaxHealth(part.id) - HealthOf(robot, part);
        }
        // Missing points are summed over all fitted parts and rounded once: wheels 80 of 100 and a
        // gun 45.2 of 50 give 20 + 4.8 = 24.8, so 25 kits.
        return Mathf.RoundToInt(missing);
    }

    public void OpenRepairRobot(string id)
    {
        // FindRobot gives null when no robot has this avaFile, and RepairCost reads the robot's
        // slots, so the id must belong to a listed robot.
        repairText.text = Locale.GetDescription("repairkits") + ": " + RepairCost(FindRobot(id));
        Ask(repairAsk, repairYesButton, () => RepairRobotYes(id));
    }

    /// <summary>Repairs every part of the robot for one repair kit per missing point.</summary>
    public void RepairRobotYes(string id)
    {
        MyRobots robot = FindRobot(id);
        int cost = RepairCost(robot);
        if (save.repairKits < cost)
        {
            sound.PlayOneShot(cancelClip);
            return;
        }
        save.repairKits -= cost;
        // The health stored on each part and the copy kept on the robot are both set, and
        // RateHealth reads the robot's copies, so both steps have to happen before it.
        foreach (RobotParts part in PartsOf(robot))
        {
            part.health = Helpers.GetMaxHealth(part.id);
        }
        if (robot.wheels != null) robot.wheelsHealth = robot.wheels.health;
        if (robot.gun != null) robot.gunHealth = robot.gun.health;
        if (robot.shield != null) robot.shieldHealth = robot.shield.health;
        if (robot.battery != null) robot.batteryHealth = robot.battery.health;
        if (robot.other != null) robot.otherHealth = robot.other.health;
        RateHealth(robot);
        gm.xml.Save();
        repairAsk.SetActive(false);
        ShowCounters();
        OpenRobots();
    }

    /// <summary>Health, resistance and overall ratings, as Manager.SaveRobotBattle computes them.</summary>
    static void RateHealth(MyRobots robot)
    {
        // The wheels are read without a null check, so the robot must have wheels.
        float realHealth = robot.wheelsHealth;
        float maximumHealth = Helpers.GetMaxHealth(robot.wheels.id);
        float damage = 0;
        if (robot.gun != null)
        {
            realHealth += robot.gunHealth;
            maximumHealth += Helpers.GetMaxHealth(robot.gun.id);
            // The gun's damage figure is damage times distance over firerate: damage 10, distance
            // 6, firerate 2 give 30.
            damage = Helpers.GetPartDamage(robot.gun.id) * Helpers.GetPartDistance(robot.gun.id) / Helpers.GetPartFirerate(robot.gun.id);
        }
        if (robot.battery != null)
        {
            realHealth += robot.batteryHealth;
            maximumHealth += Helpers.GetMaxHealth(robot.battery.id);
        }
        if (robot.other != null)
        {
            realHealth += robot.otherHealth;
            maximumHealth += Helpers.GetMaxHealth(robot.other.id);
        }
        // Without a shield, defence is just the health of the other parts; with one, it is the
        // health including the shield plus ten points per point of the shield's resistance.
        float totalDefence = realHealth;
        if (robot.shield != null)
        {
            maximumHealth += Helpers.GetMaxHealth(robot.shield.id);
            realHealth += robot.shieldHealth;
            totalDefence = realHealth + Helpers.GetPartResistance(robot.shield.id) * 10;
        }
        robot.resistanceRating = totalDefence;
        robot.healthRating = realHealth / maximumHealth * 100;
        // Example: wheels 100 of 100, a gun 50 of 50 worth 30 damage, a shield 80 of 100 with
        // resistance 5: health 230 of 250, so healthRating 92, defence 230 + 50 = 280, and overall
        // round(310 / 6) = 52.
        robot.overallRating = Mathf.RoundToInt((damage + totalDefence) / 6);
    }

    /// <summary>The robot leaves the list; each part still alive goes back to the warehouse.</summary>
    public void DisasRobotYes(string id)
    {
        MyRobots robot = FindRobot(id);
        if (robot == null)
        {
            return;
        }
        save.myRobots.Remove(robot);
        // Each part with health above zero goes back to the stacks one at a time at its current
        // health; parts at zero are dropped.
        foreach (RobotParts part in PartsOf(robot))
        {
            float health = HealthOf(robot, part);
            if (health > 0)
            {
                gm.xml.MyPartsAdd(part.id, health, 1);
            }
        }
        gm.xml.Save();
        disasAsk.SetActive(false);
        OpenRobots();
    }

    public void OpenAddRobot()
    {
        sound.PlayOneShot(click);
        Clear(addRobotContent);
        for (int i = 0; i < save.myRobots.Count; i++)
        {
            AddRobotItem item = Instantiate(addRobotItem, addRobotContent).GetComponent<AddRobotItem>();
            item.robotID = i;
            item.gm = gm;
            item.ava.sprite = gm.xml.LoadAvatar(save.myRobots[i].avaFile);
            item.robotName.text = save.myRobots[i].robotName;
            item.robotOverall.text = save.myRobots[i].overallRating.ToString();
        }
        addRobotPanel.SetActive(true);
    }

    /// <summary>Brings the robot down on the platform for rework.</summary>
    public void AddRobot(int robotID)
    {
        sound.PlayOneShot(click);
        addRobotPanel.SetActive(false);
        // Clearing the loose parts tells the platform to bring down this robot rather than parts
        // from the warehouse.
        gm.platform.myParts = null;
        gm.platform.myRobot = save.myRobots[robotID];
        gm.platform.PlatformDownStart();
    }
    #endregion

    #region Bots
    public void OpenBots()
    {
        sound.PlayOneShot(click);
        Clear(botsContent);
        // Each trash list holds one timestamp string per bot; bots sent together share a stamp,
        // and a stamp is the time they come back.
        List<string>[] trash = { save.trash1, save.trash2, save.trash3, save.trash4 };
        for (int area = 1; area <= 4; area++)
        {
            // Distinct stamps are gathered in their first-seen order: a list A, A, B gives two
            // items, A with count 2 and B with count 1.
            List<string> stamps = new List<string>();
            foreach (string stamp in trash[area - 1])
            {
                if (!stamps.Contains(stamp))
                {
                    stamps.Add(stamp);
                }
            }
            foreach (string stamp in stamps)
            {
                BotItem item = Instantiate(botItem, botsContent).GetComponent<BotItem>();
                item.area = area;
                item.count = trash[area - 1].FindAll(s => s == stamp).Count;
                // Seconds left until the stamp's time; negative once the bots are due back.
                item.returnTime = (float)(Convert.ToDateTime(stamp) - DateTime.Now).TotalSeconds;
                item.timeStamp = stamp;
                item.ui = this;
            }
        }
        botsPanel.SetActive(true);
    }

    public void CloseBots()
    {
        sound.PlayOneShot(click);
        botsPanel.SetActive(false);
    }

    /// <summary>
    /// Brings the bots back from the trash: while their time runs it costs the price their item
    /// shows. Each bot may bring a part it found.
    /// </summary>
    public void SpeedUpBots(int area, int count, string timeStamp)
    {
        // Area runs from 1 to 4 and picks one of the four trash lists.
        List<string> trash = new[] { save.trash1, save.trash2, save.trash3, save.trash4 }[area - 1];
        if (Convert.ToDateTime(timeStamp) > DateTime.Now)
        {
            // The price is read from the text of the matching bot item, the last match winning; it
            // stays 1 if no item matches, and the text must parse as an integer. Bots whose time
            // has passed come back free.
            int price = 1;
            foreach (BotItem item in botsContent.GetComponentsInChildren<BotItem>())
            {
                if (item.area == area && item.timeStamp == timeStamp)
                {
                    price = int.Parse(item.cost.text);
                }
            }
            if (save.coins < price)
            {
                sound.PlayOneShot(cancelClip);
                return;
            }
            save.coins -= price;
            sound.PlayOneShot(coinsClip);
        }

        Clear(botsAwardContent);
        for (int i = 0; i < count; i++)
        {
            // List.Remove drops one occurrence per bot, so after the loop count copies of the
            // stamp are gone.
            trash.Remove(timeStamp);
            save.bots++;
            int found = Helpers.GetTrashAward(area);
            if (found != Helpers.NoPart)
            {
                float h = Helpers.GetMaxHealth(found);
                // A found part comes back damaged, with health between a tenth and a half of its
                // maximum.
                gm.xml.MyPartsAdd(found, UnityEngine.Random.Range(h / 10, h / 2), 1);
                GameObject award = Instantiate(botsAwardItem, botsAwardContent);
                award.GetComponent<Text>().text = "<color=#FDA439>" + Locale.GetDescription("itemname" + found) + "</color>";
            }
        }
        gm.xml.Save();
        ShowCounters();
        botsAwardPanel.SetActive(true);
        // OpenBots rebuilds the list from the changed trash lists, so the returned group
        // disappears from it.
        OpenBots();
    }
    #endregion

    #region Orders
    /// <summary>Three new orders once 12 hours have passed since the last ones.</summary>
    void CheckOrders()
    {
        // The stored time is parsed back with Convert.ToDateTime, in the same format
        // DateTime.ToString wrote it; under 12 hours nothing changes.
        if ((DateTime.Now - Convert.ToDateTime(save.ordersTime)).TotalHours < 12)
        {
            return;
        }
        // The old orders are replaced outright, including any not yet done.
        save.orders = new List<Orders>();
        for (int i = 0; i < 3; i++)
        {
            Orders order = new Orders();
            order.orderName = NamesGenerator.gen_robotname(Locale.currentLanguage.ToString()).ToUpper();
            // two or three of the figures, each asked for or not
            while (order.overallRating + order.speedRating + order.damageRating + order.distanceRating + order.resistanceRating + order.weightRating + order.healthRating == 0)
            {
                // Each pass gives every figure its own chance and only ever sets figures, so the
                // loop repeats until at least one is nonzero. Integer Random.Range leaves out the
                // upper bound: overall 100 to 290 in tens, speed 5 to 11, damage 15 to 35 in
                // fives, distance 5 to 7, resistance 400 to 1100 in hundreds, weight 50 to 80 in
                // fives, health 50 to 90 in tens. Firerate is never set here.
                if (UnityEngine.Random.value < 0.3f) order.overallRating = UnityEngine.Random.Range(10, 30) * 10;
                if (UnityEngine.Random.value < 0.3f) order.speedRating = UnityEngine.Random.Range(5, 12);
                if (UnityEngine.Random.value < 0.3f) order.damageRating = UnityEngine.Random.Range(3, 8) * 5;
                if (UnityEngine.Random.value < 0.2f) order.distanceRating = UnityEngine.Random.Range(5, 8);
                if (UnityEngine.Random.value < 0.3f) order.resistanceRating = UnityEngine.Random.Range(4, 12) * 100;
                if (UnityEngine.Random.value < 0.2f) order.weightRating = UnityEngine.Random.Range(10, 17) * 5;
                if (UnityEngine.Random.value < 0.3f) order.healthRating = UnityEngine.Random.Range(5, 10) * 10;
            }
            // Awards: 10 to 50 coins, 10 to 40 kits, 0 to 2 bots and 0 or 1 part.
            order.awardCoins = UnityEngine.Random.Range(10, 51);
            order.awardKits = UnityEngine.Random.Range(10, 41);
            order.awardBots = UnityEngine.Random.Range(0, 3);
            order.awardParts = UnityEngine.Random.Range(0, 2);
            save.orders.Add(order);
        }
        // Saving the time now starts the next 12-hour wait.
        save.ordersTime = DateTime.Now.ToString();
        gm.xml.Save();
    }

    static string Asked(string code, float value, string sign)
    {
        // A figure of zero means it is not asked and shows a dash; otherwise the sign and the
        // value with no decimals, such as "> 7" after the label.
        return Locale.GetDescription(code) + ": " + (value > 0 ? sign + value.ToString("F0") : "-");
    }

    public void OpenOrders()
    {
        sound.PlayOneShot(click);
        Clear(ordersContent);
        for (int i = 0; i < save.orders.Count; i++)
        {
            Orders order = save.orders[i];
            OrdersItem item = Instantiate(orderItem, ordersContent).GetComponent<OrdersItem>();
            item.orderID = i;
            item.ui = this;
            item.orderName.text = order.orderName;
            item.robotOverall.text = order.overallRating > 0 ? ">" + order.overallRating.ToString("F0") : "-";
            item.robotSpeed.text = Asked("speed", order.speedRating, ">");
            item.robotDamage.text = Asked("damage", order.damageRating, ">");
            item.robotFirerate.text = Asked("firerate", order.firerateRating, ">");
            item.robotDistance.text = Asked("distance", order.distanceRating, ">");
            item.robotResistance.text = Asked("resistance", order.resistanceRating, ">");
            item.robotWeight.text = Asked("weight", order.weightRating, "<");
            item.robotHealth.text = Asked("health", order.healthRating, ">");
            item.awards.text = Locale.GetDescription("coins") + " x" + order.awardCoins + ", " + Locale.GetDescription("repairkits") + " x" + order.awardKits
                + ", " + Locale.GetDescription("trashbots") + " x" + order.awardBots + ", " + Locale.GetDescription("parts") + " x" + order.awardParts;
        }
        ordersPanel.SetActive(true);
    }

    public void CloseOrders()
    {
        sound.PlayOneShot(click);
        ordersPanel.SetActive(false);
    }

    public void OpenOrdersRobots(int orderID)
    {
        sound.PlayOneShot(click);
        currentOrder = orderID;
        ListRobots(ordersRobotsContent);
        ordersRobotsPanel.SetActive(true);
    }

    static bool Meets(MyRobots robot, Orders order)
    {
        // Every figure of the order is a minimum except weight, which is a maximum; a weight of
        // zero means no limit, since otherwise no robot with any weight could pass.
        return robot.overallRating >= order.overallRating && robot.speedRating >= order.speedRating
            && robot.damageRating >= order.damageRating && robot.firerateRating >= order.firerateRating
            && robot.distanceRating >= order.distanceRating && robot.resistanceRating >= order.resistanceRating
            && (order.weightRating == 0 || robot.weightRating <= order.weightRating) && robot.healthRating >= order.healthRating;
    }

    /// <summary>Hands the robot over if it meets every figure of the order, for the order's awards.</summary>
    public void CompleteOrder(int robotID)
    {
        MyRobots robot = save.myRobots[robotID];
        Orders order = save.orders[currentOrder];
        if (!Meets(robot, order))
        {
            sound.PlayOneShot(cancelClip);
            return;
        }
        // The robot is removed by index, so robotID must still match the list that ListRobots
        // built.
        save.myRobots.RemoveAt(robotID);
        save.coins += order.awardCoins;
        save.repairKits += order.awardKits;
        save.bots += order.awardBots;
        for (int i = 0; i < order.awardParts; i++)
        {
            // Each awarded part comes from Helpers.GetDroppedPart(1) and is added at its full
            // health.
            int part = Helpers.GetDroppedPart(1);
            gm.xml.MyPartsAdd(part, Helpers.GetMaxHealth(part), 1);
        }
        // Removing the order shifts the later ones down one index; OpenOrders rebuilds the items
        // so their orderIDs match again.
        save.orders.RemoveAt(currentOrder);
        save.ordersComplete++;
        gm.xml.Save();
        sound.PlayOneShot(coinsClip);
        ordersRobotsPanel.SetActive(false);
        ShowCounters();
        OpenOrders();
    }
    #endregion

    #region Ads and map
    /// <summary>The garage's ad button: shows a rewarded ad while one is ready.</summary>
    public void ShowRewardAds()
    {
        sound.PlayOneShot(click);
        // Without a ready ad the click sounds and nothing else happens.
        if (ads.HaveReward())
        {
            ads.ShowReward();
        }
    }

    public void GetAdsAward()
    {
        save.coins += adsAwardCoins;
        gm.xml.Save();
        sound.PlayOneShot(coinsClip);
        adsAwardText.text = Locale.GetDescription("coins") + " (x" + adsAwardCoins + ")";
        adsAwardPanel.SetActive(true);
        ShowCounters();
    }

    public void ToMap()
    {
        sound.PlayOneShot(click);
        // The loading text is appended to what the console already shows.
        loadConsole.text += Locale.GetDescription("loading").ToUpper() + "...";
        anim.SetTrigger("Loading");
        StartCoroutine(Loading("Map"));
    }

    IEnumerator Loading(string level)
    {
        // Waiting for the end of this frame first lets the Loading trigger set just before take
        // effect before the load begins.
        yield return new WaitForEndOfFrame();
        AsyncOperation async = SceneManager.LoadSceneAsync(level);
        // The scene loads in the background but does not switch in until activation is allowed
        // again after 150 more frames, about 2.5 seconds at 60 frames a second.
        async.allowSceneActivation = false;
        for (int i = 0; i < 150; i++)
        {
            yield return new WaitForEndOfFrame();
        }
        async.allowSceneActivation = true;
    }
    #endregion

    #region Workshop
    /// <summary>True hands the controls to the running robot, false gives the tools back (the crane).</summary>
    public void LockControls(bool locked)
    {
        toolControls.SetActive(!locked);
        robotControls.SetActive(locked);
        if (!locked)
        {
            // Unlocking always gives back gm.kran and turns gm.svarka off, whichever tool was in
            // use before.
            gm.svarka.isActive = false;
            gm.svarka.enabled = false;
            gm.kran.enabled = true;
            gm.kran.isActive = true;
        }
    }

    /// <summary>Toggles between the crane and the welder.</summary>
    public void SwitchTools()
    {
        sound.PlayOneShot(click);
        // Both the isActive flag and the enabled state of each tool are set together, so exactly
        // one of the two is on after each switch.
        bool crane = !gm.kran.isActive;
        gm.kran.isActive = crane;
        gm.kran.enabled = crane;
        gm.svarka.isActive = !crane;
        gm.svarka.enabled = !crane;
    }

    public void HideControlsHolo()
    {
        mainControls.SetActive(false);
        toolControls.SetActive(false);
    }

    public void ShowControlsHolo()
    {
        mainControls.SetActive(true);
        toolControls.SetActive(true);
    }

    public void SwipeRightHolo()
    {
        // Only x moves, to holoCameraX (13.5 by default); SwipeLeftHolo puts it back to 0, and y
        // and z stay as they are.
        mainCamera.position = new Vector3(holoCameraX, mainCamera.position.y, mainCamera.position.z);
    }

    public void SwipeLeftHolo()
    {
        mainCamera.position = new Vector3(0f, mainCamera.position.y, mainCamera.position.z);
    }
    #endregion

    #region Battle
    void Update()
    {
        // the enemy's bar goes with its robot while it lives
        if (enemySliderPanel.activeSelf && enemyPos && gm.enemy.batteryHealth > 0f)
        {
            enemySliderPanel.transform.position = enemyPos.position;
            // The bar is updated only while the panel is shown, enemyPos exists and the enemy's
            // battery is above zero; after that it keeps its last position and value.
            enemySlider.value = EnemyHealth(gm.enemy);
        }
    }

    /// <summary>The enemy robot's health over its maximum; a part it lost counts as nothing left of it.</summary>
    static float EnemyHealth(EnemyController enemy)
    {
        float health = 0, max = 0;
        Count(enemy.wheelsCtrl, enemy.wheelsHealth, enemy.maxwheelsHealth, ref health, ref max);
        Count(enemy.gunCtrl, enemy.gunHealth, enemy.maxgunHealth, ref health, ref max);
        Count(enemy.shieldCtrl, enemy.shieldHealth, enemy.maxshieldHealth, ref health, ref max);
        Count(enemy.batteryCtrl, enemy.batteryHealth, enemy.maxbatteryHealth, ref health, ref max);
        Count(enemy.otherCtrl, enemy.otherHealth, enemy.maxotherHealth, ref health, ref max);
        // Example: wheels alive at 50 of 100 and a gun whose controller is gone with health 0 of
        // 40 give 50 / 140, about 0.36.
        return health / max;
    }

    static void Count(Component part, float health, float max, ref float sum, ref float sumMax)
    {
        // A part counts while its controller exists (Unity's null test) or once its health is at
        // most zero; its health, floored at zero, and its maximum are added. A part whose
        // controller is gone while its health is still above zero is left out of both sums.
        if (part || health <= 0f)
        {
            sum += health > 0f ? health : 0f;
            sumMax += max;
        }
    }

    void BattleControls(bool shown)
    {
        truckControls.SetActive(shown);
        rightButton.SetActive(shown);
        pauseButton.SetActive(shown);
        runawayButton.SetActive(shown);
    }

    public void Pause()
    {
        sound.PlayOneShot(click);
        pausePanel.SetActive(true);
        // A time scale of 0 stops everything driven by scaled time until Resume sets it back to 1,
        // rather than to any earlier value.
        Time.timeScale = 0f;
    }

    public void Resume()
    {
        sound.PlayOneShot(click);
        pausePanel.SetActive(false);
        Time.timeScale = 1f;
    }

    /// <summary>Leaves the fight: the save keeps what is at the truck and the base as it stands, and the truck closes.</summary>
    public void Runaway()
    {
        sound.PlayOneShot(click);
        // The battle buttons are hidden before saving, so no further input comes in while the
        // truck closes.
        BattleControls(false);
        gm.SaveBattle(false);
        gm.truck.GetComponent<Animator>().SetTrigger("Close");
    }

    /// <summary>The truck has closed after running away.</summary>
    public void Lose()
    {
        losePanel.SetActive(true);
    }

    /// <summary>Once the enemy robot, its turret and its base are all down, the battle is won.</summary>
    public void CheckWin()
    {
        // Unity's null test on gm.enemy treats a destroyed enemy robot as down; the turret and the
        // base must both be at or below zero as well.
        if ((gm.enemy && gm.enemy.batteryHealth > 0f) || gm.enemyBase.turretHealth > 0f || gm.enemyBase.baseHealth > 0f)
        {
            return;
        }
        BattleControls(false);
        gm.SaveBattle(true);
        sound.PlayOneShot(coinsClip);
        winPanel.SetActive(true);
    }

    /// <summary>The win and lose panels' button: home through the loading scene, or to the final once no base is left.</summary>
    public void ToGarage()
    {
        sound.PlayOneShot(click);
        bool active = false;
        foreach (BaseData[] bases in new[] { save.bases1, save.bases2, save.bases3, save.bases4 })
        {
            // Active is true when any base in any of the four areas is still active; only when
            // none is left does the loader go to Final.
            active |= Array.Exists(bases, b => b.isActive);
        }
        // The Loader is found by its tag, and it must exist in the scene for the level and back
        // flag to be set before the Loading scene starts.
        Loader loader = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>();
        loader.level = active ? "Garage" : "Final";
        loader.back = true;
        SceneManager.LoadScene("Loading");
    }
    #endregion
}
