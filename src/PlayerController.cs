/*
 * Runs one assembled robot's combat state. It copies each attached part's health from that part's
 * Parts component, forwards shoot and shield commands to the part controllers, and applies
 * incoming damage by part type. SetCurrentHealth has to run before any damage arrives, because it
 * fills the health fields and caches the wheels Rigidbody2D that SmallHit pushes. A part that
 * first drops below half health gets a decal and smoke, and a part that reaches zero is detached,
 * broken apart and blasted outward. Losing the battery or the wheels ends the robot: every other
 * part is swapped for a dropped copy that keeps its health, and the loss is saved or reported to
 * the championship fight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour {

	[Header("Objects")]
	public BatteryController batteryCtrl;
	public GunController gunCtrl;
	public WheelController wheelsCtrl;
	public ShieldController shieldCtrl;
	public OtherController otherCtrl;
	public AudioSource sound;
	public AudioClip explosionSoundSmall;
	public AudioClip explosionSoundBig;
	public AudioClip meleeSound;
	public ParticleSystem explosionSmall;
	public ParticleSystem explosionBig;
	public ParticleSystem iskri;
	public ParticleSystem destroyPart;
	public ParticleSystem smoke;
	[Header("Current Health")]
	[HideInInspector] public float batteryHealth = 100;
	[HideInInspector] public float gunHealth = 100;
	[HideInInspector] public float wheelsHealth = 100;
	[HideInInspector] public float shieldHealth = 100;
	[HideInInspector] public float otherHealth = 100;
	[Header("Max Health")]
	[HideInInspector] public float maxbatteryHealth = 100;
	[HideInInspector] public float maxgunHealth = 100;
	[HideInInspector] public float maxwheelsHealth = 100;
	[HideInInspector] public float maxshieldHealth = 100;
	[HideInInspector] public float maxotherHealth = 100;
	/// <summary>
	/// Reset by each TakeDamage call and set when the part was at or above half health before the
	/// hit, so smoke appears only on the hit that crosses below half.
	/// </summary>
	private bool halfDamage;
	/// <summary>
	/// Found in Awake through the "Manager" tag, so the scene needs an object with that tag and a
	/// Manager component.
	/// </summary>
	private Manager gm;
	/// <summary>
	/// Cached by SetCurrentHealth; SmallHit pushes this body whichever part was hit.
	/// </summary>
	Rigidbody2D wheelsRB;
	/// <summary>
	/// Blast settings used by waitAndExplode: base force, search radius and uplift.
	/// </summary>
	float force = 500;
    float radius = 3.0f;
    float upliftModifer = 5; 
	/// <summary>
	/// Decides the outcome of a loss: false saves the robot as gone and unlocks controls, true
	/// reports the loss to the championship fight.
	/// </summary>
	public bool isChamp;

	void Awake() {
		gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
	}

	/// <summary>
	/// Unity's bool check on the controller skips the call when the part is absent or already
	/// destroyed; the other three commands below use the same guard.
	/// </summary>
	public void RobotShootOn(){
		if (gunCtrl) {
      gunCtrl.StartShooting();
    }
	}

	public void RobotShootOff(){
		if (gunCtrl) {
      gunCtrl.StopShooting();
    }
	}

	public void RobotShieldOn(){
		if (shieldCtrl) {
      shieldCtrl.ShieldOn();
    }
	}

	public void RobotShieldOff(){
		if (shieldCtrl) {
      shieldCtrl.ShieldOff();
    }
	}

	/// <summary>
	/// Reads health and max health from the Parts component on each present part. The gun and
	/// shield also receive their combat stats, and the wheels get a link back to this controller.
	/// </summary>
	public void SetCurrentHealth () {
		if (batteryCtrl) {
			Parts part = batteryCtrl.GetComponent<Parts>();
			batteryHealth = part.health;
			maxbatteryHealth = part.maxhealth;
		}
		if (gunCtrl) {
			Parts part = gunCtrl.GetComponent<Parts>();
			gunHealth = part.health;
			maxgunHealth = part.maxhealth;
			gunCtrl.fireRate = part.firerate;
			gunCtrl.shootDistance = part.distance;
			gunCtrl.damage = part.damage;
		}
		if (shieldCtrl) {
			// The shield controller is enabled and then recalculates resistance only after
			// maxResistance and reloadTime have been set, so the recalculation uses this part's
			// values.
			shieldCtrl.enabled = true;
			Parts part = shieldCtrl.GetComponent<Parts>();
			shieldHealth = part.health;
			maxshieldHealth = part.maxhealth;
			shieldCtrl.maxResistance = part.resistance;
			shieldCtrl.reloadTime = part.reloadtime;
			shieldCtrl.RecalculateResistance();
		}
		if (wheelsCtrl) {
			Parts part = wheelsCtrl.GetComponent<Parts>();
			wheelsHealth = part.health;
			maxwheelsHealth = part.maxhealth;
			wheelsRB = wheelsCtrl.GetComponent<Rigidbody2D>();
			wheelsCtrl.playerCtrl = this;
		}
		if (otherCtrl) {
			Parts part = otherCtrl.GetComponent<Parts>();
			otherHealth = part.health;
			maxotherHealth = part.maxhealth;
		}
	}

	/// <summary>
	/// Shows battery health as a fraction of its cap; for example, 50 of 100 gives a bar at 0.5. It
	/// needs a battery to be attached.
	/// </summary>
	public void SetCurrentEnergy () {
		batteryCtrl.energyBar.BarProgress = batteryHealth / maxbatteryHealth;
	}

	/// <summary>
	/// Example: a battery at 60 of 100 takes 15. Because 60 &gt;= 50, halfDamage is set; health
	/// drops to 45, which is below 50, so a decal and smoke are added. A later hit from 45 adds no
	/// more smoke. The &gt; 0 guard means a part at zero or below ignores further damage. Only the
	/// battery reaching zero calls Die, while the wheels reaching zero calls WheelsDie; other parts
	/// just explode.
	/// </summary>
	public void TakeDamage(Parts.PartType parttype, float damage, bool isExplosion, Vector2 hitDirection) {
		halfDamage = false;
		switch (parttype) {
			case Parts.PartType.Battery:
			if (batteryHealth > 0) {
				if (batteryHealth >= maxbatteryHealth/2) {
						halfDamage = true;
					}
				batteryHealth = batteryHealth - damage;
				// Only battery damage moves the energy bar.
				batteryCtrl.energyBar.BarProgress = batteryHealth / maxbatteryHealth;
				if (halfDamage) {
					if (batteryHealth < maxbatteryHealth/2) {
						var _sr = batteryCtrl.gameObject.GetComponent<SpriteRenderer>();
						gm.decal.MakeDecal(_sr);
						Instantiate(smoke, _sr.bounds.center, smoke.transform.rotation, batteryCtrl.transform);
					}
				}
				if (batteryHealth <= 0f) {
					// Unparenting first means the detached part no longer moves with the robot
					// once Explodable breaks it up.
					batteryCtrl.gameObject.transform.parent = null;
					Explodable ex = batteryCtrl.gameObject.AddComponent<Explodable>();
                    ex.explode();
					// The radial push runs as a coroutine and waits for a physics step before it
					// searches for bodies.
					StartCoroutine(waitAndExplode(batteryCtrl.transform.position));
					sound.PlayOneShot(explosionSoundBig);
					Instantiate(explosionBig, batteryCtrl.transform.position, Quaternion.identity);
					Instantiate(destroyPart, batteryCtrl.transform.position, Quaternion.identity);
					Die();
				}
			}
			// Knockback sits outside the health guard, so an explosion still shoves the robot
			// after this part is gone.
			if (isExplosion) {
				SmallHit(parttype, hitDirection);
			}
			break;
			case Parts.PartType.Shield:
			if (shieldHealth > 0) {
				if (shieldHealth >= maxshieldHealth/2) {
						halfDamage = true;
					}
				shieldHealth = shieldHealth - damage;
				if (halfDamage) {
					if (shieldHealth < maxshieldHealth/2) {
						var _sr = shieldCtrl.gameObject.GetComponent<SpriteRenderer>();
						gm.decal.MakeDecal(_sr);
						Instantiate(smoke, _sr.bounds.center, smoke.transform.rotation, shieldCtrl.transform);
					}
				}
				if (shieldHealth <= 0f) {
					shieldCtrl.gameObject.transform.parent = null;
					Explodable ex = shieldCtrl.gameObject.AddComponent<Explodable>();
                    ex.explode();
					StartCoroutine(waitAndExplode(shieldCtrl.transform.position));
					sound.PlayOneShot(explosionSoundSmall);
					Instantiate(explosionSmall, shieldCtrl.transform.position, Quaternion.identity);
					Instantiate(destroyPart, shieldCtrl.transform.position, Quaternion.identity);
				}
			}
			if (isExplosion) {
				SmallHit(parttype, hitDirection);
			}
			break;
			case Parts.PartType.Gun:
			// Losing the gun, shield or other part only blows up that part; the robot keeps
			// fighting.
			if (gunHealth > 0)	{
				if (gunHealth >= maxgunHealth/2) {
						halfDamage = true;
					}
				gunHealth = gunHealth - damage;
				if (halfDamage) {
					if (gunHealth < maxgunHealth/2) {
						var _sr = gunCtrl.gameObject.GetComponent<SpriteRenderer>();
						gm.decal.MakeDecal(_sr);
						Instantiate(smoke, _sr.bounds.center, smoke.transform.rotation, gunCtrl.transform);
					}
				}
				if (gunHealth <= 0) {
					gunCtrl.gameObject.transform.parent = null;
					Explodable ex = gunCtrl.gameObject.AddComponent<Explodable>();
                    ex.explode();
					StartCoroutine(waitAndExplode(gunCtrl.transform.position));
					sound.PlayOneShot(explosionSoundSmall);
					Instantiate(explosionSmall, gunCtrl.transform.position, Quaternion.identity);
					Instantiate(destroyPart, gunCtrl.transform.position, Quaternion.identity);
				}
			}
			if (isExplosion) {
				SmallHit(parttype, hitDirection);
			}
			break;
			case Parts.PartType.Wheels:
			if (wheelsHealth > 0)	{
				if (wheelsHealth >= maxwheelsHealth/2) {
						halfDamage = true;
					}
				wheelsHealth = wheelsHealth - damage;
				if (halfDamage) {
					if (wheelsHealth < maxwheelsHealth/2) {
						var _sr = wheelsCtrl.gameObject.GetComponent<SpriteRenderer>();
						gm.decal.MakeDecal(_sr);
						Instantiate(smoke, _sr.bounds.center, smoke.transform.rotation, wheelsCtrl.transform);
					}
				}
				if (wheelsHealth <= 0) {
					// WheelsDie runs while the wheels are still parented, so the remaining parts
					// are dropped before the wheels explode.
					WheelsDie();
					wheelsCtrl.gameObject.transform.parent = null;
					Explodable ex = wheelsCtrl.gameObject.AddComponent<Explodable>();
                    ex.explode();
					StartCoroutine(waitAndExplode(wheelsCtrl.transform.position));
					sound.PlayOneShot(explosionSoundSmall);
					Instantiate(explosionSmall, wheelsCtrl.transform.position, Quaternion.identity);
					Instantiate(destroyPart, wheelsCtrl.transform.position, Quaternion.identity);
				}
			}
			if (isExplosion) {
				SmallHit(parttype, hitDirection);
			}
			break;
			case Parts.PartType.Other:
			if (otherHealth > 0)	{
				if (otherHealth >= maxotherHealth/2) {
						halfDamage = true;
					}
				otherHealth = otherHealth - damage;
				if (halfDamage) {
					if (otherHealth < maxotherHealth/2) {
						var _sr = otherCtrl.gameObject.GetComponent<SpriteRenderer>();
						gm.decal.MakeDecal(_sr);
						Instantiate(smoke, _sr.bounds.center, smoke.transform.rotation, otherCtrl.transform);
					}
				}
				if (otherHealth <= 0) {
					otherCtrl.gameObject.transform.parent = null;
					Explodable ex = otherCtrl.gameObject.AddComponent<Explodable>();
                    ex.explode();
					StartCoroutine(waitAndExplode(otherCtrl.transform.position));
					sound.PlayOneShot(explosionSoundSmall);
					Instantiate(explosionSmall, otherCtrl.transform.position, Quaternion.identity);
					Instantiate(destroyPart, otherCtrl.transform.position, Quaternion.identity);
				}
			}
			if (isExplosion) {
				SmallHit(parttype, hitDirection);
			}
			break;
			// The aura takes the hit through MakeShieldHit, and a tenth of the damage leaks to
			// both the shield and the battery; for example, 40 damage becomes 4 to each. The
			// leaked hits pass false, so they cause no knockback, but the battery hit can still
			// call Die.
			case Parts.PartType.ShieldAura:
			shieldCtrl.MakeShieldHit(damage);
			TakeDamage(Parts.PartType.Shield, damage*0.1f, false, hitDirection);
			TakeDamage(Parts.PartType.Battery, damage*0.1f, false, hitDirection);
			break;
		}
	}

	/// <summary>
	/// Replaces every remaining non-wheel part with a loose copy. The copy is made from gm.parts at
	/// the index of the part's partID, with the same position, rotation and world scale, a decal,
	/// layer 12, the "DroppedPart" tag and the "Crab" sorting layer. It carries over the part's
	/// current health, so wear persists on the dropped part.
	/// </summary>
	void WheelsDie () {
		if (shieldCtrl != null) {
			shieldCtrl.gameObject.SetActive(false);
			// The copy is created with no parent, so its local scale equals its world scale, and
			// copying lossyScale keeps the part the same size on screen.
			Transform dropPart = Instantiate(gm.parts[shieldCtrl.gameObject.GetComponent<Parts>().partID], shieldCtrl.gameObject.transform.position, shieldCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = shieldCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			// Destroy takes effect at the end of the frame; the health write that follows goes to
			// the copy, not the original.
			Destroy(shieldCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = shieldHealth;
		}
		if (gunCtrl != null) {
			gunCtrl.gameObject.SetActive(false);
			Transform dropPart = Instantiate(gm.parts[gunCtrl.gameObject.GetComponent<Parts>().partID], gunCtrl.gameObject.transform.position, gunCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = gunCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			Destroy(gunCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = gunHealth;
		}
		if (batteryCtrl != null) {
			batteryCtrl.gameObject.SetActive(false);
			Transform dropPart = Instantiate(gm.parts[batteryCtrl.gameObject.GetComponent<Parts>().partID], batteryCtrl.gameObject.transform.position, batteryCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = batteryCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			Destroy(batteryCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = batteryHealth;
		}
		if (otherCtrl != null) {
			otherCtrl.gameObject.SetActive(false);
			Transform dropPart = Instantiate(gm.parts[otherCtrl.gameObject.GetComponent<Parts>().partID], otherCtrl.gameObject.transform.position, otherCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = otherCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			Destroy(otherCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = otherHealth;
		}
		// The blast is centred on the wheels, which were never replaced by a copy.
		StartCoroutine(waitAndExplode(wheelsCtrl.transform.position));
		// Уничтожение ног похоже на уничтожение батареи
		if (!isChamp) {
			// Outside the championship, the robot is cleared as the active one, saved, and
			// controls are unlocked.
			gm.xml.tbotxml.activeRobot = null;
			gm.xml.Save();
			gm.ui.LockControls(false);
		}
		else {
			gm.champFight.Lose();
		}
	}

	/// <summary>
	/// Works like WheelsDie, but drops the shield, gun, wheels and other part. The battery was
	/// already detached and exploded by TakeDamage, so it is left out here.
	/// </summary>
	void Die () {
		if (shieldCtrl != null) {
			shieldCtrl.gameObject.SetActive(false);
			Transform dropPart = Instantiate(gm.parts[shieldCtrl.gameObject.GetComponent<Parts>().partID], shieldCtrl.gameObject.transform.position, shieldCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = shieldCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			Destroy(shieldCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = shieldHealth;
		}
		if (gunCtrl != null) {
			gunCtrl.gameObject.SetActive(false);
			Transform dropPart = Instantiate(gm.parts[gunCtrl.gameObject.GetComponent<Parts>().partID], gunCtrl.gameObject.transform.position, gunCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = gunCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			Destroy(gunCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = gunHealth;
		}
		if (wheelsCtrl != null) {
			wheelsCtrl.gameObject.SetActive(false);
			Transform dropPart = Instantiate(gm.parts[wheelsCtrl.gameObject.GetComponent<Parts>().partID], wheelsCtrl.gameObject.transform.position, wheelsCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = wheelsCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			Destroy(wheelsCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = wheelsHealth;
		}
		if (otherCtrl != null) {
			otherCtrl.gameObject.SetActive(false);
			Transform dropPart = Instantiate(gm.parts[otherCtrl.gameObject.GetComponent<Parts>().partID], otherCtrl.gameObject.transform.position, otherCtrl.gameObject.transform.rotation).transform;
			dropPart.localScale = otherCtrl.gameObject.transform.lossyScale;
			gm.decal.MakeDecal(dropPart.GetComponent<SpriteRenderer>());
			Helpers.SetLayer(12, dropPart);
			dropPart.gameObject.tag = "DroppedPart";
			Helpers.SetSortingLayer("Crab", dropPart);
			Destroy(otherCtrl.gameObject);
			dropPart.gameObject.GetComponent<Parts>().health = otherHealth;
		}
		// The battery was unparented but not destroyed, so its position is still valid as the
		// blast centre.
		StartCoroutine(waitAndExplode(batteryCtrl.transform.position));
		if (!isChamp) {
			gm.xml.tbotxml.activeRobot = null;
			gm.xml.Save();
			gm.ui.LockControls(false);
		}
		else {
			gm.champFight.Lose();
		}
	}

	/// <summary>
	/// Every part type applies the same random impulse to the wheels body. For example, direction
	/// (1,0) gives a push of 0.021 to 0.091 along x. ShieldAura matches no case and causes no push.
	/// </summary>
	void SmallHit(Parts.PartType partType, Vector2 direction) {
		switch (partType) {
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

	/// <summary>
	/// After the next physics step, pushes every Rigidbody2D whose collider overlaps a circle of
	/// the given radius around the blast point. A body with several overlapping colliders is pushed
	/// once per collider.
	/// </summary>
	IEnumerator waitAndExplode (Vector2 explPos) {
		yield return new WaitForFixedUpdate();

		Collider2D[] colliders = Physics2D.OverlapCircleAll(explPos, radius);
        foreach(Collider2D hit in colliders)
        {
            if(hit.GetComponent<Rigidbody2D>())
                AddExplosionForce(hit.GetComponent<Rigidbody2D>(), force, explPos, radius, upliftModifer);
        }
	}

	/// <summary>
	/// The radial push fades linearly with distance. For example, a body 1.5 units away with radius
	/// 3 gets wearoff 0.5, so it receives 250 away from the centre. The uplift does not depend on
	/// distance: 5 / 3 * 500 is about 833 straight up for every body reached. A body exactly at the
	/// centre gets a zero direction and no radial push.
	/// </summary>
	void AddExplosionForce(Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upliftModifier = 0)
    {
        var dir = (body.transform.position - explosionPosition);
        float wearoff = Mathf.Clamp01(1 - (dir.magnitude / explosionRadius));
        Vector3 baseForce = dir.normalized * explosionForce * wearoff;
        // Z is dropped because the force acts on a 2D body.
        baseForce.z = 0;
        body.AddForce(baseForce);

        if (upliftModifier != 0)
        {
            float upliftWearoff = upliftModifier / explosionRadius;
            Vector3 upliftForce = Vector2.up * explosionForce * upliftWearoff;
            upliftForce.z = 0;
            body.AddForce(upliftForce);
        }
    }
}
