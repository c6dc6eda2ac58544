/*
 * Runs one enemy in one of two modes: a fixed base whose turret aims and fires at the player, or a
 * robot built from child part controllers (battery, gun, shield, wheels, other). Start copies each
 * part's health and stats from its Parts component into fields here, and Update uses them each
 * frame to drive the wheel motors, play dust and engine sounds, aim and fire the gun, run a timed
 * patrol and switch the shield with player detection. TakeDamage is the single entry for hits: it
 * lowers the struck part's health, marks damage when the part first drops below half, and breaks
 * the part off at zero. A destroyed battery calls Die, destroyed wheels call WheelsDie and a
 * destroyed gun calls Runaway, while base and turret losses ask the UI to check for a win.
 * Movement state (moving, runaway, horizontal), the fire, move and stop timers, playerDetected and
 * the shield resistance are shared between Update, TakeDamage and the shield coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    [Header("Enemy Robot")]
    public BatteryController batteryCtrl;
    public GunController gunCtrl;
    public WheelController wheelsCtrl;
    public ShieldController shieldCtrl;

    public OtherController otherCtrl;

    [Header("Enemy Shield")]
    private float maxResistance;
    /// <summary>
    /// After the shield breaks it stays down for a random time between reloadTime and 1.5 times
    /// reloadTime.
    /// </summary>
    private float reloadTime;
    private float currentResistance;
    /// <summary>
    /// Only becomes true when a shield controller exists; Update compares it with playerDetected to
    /// decide whether to call ShieldOn or ShieldOff.
    /// </summary>
    private bool shieldWorking;

    public ParticleSystem iskri;

    private Rigidbody2D wheelsRB;
    /// <summary>
    /// Time.time after which a new patrol leg may begin; timetoStop is the time at which the
    /// current leg ends.
    /// </summary>
    private float timetoMove;
    private float timetoStop;
    private Transform wheelsTransform;
    /// <summary>
    /// Drive input for the wheel motors, turned into motor speed as horizontal times the wheels'
    /// speed: -0.5 while patrolling or closing in, 1 while running away, 0 when stopped.
    /// </summary>
    private float horizontal;

    [Header("Enemy Other")]
    public GameObject otherPrefab;

    [Header("Base")]
    public GameObject turret;
    public GameObject turretBase;
    public GameObject baseDoor;
    public Transform turretRotator;
    public Transform bulletPoint;
    public ParticleSystem flash;

    public Animator anim;

    public _2dxFX_EnergyBar turretBar;
    public _2dxFX_EnergyBar baseBar;

    /// <summary>
    /// Chooses the mode: true uses the turret, base door and the two bars; false looks up the robot
    /// part controllers in Start.
    /// </summary>
    public bool isBase;



    [Header("Misc")]
    public GameObject bullet;
    /// <summary>
    /// On death a champion calls champFight.Win and only disables this component, while any other
    /// enemy is destroyed after three seconds.
    /// </summary>
    public bool isChamp;

    [Header("Audio")]
    public AudioSource sound;
    public AudioClip fireSound;
    public AudioClip meleeSound;
    public AudioClip explosionSoundSmall;
    public AudioClip explosionSoundBig;

    [Header("Particles")]
    public ParticleSystem explosionSmall;
    public ParticleSystem explosionBig;
    public ParticleSystem destroyPart;
    public ParticleSystem smoke;

    /// <summary>
    /// Reset at the start of every TakeDamage call; true when the struck part was at or above half
    /// health before the hit, so the decal and smoke appear only on the hit that crosses the half
    /// mark.
    /// </summary>
    private bool halfDamage;

    /// <summary>
    /// Written each frame by the gun's player search; while the gun is destroyed that search is
    /// skipped and this keeps its last value.
    /// </summary>
    private bool playerDetected;

    /// <summary>
    /// Set by Runaway and cleared in Update once the wheels are back within 0.1 units of this
    /// object along x.
    /// </summary>
    private bool runaway;

    private bool moving;

    /// <summary>
    /// Restricts every player search in this class to colliders on the "Player" layer.
    /// </summary>
    private LayerMask mask;

    /// <summary>
    /// Shared by the turret and the gun; each shot pushes it forward by a random interval between
    /// fireRate and twice fireRate.
    /// </summary>
    private float timetoFire;

    [Header("Current Health")]
    [HideInInspector]
    public float batteryHealth = 100;
    [HideInInspector]
    public float gunHealth = 100;
    [HideInInspector]
    public float wheelsHealth = 100;
    [HideInInspector]
    public float shieldHealth = 100;
    [HideInInspector]
    public float otherHealth = 100;
    /// <summary>
    /// Turret and base health are only used when isBase is true and are shown on turretBar and
    /// baseBar.
    /// </summary>
    public float turretHealth = 100;
    public float baseHealth = 500;


    [Header("Max Health")]
    [HideInInspector]
    public float maxbatteryHealth = 100;
    [HideInInspector]
    public float maxgunHealth = 100;
    [HideInInspector]
    public float maxwheelsHealth = 100;
    [HideInInspector]
    public float maxshieldHealth = 100;
    [HideInInspector]
    public float maxotherHealth = 100;
    public float maxturretHealth = 100;
    public float maxbaseHealth = 500;

    Manager gm;

    [Header("Enemy Wheels")]
    public float moveTime = 10, stopTime = 1f;
    /// <summary>
    /// JointMotor2D is a struct, so changing motorSpeed here does nothing until Update assigns the
    /// struct to both wheel joints again.
    /// </summary>
    JointMotor2D motor = new JointMotor2D();

    /// <summary>
    /// A robot replaces these three with its gun part's values in Start; the base turret keeps the
    /// inspector values.
    /// </summary>
    public float fireRate = 1f, shootDistance = 15f,
        damage = 5;

    /// <summary>
    /// Explosion push used by waitAndExplode: force at the centre, linear falloff to nothing at
    /// radius, plus an upward push scaled by upliftModifer.
    /// </summary>
    float force = 500;
    float radius = 3;
    float upliftModifer = 5;

    /// <summary>
    /// Each enable reruns the whole Start setup, so part stats are read again and the fire and move
    /// timers are rescheduled from the current time.
    /// </summary>
    private void OnEnable()
    {
        Start();
    }
    private void Start()
    {
        gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
        mask = LayerMask.GetMask("Player");

        // Random first delays stagger the opening shot and first patrol leg; with fireRate 1 the
        // first shot comes 1 to 2 seconds after setup.
        timetoFire = Time.time + Random.Range(fireRate, fireRate * 2f);
        timetoMove = Time.time + Random.Range(moveTime, moveTime * 2f);

        if (isBase)
        {
            // Base mode only fills its two bars from the current fractions and never looks up
            // robot parts, so part health fields keep their defaults.
            turretBar.BarProgress = turretHealth / maxturretHealth;
            baseBar.BarProgress = baseHealth / maxbaseHealth;
        }
        else
        {
            // GetComponentInChildren gives null when no such part is mounted, so each part block
            // below is guarded and a missing part simply keeps the default health of 100.
            batteryCtrl = GetComponentInChildren<BatteryController>();
            gunCtrl = GetComponentInChildren<GunController>();
            shieldCtrl = GetComponentInChildren<ShieldController>();
            wheelsCtrl = GetComponentInChildren<WheelController>();
            otherCtrl = GetComponentInChildren<OtherController>();

            if (batteryCtrl)
            {
                Parts batteryPart = batteryCtrl.GetComponent<Parts>();

                batteryHealth = batteryPart.health;
                maxbatteryHealth = batteryPart.maxhealth;

                // The mounted part loses its tag; copies that later fall off get the "DroppedPart"
                // tag in Die and WheelsDie.
                batteryCtrl.gameObject.tag = "Untagged";

                batteryCtrl.EnableBattery();
            }

            if (gunCtrl)
            {
                Parts gunPart = gunCtrl.GetComponent<Parts>();

                gunHealth = gunPart.health;
                maxgunHealth = gunPart.maxhealth;

                gunCtrl.tag = "Untagged";

                // The gun part's fire rate, range and damage replace the inspector defaults, and
                // they also set the range of the player search in Update.
                fireRate = gunPart.firerate; shootDistance = gunPart.distance; damage = gunPart.damage;

                gunCtrl.EnableGun();

            }

            if (shieldCtrl)
            {
                Parts shieldPart = shieldCtrl.GetComponent<Parts>();

                shieldHealth = shieldPart.health;
                maxshieldHealth = shieldPart.maxhealth;

                shieldCtrl.tag = "Untagged";

                maxResistance = shieldPart.resistance;
                reloadTime = shieldPart.reloadtime;
                // The shield starts at full resistance; MakeShieldHit subtracts from
                // currentResistance and the shield breaks when it reaches zero or less.
                currentResistance = maxResistance;

                // holoColor is the tint ShieldHit fades from and returns to after a hit flash, so
                // it must match the red written into the material here.
                shieldCtrl.holoColor = Color.red;
                Material mat = shieldCtrl.hologram.material;
                mat.SetColor("_ColorX", Color.red);
                shieldCtrl.hologram.material = mat;
            }

            if (wheelsCtrl)
            {
                Parts wheelsPart = wheelsCtrl.GetComponent<Parts>();

                wheelsHealth = wheelsPart.health;
                maxwheelsHealth = wheelsPart.maxhealth;

                wheelsCtrl.tag = "Untagged";

                // Update reads this body's velocity for dust and sounds and SmallHit pushes it, so
                // robot movement is measured on the wheels rather than on this object.
                wheelsRB = wheelsCtrl.GetComponent<Rigidbody2D>();
                wheelsTransform = wheelsCtrl.transform;

                wheelsCtrl.EnableWheels();

                motor = new JointMotor2D();
                // Torque is set once here; only motorSpeed changes each frame in Update.
                motor.maxMotorTorque = 10000;

                wheelsCtrl.isEnemy = true;
                wheelsCtrl.enemyCtrl = this;

                // The enemy health panel is shown only for a robot with wheels, and it follows the
                // wheels' transform.
                if (gm.ui.enemySliderPanel)
                {
                    gm.ui.enemySliderPanel.SetActive(true);
                    gm.ui.enemyPos = wheelsCtrl.transform;
                }
            }

            if (otherCtrl)
            {
                Parts otherPart = otherCtrl.GetComponent<Parts>();

                otherHealth = otherPart.health;
                maxotherHealth = otherPart.maxhealth;

                otherCtrl.gameObject.tag = "Untagged";

            }


            // The energy bar takes battery health as a fraction, for example 60 of 100 gives 0.6.
            batteryCtrl.energyBar.BarProgress = batteryHealth / maxbatteryHealth;

            Helpers.SetLayer(9, transform);
        }
    }

    /// <summary>
    /// Public hook that redraws the battery bar from the current battery health, using the same
    /// fraction as TakeDamage.
    /// </summary>
    public void SetCurrentEnergy()
    {
        batteryCtrl.energyBar.BarProgress = batteryHealth / maxbatteryHealth;
    }

    private void Update()
    {
        // Once turret health reaches zero the base stops looking for and shooting at the player.
        if (isBase && turretHealth > 0)
        {
            // Returns one Player-layer collider within shootDistance of the base's position, or
            // null, and aims at that collider alone.
            Collider2D col = Physics2D.OverlapCircle(transform.position, shootDistance, mask);

            if (col)
            {
                Vector3 dir = col.transform.position - turretRotator.position;
                dir.Normalize();

                float turretAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

                // The target rotation adds 180 degrees, which turns the rotator's local negative x
                // axis toward the player; Slerp with Time.deltaTime times 2 closes only part of
                // the gap each frame (about 3 percent at 60 fps), so the aim lags a moving player.
                turretRotator.rotation = Quaternion.Slerp(turretRotator.rotation, Quaternion.Euler(0, 0, turretAngle + 180), Time.deltaTime * 2f);

                if (Time.time >= timetoFire)
                {
                    // The next shot is scheduled before this one spawns, so exactly one bullet is
                    // fired per elapsed interval even if the player stays in range.
                    timetoFire = Time.time + Random.Range(fireRate, fireRate * 2f);

                    flash.Play();

                    // The bullet takes the turret's current z angle, so it leaves where the turret
                    // points now, which can trail the true direction while the turret is still
                    // turning.
                    EnemyBullet enemyBullet = Instantiate(bullet, bulletPoint.position, Quaternion.Euler(0, 0, turret.transform.rotation.eulerAngles.z)).GetComponent<EnemyBullet>();
                    // Damage varies from 0.81 to 1.01 times the base value; with damage 5 a turret
                    // shot deals 4.05 to 5.05.
                    enemyBullet.damage = damage * Random.Range(0.81f, 1.01f);
                    enemyBullet.distance = shootDistance;
                    sound.PlayOneShot(fireSound);

                    anim.SetTrigger("Shoot");
                }
            }
        }


        // All robot behaviour stops once battery health is zero, which Die and WheelsDie both
        // force.
        if (!isBase && batteryHealth > 0)
        {
            if (moving && runaway)
            {
                // Copying the wheels' y into the target makes this a pure horizontal gap, so
                // runaway ends when the wheels come within 0.1 units of this object's x.
                if (Vector2.Distance(wheelsTransform.position, new Vector2(transform.position.x, wheelsTransform.position.y)) <= 0.1f)
                {
                    runaway = false;
                    moving = false;

                    horizontal = 0;
                }
            }

            // Coasting case: the wheels move at 1 unit per second or more with no drive input, so
            // dust is emitted on the side of travel and the tire sound runs.
            if (Mathf.Abs(wheelsRB.velocity.x) >= 1f && horizontal == 0)
            {

                if (wheelsRB.velocity.x > 0)
                {
                    wheelsCtrl.dustR.Emit(1);
                }
                else
                {
                    wheelsCtrl.dustL.Emit(1);
                }

                if (!wheelsCtrl.tireSound.isPlaying)
                {
                    wheelsCtrl.tireSound.Play();
                }
            }
            else
            {
                // Slipping case: drive input of at least 0.5 while the wheels move no faster than
                // 0.3, so dust is thrown in the drive direction.
                if (Mathf.Abs(horizontal) >= 0.5f && Mathf.Abs(wheelsRB.velocity.x) <= 0.3f)
                {
                    if (horizontal > 0)
                    {
                        wheelsCtrl.dustR.Emit(1);
                    }
                    else
                    {
                        wheelsCtrl.dustL.Emit(1);
                    }

                    if (!wheelsCtrl.tireSound.isPlaying)
                    {
                        wheelsCtrl.tireSound.Play();
                    }
                    if (wheelsCtrl.engineSound.isPlaying)
                    {
                        wheelsCtrl.engineSound.Stop();
                    }
                }
                else
                {
                    // Neither coasting nor slipping, so the tire sound is silenced.
                    if (wheelsCtrl.tireSound.isPlaying)
                    {
                        wheelsCtrl.tireSound.Stop();
                    }
                }
            }


            // The engine sound follows the drive input: on for any nonzero horizontal, off at
            // zero.
            if (horizontal != 0)
            {
                if (!wheelsCtrl.engineSound.isPlaying)
                {
                    wheelsCtrl.engineSound.Play();
                }
            }
            else
            {
                if (wheelsCtrl.engineSound.isPlaying)
                {
                    wheelsCtrl.engineSound.Stop();
                }
            }


            // With horizontal -0.5 and a wheel speed of 200 the motor speed is -100; the struct
            // must be written back to each joint for it to take effect.
            motor.motorSpeed = horizontal * wheelsCtrl.speed;

            wheelsCtrl.leftJoint.motor = motor;
            wheelsCtrl.rightJoint.motor = motor;



            // A robot whose gun is destroyed skips aiming, firing and patrolling, which leaves
            // movement to Runaway and the check above.
            if (gunHealth > 0)
            {
                // The search is centred on the wheels, since they are the part that moves.
                Collider2D col = Physics2D.OverlapCircle(wheelsTransform.position, shootDistance, mask);

                if (col)
                {
                    playerDetected = true;

                    Vector3 dir = col.transform.position - gunCtrl.rotator.position;
                    dir.Normalize();

                    float gunAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

                    // Same lagging aim as the turret, applied to the gun's rotator with the same
                    // 180-degree offset.
                    gunCtrl.rotator.rotation = Quaternion.Slerp(gunCtrl.rotator.rotation, Quaternion.Euler(0, 0, gunAngle + 180), Time.deltaTime * 2f);

                    if (Time.time >= timetoFire)
                    {
                        timetoFire = Time.time + Random.Range(fireRate, fireRate * 2f);

                        gunCtrl.flash.Play();

                        // A shotgun splits the damage over three bullets: one along the barrel and
                        // two turned away by separate random angles of 10.1 to 25.1 degrees, one
                        // on each side; with damage 9 and angles 15 and 20 the shots fly at z,
                        // z-15 and z+20, each dealing 3.
                        if (gunCtrl.gunType == GunController.GunType.Shotgun)
                        {
                            EnemyBullet enemyBullet = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z)).GetComponent<EnemyBullet>();
                            enemyBullet.damage = damage / 3;
                            enemyBullet.distance = shootDistance;

                            float trail2Angle = Random.Range(10.1f, 25.1f);
                            // The side trails are rotated on their local x axis by the same angles
                            // as the side bullets so the visual spread matches the shots.
                            gunCtrl.trail2.localRotation = Quaternion.Euler(-trail2Angle, 0, 0);

                            EnemyBullet enemyBullet2 = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z - trail2Angle)).GetComponent<EnemyBullet>();
                            enemyBullet2.damage = damage / 3;
                            enemyBullet2.distance = shootDistance;

                            float trail3Angle = Random.Range(10.1f, 25.1f);
                            gunCtrl.trail3.localRotation = Quaternion.Euler(trail3Angle, 0, 0);

                            EnemyBullet enemyBullet3 = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z + trail3Angle)).GetComponent<EnemyBullet>();
                            enemyBullet3.damage = damage / 3;
                            enemyBullet3.distance = shootDistance;
                        }
                        else
                        {
                            // Other gun types fire one bullet with full damage and no random
                            // scaling, unlike the turret.
                            EnemyBullet enemyBullet = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z)).GetComponent<EnemyBullet>();
                            enemyBullet.damage = damage;
                            enemyBullet.distance = shootDistance;
                        }

                        sound.PlayOneShot(gunCtrl.fireSound);

                        gunCtrl.anim.SetTrigger("Shoot");

                        // Firing ends any patrol leg at once; timetoMove is left unchanged, so a
                        // new leg can start as soon as the player is out of range if that time has
                        // passed.
                        if (moving)
                        {
                            horizontal = 0;
                            moving = false;
                        }
                    }
                }
                else
                {
                    playerDetected = false;
                }

                if (!playerDetected)
                {
                    // A new patrol leg starts only when stopped, the player is out of range and
                    // timetoMove has passed; both timers are measured from now.
                    if (!moving && Time.time >= timetoMove)
                    {
                        moving = true;
                        timetoStop = Time.time + Random.Range(stopTime, stopTime * 2f);
                        timetoMove = Time.time + Random.Range(moveTime, moveTime * 2f);
                        horizontal = -0.5f;
                    }
                }
                else
                {
                    // Seeing the player stops any movement, including the approach started by
                    // TakeDamage, so the robot halts once within shootDistance.
                    if (moving)
                    {
                        horizontal = 0;
                        moving = false;
                    }
                }

                // Ends a leg at its stop time and schedules the next leg from now rather than from
                // the leg's start.
                if (moving && Time.time >= timetoStop)
                {
                    timetoMove = Time.time + Random.Range(moveTime, moveTime * 2f);
                    horizontal = 0;
                    moving = false;
                }
            }

            // The shield follows detection; without a shield controller shieldWorking stays false,
            // so ShieldOn is called every frame the player is seen and does nothing.
            if (playerDetected && !shieldWorking)
            {
                ShieldOn();
            }
            else if (!playerDetected && shieldWorking)
            {
                ShieldOff();
            }
        }
    }

    #region Damage
    /// <summary>
    /// Each part case has the same shape: act only while that part's health is above zero, remember
    /// whether it was at or above half, subtract the damage without clamping, add a decal and smoke
    /// on the hit that crosses half, and at zero or below detach the part, break it apart, push
    /// nearby bodies and play explosion effects. For example, with max 100 and health 55 a hit of
    /// 10 leaves 45 and adds smoke, while the next hit of 10 adds nothing.
    /// </summary>
    public void TakeDamage(Parts.PartType parttype, float damage, bool isExplosion, Vector2 hitDirection)
    {
        halfDamage = false;

        switch (parttype)
        {
            case Parts.PartType.Battery:
                if (batteryHealth > 0f)
                {
                    if (batteryHealth >= maxbatteryHealth / 2f)
                    {
                        halfDamage = true;
                    }

                    batteryHealth -= damage;

                    batteryCtrl.energyBar.BarProgress = batteryHealth / maxbatteryHealth;

                    if (halfDamage)
                    {
                        if (batteryHealth < maxbatteryHealth / 2f)
                        {
                            SpriteRenderer part = batteryCtrl.gameObject.GetComponent<SpriteRenderer>();

                            gm.decal.MakeDecal(part);
                            Instantiate(smoke, part.bounds.center, smoke.transform.rotation, batteryCtrl.transform);
                        }
                    }

                    // Losing the battery ends the whole robot through Die, after the battery
                    // itself has been detached and exploded here.
                    if (batteryHealth <= 0f)
                    {
                        batteryCtrl.transform.parent = null;
                        Explodable expl = batteryCtrl.gameObject.AddComponent<Explodable>();
                        expl.explode();

                        StartCoroutine(waitAndExplode(batteryCtrl.transform.position));

                        sound.PlayOneShot(explosionSoundBig);
                        Instantiate(explosionBig, batteryCtrl.transform.position, Quaternion.identity);
                        Instantiate(destroyPart, batteryCtrl.transform.position, Quaternion.identity);

                        Die();
                    }
                }

                // Explosion knockback is applied even when the part is already destroyed, since
                // this check sits outside the health test.
                if (isExplosion)
                {
                    SmallHit(parttype, hitDirection);
                }
                break;
            case Parts.PartType.Shield:
                if (shieldHealth > 0)
                {
                    if (shieldHealth >= maxshieldHealth / 2f)
                    {
                        halfDamage = true;
                    }

                    shieldHealth -= damage;



                    if (halfDamage)
                    {
                        if (shieldHealth < maxshieldHealth / 2)
                        {
                            SpriteRenderer part = shieldCtrl.gameObject.GetComponent<SpriteRenderer>();

                            gm.decal.MakeDecal(part);
                            Instantiate(smoke, part.bounds.center, smoke.transform.rotation, shieldCtrl.transform);
                        }
                    }
                    // A destroyed shield breaks off but the robot keeps fighting; shieldCtrl still
                    // refers to the detached object afterwards.
                    if (shieldHealth <= 0)
                    {
                        shieldCtrl.transform.parent = null;
                        Explodable expl = shieldCtrl.gameObject.AddComponent<Explodable>();
                        expl.explode();

                        StartCoroutine(waitAndExplode(shieldCtrl.transform.position));

                        sound.PlayOneShot(explosionSoundSmall);
                        Instantiate(explosionSmall, shieldCtrl.transform.position, Quaternion.identity);

                        Instantiate(destroyPart, shieldCtrl.transform.position, Quaternion.identity);
                    }
                }

                if (isExplosion)
                {
                    SmallHit(parttype, hitDirection);
                }
                break;
            case Parts.PartType.Gun:
                if (gunHealth > 0)
                {
                    if (gunHealth >= maxgunHealth / 2f)
                    {
                        halfDamage = true;
                    }

                    gunHealth -= damage;


                    if (halfDamage)
                    {
                        if (gunHealth < maxgunHealth / 2f)
                        {
                            SpriteRenderer part = gunCtrl.gameObject.GetComponent<SpriteRenderer>();

                            gm.decal.MakeDecal(part);
                            Instantiate(smoke, part.bounds.center, smoke.transform.rotation, gunCtrl.transform);
                        }
                    }
                    if (gunHealth <= 0f)
                    {
                        gunCtrl.transform.parent = null;
                        Explodable expl = gunCtrl.gameObject.AddComponent<Explodable>();
                        expl.explode();

                        StartCoroutine(waitAndExplode(gunCtrl.transform.position));

                        sound.PlayOneShot(explosionSoundSmall);
                        Instantiate(explosionSmall, gunCtrl.transform.position, Quaternion.identity);

                        Instantiate(destroyPart, gunCtrl.transform.position, Quaternion.identity);

                        // Losing the gun sends the robot driving away; because gunHealth is now
                        // zero, Update's patrol and detection code no longer cancels this
                        // movement.
                        Runaway();
                    }
                }

                if (isExplosion)
                {
                    SmallHit(parttype, hitDirection);
                }
                break;
            case Parts.PartType.Wheels:
                if (wheelsHealth > 0)
                {
                    if (wheelsHealth >= maxwheelsHealth / 2f)
                    {
                        halfDamage = true;
                    }

                    wheelsHealth -= damage;

                    if (halfDamage)
                    {
                        if (wheelsHealth < maxwheelsHealth / 2)
                        {
                            SpriteRenderer part = wheelsCtrl.gameObject.GetComponent<SpriteRenderer>();

                            gm.decal.MakeDecal(part);
                            Instantiate(smoke, part.bounds.center, smoke.transform.rotation, wheelsCtrl.transform);
                        }
                    }
                    // WheelsDie runs first, dropping every other part and ending the robot, and
                    // only then are the wheels themselves detached and exploded.
                    if (wheelsHealth <= 0f)
                    {
                        WheelsDie();

                        wheelsCtrl.transform.parent = null;
                        Explodable expl = wheelsCtrl.gameObject.AddComponent<Explodable>();
                        expl.explode();

                        StartCoroutine(waitAndExplode(wheelsCtrl.transform.position));

                        sound.PlayOneShot(explosionSoundSmall);
                        Instantiate(explosionSmall, wheelsCtrl.transform.position, Quaternion.identity);

                        Instantiate(destroyPart, wheelsCtrl.transform.position, Quaternion.identity);
                    }
                }

                if (isExplosion)
                {
                    SmallHit(parttype, hitDirection);
                }
                break;
            case Parts.PartType.Other:
                if (otherHealth > 0f)
                {
                    if (otherHealth >= maxotherHealth / 2f)
                    {
                        halfDamage = true;
                    }

                    otherHealth -= damage;

                    if (halfDamage)
                    {
                        if (otherHealth < maxotherHealth / 2)
                        {
                            SpriteRenderer part = otherCtrl.gameObject.GetComponent<SpriteRenderer>();

                            gm.decal.MakeDecal(part);
                            Instantiate(smoke, part.bounds.center, smoke.transform.rotation, otherCtrl.transform);
                        }
                    }
                    if (otherHealth <= 0f)
                    {
                        otherCtrl.transform.parent = null;
                        Explodable expl = otherCtrl.gameObject.AddComponent<Explodable>();
                        expl.explode();

                        StartCoroutine(waitAndExplode(otherCtrl.transform.position));

                        sound.PlayOneShot(explosionSoundSmall);
                        Instantiate(explosionSmall, otherCtrl.transform.position, Quaternion.identity);
                        Instantiate(destroyPart, otherCtrl.transform.position, Quaternion.identity);
                    }
                }

                if (isExplosion)
                {
                    SmallHit(parttype, hitDirection);
                }
                break;
            // A hit on the shield aura lowers its resistance by the full damage, and a tenth of
            // the damage reaches both the shield part and the battery through recursive calls
            // without knockback; a hit of 20 removes 20 resistance, 2 shield health and 2 battery
            // health.
            case Parts.PartType.ShieldAura:
                MakeShieldHit(damage);

                TakeDamage(Parts.PartType.Shield, damage * 0.1f, false, hitDirection);

                TakeDamage(Parts.PartType.Battery, damage * 0.1f, false, hitDirection);
                break;
            case Parts.PartType.EnemyBase:
                if (baseHealth > 0f)
                {
                    if (baseHealth >= maxbaseHealth / 2f)
                    {
                        halfDamage = true;
                    }

                    baseHealth -= damage;

                    baseBar.BarProgress = baseHealth / maxbaseHealth;

                    if (halfDamage)
                    {
                        if (baseHealth < maxbaseHealth / 2)
                        {
                            // The base door gets a decal when base health crosses half, but no
                            // smoke is spawned here.
                            gm.decal.MakeDecal(baseDoor.GetComponent<SpriteRenderer>());
                        }
                    }
                    if (baseHealth <= 0f)
                    {
                        // At zero the bar is hidden, the door's parent is decaled, and the door is
                        // detached and exploded before the UI checks for a win.
                        baseBar.gameObject.SetActive(false);

                        gm.decal.MakeDecal(baseDoor.transform.parent.GetComponent<SpriteRenderer>());

                        baseDoor.transform.parent = null;
                        Explodable expl = baseDoor.AddComponent<Explodable>();
                        expl.explode();

                        StartCoroutine(waitAndExplode(baseDoor.transform.position));

                        sound.PlayOneShot(explosionSoundBig);
                        Instantiate(explosionBig, baseDoor.transform.position, Quaternion.identity);

                        gm.ui.CheckWin();
                    }
                }
                break;
            case Parts.PartType.EnemyTurret:
                if (turretHealth > 0)
                {
                    if (turretHealth >= maxturretHealth / 2f)
                    {
                        halfDamage = true;
                    }

                    turretHealth -= damage;

                    // The turret bar is updated on every hit; at zero the turret block in Update
                    // stops running because it requires health above zero.
                    turretBar.BarProgress = turretHealth / maxturretHealth;

                    if (halfDamage)
                    {
                        if (turretHealth < maxturretHealth / 2)
                        {
                            SpriteRenderer part = turret.gameObject.GetComponent<SpriteRenderer>();

                            gm.decal.MakeDecal(part);
                            Instantiate(smoke, turret.transform.position, smoke.transform.rotation, turret.transform);
                        }
                    }
                    if (turretHealth <= 0f)
                    {
                        turretBar.gameObject.SetActive(false);

                        // The turret base, not the turret object, is detached and exploded, while
                        // the explosion push and effects are placed at the turret's position.
                        turretBase.transform.parent = null;
                        Explodable expl = turretBase.AddComponent<Explodable>();
                        expl.explode();

                        StartCoroutine(waitAndExplode(turret.transform.position));

                        sound.PlayOneShot(explosionSoundBig);
                        Instantiate(explosionBig, turret.transform.position, Quaternion.identity);
                        Instantiate(destroyPart, turret.transform.position, Quaternion.identity);

                        gm.ui.CheckWin();
                    }
                }
                break;
        }

        // After any hit, a robot with a working gun that has not yet seen the player looks for it
        // within 100 units and, if it is farther than shootDistance from the wheels, drives toward
        // it at -0.5 with a stop time 100 seconds away, so only detection or that long timer ends
        // the approach; with shootDistance 15 and the player 40 away the robot keeps driving until
        // within 15.
        if (gunHealth > 0 && !isBase)
        {
            if (!playerDetected)
            {
                Collider2D col = Physics2D.OverlapCircle(transform.position, 100f, mask);

                if (col)
                {
                    if (Vector2.Distance(col.transform.position, wheelsTransform.position) > shootDistance)
                    {
                        moving = true;
                        timetoStop = Time.time + 100f;
                        horizontal = -0.5f;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Ends a robot that has lost its wheels: each remaining mounted part is hidden and replaced by
    /// a fresh copy of its prefab from gm.parts, chosen by partID, placed with the same position,
    /// rotation and world scale and carrying the part's current health; then nearby bodies are
    /// pushed and the robot is marked dead.
    /// </summary>
    void WheelsDie()
    {
        if (shieldCtrl != null)
        {
            shieldCtrl.gameObject.SetActive(false);
            Transform droppedPart = Instantiate(gm.parts[shieldCtrl.gameObject.GetComponent<Parts>().partID], shieldCtrl.transform.position, shieldCtrl.transform.rotation).transform;
            // lossyScale gives the mounted part's world scale, so the unparented copy appears at
            // the same size it had on the robot.
            droppedPart.localScale = shieldCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            // The dropped copy keeps the damage the part had taken instead of the prefab's stored
            // health.
            droppedPart.gameObject.GetComponent<Parts>().health = shieldHealth;
        }
        if (gunCtrl != null)
        {
            gunCtrl.gameObject.SetActive(false);

            Transform droppedPart = Instantiate(gm.parts[gunCtrl.gameObject.GetComponent<Parts>().partID], gunCtrl.transform.position, gunCtrl.transform.rotation).transform;
            droppedPart.localScale = gunCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            droppedPart.gameObject.GetComponent<Parts>().health = gunHealth;
        }
        if (batteryCtrl != null)
        {
            batteryCtrl.gameObject.SetActive(false);

            Transform droppedPart = Instantiate(gm.parts[batteryCtrl.gameObject.GetComponent<Parts>().partID], batteryCtrl.transform.position, batteryCtrl.transform.rotation).transform;
            droppedPart.localScale = batteryCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            droppedPart.gameObject.GetComponent<Parts>().health = batteryHealth;
        }
        if (otherCtrl != null)
        {
            otherCtrl.gameObject.SetActive(false);

            Transform droppedPart = Instantiate(gm.parts[otherCtrl.gameObject.GetComponent<Parts>().partID], otherCtrl.transform.position, otherCtrl.transform.rotation).transform;
            droppedPart.localScale = otherCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            droppedPart.gameObject.GetComponent<Parts>().health = otherHealth;
        }

        StartCoroutine(waitAndExplode(wheelsCtrl.transform.position));

        // Zeroing battery health stops Update's robot logic immediately, before the destroy or
        // disable below takes effect.
        batteryHealth = 0;
        if (!isChamp)
        {
            gm.ui.enemySlider.gameObject.SetActive(false);
            gm.ui.CheckWin();
            // Destruction is delayed three seconds, during which the explosion coroutine still
            // runs on this object.
            Destroy(gameObject, 3f);
        }
        else
        {
            gm.champFight.Win();
            enabled = false;
        }
    }
    /// <summary>
    /// Ends a robot that has lost its battery; it drops shield, wheels, gun and other parts as
    /// prefab copies in the same way as WheelsDie, and the battery itself has already been detached
    /// and exploded by TakeDamage.
    /// </summary>
    void Die()
    {
        if (shieldCtrl != null)
        {
            shieldCtrl.gameObject.SetActive(false);

            Transform droppedPart = Instantiate(gm.parts[shieldCtrl.gameObject.GetComponent<Parts>().partID], shieldCtrl.transform.position, shieldCtrl.transform.rotation).transform;
            droppedPart.localScale = shieldCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            droppedPart.gameObject.GetComponent<Parts>().health = shieldHealth;
        }
        if (wheelsCtrl != null)
        {
            wheelsCtrl.gameObject.SetActive(false);

            Transform droppedPart = Instantiate(gm.parts[wheelsCtrl.gameObject.GetComponent<Parts>().partID], wheelsCtrl.transform.position, wheelsCtrl.transform.rotation).transform;
            droppedPart.localScale = wheelsCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            droppedPart.gameObject.GetComponent<Parts>().health = wheelsHealth;
        }
        if (gunCtrl != null)
        {
            gunCtrl.gameObject.SetActive(false);

            Transform droppedPart = Instantiate(gm.parts[gunCtrl.gameObject.GetComponent<Parts>().partID], gunCtrl.transform.position, gunCtrl.transform.rotation).transform;
            droppedPart.localScale = gunCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            droppedPart.gameObject.GetComponent<Parts>().health = gunHealth;
        }
        if (otherCtrl != null)
        {
            otherCtrl.gameObject.SetActive(false);

            Transform droppedPart = Instantiate(gm.parts[otherCtrl.gameObject.GetComponent<Parts>().partID], otherCtrl.transform.position, otherCtrl.transform.rotation).transform;
            droppedPart.localScale = otherCtrl.transform.lossyScale;
            gm.decal.MakeDecal(droppedPart.GetComponent<SpriteRenderer>());
            Helpers.SetLayer(12, droppedPart);
            droppedPart.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", droppedPart);
            droppedPart.gameObject.GetComponent<Parts>().health = otherHealth;
        }

        // The explosion push is centred on the detached battery's current position.
        StartCoroutine(waitAndExplode(batteryCtrl.transform.position));

        batteryHealth = 0f;
        if (!isChamp)
        {
            gm.ui.enemySlider.gameObject.SetActive(false);
            gm.ui.CheckWin();
            Destroy(gameObject, 3f);
        }
        else
        {
            gm.champFight.Win();
            enabled = false;
        }
    }
    #endregion
    /// <summary>
    /// Drives at full input in the positive direction, opposite to the -0.5 used for patrol and
    /// approach; Update ends it when the wheels come back within 0.1 units of this object along x.
    /// </summary>
    public void Runaway()
    {
        moving = true;
        runaway = true;
        horizontal = 1;
    }

    #region Shield
    public void ShieldOn()
    {
        if (shieldCtrl)
        {
            shieldCtrl.shieldGO.SetActive(true);
            // An alpha below 0.01 means the shield is not in its broken state, since ShieldHit
            // sets alpha to 1 on a break and fades it back toward zero after the reload; while
            // broken the sound is left off and ShieldHit restarts it when the reload ends.
            if (shieldCtrl.hologram.sharedMaterial.GetFloat("_Alpha") < 0.01f)
            {
                if (!shieldCtrl.sound.isPlaying)
                {
                    shieldCtrl.sound.Play();
                }
            }


            shieldWorking = true;
        }
    }
    public void ShieldOff()
    {
        // Resistance is refilled even without a shield controller, so hiding the shield always
        // clears any partial damage.
        currentResistance = maxResistance;

        if (shieldCtrl)
        {
            shieldCtrl.shieldGO.SetActive(false);
            if (shieldCtrl.sound.isPlaying)
            {
                shieldCtrl.sound.Stop();
            }
            shieldWorking = false;
        }
    }

    /// <summary>
    /// Subtracts first and lets the coroutine decide the outcome: with maxResistance 50, two hits
    /// of 20 leave 10 and flash the shield, and a third hit brings it to -10 and breaks it.
    /// </summary>
    public void MakeShieldHit(float damage)
    {
        currentResistance -= damage;

        StartCoroutine(ShieldHit());
    }

    IEnumerator ShieldHit()
    {
        // shieldCtrl is checked again after each wait because the shield part may be destroyed
        // while this coroutine is running.
        if (shieldCtrl)
        {
            if (currentResistance > 0)
            {
                shieldCtrl.sound.PlayOneShot(shieldCtrl.hitSound);

                shieldCtrl.hologram.sharedMaterial.SetColor("_ColorX", Color.white);
                // The flash lasts 15 steps of three end-of-frame waits each, about 45 frames,
                // blending between holoColor and white by a ping-pong on Time.time, then returns
                // to holoColor.
                for (int i = 0; i < 15; i++)
                {
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();

                    if (shieldCtrl)
                    {
                        shieldCtrl.hologram.sharedMaterial.SetColor("_ColorX", Color.Lerp(shieldCtrl.holoColor, Color.white, Mathf.PingPong(Time.time, 1)));
                    }
                }
                if (shieldCtrl)
                {
                    shieldCtrl.hologram.sharedMaterial.SetColor("_ColorX", shieldCtrl.holoColor);
                }
            }
            else
            {
                // On a break the resistance is refilled at once, the sound switches to the disable
                // clip and the shield collider is turned off for the reload time.
                currentResistance = maxResistance;
                if (shieldCtrl.sound.isPlaying)
                {
                    shieldCtrl.sound.Stop();
                }
                shieldCtrl.sound.PlayOneShot(shieldCtrl.disableSound);

                shieldCtrl.shieldCol.enabled = false;
                shieldCtrl.hologram.sharedMaterial.SetFloat("_Alpha", 1f);

                // Reload lasts a random time between reloadTime and 1.5 times reloadTime; with
                // reloadTime 4 that is 4 to 6 seconds.
                yield return new WaitForSeconds(Random.Range(reloadTime, reloadTime * 1.5f));

                float holoAlpha = 1f;
                // Alpha falls from 1 by 0.1 over ten frames to roughly zero, which puts it back
                // under the 0.01 threshold ShieldOn checks.
                for (int i = 0; i < 10; i++)
                {
                    yield return new WaitForEndOfFrame();

                    holoAlpha -= 0.1f;
                    if (shieldCtrl)
                    {
                        shieldCtrl.hologram.sharedMaterial.SetFloat("_Alpha", holoAlpha);
                    }
                }
                if (shieldCtrl)
                {
                    shieldCtrl.shieldCol.enabled = true;
                    // The loop sound restarts only if the shield is still meant to be up; if
                    // ShieldOff ran during the reload it stays silent.
                    if (shieldWorking)
                    {
                        shieldCtrl.sound.Play();
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Every listed part type gives the same small random impulse to the wheels' body: the hit
    /// direction times 0.021 to 0.091, so a unit direction moves it by at most 0.091; other part
    /// types get no push.
    /// </summary>
    void SmallHit(Parts.PartType partType, Vector2 direction)
    {
        switch (partType)
        {
            case Parts.PartType.Battery:
                wheelsRB.AddForce(direction * Random.Range(0.021f, 0.091f), ForceMode2D.Impulse);
                break;
            case Parts.PartType.Wheels:
                wheelsRB.AddForce(direction * Random.Range(0.021f, 0.091f), ForceMode2D.Impulse);
                break;
            case Parts.PartType.Gun:
                wheelsRB.AddForce(direction * Random.Range(0.021f, 0.091f), ForceMode2D.Impulse);
                break;
            case Parts.PartType.Shield:
                wheelsRB.AddForce(direction * Random.Range(0.021f, 0.091f), ForceMode2D.Impulse);
                break;
            case Parts.PartType.Other:
                wheelsRB.AddForce(direction * Random.Range(0.021f, 0.091f), ForceMode2D.Impulse);
                break;

        }
    }

    IEnumerator waitAndExplode(Vector2 explPos)
    {
        // Waiting one physics step lets this frame's changes, such as a part just detached from
        // the robot, reach the physics world before the overlap query.
        yield return new WaitForFixedUpdate();

        // A robot pushes bodies around the given position, while a base always uses its own
        // position and ignores explPos.
        if (!isBase)
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(explPos, radius);
            foreach (Collider2D hit in colliders)
            {
                if (hit.GetComponent<Rigidbody2D>())
                {
                    AddExplosionForce(hit.GetComponent<Rigidbody2D>(), force, explPos, radius, upliftModifer);
                }
            }
        }
        else
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, radius);
            foreach (Collider2D hit in colliders)
            {
                if (hit.GetComponent<Rigidbody2D>())
                {
                    AddExplosionForce(hit.GetComponent<Rigidbody2D>(), force, transform.position, radius, upliftModifer);
                }
            }
        }
    }

    /// <summary>
    /// Pushes a body away from a point with linear falloff: with radius 3, force 500 and the body
    /// 1.5 units away, wearoff is 0.5 and the push is 250; a body at the exact centre gets no push
    /// because its direction normalizes to zero.
    /// </summary>
    void AddExplosionForce(Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upliftModifier = 0)
    {
        Vector3 dir = body.transform.position - explosionPosition;
        float wearoff = Mathf.Clamp01(1 - (dir.magnitude / explosionRadius));
        Vector3 baseForce = dir.normalized * explosionForce * wearoff;
        baseForce.z = 0;
        body.AddForce(baseForce);

        if (upliftModifier != 0)
        {
            // The upward push does not fall off with distance: with uplift 5, radius 3 and force
            // 500 every body in range receives about 833 upward.
            float upliftWearoff = upliftModifier / explosionRadius;
            Vector3 upliftForce = Vector2.up * explosionForce * upliftWearoff;
            upliftForce.z = 0;
            body.AddForce(upliftForce);
        }
    }
}
