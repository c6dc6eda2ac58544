/*
 * Runs one construction championship: registers the player and seven named rivals, then plays
 * rounds in which a random robot layout is assembled as a reference, taken apart for the player to
 * rebuild within 180 seconds, and scored against the player's welded result. The single nextButton
 * drives the flow; each stage removes its listeners and wires the next one: Registration,
 * StartGroup, GenerateTask, StartRoundCounter, and after the round CompleteRoundOpenGroup,
 * StartGroup, OverallGroup. The constructors list, project, round and timer are shared across
 * these stages. Update counts the timer down once StartRound arms it and calls CompleteRound at
 * zero. When round reaches 6 after five rounds, OverallGroup wires GetAwards, which grants
 * rewards, records the best place per area and saves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChampConstruct : MonoBehaviour {
	/// <summary>
	/// Filled by Registration with eight entries, the player's first. The sorts reorder it, so
	/// later code finds the player by the name "TB-8" and not by index.
	/// </summary>
	[HideInInspector]
	public List<Constructors> constructors;

	//SEAM
	public GameObject seam;

	//UI
	[Header("UI")]
	public GameObject champBlock, playerControls, constructItem;
	public Transform content;
	public Button nextButton;
	public Text nextButtonText, fightTitle, roundState, timerText;
	public GameObject completePanel;
	public Text completePlace, completeAwards;
	/// <summary>
	/// Stage animator driven by the triggers Register, Ready, ShowGroup, ShowTask, StartCounter and
	/// Checking.
	/// </summary>
	public Animator anim;
	public SpriteRenderer areaDecal;
	public Sprite[] decals;
	public Image taskAva, taskAvaConstant, resultAva;
	public Text resultPercent;
	public GameObject taskConstant, startrobotPanel;

	//GROUP
	[Header("Group")]
	public Text[] groupPlaces;
	/// <summary>
	/// Standings table columns, indexed by row 0 to 7; each needs at least eight entries.
	/// </summary>
	public Text[] groupNames, groupTimes, groupPercents, groupPoints;
	public Image[] groupUDs;
	public Color defNameColor;

	//PROJECT GENERATION
	[Header("Construction")]
	public Transform[] dropPoints;
	/// <summary>
	/// dropPointCenter holds the base part and the build being rendered; tempPoint is the spawn
	/// spot before a part is moved; rttCamera renders build avatars.
	/// </summary>
	public Transform dropPointCenter, tempPoint, rttCamera;

	//AUDIO
	[Header("Audio")]
	public AudioSource sound;
	public AudioClip openClip, newitemClip, counterClip, fightClip, groupClip, checkClip;
	public AudioSource menuMusic, fightMusic;

    //OTHER
    Manager gm;
	/// <summary>
	/// 1-based area from the Loader. It indexes decals[areaID - 1], selects part ids and scales
	/// rewards.
	/// </summary>
	int areaID;
	/// <summary>
	/// Seconds left in the round; StartRound sets it to 180, so 180 - timer is the time used.
	/// </summary>
	float timer;
	/// <summary>
	/// Gates the countdown in Update; CompleteRound clears it so the round ends once.
	/// </summary>
	bool activeTimer;
	/// <summary>
	/// Reference layout from GenerateTask, read later by CompleteRound for scoring.
	/// </summary>
	ConstructProject project = new ConstructProject();
	/// <summary>
	/// 1-based. CompleteRound increments it before the tables show, so those screens report round -
	/// 1 as the finished round.
	/// </summary>
	int round = 1;

	/// <summary>
	/// gm must be found and its xml loaded before any stage runs, because later steps read parts,
	/// avatars and save data through it.
	/// </summary>
	void Start () {
        gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
        if (!gm.xml.isLoaded) {
            gm.xml.Load();
        }

        //List
        constructors = new List<Constructors>();

		areaID = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>().areaID;
		// areaID 1 selects decals[0].
		areaDecal.sprite = decals[areaID - 1];

		nextButtonText.text = Locale.GetDescription("next").ToUpper();
		roundState.text = Locale.GetDescription("constructReg").ToUpper();
		StartCoroutine(Registration());
		anim.SetTrigger("Register");
	}

	/// <summary>
	/// A time scale of 0 from OpenRobotStart makes deltaTime 0, so the countdown pauses while that
	/// panel is open.
	/// </summary>
	void Update () {
		if (activeTimer) {
			timer -= Time.deltaTime;
			timerText.text = Helpers.FormatMinutes(timer);
			if (timer <= 0) {
				// CompleteRound clears activeTimer, so this call happens once per round.
				CompleteRound();
			}
		}
	}

	/// <summary>
	/// Adds the player first and then seven rivals at random intervals of 0.71 to 0.91 seconds.
	/// That gives exactly eight entries, which every table loop assumes.
	/// </summary>
	IEnumerator Registration () {
		yield return new WaitForSeconds(1.5f);
		sound.PlayOneShot(openClip);
		Constructors newPlayer = new Constructors();
		newPlayer.constructorName = "TB-8";
		constructors.Add(newPlayer);
		yield return new WaitForSeconds(0.85f);
		// The player's row is green; rival rows keep the prefab color.
		Text newPlayerItem = Instantiate(constructItem, content).GetComponent<Text>();
		newPlayerItem.text = constructors[0].constructorName;
		newPlayerItem.color = Color.green;
		sound.PlayOneShot(newitemClip);
		for (int i = 1; i < 8; i++) {
			yield return new WaitForSeconds(Random.Range(0.71f, 0.91f));
			Constructors newEnemy = new Constructors();
			newEnemy.constructorName = NamesGenerator.gen_robotname(Locale.currentLanguage.ToString()).ToUpper();
			constructors.Add(newEnemy);
			Text newItem = Instantiate(constructItem, content).GetComponent<Text>();
			// constructors[i] is the rival just added, because the player sits at index 0 and the
			// loop starts at 1.
			newItem.text = constructors[i].constructorName;
			sound.PlayOneShot(newitemClip);
		}
		nextButton.onClick.RemoveAllListeners();
		nextButton.onClick.AddListener(delegate {
			StartGroup();
		});
		anim.SetTrigger("Ready");
	}

	/// <summary>
	/// Joins two parts with a seam sprite between a point inside each part's collider. The sprite's
	/// width is divided by its x scale so the world length equals the distance: a distance of 2 at
	/// scale 0.5 gives size.x 4.
	/// </summary>
	void MakeSeam (Transform first, Transform second) {
		Vector2 firstPos = Helpers.InsideCollider(first.GetComponent<PolygonCollider2D>());
		Vector2 secondPos = Helpers.InsideCollider(second.GetComponent<PolygonCollider2D>());
		SpriteRenderer obj = Instantiate(seam, firstPos, Quaternion.identity).GetComponent<SpriteRenderer>();
		Transform objT = obj.gameObject.transform;
		obj.size = new Vector2(Vector2.Distance(firstPos, secondPos) / objT.localScale.x, obj.size.y);
		// Points the sprite's local x axis at the second part.
		objT.right = secondPos - firstPos;
		// Parenting to the first part makes the seam move and get destroyed with it.
		objT.parent = first;
	}

	/// <summary>
	/// Shows the standings. In round 1 everyone ties at place 1 with placeholder values; after a
	/// round it ranks by that round's points. Next leads to GenerateTask in round 1 and to
	/// OverallGroup otherwise.
	/// </summary>
	public void StartGroup () {
		fightTitle.text = Locale.GetDescription("round").ToUpper() + " " + round;
		if (round == 1) { //начало
			roundState.text = Locale.GetDescription("constructTotal").ToUpper();
		} else {
			roundState.text = Locale.GetDescription("constructResults").ToUpper() + " " + (round - 1).ToString() + "/5";
		}
		anim.ResetTrigger("Ready");
		// Clears the registration name list from content.
		foreach (Transform child in content) {
			Destroy(child.gameObject);
		}
		if (round == 1) { //начальные профи
			for (int p = 0; p < 8; p++) {
				groupPlaces[p].text = "1";
				groupNames[p].text = constructors[p].constructorName;
				groupTimes[p].text = "--:--:--";
				groupPercents[p].text = "0%";
				groupPoints[p].text = "0";
				groupUDs[p].enabled = false;
				if (constructors[p].constructorName == "TB-8") {
					groupNames[p].color = Color.green;
				} else {
					groupNames[p].color = defNameColor;
				}
			}
		} else { //после раунда
			// SortByRound empties the list it receives, so the sorted result must be assigned
			// back.
			constructors = SortByRound(constructors);
			for (int p = 0; p < 8; p++) {
				groupPlaces[p].text = (p + 1).ToString();
				groupNames[p].text = constructors[p].constructorName;
				groupTimes[p].text = Helpers.FormatSeconds(constructors[p].roundTime);
				groupPercents[p].text = constructors[p].roundPercent.ToString("F1") + "%";
				groupPoints[p].text = constructors[p].roundPoints.ToString("F0");
				groupUDs[p].enabled = false;
				if (constructors[p].constructorName == "TB-8") {
					groupNames[p].color = Color.green;
				} else {
					groupNames[p].color = defNameColor;
				}
			}
		}
		anim.SetTrigger("ShowGroup");
		nextButton.onClick.RemoveAllListeners();
		if (round == 1) {
			nextButton.onClick.AddListener(delegate {
				GenerateTask();
			});
		} else {
			nextButton.onClick.AddListener(delegate {
				OverallGroup();
			});
		}
	}

	/// <summary>
	/// Adds the last round's values into the overall totals, re-ranks by overall points and shows
	/// trend arrows against the ranking before this addition.
	/// </summary>
	public void OverallGroup () {
		sound.PlayOneShot(gm.ui.click);
		fightTitle.text = Locale.GetDescription("round").ToUpper() + " " + round;
		roundState.text = Locale.GetDescription("constructTotal").ToUpper();
		anim.ResetTrigger("Ready");
		// A snapshot of the ranking by old overall points, taken before the totals change.
		List<Constructors> previous = new List<Constructors>(constructors);
		previous = SortByOverall(previous);
		for (int i = 0; i < 8; i++) { //считает общий
			constructors[i].overallPoints += constructors[i].roundPoints;
			constructors[i].overallTime += constructors[i].roundTime;
			constructors[i].overallPercent += constructors[i].roundPercent;
		}
		constructors = SortByOverall(constructors);
		int playerPlace = 0;
		for (int p = 0; p < 8; p++) { //выводит итог
			groupPlaces[p].text = (p + 1).ToString();
			groupNames[p].text = constructors[p].constructorName;
			groupTimes[p].text = Helpers.FormatSeconds(constructors[p].overallTime);
			// The overall percent is a sum, so dividing by the rounds played gives an average:
			// after three rounds round is 4, so 240 / 3 = 80.0%.
			groupPercents[p].text = (constructors[p].overallPercent / (round - 1)).ToString("F1") + "%";
			groupPoints[p].text = constructors[p].overallPoints.ToString("F0");
			if (constructors[p].constructorName == "TB-8") {
				groupNames[p].color = Color.green;
				// 1-based place handed to GetAwards after the last round.
				playerPlace = p + 1;
			} else {
				groupNames[p].color = defNameColor;
			}
			// Trend arrows start only after two finished rounds, when there is an earlier overall
			// ranking to compare against.
			if (round > 2) { //меняет тенденции
				int prevPlace = 0;
				int p2 = 0;
				while (p < previous.Count) {
					if (previous[p2].constructorName == constructors[p].constructorName) {
						prevPlace = p2;
						break;
					}
					p2++;
				}
				// A larger previous index means the row climbed: a green arrow flipped vertically.
				// A smaller one means it fell: a red arrow. An unchanged place hides the arrow.
				if (prevPlace > p) {
					groupUDs[p].color = Color.green;
					groupUDs[p].transform.localScale = new Vector3(1f, -1f, 1f);
					groupUDs[p].enabled = true;
				} else if (prevPlace < p) {
					groupUDs[p].color = Color.red;
					groupUDs[p].transform.localScale = Vector3.one;
					groupUDs[p].enabled = true;
				} else {
					groupUDs[p].enabled = false;
				}
			}
		}
		nextButton.onClick.RemoveAllListeners();
		// round reaches 6 only after five CompleteRound calls, so the sixth Next press goes to the
		// awards.
		if (round < 6) {
			nextButton.onClick.AddListener(delegate {
				GenerateTask();
			});
		} else {
			nextButton.onClick.AddListener(delegate {
				GetAwards(playerPlace);
			});
		}
	}

	/// <summary>
	/// Builds a random reference robot for this area, stacks it with seams, renders its avatar into
	/// taskAva, then takes it apart so the player sees only the base and scattered loose parts.
	/// </summary>
	public void GenerateTask () {
		sound.PlayOneShot(gm.ui.click);
		bool battery = false, shield = false, other = false;
		project = new ConstructProject();
		project.parts = new List<ProjectParts>();

		//колеса точно есть
		project.parts.Add(new ProjectParts { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Wheels), partType = Parts.PartType.Wheels }); //колеса
		// Five draws add each optional type at most once. Battery needs a draw above 0.4, shield
		// above 0.6 and other above 0.7. Draws of 0.3 and 0.65 add nothing and then battery plus
		// shield.
		for (int p = 0; p < 5; p++) {
			float chance = Random.value;
			if (chance > 0.25f) {
				if (chance > 0.4f && !battery) {
					project.parts.Add(new ProjectParts { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Battery), partType = Parts.PartType.Battery }); //батарея
					battery = true;
				}
				if (chance > 0.6f && !shield) {
					project.parts.Add(new ProjectParts { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Shield), partType = Parts.PartType.Shield }); //щит
					shield = true;
				}
				if (chance > 0.7f && !other) {
					project.parts.Add(new ProjectParts { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Other), partType = Parts.PartType.Other }); //другое
					other = true;
				}
			}
		}
		// A battery is forced if none was drawn, so the list holds two to five parts and
		// parts.Count - 1 is never 0 in the scoring.
		if (!battery) { //если батареи нет, добавляет
			project.parts.Add(new ProjectParts { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Battery), partType = Parts.PartType.Battery });
		}
		if (Random.value >= 0.5f) {
			project.parts.Add(new ProjectParts { id = Helpers.GetFighterPartID(areaID, Parts.PartType.Gun), partType = Parts.PartType.Gun });
		}

		// projectColliders[i] matches project.parts[i]; the left and right flags mark which top
		// half of a placed part is taken.
		List<ProjectColliders> projectColliders = new List<ProjectColliders> {
			new ProjectColliders { coll = Instantiate(gm.parts[project.parts[0].id], dropPointCenter.position, Quaternion.identity, dropPointCenter).GetComponent<PolygonCollider2D>(), left = false, right = false }
		};
		for (int p = 1; p < project.parts.Count; p++) {
			// Gun and Other spawn turned 180 degrees. Other parts get a random quarter turn, since
			// Random.Range(-2, 3) returns -2 to 2.
			if (project.parts[p].partType == Parts.PartType.Gun || project.parts[p].partType == Parts.PartType.Other) {
				projectColliders.Add(new ProjectColliders { coll = Instantiate(gm.parts[project.parts[p].id], dropPoints[0].position, Quaternion.Euler(0f, 0f, 180f), dropPointCenter).GetComponent<PolygonCollider2D>(), left = false, right = false });
			} else {
				projectColliders.Add(new ProjectColliders { coll = Instantiate(gm.parts[project.parts[p].id], dropPoints[0].position, Quaternion.Euler(0f, 0f, Random.Range(-2, 3) * 90f), dropPointCenter).GetComponent<PolygonCollider2D>(), left = false, right = false });
			}
			//СОБИРАЕТ ЗАДАНИЕ
			bool clipped = false;
			// Scans every part already placed and rests the new part on top of the first one with
			// a free slot where CheckOverlap finds no overlap. The scan repeats until the part is
			// placed, and the random side choice can differ between passes.
			while (!clipped) {
				for (int c = 0; c < projectColliders.Count - 1; c++) {
					// Gun and Other need both halves free, sit centered and then block both
					// halves.
					if (project.parts[p].partType == Parts.PartType.Gun || project.parts[p].partType == Parts.PartType.Other) { //если добавляет оружие или другое
						if (!projectColliders[c].left && !projectColliders[c].right) {
							// Stacks the part so its bottom meets the other part's top: a center
							// at y 0 with height 1 and a new height of 0.6 gives y 0.8.
							Vector2 newPos = projectColliders[c].coll.bounds.center + new Vector3(0f, projectColliders[c].coll.bounds.size.y / 2f + projectColliders[p].coll.bounds.size.y / 2f, 0f);
							if (!Helpers.CheckOverlap(projectColliders[p].coll.bounds, newPos)) { //если нет пересечения
								projectColliders[p].coll.transform.position = newPos;
								projectColliders[c].left = true;
								projectColliders[c].right = true;
								clipped = true;
								MakeSeam(projectColliders[p].coll.transform, projectColliders[c].coll.transform);
								// The world pose recorded here is the target the player's copy is
								// measured against.
								project.parts[p].partPos = projectColliders[p].coll.transform.position;
								project.parts[p].partRot = projectColliders[p].coll.transform.rotation;
							}
						}
					} else { //если остальное ставит случайно
						// Other types pick a side at random and try the opposite side if it is
						// taken, shifting half the new part's width left or right.
						if (Random.value < 0.5f) {
							if (!projectColliders[c].left) {
								Vector2 newPos = projectColliders[c].coll.bounds.center + new Vector3(0f, projectColliders[c].coll.bounds.size.y / 2f + projectColliders[p].coll.bounds.size.y / 2f, 0f) - new Vector3(projectColliders[p].coll.bounds.size.x / 2f, 0f, 0f);
								if (!Helpers.CheckOverlap(projectColliders[p].coll.bounds, newPos)) {
									projectColliders[p].coll.transform.position = newPos;
									projectColliders[c].left = true;
									clipped = true;
									MakeSeam(projectColliders[p].coll.transform, projectColliders[c].coll.transform);
									project.parts[p].partPos = projectColliders[p].coll.transform.position;
									project.parts[p].partRot = projectColliders[p].coll.transform.rotation;
								}
							} else if (!projectColliders[c].right) {
								Vector2 newPos = projectColliders[c].coll.bounds.center + new Vector3(0f, projectColliders[c].coll.bounds.size.y / 2f + projectColliders[p].coll.bounds.size.y / 2f, 0f) + new Vector3(projectColliders[p].coll.bounds.size.x / 2f, 0f, 0f);
								if (!Helpers.CheckOverlap(projectColliders[p].coll.bounds, newPos)) {
									projectColliders[p].coll.transform.position = newPos;
									projectColliders[c].right = true;
									clipped = true;
									MakeSeam(projectColliders[p].coll.transform, projectColliders[c].coll.transform);
									project.parts[p].partPos = projectColliders[p].coll.transform.position;
									project.parts[p].partRot = projectColliders[p].coll.transform.rotation;
								}
							}
						} else {
							if (!projectColliders[c].right) {
								Vector2 newPos = projectColliders[c].coll.bounds.center + new Vector3(0f, projectColliders[c].coll.bounds.size.y / 2f + projectColliders[p].coll.bounds.size.y / 2f, 0f) + new Vector3(projectColliders[p].coll.bounds.size.x / 2f, 0f, 0f);
								if (!Helpers.CheckOverlap(projectColliders[p].coll.bounds, newPos)) {
									projectColliders[p].coll.transform.position = newPos;
									projectColliders[c].right = true;
									clipped = true;
									MakeSeam(projectColliders[p].coll.transform, projectColliders[c].coll.transform);
									project.parts[p].partPos = projectColliders[p].coll.transform.position;
									project.parts[p].partRot = projectColliders[p].coll.transform.rotation;
								}
							} else if (!projectColliders[c].left) {
								Vector2 newPos = projectColliders[c].coll.bounds.center + new Vector3(0f, projectColliders[c].coll.bounds.size.y / 2f + projectColliders[p].coll.bounds.size.y / 2f, 0f) - new Vector3(projectColliders[p].coll.bounds.size.x / 2f, 0f, 0f);
								if (!Helpers.CheckOverlap(projectColliders[p].coll.bounds, newPos)) {
									projectColliders[p].coll.transform.position = newPos;
									projectColliders[c].left = true;
									clipped = true;
									MakeSeam(projectColliders[p].coll.transform, projectColliders[c].coll.transform);
									project.parts[p].partPos = projectColliders[p].coll.transform.position;
									project.parts[p].partRot = projectColliders[p].coll.transform.rotation;
								}
							}
						}
					}
					if (clipped) {
						break;
					}
				}
			}
		}
		// Moves the build to layer 11 before rttCamera renders it through gm.xml.GetAvatar.
		Helpers.SetLayer(11, dropPointCenter);
		rttCamera.gameObject.SetActive(true);
		project.ava = gm.xml.GetAvatar(rttCamera.GetComponent<Camera>());
		rttCamera.gameObject.SetActive(true);
		// Wraps the whole texture in a sprite with a centered pivot at 100 pixels per unit.
		taskAva.sprite = Sprite.Create(project.ava, new Rect(0f, 0f, project.ava.width, project.ava.height), new Vector2(0.5f, 0.5f), 100f);
		//убирает лишнее и рандомно заполняет точки
		foreach (Transform child in dropPointCenter) {
			// Destroy is deferred to the end of the frame, so the reference still exists while the
			// new parts spawn below.
			Destroy(child.gameObject);
		}
		// Only the base is rebuilt in place; every other reference part is scattered loose for the
		// player.
		Instantiate(gm.parts[project.parts[0].id], dropPointCenter.position, Quaternion.identity, dropPointCenter);
		for (int c = 1; c < project.parts.Count; c++) {
			// Each part is parented to one random drop point and placed at another, shifted right
			// until CheckOverlap clears.
			Transform newPart = Instantiate(gm.parts[project.parts[c].id], tempPoint.position, Quaternion.identity, dropPoints[Random.Range(0, dropPoints.Length)]).transform;
			newPart.rotation = Quaternion.Euler(0f, 0f, Random.Range(-2, 3) * 90f);
			PolygonCollider2D partColl = newPart.GetComponent<PolygonCollider2D>();
			Vector2 pos = dropPoints[Random.Range(0, dropPoints.Length)].position;
			while (Helpers.CheckOverlap(partColl.bounds, pos)) {
				pos.x += 0.05f; //от перекрывал
			}
			newPart.position = pos;
		}
		// Shield, gun and other are each added with 50% odds on top of project.parts, so the
		// scatter can hold parts the task does not use.
		if (Random.value > 0.5f) { //щит
			Transform newPart = Instantiate(gm.parts[Helpers.GetFighterPartID(areaID, Parts.PartType.Shield)], tempPoint.position, Quaternion.identity, dropPoints[Random.Range(0, dropPoints.Length)]).transform;
			newPart.rotation = Quaternion.Euler(0f, 0f, Random.Range(-2, 3) * 90f);
			PolygonCollider2D partColl = newPart.GetComponent<PolygonCollider2D>();
			Vector2 pos = dropPoints[Random.Range(0, dropPoints.Length)].position;
			while (Helpers.CheckOverlap(partColl.bounds, pos)) {
				pos.x += 0.05f; 
			}
			newPart.position = pos;
		}
		if (Random.value > 0.5f) { //оружие
			Transform newPart = Instantiate(gm.parts[Helpers.GetFighterPartID(areaID, Parts.PartType.Gun)], tempPoint.position, Quaternion.identity, dropPoints[Random.Range(0, dropPoints.Length)]).transform;
			newPart.rotation = Quaternion.Euler(0f, 0f, Random.Range(-2, 3) * 90f);
			PolygonCollider2D partColl = newPart.GetComponent<PolygonCollider2D>();
			Vector2 pos = dropPoints[Random.Range(0, dropPoints.Length)].position;
			while (Helpers.CheckOverlap(partColl.bounds, pos)) {
				pos.x += 0.05f;
			}
			newPart.position = pos;
		}
		if (Random.value > 0.5f) { //другое
			Transform newPart = Instantiate(gm.parts[Helpers.GetFighterPartID(areaID, Parts.PartType.Other)], tempPoint.position, Quaternion.identity, dropPoints[Random.Range(0, dropPoints.Length)]).transform;
			newPart.rotation = Quaternion.Euler(0f, 0f, Random.Range(-2, 3) * 90f);
			PolygonCollider2D partColl = newPart.GetComponent<PolygonCollider2D>();
			Vector2 pos = dropPoints[Random.Range(0, dropPoints.Length)].position;
			while (Helpers.CheckOverlap(partColl.bounds, pos)) {
				pos.x += 0.05f;
			}
			newPart.position = pos;
		}
		//вывод информации
		roundState.text = Locale.GetDescription("round").ToUpper() + " " + round + "\r\n" + Locale.GetDescription("constructProject").ToUpper();
		anim.SetTrigger("ShowTask");
		nextButton.onClick.RemoveAllListeners();
		nextButton.onClick.AddListener(delegate {
			StartRoundCounter();
		});
	}

	/// <summary>
	/// Fades in the fight music and plays the counter animation; the timer does not start here.
	/// </summary>
	public void StartRoundCounter () {
		StartCoroutine(VolumeIncr(true));
		anim.SetTrigger("StartCounter");
	}

	/// <summary>
	/// Arms the 180-second countdown, keeps the reference avatar visible during the build and swaps
	/// the championship panel for the player controls.
	/// </summary>
	public void StartRound () { //начало раунда
		timer = 180f;
		activeTimer = true; //таймер работает
		timerText.gameObject.SetActive(true);
		taskAvaConstant.sprite = taskAva.sprite;
		taskConstant.SetActive(true);
		playerControls.SetActive(true);
		champBlock.SetActive(false);
	}

	/// <summary>
	/// Crossfades the two music sources by 0.01 per frame until the outgoing one is silent; a
	/// source at full volume takes about 100 frames.
	/// </summary>
	IEnumerator VolumeIncr (bool isFightMusic) {
		if (isFightMusic) {
			fightMusic.volume = 0f;
			if (!fightMusic.isPlaying) {
				fightMusic.Play();
			}
			while (menuMusic.volume > 0f) {
				menuMusic.volume -= 0.01f;
				fightMusic.volume += 0.01f;
				yield return new WaitForEndOfFrame();
			}
		} else {
			menuMusic.volume = 0f;
			while (fightMusic.volume > 0f) {
				fightMusic.volume -= 0.01f;
				menuMusic.volume += 0.01f;
				yield return new WaitForEndOfFrame();
			}
		}
	}

	/// <summary>
	/// Ends the round: stops the timer, returns the tools, scores the player's build against
	/// project, renders it, clears the field, and fills in round results for the player and the
	/// simulated rivals.
	/// </summary>
	public void CompleteRound () {
		// Also restores a time scale of 1 in case the pause panel is open.
		CloseRobotStart();
		activeTimer = false; //таймер не работает
		timerText.gameObject.SetActive(false);
		taskConstant.SetActive(false);
		StartCoroutine(VolumeIncr(false));
		// Increments before the results screens, which read round - 1.
		round++; //раунд
		playerControls.SetActive(false);
        //Возвращает все части
        if (!gm.kran.isActive) {
            // When gm.kran is inactive, gm.ui.SwitchTools runs before both tools' Return.
            gm.ui.SwitchTools();
        }
        gm.kran.Return();
        gm.svarka.Return();
        //СОЗДАЁТ КОПИЮ ЭТАЛОНА В ПОЛЕ
        float overallPartChecking = 0;
        // With no welded build the score stays 0.
        if (gm.svarka.project != null) {
			// Finds the wheels in the player's build and re-roots the build under it at
			// dropPointCenter, so its parts share the reference's base position and their poses
			// can be compared directly.
			Parts[] projectSlaveParts = gm.svarka.project.GetComponentsInChildren<Parts>();
			for (int i = 0; i < projectSlaveParts.Length; i++) { //база
				if (projectSlaveParts[i].partType == Parts.PartType.Wheels) {
					projectSlaveParts[i].gameObject.transform.parent = dropPointCenter;
					gm.svarka.project.parent = projectSlaveParts[i].gameObject.transform;
					projectSlaveParts[i].gameObject.transform.position = dropPointCenter.position;
					break;
				}
			}
			Helpers.SetLayer(11, dropPointCenter);
			// Each non-wheel reference part is worth 100 / (parts - 1), split into three equal
			// slots for the right id, position and angle. With four parts a slot is about 11.11,
			// so a perfect build totals 100.
			float partSlots = (100f / (project.parts.Count - 1)) / 3f; //сектора по 33%
			for (int p = 0; p < project.parts.Count; p++) { //цикл за эталонными частями
				if (project.parts[p].partType != Parts.PartType.Wheels) { //кроме базы
					for (int q = 0; q < projectSlaveParts.Length; q++) {
						// Only the first player part with a matching id is scored for each
						// reference part.
						if (project.parts[p].id == projectSlaveParts[q].partID) { //ищет подходящие точному типу
							overallPartChecking += partSlots; //точность 33%
							// Each unit of distance costs 30 points, clamped at zero: 0.1 units
							// off gives 11.11 - 3 = 8.11.
							overallPartChecking += Mathf.Clamp(partSlots - Vector2.Distance(project.parts[p].partPos, projectSlaveParts[q].transform.position) * 30f, 0f, 100f); //расстояния 33%
															 //угол 33%
							if (project.parts[p].partType != Parts.PartType.Other) {
								// Each degree costs 5 points, clamped at zero: 1 degree off gives
								// 6.11.
								overallPartChecking += Mathf.Clamp(partSlots - Mathf.Abs(Quaternion.Angle(project.parts[p].partRot, projectSlaveParts[q].transform.rotation)) * 5f, 0f, 100f);
							} else { //кроме других
								float angle = Mathf.Abs(Quaternion.Angle(project.parts[p].partRot, projectSlaveParts[q].transform.rotation));
								if (angle > 90f) {
									// For Other, angles above 90 degrees are folded back, so 170
									// degrees counts as 10.
									angle = Mathf.Abs(180f - angle);
								}
								overallPartChecking += Mathf.Clamp(partSlots - angle * 5f, 0f, 100f);
							}
							break;
						}
					}
				}
			}
		}
		rttCamera.gameObject.SetActive(true);
		// Renders the player's build under dropPointCenter for the result screen.
		Texture2D avaCopy = gm.xml.GetAvatar(rttCamera.GetComponent<Camera>());
		rttCamera.gameObject.SetActive(true);
		resultAva.sprite = Sprite.Create(avaCopy, new Rect(0f, 0f, avaCopy.width, avaCopy.height), new Vector2(0.5f, 0.5f), 100f);
		//ОЧИЩАЕТ ПОЛЕ
		if (gm.svarka.project != null) {
			foreach (Transform child in gm.svarka.project) {
				Destroy(child.gameObject);
			}
		}
		// Removes every object tagged "Part", including loose parts still on the field.
		GameObject[] projectparts = GameObject.FindGameObjectsWithTag("Part");
		for (int p = 0; p < projectparts.Length; p++) {
			Destroy(projectparts[p]);
		}
		for (int p = 0; p < 8; p++) {
			if (constructors[p].constructorName == "TB-8") {
				constructors[p].roundPercent = overallPartChecking;
				// Points are 500 times the accuracy share plus a small time bonus: 80% in 90
				// seconds gives 400 + 0.8 * 2 = 401.6.
				constructors[p].roundTime = 180f - timer;
				constructors[p].roundPoints = (constructors[p].roundPercent / 100f * 500f) + (constructors[p].roundPercent / 100f * (180f / constructors[p].roundTime));
			} else {
				// Rivals get a random accuracy clamped to 100 and a time between 20 seconds per
				// non-wheel part and 180; four parts give at least 60 seconds.
				constructors[p].roundPercent = Mathf.Clamp(Random.Range(0.01f, 100.01f), 0f, 100f);
				constructors[p].roundTime = Mathf.Clamp(Random.Range((project.parts.Count - 1) * 20f, 180.01f), 0f, 180f);
				constructors[p].roundPoints = (constructors[p].roundPercent / 100f * 500f) + (constructors[p].roundPercent / 100f * (180f / constructors[p].roundTime));
			}
		}
		nextButton.onClick.RemoveAllListeners();
		nextButton.onClick.AddListener(delegate {
			CompleteRoundOpenGroup();
		});
		roundState.text = Locale.GetDescription("round").ToUpper() + " " + (round - 1).ToString();
		resultPercent.text = overallPartChecking.ToString("F0") + "%";
		champBlock.SetActive(true);
		anim.SetTrigger("Checking");
	}

	/// <summary>
	/// Next-button target that goes back to the round standings.
	/// </summary>
	public void CompleteRoundOpenGroup() {
		StartGroup();
    }

    /// <summary>
    /// Grants rewards for the final place, keeps the best place for this area and saves.
    /// successRate is 1.0 for place 1 and 0 for place 8, since 8 - place is divided by 7.
    /// </summary>
    public void GetAwards (int totalPlace) {
		float successRate = ((8 - totalPlace) / 7f); //средняя степень успеха
		champBlock.SetActive(false);
		completePlace.text = totalPlace + " " + Locale.GetDescription("champPlace");
		completeAwards.text = string.Empty;
		// Trashbots and coins apply only when the place is above 3 and a roll falls within
		// successRate; repair kits only need the roll.
		if (totalPlace > 3 && Random.value <= successRate) { //вероятность получить трашеры чем лучше - тем выше
			int awardBots = 0;
			// The integer Random.Range excludes its maximum, so area 1 gives 1 or 2 trashbots.
			awardBots = Random.Range(1, areaID * 3);
			if (awardBots > 0) {
				completeAwards.text += "<color=#1DF591>" + Locale.GetDescription("trashbots") + " (x" + awardBots + ")</color>\r\n";
                gm.xml.tbotxml.bots += awardBots;
			}
		}
		if (Random.value <= successRate) {
			int awardKits = 0;
			// Area 1 gives 20 to 29 kits; area 2 gives 20 to 59.
			awardKits = Random.Range(20, areaID * 30);
			if (awardKits > 0) {
				completeAwards.text += "<color=#92DDFF>" + Locale.GetDescription("repairkits") + " (x" + awardKits + ")</color>\r\n";
                gm.xml.tbotxml.repairKits += awardKits;
            }
		}
		if (totalPlace > 3 && Random.value <= successRate) {
			int awardCoins = 0;
			awardCoins = Random.Range(30, areaID * 50);
			if (awardCoins > 0) {
				completeAwards.text += "<color=#FFC500>" + Locale.GetDescription("coins") + " (x" + awardCoins + ")</color>\r\n";
                gm.xml.tbotxml.coins += awardCoins;
            }
		}
		// An item is added only when Helpers.GetChampAward returns something other than
		// Helpers.NoPart.
		int itemID = Helpers.GetChampAward(areaID, totalPlace, "Construct");
		if (itemID != Helpers.NoPart) {
			completeAwards.text += "<color=#FDA439>" + Locale.GetDescription("itemname" + itemID) + "</color>";
			gm.xml.MyPartsAdd(itemID, Helpers.GetMaxHealth(itemID), 1);
		}
		// 0 means no place recorded yet; a lower place replaces the stored one. Areas other than 1
		// to 4 record nothing.
		switch (areaID) {
			case 1:
				if (gm.xml.tbotxml.champConstruct1 == 0 || gm.xml.tbotxml.champConstruct1 > totalPlace) {
					gm.xml.tbotxml.champConstruct1 = totalPlace;
				}
				break;
			case 2:
				if (gm.xml.tbotxml.champConstruct2 == 0 || gm.xml.tbotxml.champConstruct2 > totalPlace) {
					gm.xml.tbotxml.champConstruct2 = totalPlace;
				}
				break;
			case 3:
				if (gm.xml.tbotxml.champConstruct3 == 0 || gm.xml.tbotxml.champConstruct3 > totalPlace) {
					gm.xml.tbotxml.champConstruct3 = totalPlace;
				}
				break;
			case 4:
				if (gm.xml.tbotxml.champConstruct4 == 0 || gm.xml.tbotxml.champConstruct4 > totalPlace) {
					gm.xml.tbotxml.champConstruct4 = totalPlace;
				}
				break;
		}
		gm.xml.Save();
		completePanel.SetActive(true);
	}

	/// <summary>
	/// Sets the Loader to target "Garage" with back set, then loads the "Loading" scene.
	/// </summary>
	public void ToGarage () {
		completePanel.SetActive(false);
		Loader sceneLoader = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>();
		sceneLoader.level = "Garage";
		sceneLoader.back = true;
		SceneManager.LoadScene("Loading");
	}

	/// <summary>
	/// round values are overwritten by each CompleteRound; overall values are accumulated in
	/// OverallGroup.
	/// </summary>
	public class Constructors {
		public string constructorName;
		public float overallPoints, roundPoints, roundTime, overallTime, roundPercent, overallPercent;
	}

	/// <summary>
	/// parts[0] is the wheels base; ava is the rendered reference avatar.
	/// </summary>
	public class ConstructProject {
		public Texture2D ava;
		public List<ProjectParts> parts;
	}

	/// <summary>
	/// Pairs a placed part's collider with the flags that claim the left and right halves of its
	/// top.
	/// </summary>
	public class ProjectColliders {
		public PolygonCollider2D coll;
		public bool left, right;
	}

	/// <summary>
	/// id indexes gm.parts; partPos and partRot are the world pose recorded during assembly.
	/// </summary>
	public class ProjectParts {
		public int id;
		public Parts.PartType partType;
		public Vector3 partPos;
		public Quaternion partRot;
	}

	/// <summary>
	/// A time scale of 0 pauses both the countdown and WaitForSeconds coroutines until
	/// CloseRobotStart.
	/// </summary>
	public void OpenRobotStart () {
		sound.PlayOneShot(gm.ui.click);
		startrobotPanel.SetActive(true);
		Time.timeScale = 0f;
	}

	public void CloseRobotStart () {
		sound.PlayOneShot(gm.ui.click);
		startrobotPanel.SetActive(false);
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Selection sort in descending order of round points. It removes every entry from the list it
	/// receives and returns a new list. With &gt;=, the later of two equal entries wins.
	/// </summary>
	public List<Constructors> SortByRound (List<Constructors> unsorted) { //сортировка
		List<Constructors> sorted = new List<Constructors>();
		int unsortedTotalCount = unsorted.Count;
		for (int s = 0; s < unsortedTotalCount; s++) {
			float maxPoints = 0;
			int maxID = 0;
			for (int u = 0; u < unsorted.Count; u++) {
				if (unsorted[u].roundPoints >= maxPoints) {
					maxPoints = unsorted[u].roundPoints;
					maxID = u;
				}
			}
			sorted.Add(unsorted[maxID]);
			unsorted.RemoveAt(maxID);
		}
		return sorted;
	}

	/// <summary>
	/// The same selection sort by overall points; it also empties the list it receives.
	/// </summary>
	public List<Constructors> SortByOverall (List<Constructors> unsorted) { //сортировка
		List<Constructors> sorted = new List<Constructors>();
		int unsortedTotalCount = unsorted.Count;
		for (int s = 0; s < unsortedTotalCount; s++) {
			float maxPoints = 0;
			int maxID = 0;
			for (int u = 0; u < unsorted.Count; u++) {
				if (unsorted[u].overallPoints >= maxPoints) {
					maxPoints = unsorted[u].overallPoints;
					maxID = u;
				}
			}
			sorted.Add(unsorted[maxID]);
			unsorted.RemoveAt(maxID);
		}
		return sorted;
	}
}
