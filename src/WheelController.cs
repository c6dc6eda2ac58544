/*
 * Drives a two-wheel robot base through motorized WheelJoint2D joints. Enabling the component
 * swaps fake wheels for physics wheels, gives the platform a Rigidbody2D whose mass comes from
 * child part weights, and turns the motors on; disabling reverses this and stops sounds. Each
 * frame while active, the horizontal input axis sets motor speed, triggers dust and tire or engine
 * sound, and moves the camera unless the player is in champ mode. Collisions with a set layer deal
 * impact damage to the other side.
 */
using UnityEngine;

public class WheelController : MonoBehaviour {

	public GameObject fakeWheelL;
	public GameObject fakeWheelR;

	public GameObject wheelL;
	public GameObject wheelR;

	public GameObject wheelPlatform;

	public WheelJoint2D leftJoint;
	public WheelJoint2D rightJoint;

	/// <summary>
	/// Set only at the end of EnableWheels, so Update does not run before wheelRB, the wheel
	/// colliders and cam are assigned.
	/// </summary>
	private bool isActive;

	private float horizontal;

	/// <summary>
	/// JointMotor2D is a struct, so it is reassigned to both joints after each change to take
	/// effect.
	/// </summary>
	private JointMotor2D motor;
	/// <summary>
	/// The 500 default is replaced by the Parts speed when wheels are enabled.
	/// </summary>
	public float speed=500f;

	private Transform cam;

	private Rigidbody2D wheelRB;

	private Manager gm;

	public ParticleSystem dustL;
	public ParticleSystem dustR;

	CircleCollider2D wheelColL;
	CircleCollider2D wheelColR;

	public AudioSource tireSound;
	public AudioSource engineSound;

	ContactFilter2D contactFilter;

	public bool isEnemy;
	public EnemyController enemyCtrl;
	public PlayerController playerCtrl;

	void Start () {
		
	}

	void OnEnable()
	{
		EnableWheels ();
	}

	/// <summary>
	/// OnDisable undoes the swap; the Rigidbody2D added by EnableWheels stays on the platform.
	/// </summary>
	void OnDisable()
	{
		wheelPlatform.GetComponent<PolygonCollider2D> ().enabled = true;
		wheelPlatform.GetComponent<BoxCollider2D> ().enabled = false;
		fakeWheelL.SetActive (true);
		fakeWheelR.SetActive (true);
		wheelL.SetActive (false);
		wheelR.SetActive (false);
		leftJoint.useMotor = false;
		rightJoint.useMotor = false;
		isActive = false;
		tireSound.Stop ();
		engineSound.Stop ();
	}

	public void EnableWheels()
	{
		wheelPlatform.GetComponent<PolygonCollider2D> ().enabled = false;
		wheelPlatform.GetComponent<BoxCollider2D> ().enabled = true;
		// An existing Rigidbody2D is reused; one is added only if missing, with continuous
		// collision detection.
		wheelRB = wheelPlatform.GetComponent<Rigidbody2D> ();
		if (!wheelRB) {
			wheelRB = wheelPlatform.AddComponent<Rigidbody2D> ();
			wheelRB.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
		}
		// Mass is the summed weight of active Parts on this object and its children divided by 20:
		// weights 40, 30 and 30 give mass 5.
		Parts[] wp = GetComponentsInChildren<Parts> ();
		float w = 0f;
		for (int ii = 0; ii < wp.Length; ii++) {
			w += wp [ii].weight;
		}
		wheelRB.mass = w / 20f;
		// A Parts component must be on this same object.
		speed = GetComponent<Parts> ().speed;
		leftJoint.connectedBody = wheelRB;
		rightJoint.connectedBody = wheelRB;
		wheelColL = wheelL.GetComponent<CircleCollider2D> ();
		wheelColR = wheelR.GetComponent<CircleCollider2D> ();
		contactFilter.SetLayerMask (LayerMask.GetMask ("Ground"));	
		contactFilter.useLayerMask = true;
		fakeWheelL.SetActive (false);
		fakeWheelR.SetActive (false);
		wheelL.SetActive (true);
		wheelR.SetActive (true);
		leftJoint.useMotor = true;
		rightJoint.useMotor = true;
		// New motor with a 10000 torque cap; Update fills in motorSpeed every frame.
		motor = new JointMotor2D ();
		motor.maxMotorTorque = 10000f;
		cam = Camera.main.transform;
		isActive = true;
	}

	// Update is called once per frame
	void Update () {
		if (isActive) {
			horizontal = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis ("Horizontal");
			// Coasting case: moving at least 1 unit/s with no input, dust comes from the wheel on
			// the side of travel while it touches Ground.
			if (Mathf.Abs (wheelRB.velocity.x) >= 1f && horizontal == 0f) {
				if (wheelRB.velocity.x > 0f) {
					if (Physics2D.IsTouching (wheelColR, contactFilter)) {
						dustR.Emit (1);
						if (!tireSound.isPlaying) {
							tireSound.Play ();
						}
					}
				} else {
					if (Physics2D.IsTouching (wheelColL, contactFilter)) {
						dustL.Emit (1);
						if (!tireSound.isPlaying) {
							tireSound.Play ();
						}
					}
				}
			} else {
				// Spin-up case: input magnitude at least 0.5 while nearly still, e.g. input 0.8
				// from rest dusts the right wheel; any other state stops the tire sound.
				if (Mathf.Abs (horizontal) >= 0.5f && Mathf.Abs (wheelRB.velocity.x) <= 0.3f) {
					if (horizontal > 0f) {
						if (Physics2D.IsTouching (wheelColR, contactFilter)) {
							dustR.Emit (1);
							if (!tireSound.isPlaying) {
								tireSound.Play ();
							}
						}	
					} else {
						if (Physics2D.IsTouching (wheelColL, contactFilter)) {
							dustL.Emit (1);
							if (!tireSound.isPlaying) {
								tireSound.Play ();
							}
						}
					}
				} else {
					if (tireSound.isPlaying) {
						tireSound.Stop ();
					}
				}
			}
			if (horizontal != 0f) {
				if (!engineSound.isPlaying) {
					engineSound.Play ();
				}
			} else {
				if (engineSound.isPlaying) {
					engineSound.Stop ();
				}
			}

			// With speed 500, input -0.5 gives motor speed -250 on both joints.
			motor.motorSpeed = horizontal * speed;
			leftJoint.motor = motor;
			rightJoint.motor = motor;

			// playerCtrl is read here even on enemy wheels. The target x is clamped to 0..38;
			// Slerp factor 15*deltaTime is 0.25 at 60 fps and is clamped to 1 for frames over 1/15
			// s.
			if (!playerCtrl.isChamp) {
				Vector3 newPos = new Vector3 (Mathf.Clamp (transform.position.x, 0f,38f), cam.position.y, cam.position.z);
				cam.position = Vector3.Slerp (cam.position, newPos, 15 * Time.deltaTime);
			}
		}	
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		// Collision messages still reach disabled components, so the player branch checks enabled.
		if (!isEnemy && this.enabled) {
			if (collision.gameObject.layer == 9) {
				// A difference of squared speeds: this body at 5 and the other at 3 gives 25-9=16.
				// The hit object must have a Rigidbody2D.
				float relSpeed = wheelRB.velocity.sqrMagnitude - collision.rigidbody.velocity.sqrMagnitude;
				if (relSpeed > 0) {
					// Parts is looked up on the hit object first, then its parents; its partType
					// goes to TakeDamage.
					Parts p = collision.gameObject.GetComponent<Parts> ();
					if (!p) {
						p = collision.gameObject.GetComponentInParent<Parts> ();
					}
					EnemyController enemy = collision.gameObject.GetComponentInParent<EnemyController> ();
					if (enemy) {
						// Subtracting Vector3.left shifts x by +1, e.g. (3,0,0) gives (4,0,0).
						enemy.TakeDamage (p.partType, relSpeed, true, transform.position - Vector3.left);
					}
					Instantiate (playerCtrl.iskri, collision.contacts [0].point, Quaternion.identity);
					playerCtrl.sound.PlayOneShot (playerCtrl.meleeSound);
				}
			}	
		} else if (isEnemy) {
			// Mirror of the branch above for enemy wheels, damaging a PlayerController found in
			// the hit object's parents.
			if (collision.gameObject.layer == 11) {
				float relSpeed = wheelRB.velocity.sqrMagnitude - collision.rigidbody.velocity.sqrMagnitude;
				if (relSpeed > 0) {
					Parts p = collision.gameObject.GetComponent<Parts> ();
					if (!p) {
						p = collision.gameObject.GetComponentInParent<Parts> ();
					}
					PlayerController player = collision.gameObject.GetComponentInParent<PlayerController> ();
					if (player) {
						// For position (3,0,0) this argument is (-4,0,0).
						player.TakeDamage (p.partType, relSpeed, true, Vector3.left - transform.position);
					}
					Instantiate (enemyCtrl.iskri, collision.contacts [0].point, Quaternion.identity);
					enemyCtrl.sound.PlayOneShot (enemyCtrl.meleeSound);
				}
			}
		}
	
	}
}
