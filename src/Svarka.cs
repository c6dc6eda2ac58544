/*
 * Drives a welding rig. While isActive, Update reads the cross-platform Horizontal and Vertical
 * axes to slide the base, move the tool, stretch the tube and spin the gear. After Return, Update
 * instead drives the base back to a fixed x and then disables the component. SvarkaOn and
 * SvarkaOff work as a pair: SvarkaOn records the weld start and the part under it, and SvarkaOff
 * records the end, runs the placement checks and, if they pass, spawns a seam and gathers both
 * parts under a shared project object. StartRobot turns a finished project into the player's robot
 * or, when no project exists, takes the player's robot apart into a new project.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

public class Svarka : MonoBehaviour
{
	[Header("Main")]
	public bool isActive;

	public Transform svarkaBase;
	public Transform svarkaTube;
	public Transform svarkaTool;
	public Transform gear;
	public Transform svarkaPoint;
	public Animator botAnim;

	[Header("Effects")]
	public ParticleSystem sparks;
	public AudioSource soundSparks;
	public AudioSource soundEngine;
	public GameObject seam;

	private float horizontal;
	private float vertical;
	private float oldH;
	private float oldV;

	/// <summary>
	/// Set by SvarkaOn and read by SvarkaOff, together with firstObject.
	/// </summary>
	private Vector2 startseamPoint;
	private Vector2 endseamPoint;
	private GameObject firstObject;
	private GameObject secondObject;
	/// <summary>
	/// Filled in Start with the Parts layer, so both weld raycasts only see parts.
	/// </summary>
	private LayerMask mask;

	[HideInInspector]
	public Transform project;
	private Manager gm;
	/// <summary>
	/// Set by Return; while true, Update ignores input and only drives the base home.
	/// </summary>
	private bool returning;

	[Header("Limits")]
	public float minX = -4.7f;
	public float maxX = 1.88f;
	public float minY = -5f;
	public float maxY = -1f;
	public float minTube = 0.05f;
	public float maxTube = 0.68f;
	public float moveSpeed = 2f;
	public float scaleSpeed = 0.32f;

	void Start()
	{
		// StartRobot repeats this lookup when gm is unset, so it still works if it is called
		// before Start.
		gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
		mask = LayerMask.GetMask("Parts");
	}

	private void Update()
	{
		if (returning)
		{
			// The step scales with the remaining distance, so the base eases in. With moveSpeed 2
			// and 3 units to go, a 0.02 s frame moves it 2*3*0.02 = 0.12. Once within 0.01, the
			// else branch ends the return.
			if (Vector2.Distance(svarkaBase.position, new Vector2(6.2008f, svarkaBase.position.y)) > 0.01f)
			{
				if (svarkaBase.position.x < 6.2008f)
				{
					svarkaBase.position = new Vector2(Mathf.Clamp(svarkaBase.position.x + moveSpeed *
						Vector2.Distance(svarkaBase.position, new Vector2(6.2008f, svarkaBase.position.y)) * 1 *
						Time.deltaTime, minX, 6.2008f), svarkaBase.position.y);
				}
				else
				{
					svarkaBase.position = new Vector2(Mathf.Clamp(svarkaBase.position.x + moveSpeed *
						Vector2.Distance(svarkaBase.position, new Vector2(6.2008f, svarkaBase.position.y)) * -1 *
						Time.deltaTime, minX, maxX), svarkaBase.position.y);
				}
				gear.Rotate(new Vector3(0, 0, 1), -360 * Time.deltaTime);
			}
			else
			{
				soundEngine.Stop();
				returning = false;
				// Update stays off until Return enables the component again, and OnDisable also
				// stops the engine sound.
				this.enabled = false;
			}
		}
		else if (isActive)
		{
			// The previous frame's axes are kept so the animator flags below change only when
			// input crosses between zero and non-zero.
			oldH = horizontal;
			oldV = vertical;
			horizontal = CrossPlatformInputManager.GetAxis("Horizontal");
			vertical = CrossPlatformInputManager.GetAxis("Vertical");

			// The engine plays while either axis is non-zero and stops once both are exactly zero.
			if (!soundEngine.isPlaying)
			{
				if (vertical != 0 || horizontal != 0)
				{
					soundEngine.Play();
				}
			}
			if (soundEngine.isPlaying)
			{
				if (vertical == 0 && horizontal == 0)
				{
					soundEngine.Stop();
				}
			}

			// LR and UD are 1 while input on that axis is held and 0 after it stops. The sign of
			// the input is ignored.
			if (oldH == 0 && horizontal != 0)
			{
				botAnim.SetFloat("LR", 1);
			}
			else if (oldH != 0 && horizontal == 0)
			{
				botAnim.SetFloat("LR", 0);
			}

			if (oldV == 0 && vertical != 0)
			{
				botAnim.SetFloat("UD", 1);
			}
			else if (oldV != 0 && vertical == 0)
			{
				botAnim.SetFloat("UD", 0);
			}

			// Horizontal input is inverted: an axis of 1 with moveSpeed 2 over a 0.02 s frame
			// moves the base 0.04 toward minX, clamped to [minX, maxX].
			svarkaBase.localPosition = new Vector2(Mathf.Clamp(svarkaBase.localPosition.x + moveSpeed * horizontal
				* -1 * Time.deltaTime, minX, maxX), svarkaBase.localPosition.y);
			// Vertical input moves the tool and shrinks the tube together. Vertical 1 over 0.02 s
			// raises the tool 0.04 within [minY, maxY] and lowers the tube's y scale by 0.32*0.02
			// = 0.0064 within [minTube, maxTube]. The two clamps are independent.
			svarkaTool.localPosition = new Vector2(svarkaTool.localPosition.x, Mathf.Clamp(svarkaTool.localPosition.y
				+ moveSpeed * vertical * Time.deltaTime, minY, maxY));
			svarkaTube.localScale = new Vector2(svarkaTube.localScale.x, Mathf.Clamp(svarkaTube.localScale.y + scaleSpeed * vertical * -1 * Time.deltaTime, minTube, maxTube));
			gear.Rotate(new Vector3(0, 0, 1), horizontal * -360 * Time.deltaTime);
		}
	}

	public void SvarkaOn()
	{
		// Starting the spark clip at a random time keeps repeated welds from sounding identical.
		soundSparks.time = Random.Range(0, soundSparks.clip.length);
		soundSparks.Play();
		sparks.Play();
		startseamPoint = svarkaPoint.position;
		firstObject = null;
		// A zero-length ray from the weld point, masked to Parts, finds the part under the tip.
		// With no hit, firstObject stays null and SvarkaOff will not weld.
		RaycastHit2D hit = Physics2D.Raycast(startseamPoint, Vector2.right, 0f, mask);
		if (hit)
		{
			firstObject = hit.collider.gameObject;
		}
	}

	public void SvarkaOff()
	{
		soundSparks.Stop();
		sparks.Stop();
		endseamPoint = svarkaPoint.position;
		secondObject = null;
		RaycastHit2D hit = Physics2D.Raycast(endseamPoint, Vector2.right, 0f, mask);
		if (hit)
		{
			secondObject = hit.collider.gameObject;
		}

		// A weld needs both ends on parts that are different objects. The checks below run in
		// order, and each failure posts its own localized warning and blocks the weld.
		if (firstObject != null && secondObject != null && firstObject != secondObject)
		{
			bool accept = true;

			// Two parts of the same partType are rejected with svarkaWarning1; both objects must
			// carry a Parts component.
			if (firstObject.GetComponent<Parts>().partType == secondObject.GetComponent<Parts>().partType)
			{
				gm.ui.svarkaWarning.text = Locale.GetDescription("error") + "\r\n" + Locale.GetDescription("svarkaWarning1");
				gm.ui.anim.SetTrigger("Warning");
				accept = false;
			}

			if (accept && project != null)
			{
				// Once a project exists, a weld must involve it: if neither part is a direct child
				// of project, svarkaWarning2.
				if (firstObject.transform.parent != project && secondObject.transform.parent != project)
				{
					gm.ui.svarkaWarning.text = Locale.GetDescription("error") + "\r\n" + Locale.GetDescription("svarkaWarning2");
					gm.ui.anim.SetTrigger("Warning");
					accept = false;
				}
			}

			if (accept && project != null)
			{
				// Runs when at least one part is not a direct child of project. The checked part
				// is firstObject if it is outside project, otherwise secondObject. If the project
				// already has a child with the matching controller type, the weld is refused with
				// svarkaWarning3.
				if (firstObject.transform.parent != project || secondObject.transform.parent != project)
				{
					bool warning = false;
					Parts.PartType type = new Parts.PartType();
					if (firstObject.transform.parent != project)
					{
						type = firstObject.GetComponent<Parts>().partType;
					}
					else
					{
						type = secondObject.GetComponent<Parts>().partType;
					}

					switch (type)
					{
						case Parts.PartType.Wheels:
							if (project.GetComponentInChildren<WheelController>())
							{
								warning = true;
							}
							break;
						case Parts.PartType.Gun:
							if (project.GetComponentInChildren<GunController>())
							{
								warning = true;
							}
							break;
						case Parts.PartType.Shield:
							if (project.GetComponentInChildren<ShieldController>())
							{
								warning = true;
							}
							break;
						case Parts.PartType.Battery:
							if (project.GetComponentInChildren<BatteryController>())
							{
								warning = true;
							}
							break;
						case Parts.PartType.Other:
							if (project.GetComponentInChildren<OtherController>())
							{
								warning = true;
							}
							break;
					}

					if (warning)
					{
						gm.ui.svarkaWarning.text = Locale.GetDescription("error") + "\r\n" + Locale.GetDescription("svarkaWarning3");
						gm.ui.anim.SetTrigger("Warning");
						accept = false;
					}
				}
			}

			if (accept)
			{
				// The parts must touch or overlap, which means a collider distance of 0.01 or
				// less. Otherwise the weld gives svarkaWarning4. Both parts need a
				// PolygonCollider2D.
				if (firstObject.GetComponent<PolygonCollider2D>().Distance(secondObject.GetComponent<PolygonCollider2D>()).distance <= 0.01f)
				{
					var seamSpr = Instantiate(seam, startseamPoint, Quaternion.identity).GetComponent<SpriteRenderer>();
					var seamTr = seamSpr.gameObject.transform;
					// The sprite width is divided by the seam's x scale so the seam spans the weld
					// in world units. A 2-unit weld with localScale.x 0.5 gets size.x 4.
					seamSpr.size = new Vector2(Vector2.Distance(startseamPoint, endseamPoint) / seamTr.localScale.x, seamSpr.size.y);
					seamTr.right = endseamPoint - startseamPoint;
					// Parenting to firstObject makes the seam move with that part.
					seamTr.parent = firstObject.transform;

					if (!project)
					{
						project = new GameObject().transform;
						project.gameObject.name = "RobotProject";
						project.gameObject.tag = "Project";
					}

					firstObject.transform.parent = project;
					secondObject.transform.parent = project;

					// Each part's own Rigidbody2D is removed so the pair moves under the project's
					// Rigidbody2D, which is added with continuous collision only if missing.
					Destroy(firstObject.GetComponent<Rigidbody2D>());
					Destroy(secondObject.GetComponent<Rigidbody2D>());
					

					if (!project.gameObject.GetComponent<Rigidbody2D>())
					{
						var rb = project.gameObject.AddComponent<Rigidbody2D>();
						rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
					}

					// If the crane is holding either welded part, it is released.
					if (firstObject == gm.kran.pickedObject || secondObject == gm.kran.pickedObject)
					{
						gm.kran.DropObject();
					}
				}
				else
				{
					gm.ui.svarkaWarning.text = Locale.GetDescription("error") + "\r\n" + Locale.GetDescription("svarkaWarning4");
					gm.ui.anim.SetTrigger("Warning");
				}
			}


		}
	}

	private void OnDisable()
	{
		soundEngine.Stop();
	}
	public void StartRobot()
	{
		if (!gm)
		{
			gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
		}

		if (project != null)
		{
			bool hasWheels = false;
			bool hasBattery = false;
			// The project becomes a robot only if it holds at least one Wheels part and one
			// Battery part; otherwise the call changes nothing.
			Parts[] parts = project.GetComponentsInChildren<Parts>();
			for (int i = 0; i < parts.Length; i++)
			{
				if (parts[i].partType == Parts.PartType.Battery)
				{
					hasBattery = true;
				}
				else if (parts[i].partType == Parts.PartType.Wheels)
				{
					hasWheels = true;
				}
			}

			if (hasWheels && hasBattery)
			{
				Destroy(project.gameObject.GetComponent<Rigidbody2D>());
				for (int i = 0; i < parts.Length; i++)
				{
					if (parts[i].partType == Parts.PartType.Wheels)
					{
						// The wheels part moves under the player and the project hangs under it.
						// Enabling wheels also deactivates the crane and this rig's input. With
						// several wheels parts, the last one in the array ends up as wheelsCtrl.
						parts[i].gameObject.transform.parent = gm.player.gameObject.transform;
						project.parent = parts[i].gameObject.transform;

						gm.player.wheelsCtrl = parts[i].gameObject.GetComponent<WheelController>();
						parts[i].gameObject.tag = "Player";

						gm.player.wheelsCtrl.enabled = true;

						gm.kran.isActive = false;
						soundEngine.Stop();
						isActive = false;
					}
					else if (parts[i].partType == Parts.PartType.Gun)
					{
						gm.player.gunCtrl = parts[i].gameObject.GetComponent<GunController>();
						parts[i].gameObject.tag = "Player";
						gm.player.gunCtrl.enabled = true;
					}
					else if (parts[i].partType == Parts.PartType.Shield)
					{
						gm.player.shieldCtrl = parts[i].gameObject.GetComponent<ShieldController>();
						parts[i].gameObject.tag = "Player";
					}
					else if (parts[i].partType == Parts.PartType.Battery)
					{
						gm.player.batteryCtrl = parts[i].gameObject.GetComponent<BatteryController>();
						parts[i].gameObject.tag = "Player";
						gm.player.batteryCtrl.enabled = true;
					}
					else if (parts[i].partType == Parts.PartType.Other)
					{
						gm.player.otherCtrl = parts[i].gameObject.GetComponent<OtherController>();
						parts[i].gameObject.tag = "Player";
						gm.player.otherCtrl.enabled = true;
					}
				}

				gm.ui.LockControls(true);

				// Other held parts are re-parented under the wheels part, or under the player when
				// there is no wheelsCtrl. This takes them out of project before it is destroyed.
				if (gm.player.wheelsCtrl)
				{
					if (gm.player.gunCtrl)
					{
						gm.player.gunCtrl.transform.parent = gm.player.wheelsCtrl.transform;
					}

					if (gm.player.shieldCtrl)
					{
						gm.player.shieldCtrl.transform.parent = gm.player.wheelsCtrl.transform;
					}

					if (gm.player.batteryCtrl)
					{
						gm.player.batteryCtrl.transform.parent = gm.player.wheelsCtrl.transform;
					}

					if (gm.player.otherCtrl)
					{
						gm.player.otherCtrl.transform.parent = gm.player.wheelsCtrl.transform;
					}
				}
				else
				{
					if (gm.player.gunCtrl)
					{
						gm.player.gunCtrl.transform.parent = gm.player.transform;
					}

					if (gm.player.shieldCtrl)
					{
						gm.player.shieldCtrl.transform.parent = gm.player.transform;
					}

					if (gm.player.batteryCtrl)
					{
						gm.player.batteryCtrl.transform.parent = gm.player.transform;
					}

					if (gm.player.otherCtrl)
					{
						gm.player.otherCtrl.transform.parent = gm.player.transform;
					}
				}
				
				
				// Only the parts moved out above remain; anything still under project is destroyed
				// with it. The player hierarchy then gets layer 11 and the Player sorting layer.
				Destroy(project.gameObject);
				Helpers.SetLayer(11, gm.player.transform);
				Helpers.SetSortingLayer("Player", gm.player.transform);
				gm.player.SetCurrentHealth();
			}
		}
		else if (gm.player.wheelsCtrl != null)
		{
			// Disassembly path, taken when there is no project but the player has wheels. A fresh
			// project with a continuous-collision Rigidbody2D receives the robot's parts.
			project = new GameObject().transform;
			project.gameObject.name = "RobotProject";
			project.gameObject.tag = "Project";
			if (!project.gameObject.GetComponent<Rigidbody2D>())
			{
				var rb = project.gameObject.AddComponent<Rigidbody2D>();
				rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
			}

			// Controllers are switched off before their objects return to being loose parts.
			gm.player.wheelsCtrl.enabled = false;
			if (gm.player.gunCtrl)
			{
				gm.player.gunCtrl.enabled = false;
			}

			if (gm.player.shieldCtrl)
			{
				gm.player.shieldCtrl.enabled = false;
			}

			if (gm.player.batteryCtrl)
			{
				gm.player.batteryCtrl.enabled = false;
			}



			// The wheels part loses its Rigidbody2D and, like each held part below, moves under
			// project tagged Part. Its Parts.health is restored from the value the player kept for
			// that slot.
			Destroy(gm.player.wheelsCtrl.gameObject.GetComponent<Rigidbody2D>());
			gm.player.wheelsCtrl.transform.parent = project;
			gm.player.wheelsCtrl.gameObject.tag = "Part";
			gm.player.wheelsCtrl.GetComponent<Parts>().health = gm.player.wheelsHealth;


			if (gm.player.gunCtrl)
			{
				gm.player.gunCtrl.transform.parent = project;
				gm.player.gunCtrl.gameObject.tag = "Part";
				gm.player.gunCtrl.GetComponent<Parts>().health = gm.player.gunHealth;
			}

			if (gm.player.shieldCtrl)
			{
				gm.player.shieldCtrl.transform.parent = project;
				gm.player.shieldCtrl.gameObject.tag = "Part";
				gm.player.shieldCtrl.GetComponent<Parts>().health = gm.player.shieldHealth;
			}

			if (gm.player.batteryCtrl)
			{
				gm.player.batteryCtrl.transform.parent = project;
				gm.player.batteryCtrl.gameObject.tag = "Part";
				gm.player.batteryCtrl.GetComponent<Parts>().health = gm.player.batteryHealth;
			}

			if (gm.player.otherCtrl)
			{
				gm.player.otherCtrl.transform.parent = project;
				gm.player.otherCtrl.gameObject.tag = "Part";
				gm.player.otherCtrl.GetComponent<Parts>().health = gm.player.otherHealth;
			}

			// Clearing every slot and stored health leaves the player empty. The next StartRobot
			// call then takes the assembly branch with this project.
			gm.player.wheelsCtrl = null;
			gm.player.batteryCtrl = null;
			gm.player.gunCtrl = null;
			gm.player.shieldCtrl = null;
			gm.player.otherCtrl = null;
			gm.player.wheelsHealth = 0;
			gm.player.batteryHealth = 0;
			gm.player.gunHealth = 0;
			gm.player.shieldHealth = 0;
			gm.player.otherHealth = 0;
			// The project gets layer 8 and the Truck sorting layer, and controls are unlocked with
			// LockControls(false).
			Helpers.SetLayer(8, project);
			Helpers.SetSortingLayer("Truck", project);

			gm.ui.LockControls(false);
		}
	}

	public void Return()
	{
		// Re-enables the component, since reaching home disables it, and hands Update to the drive
		// home.
		this.enabled = true;
		returning = true;
		soundEngine.Play();
	}
}
