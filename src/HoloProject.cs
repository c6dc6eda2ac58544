/*
 * Copies the parts of the robot being built into this object, plays a timed holographic test of
 * wheels, gun, shield and weight, works out ratings from the parts' stats, and shows them with a
 * rendered avatar. The player can then rename and save the robot, or cancel. StartRobotHolo clones
 * the parts and starts the HoloLightOn coroutine. That coroutine toggles the testingWheels,
 * testingGun and testingShield flags, which Update reads each frame to spin wheels, fire the gun
 * and fire the turrets only during their phase. SaveRobotHolo parses the rating texts and saves
 * the avatar texture that the coroutine produced, so it depends on the coroutine having finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;

/// <summary>
/// Drives the test sequence and writes the result into the stored robot list and part inventory.
/// </summary>
public class HoloProject : MonoBehaviour
{
    /// <summary>
    /// Set by StartRobotHolo from components on the cloned parts. Gun, shield and other may stay
    /// null when the robot lacks that part, and later code checks them before use.
    /// </summary>
    [Header("Controllers")]
    public WheelController wheelsCtrl;
    public GunController gunCtrl;
    public ShieldController shieldCtrl;
    public BatteryController batteryCtrl;
    public OtherController otherCtrl;

    [Header("UI")]
    public GameObject testUI;
    public Color testingColor;
    public Color testedColor;
	public Text speedText;
	public Text damageText;
	public Text firerateText;
	public Text distanceText;
	public Text resistanceText;
    public Text weightText;

    [Header("Misc")]
    public Material holoMat;
	public GameObject holoLight;
    public SpriteRenderer holoLightPlayer;
    public SpriteRenderer holoLightEnemy;
    public AudioSource sound;
	public AudioClip clipScan;
	public AudioClip clipActivate;
	public AudioClip clipTested;
	/// <summary>
	/// Moved to the centre of the project's children near the end of the sequence and used to
	/// render the avatar, then switched off again.
	/// </summary>
	public Transform rttCamera;
	/// <summary>
	/// bullet is spawned for the robot's own gun; enemybullet is spawned by the three turrets.
	/// </summary>
	public GameObject bullet, enemybullet;

    [Header("Turrets")]
    public Transform turrets;
	public Animator turretOne, turretTwo, turretThree;
	public ParticleSystem turretOneFlash, turretTwoFlash, turretThreeFlash;
	public AudioClip turretFire;

    /// <summary>
    /// Cached in Start from holoLight and faded in and out by HoloLightOn.
    /// </summary>
    private SpriteRenderer holoLightSR;

    [Header("Robot Data")]
	public GameObject robotdataPanel;
	public GameObject robotdataWindow;
    public GameObject robotnameWindow;
    public Text overallRating, speedRating, damageRating, firerateRating, distanceRating, resistanceRating, weightRating, healthRating;
	public Text robotName, robotNameInput;
	public Image robotAvatar;
	/// <summary>
	/// Avatar texture captured at the end of HoloLightOn and written to storage by SaveRobotHolo.
	/// </summary>
	private Texture2D ava;

    /// <summary>
    /// Looked up by tag on the first StartRobotHolo call. The button handlers use it without a null
    /// check, so they need StartRobotHolo to have run first.
    /// </summary>
    private Manager gm;
    private Transform project;
    /// <summary>
    /// Set and cleared by HoloLightOn, read every frame by Update.
    /// </summary>
    private bool testingWheels, testingGun, testingShield;
	/// <summary>
	/// Next allowed shot times in Time.time seconds. They start at 0, so the first frame of a phase
	/// fires at once.
	/// </summary>
	private float timetoFire, timetoFireOne, timetoFireTwo, timetoFireThree;
	/// <summary>
	/// Assigned from the wheel controller's fake wheels before testingWheels is set, because Update
	/// dereferences them while that flag is true.
	/// </summary>
	private Transform wheelL, wheelR;
	/// <summary>
	/// Restored at every StartRobotHolo, since the sequence shifts this object sideways, bobs it,
	/// and finally parks it at a fixed position.
	/// </summary>
	private Vector3 defaultPos;

    private void Start()
    {
        holoLightSR = holoLight.GetComponent<SpriteRenderer>();
        defaultPos = transform.position;
        speedText.text = Locale.GetDescription("testspeed").ToUpper();
        damageText.text = Locale.GetDescription("testdamage").ToUpper();
        firerateText.text = Locale.GetDescription("testfirerate").ToUpper();
        distanceText.text = Locale.GetDescription("testdistance").ToUpper();
        resistanceText.text = Locale.GetDescription("testresistance").ToUpper();
        weightText.text = Locale.GetDescription("testweight").ToUpper();
    }

    private void Update()
    {
		// Spins both fake wheels at 1000 degrees per second; at 60 fps that is about 16.7 degrees
		// per frame.
		if (testingWheels)
        {
            wheelL.Rotate(Vector3.forward,  1000 * Time.deltaTime);
            wheelR.Rotate(Vector3.forward,  1000 * Time.deltaTime);
        }
		if (testingGun && gunCtrl)
		{
            // Aims the gun's rotator at a fixed world point. The target angle is the direction's
            // angle plus 180 degrees. Slerp with t = deltaTime*2 covers part of the remaining turn
            // each frame, so the gun eases toward the target instead of snapping.
            Vector3 dir = new Vector3(25.65f, -2.3f, 0) - gunCtrl.rotator.position;
            dir.Normalize();
            var rot = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            gunCtrl.rotator.rotation = Quaternion.Slerp(gunCtrl.rotator.rotation, Quaternion.Euler(0, 0, rot + 180), Time.deltaTime * 2);

            // fireRate is the delay in seconds between shots; a fireRate of 0.5 fires twice per
            // second while the gun phase lasts.
            if (Time.time >= timetoFire)
            {
                timetoFire = Time.time + gunCtrl.fireRate;
                gunCtrl.flash.Play();
                gunCtrl.sound.PlayOneShot(gunCtrl.fireSound);
				gunCtrl.anim.SetTrigger("Shoot");

                // A shotgun fires three bullets, each with a third of the damage: one along the
                // barrel and two turned by separate random angles of 10.1 to 25.1 degrees, one
                // each side. trail2 and trail3 are tilted to match each spread.
                if(gunCtrl.gunType == GunController.GunType.Shotgun)
                {
                    var myBulletOne = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z)).GetComponent<HoloBullet>();
                    myBulletOne.damage = gunCtrl.damage / 3;
                    myBulletOne.distance = gunCtrl.shootDistance;
                    float value = UnityEngine.Random.Range(10.1f, 25.1f);
                    gunCtrl.trail2.localRotation = Quaternion.Euler(-value, 0, 0);
                    var myBulletTwo = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z - value)).GetComponent<HoloBullet>();
                    myBulletTwo.damage = gunCtrl.damage / 3;
                    myBulletTwo.distance = gunCtrl.shootDistance;
                    value = UnityEngine.Random.Range(10.1f, 25.1f);
                    gunCtrl.trail3.localRotation = Quaternion.Euler(value, 0, 0);
                    var myBulletThree = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z + value)).GetComponent<HoloBullet>();
                    myBulletThree.damage = gunCtrl.damage / 3;
                    myBulletThree.distance = gunCtrl.shootDistance;
                }
                else
                {                
                    var myBullet = Instantiate(bullet, gunCtrl.bulletPoint.position, Quaternion.Euler(0, 0, gunCtrl.dulo.rotation.eulerAngles.z)).GetComponent<HoloBullet>();
                    myBullet.damage = gunCtrl.damage;
                    myBullet.distance = gunCtrl.shootDistance;
                }
            }
        }
        if(testingShield)
        {
			// The three turrets fire on separate timers, each re-rolled to 0.199–0.251 s, so their
			// shots drift out of step. Each bullet takes its turret's z rotation.
			if (Time.time >= timetoFireOne)
			{				
				timetoFireOne = Time.time + UnityEngine.Random.Range(0.199f, 0.251f);	
				turretOneFlash.Play();
				sound.PlayOneShot(turretFire);
				turretOne.SetTrigger("Shoot");
				Instantiate(enemybullet, turretOneFlash.transform.position, Quaternion.Euler(0, 0, turretOne.transform.rotation.eulerAngles.z));
			}
			if (Time.time >= timetoFireTwo)
			{				
				timetoFireTwo = Time.time + UnityEngine.Random.Range(0.199f, 0.251f);	
				turretTwoFlash.Play();
				sound.PlayOneShot(turretFire);
				turretTwo.SetTrigger("Shoot");
				Instantiate(enemybullet, turretTwoFlash.transform.position, Quaternion.Euler(0, 0, turretTwo.transform.rotation.eulerAngles.z));
			}
			if (Time.time >= timetoFireThree)
			{				
				timetoFireThree = Time.time + UnityEngine.Random.Range(0.199f, 0.251f);	
				turretThreeFlash.Play();
				sound.PlayOneShot(turretFire);
				turretThree.SetTrigger("Shoot");
				Instantiate(enemybullet, turretThreeFlash.transform.position, Quaternion.Euler(0, 0, turretThree.transform.rotation.eulerAngles.z));
			}
        }
    }

    public void StartRobotHolo()
    {
        transform.position = defaultPos;
        if (!gm) {gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();}
        project = gm.svarka.project;
        bool _isbattery = false, _iswheels = false;

        // The first pass only checks which part types are present; cloning waits until both
        // required types are known.
        var myparts = project.GetComponentsInChildren<Parts>();
        for (int i = 0; i < myparts.Length; i++) 
        {
            if(myparts[i].partType == Parts.PartType.Battery) {_isbattery = true;}
            else if (myparts[i].partType == Parts.PartType.Wheels) {_iswheels = true;}
        }

        if(_iswheels && _isbattery)
        {
            for (int i = 0; i < myparts.Length; i++) 
            {
                if(myparts[i].partType == Parts.PartType.Wheels) 
				{
					wheelsCtrl = Instantiate(myparts[i].gameObject, transform).GetComponent<WheelController>();
					// These gm calls sit inside the wheels branch, so they run once per wheels
					// part found.
					gm.kran.isActive = false;
					gm.svarka.soundEngine.Stop();
					gm.svarka.isActive = false;
					// The sorting layer change is made on the part under project after its clone
					// has been made, so the clone keeps its own sorting layer.
					Helpers.SetSortingLayer("Background", myparts[i].gameObject.transform);
				}
                else if (myparts[i].partType == Parts.PartType.Gun)
                {
                    gunCtrl = Instantiate(myparts[i].gameObject, transform).GetComponent<GunController>();
					Helpers.SetSortingLayer("Background", myparts[i].gameObject.transform);
                }
                else if (myparts[i].partType == Parts.PartType.Shield)
                {
                    shieldCtrl = Instantiate(myparts[i].gameObject, transform).GetComponent<ShieldController>();
					Helpers.SetSortingLayer("Background", myparts[i].gameObject.transform);
                }
                else if (myparts[i].partType == Parts.PartType.Battery)
                {
                    batteryCtrl = Instantiate(myparts[i].gameObject, transform).GetComponent<BatteryController>();
					Helpers.SetSortingLayer("Background", myparts[i].gameObject.transform);
                }
                else if (myparts[i].partType == Parts.PartType.Other)
                {
                    otherCtrl = Instantiate(myparts[i].gameObject, transform).GetComponent<OtherController>();
					Helpers.SetSortingLayer("Background", myparts[i].gameObject.transform);
                }
            }

            // Shifts this object left by the wheels' local x, so the wheels clone lands on the
            // default x. For example, wheels at local x 1.2 move this object 1.2 units left.
            transform.position = new Vector3(transform.position.x + (wheelsCtrl.transform.localPosition.x * -1), transform.position.y, transform.position.z);

            // Both the project and this object move to layer 11 for the test.
            Helpers.SetLayer(11, project);
            Helpers.SetLayer(11, transform);

			// Every sprite under this object, which includes all clones, is drawn with holoMat.
			var _mysr = GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < _mysr.Length; i++) 
			{
				_mysr[i].material = holoMat;
			}

            gm.ui.HideControlsHolo();
			sound.PlayOneShot(clipScan);
            StartCoroutine(HoloLightOn());
        }
    }

    IEnumerator HoloLightOn()
	{
		var _alpha = holoLightSR.color;
		_alpha.a = 0;
		holoLightSR.color = _alpha;
        holoLight.SetActive(true);
		// Fades the light in by 0.01 alpha per frame for 100 frames, so it reaches about 1 after
		// roughly 1.7 s at 60 fps.
		for (int i = 0; i < 100; i++) 
		{
			yield return new WaitForEndOfFrame();
			_alpha.a += 0.01f;
			holoLightSR.color = _alpha;
        }

        gm.ui.SwipeRightHolo();
        holoLight.SetActive(false);
		sound.PlayOneShot(clipActivate);

        // The hologram and turret sprites stay hidden while the player and enemy lights fade in
        // over 20 frames at 0.05 each, then reappear. The same arrays are reused at the end to
        // hide them again.
        var _mysr = gameObject.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < _mysr.Length; i++) 
        {_mysr[i].enabled = false;}

		var _tsr = turrets.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < _tsr.Length; i++) 
        {_tsr[i].enabled = false;}

        _alpha = holoLightPlayer.color;
        _alpha.a = 0;
        holoLightPlayer.color = _alpha;
        holoLightEnemy.color = _alpha;
        for (int i = 0; i < 20; i++) 
        {
            yield return new WaitForEndOfFrame();
            _alpha.a += 0.05f;
            holoLightPlayer.color = _alpha;
            holoLightEnemy.color = _alpha;
        }

        for (int i = 0; i < _mysr.Length; i++) 
        {_mysr[i].enabled = true;}
        for (int i = 0; i < _tsr.Length; i++) 
        {_tsr[i].enabled = true;}

		testUI.SetActive(true);
		// Wheels phase: 1.5 s delay, then tire sound for 0.2 s, engine for 3 s and tire for 0.5 s,
		// during which Update spins the fake wheels.
		yield return new WaitForSeconds(1.5f);
		wheelL = wheelsCtrl.fakeWheelL.transform;
		wheelR = wheelsCtrl.fakeWheelR.transform;
		speedText.color = testingColor;
		speedText.gameObject.SetActive(true);
		testingWheels = true;
		wheelsCtrl.tireSound.Play();
		yield return new WaitForSeconds(0.2f);
		wheelsCtrl.tireSound.Stop();
		wheelsCtrl.engineSound.Play();		
		yield return new WaitForSeconds(3);
		wheelsCtrl.engineSound.Stop();
		wheelsCtrl.tireSound.Play();
		yield return new WaitForSeconds(0.5f);
		wheelsCtrl.tireSound.Stop();
		testingWheels = false;
		speedText.color = testedColor;
		sound.PlayOneShot(clipTested);
		if (gunCtrl)
		{
			// Tints the muzzle flash and its first two child particle systems. A shotgun also
			// tints children 2 and 3, so its flash needs at least four children and any other gun
			// at least two.
			Color _muzzleColor = new Color(0.27f, 0.41f, 0.51f);
			var _testflash = gunCtrl.flash.main;
			_testflash.startColor = _muzzleColor;
			var _testflash2 = gunCtrl.flash.transform.GetChild(0).GetComponent<ParticleSystem>().main;
			_testflash2.startColor = _muzzleColor;
			var _testflash3 = gunCtrl.flash.transform.GetChild(1).GetComponent<ParticleSystem>().main;
			_testflash3.startColor = _muzzleColor;
			if (gunCtrl.gunType == GunController.GunType.Shotgun)
			{
                var _testflash4 = gunCtrl.flash.transform.GetChild(2).GetComponent<ParticleSystem>().main;
                _testflash4.startColor = _muzzleColor;  
                var _testflash5 = gunCtrl.flash.transform.GetChild(3).GetComponent<ParticleSystem>().main;
                _testflash5.startColor = _muzzleColor;            
			}
		}
		// The gun keeps firing for the full 6 s. The damage, fire rate and distance labels only
		// take turns on the screen, 2 s each.
		testingGun = true;
		damageText.color = testingColor;
		damageText.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
		damageText.color = testedColor;
		sound.PlayOneShot(clipTested);
		firerateText.color = testingColor;
		firerateText.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
		firerateText.color = testedColor;
		sound.PlayOneShot(clipTested);
		distanceText.color = testingColor;
		distanceText.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
		distanceText.color = testedColor;
		sound.PlayOneShot(clipTested);
		testingGun = false;
		// Shield phase lasts 5 s with the turrets firing. The shield controller is enabled before
		// ShieldOn is called.
		testingShield = true;
		resistanceText.color = testingColor;
		resistanceText.gameObject.SetActive(true);
		if (shieldCtrl)
		{
            shieldCtrl.enabled = true;
			shieldCtrl.ShieldOn();
		} 
		yield return new WaitForSeconds(5);
		if (shieldCtrl) { shieldCtrl.ShieldOff();}
		resistanceText.color = testedColor;
		sound.PlayOneShot(clipTested);
		testingShield = false;
        weightText.color = testingColor;
		weightText.gameObject.SetActive(true);
        // Weight bob: 50 frames up at 0.05, then 25 frames down at 0.1. Both total 2.5 units, so
        // the object ends at its starting height.
        var _move = transform;
		for (int i = 0; i < 50; i++) 
		{
			_move.position = new Vector3(_move.position.x, _move.position.y + 0.05f, _move.position.z);
			yield return new WaitForEndOfFrame();
		}
		for (int i = 0; i < 25; i++) 
		{
			_move.position = new Vector3(_move.position.x, _move.position.y - 0.1f, _move.position.z);
			yield return new WaitForEndOfFrame();
		}
        weightText.color = testedColor;
        sound.PlayOneShot(clipTested);
        yield return new WaitForSeconds(1);
		testUI.SetActive(false);
		speedText.gameObject.SetActive(false);
		damageText.gameObject.SetActive(false);
		firerateText.gameObject.SetActive(false);
        distanceText.gameObject.SetActive(false);
        resistanceText.gameObject.SetActive(false);
        weightText.gameObject.SetActive(false);

        // Iterating a Transform visits only its direct children. Children at (0,0) and (2,4) give
        // a camera position of (1,2,-1).
        Vector3 center = Vector3.zero;
        int count = 0;

        foreach (Transform part in project)
        {
            center += part.position;
            count++;
        }
        center /= count;
        center.z = -1;
        rttCamera.position = center;
        rttCamera.gameObject.SetActive(true);

        // Fades the holo light out from full alpha over 20 frames.
        _alpha.a = 1;
        holoLightSR.color = _alpha;
        holoLight.SetActive(true);
        for (int i = 0; i < 20; i++) 
        {
            yield return new WaitForEndOfFrame();
            _alpha.a -= 0.05f;
            holoLightSR.color = _alpha;
        }
        holoLight.SetActive(false);

        _alpha = holoLightPlayer.color;
        _alpha.a = 1;
        holoLightPlayer.color = _alpha;
        holoLightEnemy.color = _alpha;
        for (int i = 0; i < 20; i++) 
        {
            yield return new WaitForEndOfFrame();
            _alpha.a -= 0.05f;
            holoLightPlayer.color = _alpha;
            holoLightEnemy.color = _alpha;
        }            

        for (int i = 0; i < _mysr.Length; i++) 
        {_mysr[i].enabled = false;}
		for (int i = 0; i < _tsr.Length; i++) 
        {_tsr[i].enabled = false;}
		// Destroy is deferred to the end of the frame, so the clones can still be read below in
		// this same frame.
		foreach (Transform child in transform) {Destroy(child.gameObject);}

        // Parks this object at a fixed position.
        transform.position = new Vector3(13.5f, 0, 0);
		robotName.text = NamesGenerator.gen_robotname(Locale.currentLanguage.ToString()).ToUpper();
		// The captured texture becomes a sprite with a centred pivot at 100 pixels per unit; the
		// camera is switched off after capture.
		ava = gm.xml.GetAvatar(rttCamera.GetComponent<Camera>());
		robotAvatar.sprite = Sprite.Create(ava, new Rect(0, 0, ava.width, ava.height), new Vector2(0.5f, 0.5f), 100);
        rttCamera.gameObject.SetActive(false);

		// The stats come from the Parts on the clones, which are still alive this frame.
		Parts gunPart = null;
		if (gunCtrl) {gunPart = gunCtrl.GetComponent<Parts>();}
		Parts shieldPart = null;
		if (shieldCtrl) {shieldPart = shieldCtrl.GetComponent<Parts>();}
		Parts batteryPart = null;
		if (batteryCtrl) {batteryPart = batteryCtrl.GetComponent<Parts>();}
		Parts wheelsPart = null;
		if (wheelsCtrl) {wheelsPart = wheelsCtrl.GetComponent<Parts>();}
		Parts otherPart = null;
		if (otherCtrl) {otherPart = otherCtrl.GetComponent<Parts>();}
        
        // Total weight is the sum over present parts. F0 formats it as a rounded whole number.
        float totalweight = 0;
		if (wheelsPart) {totalweight += wheelsPart.weight;}
		if (gunPart) {totalweight += gunPart.weight;}
		if (batteryPart) {totalweight += batteryPart.weight;}
        if (shieldPart) {totalweight += shieldPart.weight;}
		if (otherPart) {totalweight += otherPart.weight;}
        weightRating.text = totalweight.ToString("F0");

        // Speed is wheel speed divided by total weight; speed 300 at weight 60 shows 5.
        speedRating.text = (wheelsPart.speed / totalweight).ToString("F0");

		if (gunPart)
		{
            damageRating.text = gunPart.damage.ToString("F0");
			// With firerate 0.5 this shows 120.
			firerateRating.text = (60 / gunPart.firerate).ToString("F0");
			distanceRating.text = gunPart.distance.ToString("F0");
		}
		else 
		{
            damageRating.text = "0";
            firerateRating.text = "0";
            distanceRating.text = "0";
		}

        // Health is first summed without the shield. With a shield, its health is added and
        // resistance becomes that total plus ten times its resistance: 100 health, shield health
        // 20 and resistance 3 give 150. Without a shield, resistance is just the health sum.
        float robotCurHealth = 0;
        if (wheelsPart) { robotCurHealth += wheelsPart.health; }
        if (gunPart) { robotCurHealth += gunPart.health; }
        if (batteryPart) { robotCurHealth += batteryPart.health; }
        if (otherPart) { robotCurHealth += otherPart.health; }

        float resistance = robotCurHealth;
        if (shieldPart)
        {
            robotCurHealth += shieldPart.health;
            resistance = robotCurHealth + (shieldPart.resistance * 10);
            resistanceRating.text = resistance.ToString("F0");
        }
        else{resistanceRating.text = robotCurHealth.ToString("F0");}

        float robotMaxHealth = 0;
        if (wheelsPart) { robotMaxHealth += wheelsPart.maxhealth; }
        if (gunPart) { robotMaxHealth += gunPart.maxhealth; }
        if (batteryPart) { robotMaxHealth += batteryPart.maxhealth; }
        if (otherPart) { robotMaxHealth += otherPart.maxhealth; }
        if (shieldPart) { robotMaxHealth += shieldPart.maxhealth; }

        // Shown as a percentage with a trailing %; 120 of 150 shows 80%. SaveRobotHolo strips the
        // sign before parsing.
        healthRating.text = ((robotCurHealth / robotMaxHealth) * 100).ToString("F0") + "%";

        // overall = (damage*distance/firerate + resistance) / 6. Damage 10, distance 6, firerate
        // 0.5 and resistance 150 give (120+150)/6 = 45; without a gun it is resistance/6.
        float overall = 0;
		if (gunPart)
		{
            overall = (gunPart.damage * gunPart.distance) / gunPart.firerate;
		}

		overall = (overall + resistance) / 6;
		overallRating.text = Mathf.RoundToInt(overall).ToString();

		robotdataPanel.SetActive(true);
    }

    public void RandomRobotHoloName()
    {
        gm.ui.sound.PlayOneShot(gm.ui.click);
        robotName.text = NamesGenerator.gen_robotname(Locale.currentLanguage.ToString()).ToUpper();
    }

    public void OpenRobotHoloName()
    {
        gm.ui.sound.PlayOneShot(gm.ui.click);
        robotdataWindow.SetActive(false);
        robotnameWindow.SetActive(true);
    }

    public void CloseRobotHoloName()
    {
        gm.ui.sound.PlayOneShot(gm.ui.click);

        if (robotNameInput.text != string.Empty)
        {
            robotName.text = robotNameInput.text;
            robotdataWindow.SetActive(true);
            robotnameWindow.SetActive(false);
        }
    }

	public void SaveRobotHolo()
	{
		gm.ui.sound.PlayOneShot(gm.ui.click);

		Transform _trGun = null, _trShield = null, _trBattery = null, _trWheels = null, _trOther = null;
        var _parts = project.GetComponentsInChildren<Parts>();
        for (int i = 0; i < _parts.Length; i++)
        {
			switch (_parts[i].partType) 
			{
				case (Parts.PartType.Wheels) : {_trWheels = _parts[i].transform;break;}
				case (Parts.PartType.Gun) : {_trGun = _parts[i].transform;break;}
				case (Parts.PartType.Shield) : {_trShield = _parts[i].transform;break;}
				case (Parts.PartType.Battery) : {_trBattery = _parts[i].transform;break;}
				case (Parts.PartType.Other) : {_trOther = _parts[i].transform;break;}
			}
        }
		if (_trGun != null) {_trGun.parent = _trWheels;}
		if (_trShield != null) {_trShield.parent = _trWheels;}
		if (_trBattery != null) {_trBattery.parent = _trWheels;}
		if (_trOther != null) {_trOther.parent = _trWheels;}

		// Loads storage and creates the robot list on demand, so the Add below always has a list.
		if (!gm.xml.isLoaded) {gm.xml.Load();}
		if (gm.xml.tbotxml.myRobots == null) {gm.xml.tbotxml.myRobots = new List<MyRobots>();}
		var _newRobot = new MyRobots();

		// Each part writes its id, health and local position, rotation and scale, plus a per-type
		// health field. That field is what a later edit uses to tell which slots were filled.
		// ShieldAura parts are not stored here.
		for (int i = 0; i < _parts.Length; i++) 
		{
			switch (_parts[i].partType) 
			{
				case (Parts.PartType.Wheels) :
				{
					_newRobot.wheelsHealth = _parts[i].health;
					_newRobot.wheels = new RobotParts();
					_newRobot.wheels.id = _parts[i].partID;
					_newRobot.wheels.health = _parts[i].health;
					var _tr = _parts[i].transform;
					_newRobot.wheels.partPos = _tr.localPosition;
					_newRobot.wheels.partRot = _tr.localRotation;
					_newRobot.wheels.partScale = _tr.localScale;
				} break;
				case (Parts.PartType.Gun) :
				{
					_newRobot.gunHealth = _parts[i].health;
					_newRobot.gun = new RobotParts();
					_newRobot.gun.id = _parts[i].partID;
					_newRobot.gun.health = _parts[i].health;
					var _tr = _parts[i].transform;
					_newRobot.gun.partPos = _tr.localPosition;
					_newRobot.gun.partRot = _tr.localRotation;
					_newRobot.gun.partScale = _tr.localScale;
				} break;
				case (Parts.PartType.Shield) :
				{
					_newRobot.shieldHealth = _parts[i].health;
					_newRobot.shield = new RobotParts();
					_newRobot.shield.id = _parts[i].partID;
					_newRobot.shield.health = _parts[i].health;
					var _tr = _parts[i].transform;
					_newRobot.shield.partPos = _tr.localPosition;
					_newRobot.shield.partRot = _tr.localRotation;
					_newRobot.shield.partScale = _tr.localScale;
				} break;
				case (Parts.PartType.Battery) :
				{
					_newRobot.batteryHealth = _parts[i].health;
					_newRobot.battery = new RobotParts();
					_newRobot.battery.id = _parts[i].partID;
					_newRobot.battery.health = _parts[i].health;
					var _tr = _parts[i].transform;
					_newRobot.battery.partPos = _tr.localPosition;
					_newRobot.battery.partRot = _tr.localRotation;
					_newRobot.battery.partScale = _tr.localScale;
				} break;
				case (Parts.PartType.Other) :
				{
					_newRobot.otherHealth = _parts[i].health;
					_newRobot.other = new RobotParts();
					_newRobot.other.id = _parts[i].partID;
					_newRobot.other.health = _parts[i].health;
					var _tr = _parts[i].transform;
					_newRobot.other.partPos = _tr.localPosition;
					_newRobot.other.partRot = _tr.localRotation;
					_newRobot.other.partScale = _tr.localScale;
				} break;
			}
		}

		// Each burning effect under the project becomes a seam record. It stores the type of its
		// nearest Parts ancestor, its sprite size and its local transform. With no seams, the
		// array stays unassigned.
		var _seams = project.gameObject.GetComponentsInChildren<_2dxFX_BurningFX>();
		if (_seams.Length > 0) {_newRobot.seams = new Seams[_seams.Length];}
		for (int i = 0; i < _seams.Length; i++) 
		{
			_newRobot.seams[i] = new Seams();
			_newRobot.seams[i].seamParent = _seams[i].GetComponentInParent<Parts>().partType;
			var _seamSR = _seams[i].GetComponent<SpriteRenderer>();
			_newRobot.seams[i].seamWidth = _seamSR.size.x;
			_newRobot.seams[i].seamHeight = _seamSR.size.y;
			_newRobot.seams[i].seamPos = _seams[i].transform.localPosition;
			_newRobot.seams[i].seamRot = _seams[i].transform.localRotation;
			_newRobot.seams[i].seamScale = _seams[i].transform.localScale;
		}

		_newRobot.robotName = robotName.text;
		// The new unique id names the saved avatar and also identifies this robot when it is
		// edited later.
		_newRobot.avaFile = Helpers.GenerateUniqueID();
		gm.xml.SaveAvatar(ava, _newRobot.avaFile);
		// The texts were written as whole numbers by F0 or RoundToInt, so they parse back
		// directly; health has its % removed first.
		_newRobot.overallRating = float.Parse(overallRating.text);
		_newRobot.speedRating = float.Parse(speedRating.text);
		_newRobot.damageRating = float.Parse(damageRating.text);
		_newRobot.firerateRating = float.Parse(firerateRating.text);
		_newRobot.distanceRating = float.Parse(distanceRating.text);
		_newRobot.resistanceRating = float.Parse(resistanceRating.text);
		_newRobot.weightRating = float.Parse(weightRating.text);
		_newRobot.healthRating = float.Parse(healthRating.text.Replace("%", string.Empty));

		// A new robot is appended and each part, except shield auras, uses up one inventory entry
		// with the same id and health. The count drops by one, the entry is removed at zero, and
		// the break stops a part from consuming two entries.
		if (gm.platform.myRobot == null)
		{
			gm.xml.tbotxml.myRobots.Add(_newRobot);
			if (gm.xml.tbotxml.myParts != null)
			{
				for (int i = 0; i < _parts.Length; i++) 
				{
					if (_parts[i].partType == Parts.PartType.ShieldAura) {continue;}
					for (int j = 0; j < gm.xml.tbotxml.myParts.Count; j++) 
					{
						if (gm.xml.tbotxml.myParts[j].id == _parts[i].partID && gm.xml.tbotxml.myParts[j].health == _parts[i].health)
						{
							gm.xml.tbotxml.myParts[j].count--;
							if (gm.xml.tbotxml.myParts[j].count <= 0) {gm.xml.tbotxml.myParts.RemoveAt(j);}
							break;
						}
					}
				}
			}
		}
		else
		{
			// When editing, a slot whose old health was above zero counts as already in the robot.
			// Only parts in empty slots are taken from the inventory.
			if (gm.xml.tbotxml.myParts != null)
			{
				for (int i = 0; i < _parts.Length; i++) 
				{
					if (_parts[i].partType == Parts.PartType.ShieldAura) {continue;}
					bool _wasInRobot = false;
					switch (_parts[i].partType) 
					{
						case (Parts.PartType.Wheels) : {if (gm.platform.myRobot.wheelsHealth > 0) {_wasInRobot = true;} break;}
						case (Parts.PartType.Battery) : {if (gm.platform.myRobot.batteryHealth > 0) {_wasInRobot = true;} break;}
						case (Parts.PartType.Gun) : {if (gm.platform.myRobot.gunHealth > 0) {_wasInRobot = true;} break;}
						case (Parts.PartType.Shield) : {if (gm.platform.myRobot.shieldHealth > 0) {_wasInRobot = true;} break;}
						case (Parts.PartType.Other) : {if (gm.platform.myRobot.otherHealth > 0) {_wasInRobot = true;} break;}
					}
					if (!_wasInRobot)
					{
						for (int j = 0; j < gm.xml.tbotxml.myParts.Count; j++) 
						{
							if (gm.xml.tbotxml.myParts[j].id == _parts[i].partID && gm.xml.tbotxml.myParts[j].health == _parts[i].health)
							{
								gm.xml.tbotxml.myParts[j].count--;
								if (gm.xml.tbotxml.myParts[j].count <= 0) {gm.xml.tbotxml.myParts.RemoveAt(j);}
								break;
							}
						}
					}
				}
			}

			// The old entry with the matching avatar id is removed and the new one appended, so an
			// edited robot moves to the end of the list.
			int _oldIndex = 0;
			for (int i = 0; i < gm.xml.tbotxml.myRobots.Count; i++) 
			{
				if (gm.xml.tbotxml.myRobots[i].avaFile == gm.platform.myRobot.avaFile)
				{
					_oldIndex = i;
					break;
				}
			}
			gm.xml.tbotxml.myRobots.RemoveAt(_oldIndex);
			gm.xml.tbotxml.myRobots.Add(_newRobot);
		}

		// The flag is set once the saved robot's five slots all hold the fixed ids compared below.
		// A missing shield, gun or other part leaves it unset.
		if (!gm.xml.tbotxml.ach5complete)
		{
			bool _fullSet = true;
			if (_newRobot.wheels.id != 60) {_fullSet = false;}
			if (_newRobot.battery.id != 61) {_fullSet = false;}
			if (_newRobot.shield != null) {if (_newRobot.shield.id != 62) {_fullSet = false;}}
			else {_fullSet = false;}
			if (_newRobot.gun != null) {if (_newRobot.gun.id != 63) {_fullSet = false;}}
			else {_fullSet = false;}
			if (_newRobot.other != null) {if (_newRobot.other.id != 64) {_fullSet = false;}}
			else {_fullSet = false;}
			if (_fullSet) {gm.xml.tbotxml.ach5complete = true;}
		}

		// Written once, after the robot list, inventory and flag have all changed.
		gm.xml.Save();

		if (_trGun != null) {_trGun.parent = project;}
		if (_trShield != null) {_trShield.parent = project;}
		if (_trBattery != null) {_trBattery.parent = project;}
		if (_trOther != null) {_trOther.parent = project;}

		// Clears the platform's robot state, lowers it, closes the panel and hands input back to
		// gm.kran with gm.svarka disabled.
		gm.platform.myParts = null;
		gm.platform.myRobot = null;
		gm.platform.PlatformDownStart();
		robotdataPanel.SetActive(false);
		gm.ui.SwipeLeftHolo();
		gm.kran.isActive = true;
		gm.svarka.isActive = false;
		gm.kran.enabled = true;
		gm.svarka.enabled = false;
	}

	public void CancelRobotHolo()
	{
		gm.ui.sound.PlayOneShot(gm.ui.click);
		robotdataPanel.SetActive(false);
		gm.ui.SwipeLeftHolo();
		gm.ui.ShowControlsHolo();
		gm.kran.isActive = true;
		gm.svarka.isActive = false;
		gm.kran.enabled = true;
		gm.svarka.enabled = false;
		Helpers.SetLayer(8, gm.svarka.project);
		gm.svarka.project.gameObject.layer = 0;
	}
}
