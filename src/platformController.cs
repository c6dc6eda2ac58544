/*
 * Runs the build platform's down and up cycle. PlatformDownStart plays sounds, fires the "Down"
 * animator trigger, drops the crane and hides the control hologram. PlatformDownEnd clears every
 * Parts object and the "Project"-tagged object, rebuilds the saved robot from myRobot as a new
 * project, and spawns the loose parts listed in myParts. PlatformUpStart and PlatformUpEnd play
 * the movement sound, then stop it and show the controls again. The Manager found in Start
 * supplies part prefabs, the crane, the seam prefab and the UI, so Start must run before the other
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformController : MonoBehaviour {
    public AudioSource sound;
    public AudioClip upSound;
    public AudioClip downSound;
    public Animator anim;
    public Transform dropPointCenter;
    public Transform[] dropPoints;
    public List<MyParts> myParts;
	public MyRobots myRobot;

    private Manager gm;

	void Start() {
        gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
    }

    public void PlatformDownStart() {
        sound.PlayOneShot(downSound);
        anim.SetTrigger("Down");
        sound.Play();
        gm.kran.Drop();
        gm.ui.HideControlsHolo();
    }

    public void PlatformDownEnd()
    {
        sound.Stop();
        // The scene is searched before anything is spawned, so only old parts are destroyed;
        // Destroy itself takes effect later in the frame.
        Parts[] partsOld = FindObjectsOfType<Parts>();
        for (int i = 0; i < partsOld.Length; i++)
        {
            Destroy(partsOld[i].gameObject);
        }

        GameObject old = GameObject.FindGameObjectWithTag("Project");
        if (old != null) {
            Destroy(old);
        }

		if (myRobot != null) {
			
			// The rebuilt robot hangs under one new root carrying a Rigidbody2D, while each part's
			// own Rigidbody2D is removed below.
			Transform project = new GameObject ().transform;
			project.name = "RobotProject";
			project.gameObject.tag = "Project";
			project.position = new Vector3 (0f, -5.471391f, 0f);
			Rigidbody2D p_rb = project.gameObject.AddComponent<Rigidbody2D> ();
			p_rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

			Transform gun = null;
			Transform shield = null;
			Transform battery = null;
			Transform other = null;


			// Wheels get the saved world pose; the other parts are created as wheel children with
			// saved local poses, so their placement is relative to the wheels.
			Transform wheels = Instantiate (gm.parts[myRobot.wheels.id], myRobot.wheels.partPos, myRobot.wheels.partRot).transform;
			wheels.parent = project;
			wheels.localScale = myRobot.wheels.partScale;
			wheels.GetComponent<Parts> ().health = myRobot.wheelsHealth;
			Destroy (wheels.GetComponent<Rigidbody2D> ());

			if (myRobot.gun != null) {
				gun = Instantiate (gm.parts[myRobot.gun.id], wheels).transform;
				gun.localPosition = myRobot.gun.partPos;
				gun.localRotation = myRobot.gun.partRot;
				gun.localScale = myRobot.gun.partScale;
				gun.GetComponent<Parts> ().health = myRobot.gunHealth;
				Destroy (gun.GetComponent<Rigidbody2D> ());
			}

			if (myRobot.shield != null) {
				shield = Instantiate (gm.parts [myRobot.shield.id], wheels).transform;
				shield.localPosition = myRobot.shield.partPos;
				shield.localRotation = myRobot.shield.partRot;
				shield.localScale = myRobot.shield.partScale;
				shield.GetComponent<Parts> ().health = myRobot.shieldHealth;
				Destroy (shield.GetComponent<Rigidbody2D> ());
			}

			if (myRobot.battery != null) {
				battery = Instantiate (gm.parts [myRobot.battery.id], wheels).transform;
				battery.localPosition = myRobot.battery.partPos;
				battery.localRotation = myRobot.battery.partRot;
				battery.localScale = myRobot.battery.partScale;
				battery.GetComponent<Parts> ().health = myRobot.batteryHealth;
				Destroy (battery.GetComponent<Rigidbody2D> ());
			}

			if (myRobot.other != null) {
				other = Instantiate (gm.parts [myRobot.other.id], wheels).transform;
				other.localPosition = myRobot.other.partPos;
				other.localRotation = myRobot.other.partRot;
				other.localScale = myRobot.other.partScale;
				other.GetComponent<Parts> ().health = myRobot.otherHealth;
				Destroy (other.GetComponent<Rigidbody2D> ());
			}

			if (myRobot.seams != null) {
				for (int i = 0; i < myRobot.seams.Length; i++) {
					Transform seam = null;
					// Each seam is parented to the part matching its seamParent, so it keeps its
					// offset on that part when the robot moves.
					switch (myRobot.seams [i].seamParent) {
					case Parts.PartType.Wheels:
						seam = Instantiate (gm.svarka.seam, wheels).transform;
						break;

					case Parts.PartType.Gun:
						seam = Instantiate (gm.svarka.seam, gun).transform;
						break;

					case Parts.PartType.Shield:
						seam = Instantiate (gm.svarka.seam, shield).transform;
						break;

					case Parts.PartType.Battery:
						seam = Instantiate (gm.svarka.seam, battery).transform;
						break;

					case Parts.PartType.Other:
						seam = Instantiate (gm.svarka.seam, other).transform;
						break;

					}

					seam.localPosition = myRobot.seams [i].seamPos;
					seam.localRotation = myRobot.seams [i].seamRot;
					seam.GetComponent<SpriteRenderer> ().size = new Vector2 (myRobot.seams[i].seamWidth, myRobot.seams[i].seamHeight);
					seam.localScale = myRobot.seams [i].seamScale;
				}

			}


			// Moving the wheels carries their children along; only afterwards are the other parts
			// moved up to the project root, and setting parent keeps each world position, so the
			// whole robot lands at dropPointCenter intact.
			wheels.position = dropPointCenter.position;

			if (gun != null) {
				gun.parent = project;
			}
			if (shield != null) {
				shield.parent = project;
			}
			if (battery != null) {
				battery.parent = project;
			}
			if (other != null) {
				other.parent = project;
			}
			gm.svarka.project = project;

		}



        if (myParts != null) {
            for (int i = 0; i < myParts.Count; i++) {
                for (int j = 0; j < myParts[i].count; j++) {
                    // Each entry spawns count copies with the saved health, parented to
                    // dropPointCenter; wheels stay at its centre, other parts move to a random
                    // drop point (Range excludes the upper bound, so every index is valid), and
                    // guns are turned 180 degrees about Z.
                    Parts p = Instantiate(gm.parts[myParts[i].id], dropPointCenter.position, dropPointCenter.rotation, dropPointCenter).GetComponent<Parts>();
                    if (p.partType != Parts.PartType.Wheels) {
                        p.transform.position = dropPoints[Random.Range(0, dropPoints.Length)].position;
                    }
                    
                    if (p.partType == Parts.PartType.Gun) {
                        p.transform.rotation = Quaternion.Euler(0f,0f,180f);
                    }
                    p.health = myParts[i].health;
                }
            }
        }

    }

    public void PlatformUpStart()
    {
        sound.Play();
    }

    public void PlatformUpEnd()
    {
        sound.Stop();
        sound.PlayOneShot(upSound);
        gm.ui.ShowControlsHolo();
    }


}
