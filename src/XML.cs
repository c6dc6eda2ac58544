/*
 * Keeps the player's whole progress in one TbotXML object and moves it to and from an encrypted
 * file, progress.tbot, by running XmlSerializer over a DES CryptoStream. Awake builds the
 * serializer and an empty object. Load then either reads the file or, when the file is absent,
 * calls ReloadData, which builds a fresh starting state, writes it with Save and reads it back
 * with a nested Load. The progress file and avatar PNGs live under Application.persistentDataPath
 * on iPhone and Android and under Application.dataPath on other platforms, chosen the same way in
 * each method. The avatar helpers render a camera into a texture, write textures as PNG files and
 * read PNG files back as textures or sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System;
using System.Security.Cryptography;
using System.Text;

public class XML : MonoBehaviour {

	/// <summary>
	/// The single in-memory copy of progress that Save writes and Load replaces. Code that reads it
	/// after a Load gets the deserialized instance, not the object made in Awake or ReloadData.
	/// </summary>
	public TbotXML tbotxml;

	/// <summary>
	/// Set true only at the end of Load, after either branch has run. It stays false if opening,
	/// decrypting or deserializing the file throws, because the exception leaves Load first.
	/// </summary>
	[HideInInspector]
	public bool isLoaded;
	/// <summary>
	/// Set true only by ReloadData, which runs when Load finds no progress file or when it is
	/// called directly. Nothing in this class sets it back to false.
	/// </summary>
	public bool firstRun;

	/// <summary>
	/// Created once in Awake for the TbotXML type and shared by Save and Load, so calling either of
	/// them before Awake has run throws a null reference.
	/// </summary>
	XmlSerializer xml;

	void Awake () {
		xml = new XmlSerializer (typeof(TbotXML));
		// An empty object, so tbotxml is not null before the first Load; Load replaces it.
		tbotxml = new TbotXML ();
	}

	/// <summary>
	/// Overwrites progress.tbot with the current tbotxml, serialized to XML and encrypted with DES
	/// on its way to disk.
	/// </summary>
	public void Save() {
		string path = "progress.tbot";

		// The two pieces join into eight ASCII bytes (5 + 3), the size DES needs for both its key
		// and its IV. Load builds the same bytes, and any change here must be matched there or
		// existing files stop decrypting.
		string key = "PLACE";
		key += "HLD";

		DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
		cryptic.Key = Encoding.ASCII.GetBytes(key);
		// The same eight bytes also serve as the IV. With the provider's default CBC mode and
		// PKCS7 padding, the file is the XML length rounded up to the next multiple of eight;
		// 1,000 bytes of XML become 1,008, because a full padding block is added when the length
		// is already a multiple of eight.
		cryptic.IV = Encoding.ASCII.GetBytes(key);

		ICryptoTransform encryptor = cryptic.CreateEncryptor();
		// iPhone and Android write under persistentDataPath; every other platform, the editor
		// included, writes into the folder given by dataPath.
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android) {
			// FileMode.Create empties any existing file as soon as the stream opens, so the
			// previous progress is gone before the new XML is written.
			using (FileStream reader = new FileStream (Application.dataPath + "/" + path, FileMode.Create, FileAccess.Write)) {
					// The CryptoStream is disposed before the FileStream, which writes the final
					// padded block into the file. Closing only the file stream would leave that
					// last block out.
					using (CryptoStream cryptoStream = new CryptoStream (reader, encryptor, CryptoStreamMode.Write)) {
						xml.Serialize (cryptoStream, tbotxml);
					}
			}
		} else {
			using (FileStream reader = new FileStream (Application.persistentDataPath + "/" + path, FileMode.Create, FileAccess.Write)) {
					using (CryptoStream cryptoStream = new CryptoStream (reader, encryptor, CryptoStreamMode.Write)) {
						xml.Serialize (cryptoStream, tbotxml);
					}
			}
		}
	}

	/// <summary>
	/// Replaces tbotxml with the decrypted contents of progress.tbot. When the file is absent it
	/// builds and stores a new starting state instead, then marks the data as loaded.
	/// </summary>
	public void Load() {
		string path = "progress.tbot";

		// Must yield the same eight bytes as Save, or decryption produces unreadable bytes or a
		// padding error.
		string key = "PLACE";
		key += "HLD";

		DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
		cryptic.Key = Encoding.ASCII.GetBytes(key);
		cryptic.IV = Encoding.ASCII.GetBytes(key);

		ICryptoTransform decrytor = cryptic.CreateDecryptor();
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android) {
			// Only the file's existence is checked. A file that is present but cannot be decrypted
			// or parsed makes the CryptoStream or XmlSerializer throw, which leaves Load before
			// isLoaded is set.
			if (File.Exists (Application.dataPath + "/" + path)) {
				using (FileStream reader = new FileStream (Application.dataPath + "/" + path, FileMode.Open, FileAccess.Read)) {
					using (CryptoStream cryptoStream = new CryptoStream (reader, decrytor, CryptoStreamMode.Read)) {
						// Assigning here replaces the whole object, so references that other code
						// kept to the previous tbotxml do not see the loaded data.
						tbotxml = xml.Deserialize (cryptoStream) as TbotXML;
					}
				}
			} else {
				// ReloadData ends with Save and a nested Load, which finds the file just written.
				// This outer Load then goes on and sets isLoaded again.
				ReloadData ();
			}
		}
		else {
			if (File.Exists (Application.persistentDataPath + "/" + path)) {
				using (FileStream reader = new FileStream (Application.persistentDataPath + "/" + path, FileMode.Open, FileAccess.Read)) {
					using (CryptoStream cryptoStream = new CryptoStream (reader, decrytor, CryptoStreamMode.Read)) {
						tbotxml = xml.Deserialize (cryptoStream) as TbotXML;
					}
				}
			} else {
				ReloadData ();
			}
		}
		isLoaded = true;
	}

	/// <summary>
	/// Resets progress to a fixed starting state: resources, one ready-made robot, a parts
	/// inventory, and four tiers of four enemy bases with random drops. It then persists that state
	/// and reloads it from disk. Every earlier value in tbotxml is discarded, including robots,
	/// orders and achievement flags.
	/// </summary>
	public void ReloadData() {

		firstRun = true;

		tbotxml = new TbotXML ();

		tbotxml.coins = 75;
		tbotxml.bots = 4;
		tbotxml.repairKits = 100;
		// DateTime.ToString() with no format uses the current culture, so this stored text, the
		// local time twelve hours back, depends on the device's settings.
		tbotxml.ordersTime = System.DateTime.Now.AddHours (-12).ToString ();
		tbotxml.orders = new List<Orders> ();

		tbotxml.ordersComplete = 0;

		// Five achievements each have a completed flag and a sent flag, and all ten start false.
		tbotxml.ach1complete = false;
		tbotxml.ach2complete = false;
		tbotxml.ach3complete = false;
		tbotxml.ach4complete = false;
		tbotxml.ach5complete = false;

		tbotxml.ach1sent = false;
		tbotxml.ach2sent = false;
		tbotxml.ach3sent = false;
		tbotxml.ach4sent = false;
		tbotxml.ach5sent = false;

		// Parts
		tbotxml.myParts = new List<MyParts> ();
		// Each call appends one inventory entry of id, health and count, so the same id can appear
		// more than once with different health. Id 0 appears with 200 and 178, and id 2 with 92
		// and 150.
		MyPartsAdd (0, 200f, 3);
		MyPartsAdd (0, 178f, 1);

		MyPartsAdd (1, 150f, 2);

		MyPartsAdd (2, 92f, 3);
		MyPartsAdd (2, 150f, 3);

		MyPartsAdd (3, 100f, 2);

		MyPartsAdd (4, 150f, 3);

		// Robots
		tbotxml.myRobots = new List<MyRobots> ();

		MyRobots newRobot = new MyRobots();
		// The name is generated for the current language and upper-cased. avaFile is the same name
		// as the resource copied out below, so LoadAvatar(newRobot.avaFile) finds the PNG written
		// a few lines later.
		newRobot.robotName = NamesGenerator.gen_robotname (Locale.currentLanguage.ToString ()).ToUpper ();
		newRobot.avaFile = "B79DA73F02443D9C18B393FB9D845A78";

		// These robot-level health values are separate fields from each part's health set below
		// (wheels 178, gun 100, shield 92, battery 150, no other part). Editing one does not
		// update the other.
		newRobot.wheelsHealth = 178f;
		newRobot.gunHealth = 100f;
		newRobot.shieldHealth = 92f;
		newRobot.batteryHealth = 150f;
		newRobot.otherHealth = 0f;

		// The ratings are fixed numbers here, not computed from the parts in this method.
		newRobot.overallRating = 137f;
		newRobot.speedRating = 9f;
		newRobot.damageRating = 15f;
		newRobot.firerateRating = 120f;
		newRobot.distanceRating = 5f;
		newRobot.resistanceRating = 670f;
		newRobot.weightRating = 56f;
		newRobot.healthRating = 74f;

		// Part ids use the inventory numbering: wheels 0, battery 1, shield 2, gun 3. Each part
		// has its own local position, rotation and scale, and the negative x scale mirrors the
		// wheels horizontally.
		newRobot.wheels = new RobotParts ();
		newRobot.wheels.id = 0;
		newRobot.wheels.health = 178f;
		newRobot.wheels.partPos = new Vector3 (2.4601746f, -3.5023947f, -0.17902f);
		newRobot.wheels.partRot = new Quaternion (0f, 0f, -0.008375466f, 0.99996495f);
		newRobot.wheels.partScale = new Vector3 (-0.35f, 0.35f, 1f);

		newRobot.gun = new RobotParts ();
		newRobot.gun.id = 3;
		newRobot.gun.health = 100f;
		newRobot.gun.partPos = new Vector3 (0.83385605f, 4.757125f, 0f);
		newRobot.gun.partRot = new Quaternion (0f, 0f, -0.9999543f, -0.009561415f);
		newRobot.gun.partScale = new Vector3 (1f, 1f, 1f);

		newRobot.shield = new RobotParts ();
		newRobot.shield.id = 2;
		newRobot.shield.health = 92f;
		newRobot.shield.partPos = new Vector3 (-0.803253f, 2.5977902f, 0f);
		newRobot.shield.partRot = new Quaternion (0f, 0f, 0.0050970907f, 0.99998707f);
		newRobot.shield.partScale = new Vector3 (1f, 1f, 1f);

		newRobot.battery = new RobotParts ();
		newRobot.battery.id = 1;
		newRobot.battery.health = 150f;
		newRobot.battery.partPos = new Vector3 (1.0299581f, 2.5203733f, 0f);
		newRobot.battery.partRot = new Quaternion (0f, 0f, -0.0098222485f, 0.9999518f);
		newRobot.battery.partScale = new Vector3 (1f, 1f, 1f);

		// Five seams, each attached to a part type: two on the gun, two on the shield and one on
		// the battery. Each has its own width, position, rotation and scale, and all five share
		// height 0.2149905 and z position 0.17902.
		newRobot.seams = new Seams[5];
		newRobot.seams [0] = new Seams ();
		newRobot.seams [0].seamParent = Parts.PartType.Gun;
		newRobot.seams [0].seamWidth = 0.8318324f;
		newRobot.seams [0].seamHeight = 0.2149905f;
		newRobot.seams [0].seamPos = new Vector3 (-0.6402446f, 0.40004054f, 0.17902f);
		newRobot.seams [0].seamRot = new Quaternion (0f, 0f, 0.6979504f, -0.7161462f);
		newRobot.seams [0].seamScale = new Vector3 (-1.5281178f, 1.4286371f, 1f);

		newRobot.seams [1] = new Seams ();
		newRobot.seams [1].seamParent = Parts.PartType.Gun;
		newRobot.seams [1].seamWidth = 0.7249845f;
		newRobot.seams [1].seamHeight = 0.2149905f;
		newRobot.seams [1].seamPos = new Vector3 (0.39560226f, 0.5505819f, 0.17902f);
		newRobot.seams [1].seamRot = new Quaternion (0f, 0f, -0.3970862f, 0.9177814f);
		newRobot.seams [1].seamScale = new Vector3 (-1.4814904f, 1.4752624f, 1f);

		newRobot.seams [2] = new Seams ();
		newRobot.seams [2].seamParent = Parts.PartType.Shield;
		newRobot.seams [2].seamWidth = 0.93255764f;
		newRobot.seams [2].seamHeight = 0.2149905f;
		newRobot.seams [2].seamPos = new Vector3 (-0.2689785f, -1.1984359f, 0.17902f);
		newRobot.seams [2].seamRot = new Quaternion (0f, 0f, 0.37934843f, 0.9252539f);
		newRobot.seams [2].seamScale = new Vector3 (-1.4790978f, 1.4776605f, 1f);

		newRobot.seams [3] = new Seams ();
		newRobot.seams [3].seamParent = Parts.PartType.Shield;
		newRobot.seams [3].seamWidth = 0.7719488f;
		newRobot.seams [3].seamHeight = 0.2149905f;
		newRobot.seams [3].seamPos = new Vector3 (0.28552422f, -1.1943593f, 0.17902f);
		newRobot.seams [3].seamRot = new Quaternion (-0.0008001253f, -0.9999997f, 0f, 0f);
		newRobot.seams [3].seamScale = new Vector3 (-1.5281867f, 1.4285725f, 1f);

		newRobot.seams [4] = new Seams ();
		newRobot.seams [4].seamParent = Parts.PartType.Battery;
		newRobot.seams [4].seamWidth = 0.85397005f;
		newRobot.seams [4].seamHeight = 0.2149905f;
		newRobot.seams [4].seamPos = new Vector3 (0.299788f, -1.0898896f, 0.17902f);
		newRobot.seams [4].seamRot = new Quaternion (0f, 0f, 0.7081291f, 0.706083f);
		newRobot.seams [4].seamScale = new Vector3 (-1.5281713f, 1.4285883f, 1f);

		tbotxml.myRobots.Add (newRobot);

		// Copies the built-in texture out of Resources as a PNG under the same name, into the same
		// platform-chosen folder that LoadAvatar reads.
		Texture2D ava = Resources.Load<Texture2D> ("B79DA73F02443D9C18B393FB9D845A78");
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android) {
			File.WriteAllBytes (Application.dataPath + "/B79DA73F02443D9C18B393FB9D845A78.png", ava.EncodeToPNG());
		}
		else {
			File.WriteAllBytes (Application.persistentDataPath + "/B79DA73F02443D9C18B393FB9D845A78.png", ava.EncodeToPNG());
		}

		// Bases
		tbotxml.bases1 = new BaseData[4];

		tbotxml.bases1[0] = new BaseData ();
		tbotxml.bases1[0].isActive = true;
		tbotxml.bases1[0].wheelsHealth = 120f;
		tbotxml.bases1[0].gunHealth = 120f;
		tbotxml.bases1[0].shieldHealth = 0f;
		tbotxml.bases1[0].batteryHealth = 90f;
		tbotxml.bases1[0].otherHealth = 0f;

		tbotxml.bases1[0].turretHealth = 275f;
		tbotxml.bases1[0].turretMaxHealth = 275f;

		tbotxml.bases1[0].baseHealth = 275f;
		tbotxml.bases1[0].baseMaxHealth = 275f;

		// Integer Random.Range excludes its upper bound, so each base drops 2 or 3 parts. The
		// health array is sized from the id array so the two stay index-aligned.
		tbotxml.bases1[0].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases1[0].droppedPartsHealth = new float[tbotxml.bases1[0].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases1[0].droppedPartsID.Length; i++) {
			// Tier-1 bases draw only tier-1 parts, with no fallback to another tier.
			int partID = Helpers.GetDroppedPart (1);
			tbotxml.bases1[0].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			// Float Random.Range includes both ends, so a dropped part starts between half and
			// full health; for a part whose max is 200, this gives 100 to 200.
			tbotxml.bases1[0].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}
	
		tbotxml.bases1[1] = new BaseData ();
		tbotxml.bases1[1].isActive = true;
		tbotxml.bases1[1].wheelsHealth = 150f;
		tbotxml.bases1[1].gunHealth = 200f;
		tbotxml.bases1[1].shieldHealth = 200f;
		tbotxml.bases1[1].batteryHealth = 200f;
		tbotxml.bases1[1].otherHealth = 0f;

		tbotxml.bases1[1].turretHealth = 375f;
		tbotxml.bases1[1].turretMaxHealth = 375f;

		tbotxml.bases1[1].baseHealth = 375f;
		tbotxml.bases1[1].baseMaxHealth = 375f;

		tbotxml.bases1[1].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases1[1].droppedPartsHealth = new float[tbotxml.bases1[1].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases1[1].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (1);
			tbotxml.bases1[1].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases1[1].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases1[2] = new BaseData ();
		tbotxml.bases1[2].isActive = true;
		tbotxml.bases1[2].wheelsHealth = 200f;
		tbotxml.bases1[2].gunHealth = 200f;
		tbotxml.bases1[2].shieldHealth = 200f;
		tbotxml.bases1[2].batteryHealth = 200f;
		tbotxml.bases1[2].otherHealth = 200f;

		tbotxml.bases1[2].turretHealth = 500f;
		tbotxml.bases1[2].turretMaxHealth = 500f;

		tbotxml.bases1[2].baseHealth = 500f;
		tbotxml.bases1[2].baseMaxHealth = 500f;

		tbotxml.bases1[2].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases1[2].droppedPartsHealth = new float[tbotxml.bases1[2].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases1[2].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (1);
			tbotxml.bases1[2].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases1[2].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases1[3] = new BaseData ();
		tbotxml.bases1[3].isActive = true;
		tbotxml.bases1[3].wheelsHealth = 300f;
		tbotxml.bases1[3].gunHealth = 200f;
		tbotxml.bases1[3].shieldHealth = 240f;
		tbotxml.bases1[3].batteryHealth = 230f;
		tbotxml.bases1[3].otherHealth = 250f;

		tbotxml.bases1[3].turretHealth = 610;
		tbotxml.bases1[3].turretMaxHealth = 610f;

		tbotxml.bases1[3].baseHealth = 610f;
		tbotxml.bases1[3].baseMaxHealth = 610f;

		tbotxml.bases1[3].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases1[3].droppedPartsHealth = new float[tbotxml.bases1[3].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases1[3].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (1);
			tbotxml.bases1[3].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases1[3].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		// Each tier's two counters start at zero and its trash list starts empty. Tiers 2 to 4
		// repeat these fields with their own number.
		tbotxml.champFight1 = 0;
		tbotxml.champConstruct1 = 0;

		tbotxml.trash1 = new List<string>();

		// Tier 2 follows the tier-1 layout with higher part, turret and base health.
		tbotxml.bases2 = new BaseData[4];

		tbotxml.bases2[0] = new BaseData ();
		tbotxml.bases2[0].isActive = true;
		tbotxml.bases2[0].wheelsHealth = 300f;
		tbotxml.bases2[0].gunHealth = 300f;
		tbotxml.bases2[0].shieldHealth = 0f;
		tbotxml.bases2[0].batteryHealth = 250f;
		tbotxml.bases2[0].otherHealth = 0f;

		tbotxml.bases2[0].turretHealth = 425f;
		tbotxml.bases2[0].turretMaxHealth = 425f;

		tbotxml.bases2[0].baseHealth = 425f;
		tbotxml.bases2[0].baseMaxHealth = 425f;

		tbotxml.bases2[0].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases2[0].droppedPartsHealth = new float[tbotxml.bases2[0].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases2[0].droppedPartsID.Length; i++) {
			// A tier-2 part is drawn first. Then, when Random.value is at or below 0.3 (roughly a
			// 30% chance), it is replaced by a tier-1 part, and the first draw is discarded.
			int partID = Helpers.GetDroppedPart (2);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (1);
			}
			tbotxml.bases2[0].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases2[0].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases2[1] = new BaseData ();
		tbotxml.bases2[1].isActive = true;
		tbotxml.bases2[1].wheelsHealth = 250f;
		tbotxml.bases2[1].gunHealth = 300f;
		tbotxml.bases2[1].shieldHealth = 300f;
		tbotxml.bases2[1].batteryHealth = 300f;
		tbotxml.bases2[1].otherHealth = 0f;

		tbotxml.bases2[1].turretHealth = 575f;
		tbotxml.bases2[1].turretMaxHealth = 575f;

		tbotxml.bases2[1].baseHealth = 575f;
		tbotxml.bases2[1].baseMaxHealth = 575f;

		tbotxml.bases2[1].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases2[1].droppedPartsHealth = new float[tbotxml.bases2[1].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases2[1].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (2);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (1);
			}
			tbotxml.bases2[1].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases2[1].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases2[2] = new BaseData ();
		tbotxml.bases2[2].isActive = true;
		tbotxml.bases2[2].wheelsHealth = 300f;
		tbotxml.bases2[2].gunHealth = 300f;
		tbotxml.bases2[2].shieldHealth = 300f;
		tbotxml.bases2[2].batteryHealth = 300f;
		tbotxml.bases2[2].otherHealth = 300f;

		tbotxml.bases2[2].turretHealth = 750f;
		tbotxml.bases2[2].turretMaxHealth = 750f;

		tbotxml.bases2[2].baseHealth = 750f;
		tbotxml.bases2[2].baseMaxHealth = 750f;

		tbotxml.bases2[2].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases2[2].droppedPartsHealth = new float[tbotxml.bases2[2].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases2[2].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (2);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (1);
			}
			tbotxml.bases2[2].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases2[2].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases2[3] = new BaseData ();
		tbotxml.bases2[3].isActive = true;
		tbotxml.bases2[3].wheelsHealth = 400f;
		tbotxml.bases2[3].gunHealth = 300f;
		tbotxml.bases2[3].shieldHealth = 340f;
		tbotxml.bases2[3].batteryHealth = 330f;
		tbotxml.bases2[3].otherHealth = 350f;

		tbotxml.bases2[3].turretHealth = 860;
		tbotxml.bases2[3].turretMaxHealth = 860f;

		tbotxml.bases2[3].baseHealth = 860f;
		tbotxml.bases2[3].baseMaxHealth = 860f;

		tbotxml.bases2[3].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases2[3].droppedPartsHealth = new float[tbotxml.bases2[3].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases2[3].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (2);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (1);
			}
			tbotxml.bases2[3].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases2[3].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.champFight2 = 0;
		tbotxml.champConstruct2 = 0;

		tbotxml.trash2 = new List<string>();

		// Tier 3 repeats the layout again; its drops come from tier 3, with a roughly 30% fallback
		// to tier 2.
		tbotxml.bases3 = new BaseData[4];

		tbotxml.bases3[0] = new BaseData ();
		tbotxml.bases3[0].isActive = true;
		tbotxml.bases3[0].wheelsHealth = 400f;
		tbotxml.bases3[0].gunHealth = 400f;
		tbotxml.bases3[0].shieldHealth = 0f;
		tbotxml.bases3[0].batteryHealth = 350f;
		tbotxml.bases3[0].otherHealth = 0f;

		tbotxml.bases3[0].turretHealth = 575f;
		tbotxml.bases3[0].turretMaxHealth = 575f;

		tbotxml.bases3[0].baseHealth = 575f;
		tbotxml.bases3[0].baseMaxHealth = 575f;

		tbotxml.bases3[0].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases3[0].droppedPartsHealth = new float[tbotxml.bases3[0].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases3[0].droppedPartsID.Length; i++) {
			// The same draw-then-maybe-replace step as tier 2, one tier up: tier 3 first, tier 2
			// on the fallback.
			int partID = Helpers.GetDroppedPart (3);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (2);
			}
			tbotxml.bases3[0].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases3[0].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases3[1] = new BaseData ();
		tbotxml.bases3[1].isActive = true;
		tbotxml.bases3[1].wheelsHealth = 350f;
		tbotxml.bases3[1].gunHealth = 400f;
		tbotxml.bases3[1].shieldHealth = 400f;
		tbotxml.bases3[1].batteryHealth = 400f;
		tbotxml.bases3[1].otherHealth = 0f;

		tbotxml.bases3[1].turretHealth = 775f;
		tbotxml.bases3[1].turretMaxHealth = 775f;

		tbotxml.bases3[1].baseHealth = 775f;
		tbotxml.bases3[1].baseMaxHealth = 775f;

		tbotxml.bases3[1].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases3[1].droppedPartsHealth = new float[tbotxml.bases3[1].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases3[1].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (3);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (2);
			}
			tbotxml.bases3[1].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases3[1].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases3[2] = new BaseData ();
		tbotxml.bases3[2].isActive = true;
		tbotxml.bases3[2].wheelsHealth = 400f;
		tbotxml.bases3[2].gunHealth = 400f;
		tbotxml.bases3[2].shieldHealth = 400f;
		tbotxml.bases3[2].batteryHealth = 400f;
		tbotxml.bases3[2].otherHealth = 400f;

		tbotxml.bases3[2].turretHealth = 1000f;
		tbotxml.bases3[2].turretMaxHealth = 1000f;

		tbotxml.bases3[2].baseHealth = 1000f;
		tbotxml.bases3[2].baseMaxHealth = 1000f;

		tbotxml.bases3[2].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases3[2].droppedPartsHealth = new float[tbotxml.bases3[2].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases3[2].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (3);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (2);
			}
			tbotxml.bases3[2].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases3[2].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases3[3] = new BaseData ();
		tbotxml.bases3[3].isActive = true;
		tbotxml.bases3[3].wheelsHealth = 500f;
		tbotxml.bases3[3].gunHealth = 400f;
		tbotxml.bases3[3].shieldHealth = 440f;
		tbotxml.bases3[3].batteryHealth = 430f;
		tbotxml.bases3[3].otherHealth = 450f;

		tbotxml.bases3[3].turretHealth = 1110;
		tbotxml.bases3[3].turretMaxHealth = 1110f;

		tbotxml.bases3[3].baseHealth = 1110f;
		tbotxml.bases3[3].baseMaxHealth = 1110f;

		tbotxml.bases3[3].droppedPartsID = new int[UnityEngine.Random.Range (2, 4)];
		tbotxml.bases3[3].droppedPartsHealth = new float[tbotxml.bases3[3].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases3[3].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (3);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (2);
			}
			tbotxml.bases3[3].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases3[3].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.champFight3 = 0;
		tbotxml.champConstruct3 = 0;

		tbotxml.trash3 = new List<string>();

		// Tier 4 has the highest health values; its drops come from tier 4, with a roughly 30%
		// fallback to tier 3.
		tbotxml.bases4 = new BaseData[4];

		tbotxml.bases4[0] = new BaseData ();
		tbotxml.bases4[0].isActive = true;
		tbotxml.bases4[0].wheelsHealth = 500f;
		tbotxml.bases4[0].gunHealth = 500f;
		tbotxml.bases4[0].shieldHealth = 0f;
		tbotxml.bases4[0].batteryHealth = 450f;
		tbotxml.bases4[0].otherHealth = 0f;

		tbotxml.bases4[0].turretHealth = 725f;
		tbotxml.bases4[0].turretMaxHealth = 725f;

		tbotxml.bases4[0].baseHealth = 725f;
		tbotxml.bases4[0].baseMaxHealth = 725f;

		// Tier-4 bases drop fewer parts: Random.Range(1, 3) gives 1 or 2.
		tbotxml.bases4[0].droppedPartsID = new int[UnityEngine.Random.Range (1, 3)];
		tbotxml.bases4[0].droppedPartsHealth = new float[tbotxml.bases4[0].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases4[0].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (4);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (3);
			}
			tbotxml.bases4[0].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases4[0].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases4[1] = new BaseData ();
		tbotxml.bases4[1].isActive = true;
		tbotxml.bases4[1].wheelsHealth = 450f;
		tbotxml.bases4[1].gunHealth = 500f;
		tbotxml.bases4[1].shieldHealth = 500f;
		tbotxml.bases4[1].batteryHealth = 500f;
		tbotxml.bases4[1].otherHealth = 0f;

		tbotxml.bases4[1].turretHealth = 975f;
		tbotxml.bases4[1].turretMaxHealth = 975f;

		tbotxml.bases4[1].baseHealth = 975f;
		tbotxml.bases4[1].baseMaxHealth = 975f;

		tbotxml.bases4[1].droppedPartsID = new int[UnityEngine.Random.Range (1, 3)];
		tbotxml.bases4[1].droppedPartsHealth = new float[tbotxml.bases4[1].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases4[1].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (4);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (3);
			}
			tbotxml.bases4[1].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases4[1].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases4[2] = new BaseData ();
		tbotxml.bases4[2].isActive = true;
		tbotxml.bases4[2].wheelsHealth = 500f;
		tbotxml.bases4[2].gunHealth = 500f;
		tbotxml.bases4[2].shieldHealth = 500f;
		tbotxml.bases4[2].batteryHealth = 500f;
		tbotxml.bases4[2].otherHealth = 500f;

		tbotxml.bases4[2].turretHealth = 1250f;
		tbotxml.bases4[2].turretMaxHealth = 1250f;

		tbotxml.bases4[2].baseHealth = 1250f;
		tbotxml.bases4[2].baseMaxHealth = 1250f;

		tbotxml.bases4[2].droppedPartsID = new int[UnityEngine.Random.Range (1, 3)];
		tbotxml.bases4[2].droppedPartsHealth = new float[tbotxml.bases4[2].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases4[2].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (4);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (3);
			}
			tbotxml.bases4[2].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases4[2].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.bases4[3] = new BaseData ();
		tbotxml.bases4[3].isActive = true;
		tbotxml.bases4[3].wheelsHealth = 600f;
		tbotxml.bases4[3].gunHealth = 500f;
		tbotxml.bases4[3].shieldHealth = 540f;
		tbotxml.bases4[3].batteryHealth = 530f;
		tbotxml.bases4[3].otherHealth = 550f;

		tbotxml.bases4[3].turretHealth = 1360;
		tbotxml.bases4[3].turretMaxHealth = 1360f;

		tbotxml.bases4[3].baseHealth = 1360f;
		tbotxml.bases4[3].baseMaxHealth = 1360f;

		tbotxml.bases4[3].droppedPartsID = new int[UnityEngine.Random.Range (1, 3)];
		tbotxml.bases4[3].droppedPartsHealth = new float[tbotxml.bases4[3].droppedPartsID.Length];
		for (int i = 0; i < tbotxml.bases4[3].droppedPartsID.Length; i++) {
			int partID = Helpers.GetDroppedPart (4);
			if (UnityEngine.Random.value <= 0.3f) {
				partID = Helpers.GetDroppedPart (3);
			}
			tbotxml.bases4[3].droppedPartsID [i] = partID;
			float maxH = Helpers.GetMaxHealth (partID);
			tbotxml.bases4[3].droppedPartsHealth [i] = UnityEngine.Random.Range (maxH / 2f, maxH);
		}

		tbotxml.champFight4 = 0;
		tbotxml.champConstruct4 = 0;

		tbotxml.trash4 = new List<string>();

		// Save writes the new state and Load reads it straight back, so tbotxml ends as the
		// deserialized copy and isLoaded is set. When ReloadData runs from Load's missing-file
		// branch, this inner Load finds the file just saved and does not call ReloadData again.
		Save();
		Load ();
	}

	/// <summary>
	/// Renders the camera once into its target texture and copies the result into a new Texture2D
	/// of the same size. The camera must have a targetTexture, since its width and height are read
	/// first.
	/// </summary>
	public Texture2D GetAvatar(Camera rttCamera) {
		// RenderTexture.active is global state, so it is saved here and restored before returning,
		// leaving other rendering code with its own target.
		RenderTexture prevA = RenderTexture.active;
		Texture2D image = new Texture2D(rttCamera.targetTexture.width, rttCamera.targetTexture.height);
		RenderTexture.active = rttCamera.targetTexture;

		rttCamera.Render();

		// ReadPixels copies from whichever RenderTexture is active, which is why the camera's
		// target was made active first. Apply uploads the copied pixels so the texture can be
		// drawn.
		image.ReadPixels(new Rect(0, 0, rttCamera.targetTexture.width, rttCamera.targetTexture.height), 0, 0);
		image.Apply();

		RenderTexture.active = prevA;

		return image;
	}

	/// <summary>
	/// Writes the texture as PNG to fileName plus .png in the platform folder, replacing any file
	/// with that name. LoadAvatar and LoadAvatarTexture build the same path.
	/// </summary>
	public void SaveAvatar(Texture2D tex, string fileName) {
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android) {
			File.WriteAllBytes (Application.dataPath + "/" + fileName + ".png", tex.EncodeToPNG());
		}
		else {
			File.WriteAllBytes (Application.persistentDataPath + "/" + fileName + ".png", tex.EncodeToPNG());
		}
	}

	/// <summary>
	/// Reads fileName.png from the platform folder and wraps it in a sprite that covers the whole
	/// image, with its pivot at the centre and 100 pixels per unit. It returns null when the bytes
	/// are not a decodable image, while a missing file makes File.ReadAllBytes throw.
	/// </summary>
	public Sprite LoadAvatar(string fileName) {
		string path = string.Empty;
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android) {
			path = Application.dataPath + "/" + fileName + ".png";
		}
		else {
			path = Application.persistentDataPath + "/" + fileName + ".png";
		}

		byte[] data = File.ReadAllBytes (path);
		// 2 by 2 is only a starting size: LoadImage resizes the texture to the decoded image, so a
		// 256 by 256 PNG gives a 256 by 256 sprite rect.
		Texture2D tex = new Texture2D (2, 2);
		if (tex.LoadImage (data)) {
			return Sprite.Create (tex, new Rect (0f, 0f, tex.width, tex.height), new Vector2 (0.5f,0.5f), 100);
		} else {
			return null;
		}
	}

	/// <summary>
	/// Uses the same path and decoding as LoadAvatar but returns the texture itself, whether or not
	/// decoding succeeded.
	/// </summary>
	public Texture2D LoadAvatarTexture(string fileName) {
		string path = string.Empty;
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android) {
			path = Application.dataPath + "/" + fileName + ".png";
		}
		else {
			path = Application.persistentDataPath + "/" + fileName + ".png";
		}

		byte[] data = File.ReadAllBytes (path);
		Texture2D tex = new Texture2D (2, 2);
		tex.LoadImage (data);

		return tex;
	}

	/// <summary>
	/// Appends one inventory entry and does not merge it with existing entries of the same id.
	/// tbotxml.myParts must already be a list, which ReloadData creates before its calls.
	/// </summary>
	public void MyPartsAdd(int id, float health, int count) {
		MyParts mp = new MyParts ();
		mp.id = id;
		mp.health = health;
		mp.count = count;
		tbotxml.myParts.Add (mp);
	}
}
