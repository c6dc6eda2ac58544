/*
 * Runs an eight-robot knockout championship. It registers the player's active robot, builds seven
 * rival robots from random parts, then steps through draw, versus, fight and result stages. One
 * fight button drives the stages, and each stage swaps its listener for the next one. All stages
 * share the fighters list, the playerIndex/enemyIndex pair chosen by the draw, the round counter
 * and the part Transform fields, so they must run in order: Registration, Draw, Versus,
 * StartFight, Battle, then Win or Lose. Win saves the player's damaged robot, simulates the other
 * pairings, drops eliminated fighters and loops back to Draw until three wins end the event, while
 * Lose or a fourth round grants randomized rewards, records the best round for the area and saves
 * progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Needs one scene object tagged "Manager" that carries Manager and one tagged "Loader" that
/// carries Loader. Both are looked up by tag at runtime, not assigned in the inspector.
/// </summary>
public class ChampFight : MonoBehaviour
{
    /// <summary>
    /// Bracket built at runtime. Index 0 is the player until the first draw shuffles the list.
    /// After that, adjacent pairs (0,1), (2,3) and so on are the matches of the current round. A
    /// wheelsHealth of zero marks a fighter as eliminated until DrawDeadProcess removes it.
    /// </summary>
    [HideInInspector]
    public List<Fighters> fighters;

    /// <summary>
    /// Parent under which each rival is assembled during registration and rebuilt for the fight.
    /// StartFight moves it to x = 4.5. Its direct children are destroyed between builds and after
    /// each win.
    /// </summary>
    public Transform spawnPoint;
    /// <summary>
    /// Parent of the player's robot during a fight. SaveRobot reads seams and part positions from
    /// under it, so it must run before Win clears this hierarchy.
    /// </summary>
    public Transform playerPoint;
    /// <summary>
    /// Spawn position for each new part before the assembly loop moves it into place. The parts
    /// themselves are still parented to spawnPoint.
    /// </summary>
    public Transform tempPoint;
    /// <summary>
    /// Camera moved over a robot's centre and switched on so gm.xml.GetAvatar can render that
    /// robot's avatar texture.
    /// </summary>
    public Transform rttCamera;
    /// <summary>
    /// Seam sprite prefab, stretched between two joined parts. Registration and SaveRobot find its
    /// instances by the "Seam" tag.
    /// </summary>
    public GameObject seam;

    public EnemyController enemy;
    public PlayerController player;

    [Header("UI")]
    public GameObject fightItem;
    /// <summary>
    /// Row prefab with a PlayoffItem that shows one pairing of the draw.
    /// </summary>
    public GameObject playoffItem;
    /// <summary>
    /// Single button that advances the event. Each stage removes all its listeners and adds the
    /// next handler (Draw, Versus or StartFight). Its second child holds the label text.
    /// </summary>
    public Button fightButton;
    /// <summary>
    /// Container for the list rows. It is cleared at the start of each stage that fills it.
    /// </summary>
    public Transform content;
    /// <summary>
    /// Animator driven by the triggers Register, Ready, Draw, Versus, Fight and Win.
    /// </summary>
    public Animator anim;
    /// <summary>
    /// Shows the localized "champStage" text for the current round.
    /// </summary>
    public Text fightTitle;

    public VersusBlock versusPlayer;
    public VersusBlock versusEnemy;

    /// <summary>
    /// Championship UI. It is hidden when Battle starts and shown again after a won round.
    /// </summary>
    public GameObject champBlock;
    public GameObject playerControls;
    /// <summary>
    /// End panel. completePlace shows the localized "champComplete" text for the round, and
    /// completeAwards shows rich-text reward lines.
    /// </summary>
    public GameObject completePanel;
    public Text completePlace;
    public Text completeAwards;

    public SpriteRenderer areaDecal;
    /// <summary>
    /// Indexed by areaID - 1, so it needs at least as many sprites as the highest area ID.
    /// </summary>
    public Sprite[] decals;

    [Header("Audio")]
    public AudioSource sound;
    public AudioClip openClip;
    public AudioClip newitemClip;
    public AudioClip versusClip;
    public AudioClip vsClip;
    public AudioClip counterClip;
    public AudioClip fightClip;
    public AudioSource menuMusic;
    public AudioSource fightMusic;

    //--------PARTS-------------------------------
    private Manager gm;
    /// <summary>
    /// Part transforms of the robot currently being handled. Registration uses them for the rival
    /// just built. StartFight leaves them pointing at the player's parts, and Battle hands those to
    /// the player controller, so Battle must follow StartFight.
    /// </summary>
    Transform wheels;
    Transform gun;
    Transform shield;
    Transform battery;
    Transform other;

    /// <summary>
    /// Positions in fighters of the player and the current opponent. The draw listings set them,
    /// and they go stale when the list is shuffled or pruned, until the next listing runs.
    /// </summary>
    private int playerIndex;
    private int enemyIndex;
    /// <summary>
    /// Area chosen by the loader, starting at 1. It selects the decal and the rival part pool and
    /// scales reward ranges.
    /// </summary>
    private int areaID;
    /// <summary>
    /// Starts at 1 and is incremented by Win. Reaching 4 means three wins and ends the event. It
    /// also scales enemy wear, loss reward odds and the stage title.
    /// </summary>
    private int round = 1;



    /// <summary>
    /// Fetches the shared manager and makes sure its XML data is loaded before Registration reads
    /// the active robot. It then starts registration alongside the "Register" animation.
    /// </summary>
    void Start()
    {
        gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();

        if (!gm.xml.isLoaded)
        {
            gm.xml.Load();
        }

        fighters = new List<Fighters>();

        areaID = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>().areaID;

        // decals is zero-based while areaID starts at 1, so area 1 shows decals[0].
        areaDecal.sprite = decals[areaID - 1];

        StartCoroutine(Registration());

        anim.SetTrigger("Register");
    }

    /// <summary>
    /// Coroutine that fills the bracket. It adds the player's entry first, then seven procedurally
    /// built rivals, each announced with a list row and a sound after a random pause of 0.75 to
    /// 1.51 seconds. It ends by wiring the button to Draw.
    /// </summary>
    IEnumerator Registration()
    {
        sound.PlayOneShot(openClip);

        // The player's entry copies parts, healths, seams and ratings from
        // gm.xml.tbotxml.activeRobot, so it reflects whatever was last saved there.
        Fighters newPlayer = new Fighters();
        newPlayer.isPlayer = true;
        newPlayer.ava = gm.xml.LoadAvatarTexture(gm.xml.tbotxml.activeRobot.avaFile); //===========AVA 
        newPlayer.robotName = gm.xml.tbotxml.activeRobot.robotName;
        //wheels and health
        newPlayer.wheels = new RobotParts();
        newPlayer.wheels = gm.xml.tbotxml.activeRobot.wheels;
        
        newPlayer.battery = new RobotParts();
        newPlayer.battery = gm.xml.tbotxml.activeRobot.battery;

        newPlayer.gun = new RobotParts();
        newPlayer.gun = gm.xml.tbotxml.activeRobot.gun;

        newPlayer.shield = new RobotParts();
        newPlayer.shield = gm.xml.tbotxml.activeRobot.shield;

        newPlayer.other = new RobotParts();
        newPlayer.other = gm.xml.tbotxml.activeRobot.other;
        
        newPlayer.wheelsHealth = gm.xml.tbotxml.activeRobot.wheelsHealth;
        newPlayer.batteryHealth = gm.xml.tbotxml.activeRobot.batteryHealth;
        newPlayer.gunHealth = gm.xml.tbotxml.activeRobot.gunHealth;
        newPlayer.shieldHealth = gm.xml.tbotxml.activeRobot.shieldHealth;
        newPlayer.otherHealth = gm.xml.tbotxml.activeRobot.otherHealth;
        
        //seams
        newPlayer.seams = new Seams[gm.xml.tbotxml.activeRobot.seams?.Length ?? 0];
        newPlayer.seams = gm.xml.tbotxml.activeRobot.seams;
        //ratings
        newPlayer.damageRating = gm.xml.tbotxml.activeRobot.damageRating;
        newPlayer.distanceRating = gm.xml.tbotxml.activeRobot.distanceRating;
        newPlayer.firerateRating = gm.xml.tbotxml.activeRobot.firerateRating;
        newPlayer.healthRating = gm.xml.tbotxml.activeRobot.healthRating;
        newPlayer.overallRating = gm.xml.tbotxml.activeRobot.overallRating;
        newPlayer.resistanceRating = gm.xml.tbotxml.activeRobot.resistanceRating;
        newPlayer.speedRating = gm.xml.tbotxml.activeRobot.speedRating;
        newPlayer.weightRating = gm.xml.tbotxml.activeRobot.weightRating;

        // The player is added first, which is why the row below reads fighters[0].
        fighters.Add(newPlayer); 

        yield return new WaitForSeconds(Random.Range(0.75f, 1.51f));

        ChampFightItem newPlayerItem = Instantiate(fightItem, content).GetComponent<ChampFightItem>();
        newPlayerItem.robotName.text = fighters[0].robotName;
        newPlayerItem.robotOverall.text = fighters[0].overallRating.ToString();
        newPlayerItem.GetComponent<Text>().color = Color.green;
        sound.PlayOneShot(newitemClip);

        // i runs from 1 to 7, giving seven rivals. Exactly one entry is added per pass, so
        // fighters[i] is the rival built in pass i, which the row at the end of the pass reads.
        for (int i = 1; i < 8; i++)
        {
            // Clears the previous rival's parts and the seams parented to them. Destroy only takes
            // effect at the end of the frame, so the wait below makes sure they are gone before
            // new parts spawn and before the scene-wide "Seam" search later in this pass.
            foreach (Transform part in spawnPoint)
            {
                Destroy(part.gameObject);
            }

            foreach (Transform part in tempPoint)
            {
                Destroy(part.gameObject);
            }

            yield return new WaitForSeconds(Random.Range(0.75f, 1.51f));

            // These flags stop the rolls below from adding any part type twice.
            bool haveBattery = false;
            bool haveGun = false;
            bool haveShield = false;
            bool haveOther = false;

            ChampConstruct.ConstructProject project = new ChampConstruct.ConstructProject();
            project.parts = new List<ChampConstruct.ProjectParts>();
            // Wheels are always part 0. Every later part is stacked on an earlier one, so the
            // wheels are the base of the build.
            project.parts.Add(new ChampConstruct.ProjectParts() { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Wheels), partType = Parts.PartType.Wheels });
            // Five rolls of Random.value. A roll above 0.6 adds a battery, above 0.7 a shield,
            // above 0.8 a gun and above 0.9 the other part, each only once. Rolls of 0.6 or less
            // add nothing. One roll can add several parts: 0.85 on a fresh build adds battery,
            // shield and gun, in that order.
            for (int j = 0; j < 5; j++)
            {
                var chance = Random.value;
                if(chance > 0.5f)
                {
                    if(chance > 0.6f && !haveBattery)
                    {
                        project.parts.Add(new ChampConstruct.ProjectParts() { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Battery), partType = Parts.PartType.Battery });
                        haveBattery = true;
                    }

                    if (chance > 0.7f && !haveShield)
                    {
                        project.parts.Add(new ChampConstruct.ProjectParts() { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Shield), partType = Parts.PartType.Shield });
                        haveShield = true;
                    }

                    if (chance > 0.8f && !haveGun)
                    {
                        project.parts.Add(new ChampConstruct.ProjectParts() { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Gun), partType = Parts.PartType.Gun });
                        haveGun = true;
                    }

                    if (chance > 0.9f && !haveOther)
                    {
                        project.parts.Add(new ChampConstruct.ProjectParts() { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Other), partType = Parts.PartType.Other });
                        haveOther = true;
                    }
                }
            }

            // Battery and gun are guaranteed, so every rival has at least wheels, battery and gun.
            // Shield and the other part stay optional.
            if(!haveBattery)
                project.parts.Add(new ChampConstruct.ProjectParts() { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Battery), partType = Parts.PartType.Battery });
            if(!haveGun)
                project.parts.Add(new ChampConstruct.ProjectParts() { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Gun), partType = Parts.PartType.Gun });


            // colls runs parallel to project.parts, so colls[j] is the collider of
            // project.parts[j]. The left and right flags record which upper slots of a part are
            // already taken.
            List<ChampConstruct.ProjectColliders> colls = new List<ChampConstruct.ProjectColliders>();
            // Only the wheels spawn at spawnPoint. Every other part starts at tempPoint and is
            // moved by the loop below.
            colls.Add(new ChampConstruct.ProjectColliders() { coll = Instantiate(gm.parts[project.parts[0].id], spawnPoint.position, Quaternion.identity, spawnPoint).GetComponent<PolygonCollider2D>(), left = false, right = false });

            for (int j = 1; j < project.parts.Count; j++)
            {
                if (project.parts[j].partType == Parts.PartType.Gun)
                {
                    colls.Add(new ChampConstruct.ProjectColliders() { coll = Instantiate(gm.parts[project.parts[j].id], tempPoint.position, Quaternion.identity, spawnPoint).GetComponent<PolygonCollider2D>(), left = false, right = false });
                }
                else
                {
                    // Non-gun parts get a random quarter-turn. Random.Range(-2, 3) on ints yields
                    // -2 to 2, which means -180, -90, 0, 90 or 180 degrees. The gun stays upright.
                    colls.Add(new ChampConstruct.ProjectColliders() { coll = Instantiate(gm.parts[project.parts[j].id], tempPoint.position, Quaternion.Euler(0, 0, Random.Range(-2, 3) * 90), spawnPoint).GetComponent<PolygonCollider2D>(), left = false, right = false });

                }

                var assembled = false;

                // Rescans the earlier parts, with a fresh random side per candidate, until the new
                // part is placed. Only indices below j are candidates, because colls holds j + 1
                // entries at this point.
                while (!assembled)
                {

                    for (int k = 0; k < colls.Count - 1; k++)
                    {
                        // A gun sits centred on top of a part whose left and right slots are both
                        // free, then claims both slots so nothing is stacked beside it.
                        if (project.parts[j].partType == Parts.PartType.Gun)
                        {
                            if (!colls[k].left && !colls[k].right)
                            {
                                // The gun's centre is the base centre raised by half of each
                                // height. Example: a base centred at (0, 0) with height 1 and a
                                // gun of height 0.5 give (0, 0.75).
                                Vector2 pos = colls[k].coll.bounds.center + new Vector3(0, colls[k].coll.bounds.size.y / 2 + colls[j].coll.bounds.size.y / 2, 0);
                                // The gun is placed only when Helpers.CheckOverlap returns false
                                // for its current bounds and the candidate point. Otherwise the
                                // scan moves on to the next earlier part.
                                if (!Helpers.CheckOverlap(colls[j].coll.bounds, pos))
                                {
                                    colls[j].coll.transform.position = pos;
                                    colls[k].left = true;
                                    colls[k].right = true;
                                    assembled = true;
                                    // Draws a seam from the new part to its base and stores the
                                    // part's world pose in the project entry.
                                    MakeSeam(colls[j].coll.transform, colls[k].coll.transform);
                                    project.parts[j].partPos = colls[j].coll.transform.position;
                                    project.parts[j].partRot = colls[j].coll.transform.rotation;
                                }
                            }

                        }
                        else if (Random.value < 0.5f && project.parts[j].partType != Parts.PartType.Gun)
                        {
                            if (!colls[k].left)
                            {
                                // Left slot: the new part sits on top of the base, shifted left by
                                // half its own width so that its right edge lines up with the base
                                // centre. Example: a part of width 2 gets an x offset of -1.
                                Vector2 pos = colls[k].coll.bounds.center + new Vector3(0, colls[k].coll.bounds.size.y / 2 + colls[j].coll.bounds.size.y / 2, 0) - new Vector3(colls[j].coll.bounds.size.x / 2, 0, 0);
                                if (!Helpers.CheckOverlap(colls[j].coll.bounds, pos))
                                {
                                    colls[j].coll.transform.position = pos;
                                    colls[k].left = true;
                                    assembled = true;
                                    MakeSeam(colls[j].coll.transform, colls[k].coll.transform);
                                    
                                    project.parts[j].partPos = colls[j].coll.transform.position;
                                    project.parts[j].partRot = colls[j].coll.transform.rotation;

                                }
                            }
                        }
                        else
                        {
                            if (!colls[k].right)
                            {
                                // Right slot: the mirror of the left case, shifted right by half
                                // the new part's width.
                                Vector2 pos = colls[k].coll.bounds.center + new Vector3(0, colls[k].coll.bounds.size.y / 2 + colls[j].coll.bounds.size.y / 2, 0) + new Vector3(colls[j].coll.bounds.size.x / 2, 0, 0);
                                if (!Helpers.CheckOverlap(colls[j].coll.bounds, pos))
                                {
                                    colls[j].coll.transform.position = pos;
                                    colls[k].right = true;
                                    assembled = true;
                                    MakeSeam(colls[j].coll.transform, colls[k].coll.transform);

                                    project.parts[j].partPos = colls[j].coll.transform.position;
                                    project.parts[j].partRot = colls[j].coll.transform.rotation;

                                }
                            }
                        }
                        // Stops the scan once the part is placed, so each part attaches to exactly
                        // one base.
                        if (assembled)
                            break;
                    }
                }
            }

            //FIGHTER

            Fighters newFighter = new Fighters();
            newFighter.isPlayer = false;

            //CAmera



            Helpers.SetLayer(9, spawnPoint);
            // The camera centre is the mean position of spawnPoint's direct children, which are
            // the parts. Seams hang under parts and are not counted. Example: parts at x = 0, 1
            // and 2 give x = 1, and z is then set to -1.
            Vector3 center = Vector3.zero;
            int count = 0;
            foreach (Transform child in spawnPoint)
            {
                center += child.position;
                count++;
            }
            center /= count;
            center.z = -1;
            rttCamera.position = center;
            rttCamera.gameObject.SetActive(true);

            newFighter.ava = gm.xml.GetAvatar(rttCamera.GetComponent<Camera>()); //===========Ava
            rttCamera.gameObject.SetActive(true);

            // Maps the instantiated colliders to the part fields by Parts.partType. shield and
            // other are not cleared between passes. When this rival lacks them, they still refer
            // to the previous rival's destroyed part, and Unity's overloaded null test makes the
            // if (shield) and if (other) checks below treat them as absent. On the first pass they
            // are plain null.
            for (int k = 0; k < colls.Count; k++)
            {
                switch (colls[k].coll.GetComponent<Parts>().partType)
                {
                    case Parts.PartType.Wheels:
                        wheels = colls[k].coll.transform;
                        break;
                    case Parts.PartType.Battery:
                        battery = colls[k].coll.transform;
                        break;
                    case Parts.PartType.Gun:
                        gun = colls[k].coll.transform;
                        break;
                    case Parts.PartType.Shield:
                        shield = colls[k].coll.transform;
                        break;
                    case Parts.PartType.Other:
                        other = colls[k].coll.transform;
                        break;
                }
            }
            // The rival's name comes from NamesGenerator for the current locale, in upper case.
            newFighter.robotName = NamesGenerator.gen_robotname(Locale.currentLanguage.ToString()).ToUpper();

            //wheels and health
            newFighter.wheels = new RobotParts();

            Parts wheelsPart = wheels.GetComponent<Parts>();
            // Each part has a 30% chance of starting worn, with its health scaled by 0.91 to 0.99,
            // so health 100 may become 95. The changed value is written both to the fighter's
            // health field and to the part record.
            if(Random.value <= 0.3f)
            {
                wheelsPart.health *= Random.Range(0.91f, 0.99f);
            }

            newFighter.wheelsHealth = wheelsPart.health;

            newFighter.wheels.id = wheelsPart.partID;
            newFighter.wheels.health = wheelsPart.health;
            // Stores the pose local to spawnPoint. StartFight reapplies it under the same parent.
            newFighter.wheels.partPos = wheels.localPosition;
            newFighter.wheels.partRot = wheels.localRotation;
            newFighter.wheels.partScale = wheels.localScale;


            //BATTERY
            newFighter.battery = new RobotParts();

            Parts batteryPart = battery.GetComponent<Parts>();
            if (Random.value <= 0.3f)
            {
                batteryPart.health *= Random.Range(0.91f, 0.99f);
            }

            newFighter.batteryHealth = batteryPart.health;

            newFighter.battery.id = batteryPart.partID;
            newFighter.battery.health = batteryPart.health;
            newFighter.battery.partPos = battery.localPosition;
            newFighter.battery.partRot = battery.localRotation;
            newFighter.battery.partScale = battery.localScale;


            //gun and health
            newFighter.gun = new RobotParts();

            Parts gunPart = gun.GetComponent<Parts>();
            if (Random.value <= 0.3f)
            {
                gunPart.health *= Random.Range(0.91f, 0.99f);
            }
            newFighter.gunHealth = gunPart.health;

            newFighter.gun.id = gunPart.partID;
            newFighter.gun.health = gunPart.health;
            newFighter.gun.partPos = gun.localPosition;
            newFighter.gun.partRot = gun.localRotation;
            newFighter.gun.partScale = gun.localScale;

            //shield and health
            Parts shieldPart = null;
            if (shield)
            {
                newFighter.shield = new RobotParts();

                shieldPart = shield.GetComponent<Parts>();
                if (Random.value <= 0.3f)
                {
                    shieldPart.health *= Random.Range(0.91f, 0.99f);
                }
                newFighter.shieldHealth = shieldPart.health;

                newFighter.shield.id = shieldPart.partID;
                newFighter.shield.health = shieldPart.health;
                newFighter.shield.partPos = shield.localPosition;
                newFighter.shield.partRot = shield.localRotation;
                newFighter.shield.partScale = shield.localScale;
            }

            Parts otherPart = null;
            if (other)
            {
                newFighter.other = new RobotParts();
                otherPart = other.GetComponent<Parts>();
                if (Random.value <= 0.3f)
                {
                    otherPart.health *= Random.Range(0.91f, 0.99f);
                }
                newFighter.otherHealth = otherPart.health;

                newFighter.other.id = otherPart.partID;
                newFighter.other.health = otherPart.health;
                newFighter.other.partPos = other.localPosition;
                newFighter.other.partRot = other.localRotation;
                newFighter.other.partScale = other.localScale;
            }

            //seams
            GameObject[] seams = GameObject.FindGameObjectsWithTag("Seam");
            if(seams.Length > 0)
                newFighter.seams = new Seams[seams.Length];
            for (int k = 0; k < seams.Length; k++)
            {
                newFighter.seams[k] = new Seams();

                // The seam's parent part type decides which part StartFight attaches it to. Its
                // pose is stored local to that part.
                newFighter.seams[k].seamParent = seams[k].GetComponentInParent<Parts>().partType;

                SpriteRenderer tempSps = seams[k].GetComponent<SpriteRenderer>();
                newFighter.seams[k].seamWidth = tempSps.size.x;
                newFighter.seams[k].seamHeight = tempSps.size.y;

                newFighter.seams[k].seamPos = seams[k].transform.localPosition;
                newFighter.seams[k].seamRot = seams[k].transform.localRotation;
                newFighter.seams[k].seamScale = seams[k].transform.localScale;
            }

            //Calculate ratings
            float totalweight = 0;
            float robotMaxHealth = 0;
            float robotCurHealth = 0;
            float resistance = 0;
            float overall = 0;

            if (wheelsPart)
            {
                totalweight += wheelsPart.weight;
                robotCurHealth += wheelsPart.health;
                robotMaxHealth += wheelsPart.maxhealth;
            }
            if(gunPart)
            {
                totalweight += gunPart.weight;
                newFighter.damageRating = gunPart.damage;
                // Fire rate rating is 60 divided by the gun's firerate value. Example: firerate
                // 0.5 gives 120.
                newFighter.firerateRating = 60 / gunPart.firerate;
                newFighter.distanceRating = gunPart.distance;
                robotCurHealth += gunPart.health;
                robotMaxHealth += gunPart.maxhealth;
            }
            else
            {
                newFighter.damageRating = 0;
                newFighter.firerateRating = 0;
                newFighter.distanceRating = 0;
            }
            if (batteryPart)
            {
                totalweight += batteryPart.weight;
                robotCurHealth += batteryPart.health;
                robotMaxHealth += batteryPart.maxhealth;
            }

            if (shieldPart)
            {
                totalweight += shieldPart.weight;
                robotMaxHealth += shieldPart.maxhealth;
            }

            if (otherPart)
            {
                totalweight += otherPart.weight;
                robotCurHealth += otherPart.health;
                robotMaxHealth += otherPart.maxhealth;
            }
            
            newFighter.weightRating = totalweight;

            // Speed is the wheels' speed divided by total weight, so extra parts slow the robot.
            // Example: speed 30 with total weight 6 gives 5.
            newFighter.speedRating = wheelsPart.speed / totalweight;
            // Resistance starts as the health of the non-shield parts. A shield adds its health
            // plus ten times its resistance. Example: parts totalling 200 with a shield of health
            // 40 and resistance 3 give 200 + 40 + 30 = 270.
            resistance = robotCurHealth;
            if (shieldPart)
            {
                robotCurHealth += shieldPart.health;
                resistance = robotCurHealth + shieldPart.resistance * 10;

                newFighter.resistanceRating = resistance;
            }
            else
            {
                newFighter.resistanceRating = robotCurHealth;
            }
            
            // Health percent, now with the shield's current health included in the sum.
            newFighter.healthRating = (robotCurHealth / robotMaxHealth) * 100;

            if (gunPart)
            {
                // Overall rating is (damage * distance / firerate + resistance) / 6, rounded to an
                // int. Example: damage 10, distance 6 and firerate 0.5 give 120, and with
                // resistance 270 the result is (120 + 270) / 6 = 65.
                overall = gunPart.damage * gunPart.distance / gunPart.firerate;
            }
            overall = (overall + resistance) / 6;
            
            newFighter.overallRating = Mathf.RoundToInt(overall);

            fighters.Add(newFighter);
            ChampFightItem newItem = Instantiate(fightItem, content).GetComponent<ChampFightItem>();
            newItem.robotName.text = fighters[i].robotName;
            newItem.robotOverall.text = fighters[i].overallRating.ToString();
            sound.PlayOneShot(newitemClip);
        }

        // Final cleanup, so nothing from the last rival remains under spawnPoint or tempPoint
        // before fights begin.
        foreach (Transform part in spawnPoint)
        {
            Destroy(part.gameObject);
        }

        foreach (Transform part in tempPoint)
        {
            Destroy(part.gameObject);
        }

        // The first stage handler is Draw, enabled together with the "Ready" animation.
        fightButton.onClick.RemoveAllListeners();
        fightButton.onClick.AddListener(delegate { Draw(); });
        anim.SetTrigger("Ready");
    }

    /// <summary>
    /// Joins two parts with a seam sprite running between a point from Helpers.InsideCollider in
    /// each part's collider. It is parented to the first part, so it moves and is destroyed with
    /// that part.
    /// </summary>
    private void MakeSeam(Transform first, Transform second)
    {
        var firstPos = Helpers.InsideCollider(first.GetComponent<PolygonCollider2D>());
        var secondPos = Helpers.InsideCollider(second.GetComponent<PolygonCollider2D>());


        SpriteRenderer seamSpr = Instantiate(seam, firstPos, Quaternion.identity).GetComponent<SpriteRenderer>();
        GameObject seamGo = seamSpr.gameObject;

        // The width is divided by the prefab's x scale so the drawn length matches the world
        // distance. Example: a distance of 3 with localScale.x 0.5 gives size.x 6.
        seamSpr.size = new Vector2(Vector2.Distance(firstPos, secondPos) / seamGo.transform.localScale.x, seamSpr.size.y);

        // Points the sprite's X axis from the first point toward the second.
        seamGo.transform.right = secondPos - firstPos;

        // Parented last. Assigning transform.parent keeps the world pose already set.
        seamGo.transform.parent = first;
    }

    /// <summary>
    /// Shows the head-to-head panels for the current pairing and wires the button to StartFight.
    /// </summary>
    public void Versus()
    {
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        // From round 2 on, the enemy has just won a simulated match. Each present part with health
        // above zero has a 20% chance of losing a random share of its current health.
        if (round > 1)
        {
            //apply wear and tear to enemy

            if (fighters[enemyIndex].wheels != null && fighters[enemyIndex].wheelsHealth > 0 && Random.value < 0.2f)
            {
                // The share is drawn from 0.05 * round to 0.51, so 10% to 51% in round 2 and 15%
                // to 51% in round 3. The share stays below 1, so wear never drops health to zero
                // and never marks the enemy as eliminated.
                fighters[enemyIndex].wheelsHealth -= fighters[enemyIndex].wheelsHealth * Random.Range((0.05f * round), 0.51f);
            }
            if (fighters[enemyIndex].battery != null && fighters[enemyIndex].batteryHealth > 0 && Random.value < 0.2f)
            {
                fighters[enemyIndex].batteryHealth -= fighters[enemyIndex].batteryHealth * Random.Range((0.05f * round), 0.51f);
            }
            if (fighters[enemyIndex].gun != null && fighters[enemyIndex].gunHealth > 0 && Random.value < 0.2f)
            {
                fighters[enemyIndex].gunHealth -= fighters[enemyIndex].gunHealth * Random.Range((0.05f * round), 0.51f);
            }
            if (fighters[enemyIndex].shield != null && fighters[enemyIndex].shieldHealth > 0 && Random.value < 0.2f)
            {
                fighters[enemyIndex].shieldHealth -= fighters[enemyIndex].shieldHealth * Random.Range((0.05f * round), 0.51f);
            }

            if (fighters[enemyIndex].other != null && fighters[enemyIndex].otherHealth > 0 && Random.value < 0.2f)
            {
                fighters[enemyIndex].otherHealth -= fighters[enemyIndex].otherHealth * Random.Range((0.05f * round), 0.51f);
            }

            //recalculate ratings
            float maxHealth = 0;
            float curHealth = 0;

            if (fighters[enemyIndex].wheels != null)
            {
                curHealth += fighters[enemyIndex].wheelsHealth;
                maxHealth += Helpers.GetMaxHealth(fighters[enemyIndex].wheels.id);
            }
            if (fighters[enemyIndex].gun != null)
            {
                curHealth += fighters[enemyIndex].gunHealth;
                maxHealth += Helpers.GetMaxHealth(fighters[enemyIndex].gun.id);
            }
            if (fighters[enemyIndex].battery != null)
            {
                curHealth += fighters[enemyIndex].batteryHealth;
                maxHealth += Helpers.GetMaxHealth(fighters[enemyIndex].battery.id);
            }
            if (fighters[enemyIndex].shield != null)
            {
                curHealth += fighters[enemyIndex].shieldHealth;
                maxHealth += Helpers.GetMaxHealth(fighters[enemyIndex].shield.id);
            }
            if (fighters[enemyIndex].other != null)
            {
                curHealth += fighters[enemyIndex].otherHealth;
                maxHealth += Helpers.GetMaxHealth(fighters[enemyIndex].other.id);
            }

            
            fighters[enemyIndex].healthRating = (curHealth / maxHealth) * 100;
        }

        // Builds a sprite over the whole avatar texture with a centred pivot at 100 pixels per
        // unit. The F0 format prints ratings without decimals.
        versusPlayer.robotAva.sprite = Sprite.Create(fighters[playerIndex].ava, new Rect(0.0f, 0.0f, fighters[playerIndex].ava.width, fighters[playerIndex].ava.height), new Vector2(0.5f, 0.5f), 100.0f); ;
        versusPlayer.robotName.text = fighters[playerIndex].robotName;
        versusPlayer.overallRating.text = $"{fighters[playerIndex].overallRating:F0}";
        versusPlayer.speedRating.text = $"{fighters[playerIndex].speedRating:F0}";
        versusPlayer.damageRating.text = $"{fighters[playerIndex].damageRating:F0}";
        versusPlayer.firerateRating.text = $"{fighters[playerIndex].firerateRating:F0}";
        versusPlayer.distanceRating.text = $"{fighters[playerIndex].distanceRating:F0}";
        versusPlayer.resistanceRating.text = $"{fighters[playerIndex].resistanceRating:F0}";
        versusPlayer.weightRating.text = $"{fighters[playerIndex].weightRating:F0}";
        versusPlayer.healthRating.text = $"{fighters[playerIndex].healthRating:F0}%";
        versusEnemy.robotAva.sprite = Sprite.Create(fighters[enemyIndex].ava, new Rect(0.0f, 0.0f, fighters[enemyIndex].ava.width, fighters[enemyIndex].ava.height), new Vector2(0.5f, 0.5f), 100.0f);
        versusEnemy.robotName.text = fighters[enemyIndex].robotName;
        versusEnemy.overallRating.text = $"{fighters[enemyIndex].overallRating:F0}";
        versusEnemy.speedRating.text = $"{fighters[enemyIndex].speedRating:F0}";
        versusEnemy.damageRating.text = $"{fighters[enemyIndex].damageRating:F0}";
        versusEnemy.firerateRating.text = $"{fighters[enemyIndex].firerateRating:F0}";
        versusEnemy.distanceRating.text = $"{fighters[enemyIndex].distanceRating:F0}";
        versusEnemy.resistanceRating.text = $"{fighters[enemyIndex].resistanceRating:F0}";
        versusEnemy.weightRating.text = $"{fighters[enemyIndex].weightRating:F0}";
        versusEnemy.healthRating.text = $"{fighters[enemyIndex].healthRating:F0}%";

        anim.SetTrigger("Versus");
        sound.PlayOneShot(versusClip);

        fightButton.onClick.RemoveAllListeners();
        fightButton.onClick.AddListener(delegate { StartFight(); });
        fightButton.transform.GetChild(1).GetComponent<Text>().text = Locale.GetDescription("fight").ToUpper();
    }

    /// <summary>
    /// Rebuilds both robots from their Fighters records, applying saved local poses, healths and
    /// seams, then attaches all other parts to each robot's wheels. The enemy goes under spawnPoint
    /// and the player under playerPoint. It starts the fade to fight music and leaves the part
    /// fields pointing at the player's parts for Battle.
    /// </summary>
    public void StartFight()
    {
        StartCoroutine(VolumeIncr(true));
        // Moves the enemy's build point to x = 4.5 and keeps its y and z.
        spawnPoint.position = new Vector3(4.5f, spawnPoint.position.y, spawnPoint.position.z);

        wheels = null;
        // The enemy wheels are first created with the stored local values used as world pose. They
        // are then parented to spawnPoint and given their local position and scale.
        wheels = Instantiate(gm.parts[fighters[enemyIndex].wheels.id], fighters[enemyIndex].wheels.partPos, fighters[enemyIndex].wheels.partRot).transform;
        wheels.parent = spawnPoint.transform;
        wheels.localPosition = fighters[enemyIndex].wheels.partPos;
        wheels.localScale = fighters[enemyIndex].wheels.partScale;
        wheels.GetComponent<Parts>().health = fighters[enemyIndex].wheelsHealth;

        gun = null;
        shield = null;
        battery = null;
        other = null;

        if (fighters[enemyIndex].gun != null)
        {
            // Non-wheel enemy parts are created as children of spawnPoint, the same parent their
            // poses were recorded against in Registration.
            gun = Instantiate(gm.parts[fighters[enemyIndex].gun.id], spawnPoint).transform;
            gun.localPosition = fighters[enemyIndex].gun.partPos;
            gun.localRotation = fighters[enemyIndex].gun.partRot;
            gun.localScale = fighters[enemyIndex].gun.partScale;
            gun.GetComponent<Parts>().health = fighters[enemyIndex].gunHealth;
            // Removing the Rigidbody2D stops the physics engine from moving the part on its own
            // once it hangs under the wheels.
            Destroy(gun.GetComponent<Rigidbody2D>());
        }

        if (fighters[enemyIndex].shield != null)
        {
            shield = Instantiate(gm.parts[fighters[enemyIndex].shield.id], spawnPoint).transform;
            shield.localPosition = fighters[enemyIndex].shield.partPos;
            shield.localRotation = fighters[enemyIndex].shield.partRot;
            shield.localScale = fighters[enemyIndex].shield.partScale;
            shield.GetComponent<Parts>().health = fighters[enemyIndex].shieldHealth;
            Destroy(shield.GetComponent<Rigidbody2D>());

        }

        if (fighters[enemyIndex].battery != null)
        {
            battery = Instantiate(gm.parts[fighters[enemyIndex].battery.id], spawnPoint).transform;
            battery.localPosition = fighters[enemyIndex].battery.partPos;
            battery.localRotation = fighters[enemyIndex].battery.partRot;
            battery.localScale = fighters[enemyIndex].battery.partScale;
            battery.GetComponent<Parts>().health = fighters[enemyIndex].batteryHealth;
            Destroy(battery.GetComponent<Rigidbody2D>());

        }

        if (fighters[enemyIndex].other != null)
        {
            other = Instantiate(gm.parts[fighters[enemyIndex].other.id], spawnPoint).transform;
            other.localPosition = fighters[enemyIndex].other.partPos;
            other.localRotation = fighters[enemyIndex].other.partRot;
            other.localScale = fighters[enemyIndex].other.partScale;
            other.GetComponent<Parts>().health = fighters[enemyIndex].otherHealth;
            Destroy(other.GetComponent<Rigidbody2D>());

        }

        // Recreates each seam under the part of its recorded type. Sprite size is restored before
        // local scale, as it was recorded.
        if (fighters[enemyIndex].seams != null)
        {
            for (int k = 0; k < fighters[enemyIndex].seams.Length; k++)
            {
                Transform tempSeam = null;
                switch (fighters[enemyIndex].seams[k].seamParent)
                {
                    case Parts.PartType.Wheels:
                        tempSeam = Instantiate(seam, wheels).transform;
                        break;
                    case Parts.PartType.Gun:
                        tempSeam = Instantiate(seam, gun).transform;
                        break;
                    case Parts.PartType.Shield:
                        tempSeam = Instantiate(seam, shield).transform;
                        break;
                    case Parts.PartType.Battery:
                        tempSeam = Instantiate(seam, battery).transform;
                        break;
                    case Parts.PartType.Other:
                        tempSeam = Instantiate(seam, other).transform;
                        break;
                }

                tempSeam.localPosition = fighters[enemyIndex].seams[k].seamPos;
                tempSeam.localRotation = fighters[enemyIndex].seams[k].seamRot;
                tempSeam.GetComponent<SpriteRenderer>().size = new Vector2(fighters[enemyIndex].seams[k].seamWidth, fighters[enemyIndex].seams[k].seamHeight);
                tempSeam.localScale = fighters[enemyIndex].seams[k].seamScale;
            }
        }

        // Reparenting under the wheels keeps each part's world pose, so the layout built above is
        // preserved while the parts follow the wheels.
        if (gun)
        {
            gun.parent = wheels;
        }
        if (shield)
        {
            shield.parent = wheels;
        }
        if (battery)
        {
            battery.parent = wheels;
        }
        if (other)
        {
            other.parent = wheels;
        }

        wheels = null;
        // Player robot: the same reconstruction, except that non-wheel parts are created directly
        // as children of the wheels.
        wheels = Instantiate(gm.parts[fighters[playerIndex].wheels.id], fighters[playerIndex].wheels.partPos, fighters[playerIndex].wheels.partRot).transform;
        wheels.parent = playerPoint.transform;
        wheels.localPosition = fighters[playerIndex].wheels.partPos;
        wheels.localScale = fighters[playerIndex].wheels.partScale;
        wheels.GetComponent<Parts>().health = fighters[playerIndex].wheelsHealth;


        gun = null;
        shield = null;
        battery = null;
        other = null;

        if (fighters[playerIndex].gun != null)
        {
            gun = Instantiate(gm.parts[fighters[playerIndex].gun.id], wheels).transform;
            gun.localPosition = fighters[playerIndex].gun.partPos;
            gun.localRotation = fighters[playerIndex].gun.partRot;
            gun.localScale = fighters[playerIndex].gun.partScale;
            gun.GetComponent<Parts>().health = fighters[playerIndex].gunHealth;
            Destroy(gun.GetComponent<Rigidbody2D>());
        }

        if (fighters[playerIndex].shield != null)
        {
            shield = Instantiate(gm.parts[fighters[playerIndex].shield.id], wheels).transform;
            shield.localPosition = fighters[playerIndex].shield.partPos;
            shield.localRotation = fighters[playerIndex].shield.partRot;
            shield.localScale = fighters[playerIndex].shield.partScale;
            shield.GetComponent<Parts>().health = fighters[playerIndex].shieldHealth;
            Destroy(shield.GetComponent<Rigidbody2D>());

        }

        if (fighters[playerIndex].battery != null)
        {
            battery = Instantiate(gm.parts[fighters[playerIndex].battery.id], wheels).transform;
            battery.localPosition = fighters[playerIndex].battery.partPos;
            battery.localRotation = fighters[playerIndex].battery.partRot;
            battery.localScale = fighters[playerIndex].battery.partScale;
            battery.GetComponent<Parts>().health = fighters[playerIndex].batteryHealth;
            Destroy(battery.GetComponent<Rigidbody2D>());

        }

        if (fighters[playerIndex].other != null)
        {
            other = Instantiate(gm.parts[fighters[playerIndex].other.id], wheels).transform;
            other.localPosition = fighters[playerIndex].other.partPos;
            other.localRotation = fighters[playerIndex].other.partRot;
            other.localScale = fighters[playerIndex].other.partScale;
            other.GetComponent<Parts>().health = fighters[playerIndex].otherHealth;
            Destroy(other.GetComponent<Rigidbody2D>());

        }

        if (fighters[playerIndex].seams != null)
        {
            for (int k = 0; k < fighters[playerIndex].seams.Length; k++)
            {
                Transform tempSeam = null;
                switch (fighters[playerIndex].seams[k].seamParent)
                {
                    case Parts.PartType.Wheels:
                        tempSeam = Instantiate(seam, wheels).transform;
                        break;
                    case Parts.PartType.Gun:
                        tempSeam = Instantiate(seam, gun).transform;
                        break;
                    case Parts.PartType.Shield:
                        tempSeam = Instantiate(seam, shield).transform;
                        break;
                    case Parts.PartType.Battery:
                        tempSeam = Instantiate(seam, battery).transform;
                        break;
                    case Parts.PartType.Other:
                        tempSeam = Instantiate(seam, other).transform;
                        break;
                }

                tempSeam.localPosition = fighters[playerIndex].seams[k].seamPos;
                tempSeam.localRotation = fighters[playerIndex].seams[k].seamRot;
                tempSeam.GetComponent<SpriteRenderer>().size = new Vector2(fighters[playerIndex].seams[k].seamWidth, fighters[playerIndex].seams[k].seamHeight);
                tempSeam.localScale = fighters[playerIndex].seams[k].seamScale;
            }
        }

        // Resets the wheels to playerPoint's origin, which carries the attached parts and seams
        // with them.
        wheels.localPosition = Vector3.zero;

        if (gun)
        {
            gun.parent = wheels;
        }
        if (shield)
        {
            shield.parent = wheels;
        }
        if (battery)
        {
            battery.parent = wheels;
        }
        if (other)
        {
            other.parent = wheels;
        }

        // Puts the player's whole hierarchy on layer 11.
        Helpers.SetLayer(11, playerPoint);

        anim.SetTrigger("Fight");

        // No new listener is added here, so the button shows "next" but does nothing until another
        // stage wires it.
        fightButton.onClick.RemoveAllListeners();
        fightButton.transform.GetChild(1).GetComponent<Text>().text = Locale.GetDescription("next").ToUpper();
    }

    /// <summary>
    /// Hands control to the player. It enables both controllers and the on-screen controls, hides
    /// the bracket UI, binds each existing player part's controller to PlayerController and tags
    /// that part "Player". It relies on the part fields that StartFight left pointing at the
    /// player's robot.
    /// </summary>
    public void Battle()
    {
        player.enabled = true;
        enemy.enabled = true;
        playerControls.SetActive(true);

        champBlock.SetActive(false);

        if (wheels)
        {
            player.wheelsCtrl = wheels.gameObject.GetComponent<WheelController>();
            wheels.gameObject.tag = "Player";
            player.wheelsCtrl.enabled = true;
        }

        if (gun)
        {
            player.gunCtrl = gun.gameObject.GetComponent<GunController>();
            gun.gameObject.tag = "Player";
            // This controller is enabled through gm.player, while the other parts go through the
            // player field. The shield's controller is assigned but not enabled here.
            gm.player.gunCtrl.enabled = true;
        }

        if (shield)
        {
            player.shieldCtrl = shield.gameObject.GetComponent<ShieldController>();
            shield.gameObject.tag = "Player";
        }

        if (battery)
        {
            player.batteryCtrl = battery.gameObject.GetComponent<BatteryController>();
            battery.gameObject.tag = "Player";
            player.batteryCtrl.enabled = true;
        }

        if (other)
        {
            player.otherCtrl = other.gameObject.GetComponent<OtherController>();
            other.gameObject.tag = "Player";
            player.otherCtrl.enabled = true;
        }

        // Called after all part controllers are assigned.
        player.SetCurrentHealth();
    }

    /// <summary>
    /// Starts the draw for the current round. It titles the stage by round, plays "Draw" only in
    /// round 1, clears the list and runs DrawProcess.
    /// </summary>
    public void Draw()
    {
        fightTitle.text = Locale.GetDescription("champStage" + round).ToUpper();

        anim.ResetTrigger("Ready");

        if (round == 1)
        {
            anim.SetTrigger("Draw");
        }

        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
        StartCoroutine(DrawProcess());
    }

    /// <summary>
    /// Shows the bracket after a won round. The title uses round - 1 because Win has already
    /// incremented round. It resets the Ready and Fight triggers before playing "Win".
    /// </summary>
    public void DrawDead()
    {
        fightTitle.text = Locale.GetDescription("champStage" + (round - 1)).ToUpper();

        anim.ResetTrigger("Ready");
        anim.ResetTrigger("Fight");
        anim.SetTrigger("Win");

        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }
        StartCoroutine(DrawDeadProcess());
    }

    IEnumerator DrawProcess()
    {
        // Gives the rows destroyed by the caller time to go before the new rows appear.
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(1);

        // Shuffles only in round 1. Later rounds keep the survivors' order, so winners of
        // neighbouring pairs meet.
        if (round == 1)
        {
            //shuffle list
            var tempCount = fighters.Count;
            // Fisher-Yates shuffle. Position i swaps with a random index from i to the last one,
            // because Random.Range on ints excludes its upper bound, which gives every order equal
            // odds.
            for (int i = 0; i < tempCount - 1; i++)
            {
                var k = Random.Range(i, tempCount);
                var temp = fighters[i];
                fighters[i] = fighters[k];
                fighters[k] = temp;
            }
        }

        // Steps two at a time over the pairs (0,1), (2,3) and so on. It needs an even count, which
        // holds for 8, 4 and 2 fighters.
        for (int i = 0; i < fighters.Count; i++, i++)
        {
            sound.PlayOneShot(newitemClip);
            PlayoffItem newplayoffItem = Instantiate(playoffItem, content).GetComponent<PlayoffItem>();
            newplayoffItem.fighterOneName.text = fighters[i].robotName;
            newplayoffItem.fighterOneOverall.text = $"{fighters[i].overallRating:F0}";

            // Whichever side of a pair is the player sets playerIndex and enemyIndex and gets a
            // green name.
            if (fighters[i].isPlayer)
            {
                newplayoffItem.fighterOneName.color = Color.green;
                playerIndex = i;
                enemyIndex = i + 1;
            }

            newplayoffItem.fighterTwoName.text = fighters[i + 1].robotName;
            newplayoffItem.fighterTwoOverall.text = $"{fighters[i + 1].overallRating:F0}";

            if (fighters[i + 1].isPlayer)
            {
                newplayoffItem.fighterTwoName.color = Color.green;
                playerIndex = i + 1;
                enemyIndex = i;
            }

            yield return new WaitForSeconds(0.5f);
        }

        anim.SetTrigger("Ready");

        fightButton.onClick.RemoveAllListeners();
        // After the listing, the button leads to Versus for the pairing just found.
        fightButton.onClick.AddListener(delegate { Versus(); });
        fightButton.transform.GetChild(1).GetComponent<Text>().text = Locale.GetDescription("next").ToUpper();
    }

    /// <summary>
    /// Lists the pairings as they stood before elimination, shows losers in black, then prunes them
    /// from the bracket.
    /// </summary>
    IEnumerator DrawDeadProcess()
    {
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(1);


        for (int i = 0; i < fighters.Count; i++, i++)
        {
            sound.PlayOneShot(newitemClip);
            PlayoffItem newplayoffItem = Instantiate(playoffItem, content).GetComponent<PlayoffItem>();
            newplayoffItem.fighterOneName.text = fighters[i].robotName;
            newplayoffItem.fighterOneOverall.text = $"{fighters[i].overallRating:F0}";

            if (fighters[i].isPlayer)
            {
                newplayoffItem.fighterOneName.color = Color.green;
                playerIndex = i;
                enemyIndex = i + 1;
            }

            // Black is applied after green, so any eliminated name shows black.
            if (fighters[i].wheelsHealth <= 0)
            {
                newplayoffItem.fighterOneName.color = Color.black;
                
            }

            newplayoffItem.fighterTwoName.text = fighters[i + 1].robotName;
            newplayoffItem.fighterTwoOverall.text = $"{fighters[i + 1].overallRating:F0}";

            if (fighters[i + 1].isPlayer)
            {
                newplayoffItem.fighterTwoName.color = Color.green;
                playerIndex = i + 1;
                enemyIndex = i;
            }

            if (fighters[i + 1].wheelsHealth <= 0)
            {
                newplayoffItem.fighterTwoName.color = Color.black;
            }

            yield return new WaitForSeconds(0.5f);
        }

        // Removes eliminated fighters in place. i-- revisits the index the next entry shifted
        // into. Order is kept, so survivors at old indices 1, 2, 5 and 7 become 0 to 3 and pair 1
        // against 2 and 5 against 7. playerIndex from the listing still uses old indices until the
        // next DrawProcess recomputes it.
        for (int i = 0; i < fighters.Count; i++)
        {
            if (fighters[i].wheelsHealth <= 0)
            {
                fighters.RemoveAt(i);
                i--;
            }
            
        }

        // The button leads back to Draw for the next round.
        fightButton.onClick.RemoveAllListeners();
        fightButton.onClick.AddListener(delegate { Draw(); });
        fightButton.transform.GetChild(1).GetComponent<Text>().text = Locale.GetDescription("next").ToUpper();
    }

    /// <summary>
    /// Crossfades the two music sources by 0.01 per frame until the outgoing source reaches zero;
    /// AudioSource.volume is clamped to 0 to 1. Example: menu music at 0.5 takes about 50 frames,
    /// and fight music ends near 0.5, mirroring the outgoing level.
    /// </summary>
    IEnumerator VolumeIncr(bool isFightMusic)
    {

        if (isFightMusic)
        {
            fightMusic.volume = 0;
            // Fight music is started only if it is not already playing. The menu source keeps
            // playing at volume 0.
            if (!fightMusic.isPlaying)
            {
                fightMusic.Play();
            }
            while (menuMusic.volume > 0)
            {
                menuMusic.volume -= 0.01f;
                fightMusic.volume += 0.01f;

                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            // Reverse direction. Menu music is not restarted here, only faded back up.
            menuMusic.volume = 0;

            while (fightMusic.volume > 0)
            {
                fightMusic.volume -= 0.01f;
                menuMusic.volume += 0.01f;

                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Called after the player wins a fight. It stops the battle, saves the robot's state and
    /// clears the arena. It then either finishes the event after the third win or simulates the
    /// rest of the round and shows the results.
    /// </summary>
    public void Win()
    {
        StartCoroutine(VolumeIncr(false));

        round++;
        player.enabled = false;
        gm.player.RobotShootOff();
        gm.player.RobotShieldOff();
        enemy.enabled = false;
        enemy.ShieldOff();
        playerControls.SetActive(false);

        // Must run before playerPoint is cleared below, because it reads the player's parts and
        // seams.
        SaveRobot();

        //Overwrite the player's entry for future enemies
        fighters[playerIndex].ava = gm.xml.LoadAvatarTexture(gm.xml.tbotxml.activeRobot.avaFile);//===========AVA
        fighters[playerIndex].wheels = gm.xml.tbotxml.activeRobot.wheels;
        fighters[playerIndex].battery = gm.xml.tbotxml.activeRobot.battery;
        fighters[playerIndex].gun = gm.xml.tbotxml.activeRobot.gun;
        fighters[playerIndex].shield = gm.xml.tbotxml.activeRobot.shield;
        fighters[playerIndex].other = gm.xml.tbotxml.activeRobot.other;
        fighters[playerIndex].wheelsHealth = gm.xml.tbotxml.activeRobot.wheelsHealth;
        fighters[playerIndex].batteryHealth = gm.xml.tbotxml.activeRobot.batteryHealth;
        fighters[playerIndex].gunHealth = gm.xml.tbotxml.activeRobot.gunHealth;
        fighters[playerIndex].shieldHealth = gm.xml.tbotxml.activeRobot.shieldHealth;
        fighters[playerIndex].otherHealth = gm.xml.tbotxml.activeRobot.otherHealth;
        fighters[playerIndex].seams = gm.xml.tbotxml.activeRobot.seams;

        fighters[playerIndex].damageRating = gm.xml.tbotxml.activeRobot.damageRating;
        fighters[playerIndex].distanceRating = gm.xml.tbotxml.activeRobot.distanceRating;
        fighters[playerIndex].firerateRating = gm.xml.tbotxml.activeRobot.firerateRating;
        fighters[playerIndex].healthRating = gm.xml.tbotxml.activeRobot.healthRating;
        fighters[playerIndex].overallRating = gm.xml.tbotxml.activeRobot.overallRating;
        fighters[playerIndex].resistanceRating = gm.xml.tbotxml.activeRobot.resistanceRating;
        fighters[playerIndex].speedRating = gm.xml.tbotxml.activeRobot.speedRating;
        fighters[playerIndex].weightRating = gm.xml.tbotxml.activeRobot.weightRating;


        // Clears both robots and loose debris: objects tagged "DroppedPart" and any collider on
        // the "Parts" layer within 30 units of this object.
        foreach (Transform part in playerPoint)
        {
            Destroy(part.gameObject);
        }

        foreach (Transform part in spawnPoint)
        {
            Destroy(part.gameObject);
        }

        //remove extra colliders
        GameObject[] parts = GameObject.FindGameObjectsWithTag("DroppedPart");
        for(int i = 0; i < parts.Length; i++)
        {
            Destroy(parts[i]);
        }

        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, 30f, LayerMask.GetMask("Parts"));
        for (int i = 0; i < hitColliders.Length; i++)
        {
            Destroy(hitColliders[i].gameObject);
        }

        // round is 4 only after the third win, which makes the player champion.
        if (round == 4)
        {
            completePlace.text = Locale.GetDescription("champComplete" + round);
            completeAwards.text = string.Empty;
            var amount = 0;
            // Random.Range on ints excludes the upper bound. Area 1 grants 1 to 2 trashbots, 20 to
            // 29 repair kits and 30 to 49 coins; area 2 grants 1 to 5, 20 to 59 and 30 to 99.
            // Amounts go into the save data and into rich-text award lines.
            amount = Random.Range(1, areaID * 3);
            if (amount > 0)
            {
                completeAwards.text += "<color=#1DF591>" + Locale.GetDescription("trashbots") + " (x" + amount + ")</color>\r\n";
                gm.xml.tbotxml.bots += amount;
            }

            amount = 0;
            amount = Random.Range(20, areaID * 30);
            if (amount > 0)
            {
                completeAwards.text += "<color=#92DDFF>" + Locale.GetDescription("repairkits") + " (x" + amount + ")</color>\r\n";
                gm.xml.tbotxml.repairKits += amount;
            }
            amount = 0;
            amount = Random.Range(30, areaID * 50);
            if (amount > 0)
            {
                completeAwards.text += "<color=#FFC500>" + Locale.GetDescription("coins") + " (x" + amount + ")</color>\r\n";
                gm.xml.tbotxml.coins += amount;
            }

            int awardid = 0;
            // Helpers.GetChampAward picks the part award, and Helpers.NoPart means none. The part
            // is added at its full max health.
            awardid = Helpers.GetChampAward(areaID, round, "Fight");
            if (awardid != Helpers.NoPart)
            {
                completeAwards.text += "<color=#FDA439>" + Locale.GetDescription("itemname" + awardid) + "</color>";
                gm.xml.MyPartsAdd(awardid, Helpers.GetMaxHealth(awardid), 1);
            }

            // Per-area best round, only ever raised.
            switch (areaID)
            {
                case 1:
                    if (gm.xml.tbotxml.champFight1 < round)
                    {
                        gm.xml.tbotxml.champFight1 = round;
                    }
                    break;
                case 2:
                    if (gm.xml.tbotxml.champFight2 < round)
                    {
                        gm.xml.tbotxml.champFight2 = round;
                    }
                    break;
                case 3:
                    if (gm.xml.tbotxml.champFight3 < round)
                    {
                        gm.xml.tbotxml.champFight3 = round;
                    }
                    break;
                case 4:
                    if (gm.xml.tbotxml.champFight4 < round)
                    {
                        gm.xml.tbotxml.champFight4 = round;
                    }
                    break;
            }

            gm.xml.Save();
            completePanel.SetActive(true);
        }
        else
        {
            champBlock.SetActive(true);

            // Not champion yet. The current enemy is marked eliminated, Simulation settles the
            // other pairings and DrawDead shows the results.
            fighters[enemyIndex].wheelsHealth = 0;

            Simulation();

            DrawDead();
        }
    }
    /// <summary>
    /// Ends the event after a lost fight. It clears the active robot from the save data, grants
    /// chance rewards that grow with the round reached, tries the part award, records the best
    /// round and saves.
    /// </summary>
    public void Lose()
    {
        StartCoroutine(VolumeIncr(false));

        enemy.enabled = false;
        // The robot is removed from the save data, and gm.xml.Save below makes that permanent.
        gm.xml.tbotxml.activeRobot = null;

        completePlace.text = Locale.GetDescription("champComplete" + round);
        completeAwards.text = string.Empty;
        
        var amount = 0;
        // Each reward has probability 0.25 * round: 25% in round 1, 50% in round 2 and 75% in
        // round 3.
        if (Random.value <= 0.25f * round)
        {
            amount = 0;
            // Gives 0 to areaID - 1 trashbots. In area 1 this is always 0, so the amount > 0 guard
            // skips the line.
            amount = Random.Range(0, areaID);
            if (amount > 0)
            {
                completeAwards.text += "<color=#1DF591>" + Locale.GetDescription("trashbots") + " (x" + amount + ")</color>\r\n";
                gm.xml.tbotxml.bots += amount;
            }
        }
        
        if (Random.value <= 0.25f * round)
        {
            amount = 0;
            // Repair kits run 3 to areaID * 15 - 1, so 3 to 14 in area 1. Coins below run 5 to 14
            // in area 1.
            amount = Random.Range(3, areaID * 15);
            if (amount > 0)
            {
                completeAwards.text += "<color=#92DDFF>" + Locale.GetDescription("repairkits") + " (x" + amount + ")</color>\r\n";
                gm.xml.tbotxml.repairKits += amount;
            }
        }

        if (Random.value <= 0.25f * round)
        {
            amount = 0;
            amount = Random.Range(5, areaID * 15);
            if (amount > 0)
            {
                completeAwards.text += "<color=#FFC500>" + Locale.GetDescription("coins") + " (x" + amount + ")</color>\r\n";
                gm.xml.tbotxml.coins += amount;
            }
        }

        int awardid = 0;
        awardid = Helpers.GetChampAward(areaID, round, "Fight");
        if (awardid != Helpers.NoPart)
        {
            completeAwards.text += "<color=#FDA439>" + Locale.GetDescription("itemname" + awardid) + "</color>";
            gm.xml.MyPartsAdd(awardid, Helpers.GetMaxHealth(awardid), 1);
        }

        // Shows "---" when no reward line was added.
        if (completeAwards.text == string.Empty)
        {
            completeAwards.text = "<color=#FDA439>---</color>";
        }

        // Records the round lost in as the area's best only if it is higher than the stored value.
        switch (areaID)
        {
            case 1:
                if (gm.xml.tbotxml.champFight1 < round)
                {
                    gm.xml.tbotxml.champFight1 = round;
                }
                break;
            case 2:
                if (gm.xml.tbotxml.champFight2 < round)
                {
                    gm.xml.tbotxml.champFight2 = round;
                }
                break;
            case 3:
                if (gm.xml.tbotxml.champFight3 < round)
                {
                    gm.xml.tbotxml.champFight3 = round;
                }
                break;
            case 4:
                if (gm.xml.tbotxml.champFight4 < round)
                {
                    gm.xml.tbotxml.champFight4 = round;
                }
                break;
        }

        gm.xml.Save();
        completePanel.SetActive(true);
    }

    /// <summary>
    /// Settles every pairing except the player's by setting the loser's wheelsHealth to 0. When
    /// fighters[i] has the higher overall rating, fighters[i] is eliminated with probability 0.85
    /// and fighters[i+1] with 0.15. Otherwise, ties included, fighters[i+1] is eliminated with 0.85
    /// and fighters[i] with 0.15.
    /// </summary>
    void Simulation()
    {
        for(int i = 0; i < fighters.Count; i++, i++)
        {
            // The player's pair is skipped because Win has already marked that enemy eliminated.
            if(fighters[i].isPlayer || fighters[i + 1].isPlayer)
            {
                continue;
            }

            if(fighters[i].overallRating > fighters[i + 1].overallRating)
            {
                if(Random.value <= 0.15f)
                {
                    fighters[i + 1].wheelsHealth = 0;
                }
                else
                {
                    fighters[i].wheelsHealth = 0;
                }
            }
            else
            {
                if (Random.value <= 0.15f)
                {
                    fighters[i].wheelsHealth = 0;
                }
                else
                {
                    fighters[i + 1].wheelsHealth = 0;
                }
            }
        }
    }

    /// <summary>
    /// Returns to the garage by setting the loader's target level and back flag, then loading the
    /// "Loading" scene.
    /// </summary>
    public void ToGarage()
    {
        completePanel.SetActive(false);
        Loader loader = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>();
        loader.level = "Garage";
        loader.back = true;
        SceneManager.LoadScene("Loading");
    }

    /// <summary>
    /// Writes the player's post-fight state into activeRobot and saves: part healths, removal of
    /// lost parts, a fresh avatar, the current seams and recomputed ratings. The rating formulas
    /// match Registration, but weights and stats come from Helpers lookups by part id.
    /// </summary>
    public void SaveRobot()
    {
        //save status of parts
        gm.xml.tbotxml.activeRobot.wheelsHealth = player.wheelsHealth;
        gm.xml.tbotxml.activeRobot.gunHealth = player.gunHealth;
        gm.xml.tbotxml.activeRobot.shieldHealth = player.shieldHealth;
        gm.xml.tbotxml.activeRobot.batteryHealth = player.batteryHealth;
        gm.xml.tbotxml.activeRobot.otherHealth = player.otherHealth;

        // A null controller means the part is gone, so its record is set to null and the robot is
        // saved without it.
        if(player.wheelsCtrl != null)
        {
            gm.xml.tbotxml.activeRobot.wheels.health = player.wheelsHealth;
        }
        else
        {
            gm.xml.tbotxml.activeRobot.wheels = null;
        }

        if (player.gunCtrl != null)
        {
            gm.xml.tbotxml.activeRobot.gun.health = player.gunHealth;
        }
        else
        {
            gm.xml.tbotxml.activeRobot.gun = null;
        }

        if (player.shieldCtrl != null)
        {
            gm.xml.tbotxml.activeRobot.shield.health = player.shieldHealth;
        }
        else
        {
            gm.xml.tbotxml.activeRobot.shield = null;
        }

        if (player.batteryCtrl != null)
        {
            gm.xml.tbotxml.activeRobot.battery.health = player.batteryHealth;
        }
        else
        {
            gm.xml.tbotxml.activeRobot.battery = null;
        }

        if (player.otherCtrl != null)
        {
            gm.xml.tbotxml.activeRobot.other.health = player.otherHealth;
        }
        else
        {
            gm.xml.tbotxml.activeRobot.other = null;
        }

        //Save new avatar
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
        center.z = -1;
        rttCamera.position = center;
        rttCamera.gameObject.SetActive(true);
        gm.xml.SaveAvatar(gm.xml.GetAvatar(rttCamera.GetComponent<Camera>()), gm.xml.tbotxml.activeRobot.avaFile); //==========AVA
        rttCamera.gameObject.SetActive(false);

        // GetComponentsInChildren without includeInactive returns only active renderers. They are
        // then filtered to those tagged "Seam".
        SpriteRenderer[] seams = playerPoint.GetComponentsInChildren<SpriteRenderer>();
        List<GameObject> compareSeams = new List<GameObject>();

        for (int i = 0; i < seams.Length; i++)
        {
            if (seams[i].gameObject.CompareTag("Seam"))
            {
                compareSeams.Add(seams[i].gameObject);
            }
        }
        
        GameObject[] newSeams = compareSeams.ToArray();
        // Stores null rather than an empty array when no seams remain.
        if (newSeams.Length > 0)
        {
            gm.xml.tbotxml.activeRobot.seams = new Seams[newSeams.Length];
        }
        else
        {
            gm.xml.tbotxml.activeRobot.seams = null;
        }

        for (int i = 0; i < newSeams.Length; i++)
        {
            gm.xml.tbotxml.activeRobot.seams[i] = new Seams();
            gm.xml.tbotxml.activeRobot.seams[i].seamParent = newSeams[i].GetComponentInParent<Parts>().partType;
            SpriteRenderer tempSps = newSeams[i].GetComponent<SpriteRenderer>();
            gm.xml.tbotxml.activeRobot.seams[i].seamWidth = tempSps.size.x;
            gm.xml.tbotxml.activeRobot.seams[i].seamHeight = tempSps.size.y;

            gm.xml.tbotxml.activeRobot.seams[i].seamPos = newSeams[i].transform.localPosition;
            gm.xml.tbotxml.activeRobot.seams[i].seamRot = newSeams[i].transform.localRotation;
            gm.xml.tbotxml.activeRobot.seams[i].seamScale = newSeams[i].transform.localScale;
        }


        //Calculate ratings
        float totalweight = 0;
        float maxHealth = 0;
        float curHealth = 0;
        

        if (player.wheelsCtrl != null)
        {
            totalweight += Helpers.GetPartWeight(gm.xml.tbotxml.activeRobot.wheels.id);
            curHealth += player.wheelsHealth;
            maxHealth += Helpers.GetMaxHealth(gm.xml.tbotxml.activeRobot.wheels.id);
        }

        if (player.gunCtrl != null)
        {
            totalweight += Helpers.GetPartWeight(gm.xml.tbotxml.activeRobot.gun.id);
            gm.xml.tbotxml.activeRobot.damageRating = Helpers.GetPartDamage(gm.xml.tbotxml.activeRobot.gun.id);
            gm.xml.tbotxml.activeRobot.firerateRating = 60 / Helpers.GetPartFirerate(gm.xml.tbotxml.activeRobot.gun.id);
            gm.xml.tbotxml.activeRobot.distanceRating = Helpers.GetPartDistance(gm.xml.tbotxml.activeRobot.gun.id);
            curHealth += player.gunHealth;
            maxHealth += Helpers.GetMaxHealth(gm.xml.tbotxml.activeRobot.gun.id);
        }
        else
        {
            gm.xml.tbotxml.activeRobot.damageRating = 0;
            gm.xml.tbotxml.activeRobot.firerateRating = 0;
            gm.xml.tbotxml.activeRobot.distanceRating = 0;
        }
        
        if (player.batteryCtrl != null)
        {
            totalweight += Helpers.GetPartWeight(gm.xml.tbotxml.activeRobot.battery.id);
            curHealth += player.batteryHealth;
            maxHealth += Helpers.GetMaxHealth(gm.xml.tbotxml.activeRobot.battery.id);
        }

        if (player.shieldCtrl != null)
        {
            totalweight += Helpers.GetPartWeight(gm.xml.tbotxml.activeRobot.shield.id);
            maxHealth += Helpers.GetMaxHealth(gm.xml.tbotxml.activeRobot.shield.id);
        }

        if (player.otherCtrl != null)
        {
            totalweight += Helpers.GetPartWeight(gm.xml.tbotxml.activeRobot.other.id);
            curHealth += player.otherHealth;
            maxHealth += Helpers.GetMaxHealth(gm.xml.tbotxml.activeRobot.other.id);
        }

        gm.xml.tbotxml.activeRobot.weightRating = totalweight;

        // Speed divides the wheels' speed, looked up by the wheels record's id, by total weight.
        gm.xml.tbotxml.activeRobot.speedRating = Helpers.GetPartSpeed(gm.xml.tbotxml.activeRobot.wheels.id) / totalweight;
        float resistance = curHealth;
        if (player.shieldCtrl != null)
        {
            curHealth += player.shieldHealth;
            resistance = curHealth + Helpers.GetPartResistance(gm.xml.tbotxml.activeRobot.shield.id) * 10;

            gm.xml.tbotxml.activeRobot.resistanceRating = resistance;
        }
        else
        {
            gm.xml.tbotxml.activeRobot.resistanceRating = curHealth;
        }
        gm.xml.tbotxml.activeRobot.healthRating = (curHealth / maxHealth) * 100;

        float overall = 0;
        if (player.gunCtrl != null)
        {
            overall = Helpers.GetPartDamage(gm.xml.tbotxml.activeRobot.gun.id) * Helpers.GetPartDistance(gm.xml.tbotxml.activeRobot.gun.id) / Helpers.GetPartFirerate(gm.xml.tbotxml.activeRobot.gun.id);
        }
        // Overall rating is (damage * distance / firerate + resistance) / 6, rounded, as in
        // Registration.
        overall = (overall + resistance) / 6;
        gm.xml.tbotxml.activeRobot.overallRating = Mathf.RoundToInt(overall);

        gm.xml.Save();
    }

    /// <summary>
    /// Per-competitor record. Healths are kept in floats apart from the part records, and a null
    /// part record means the fighter lacks that part. A wheelsHealth of 0 marks elimination in the
    /// draw.
    /// </summary>
    public class Fighters
    {
        public bool isPlayer;
        public Texture2D ava;
        public string robotName;
        public float wheelsHealth;
        public float gunHealth;
        public float shieldHealth;
        public float batteryHealth;
        public float otherHealth;

        //RATINGS
        public float overallRating;
        public float speedRating;
        public float damageRating;
        public float firerateRating;
        public float distanceRating;
        public float resistanceRating;
        public float weightRating;
        public float healthRating;

        public RobotParts wheels;
        public RobotParts gun;
        public RobotParts shield;
        public RobotParts battery;
        public RobotParts other;

        /// <summary>
        /// Null when the robot has no seams. StartFight checks for this before recreating them.
        /// </summary>
        public Seams[] seams;
    }

}
