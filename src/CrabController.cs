/*
 * A crab that scans for dropped parts at random intervals and walks to the nearest one only if no
 * Enemy collider lies within that distance. It then carries the part to dropPoint and releases it
 * into container. Update drives the walking, and the flags inway, goback and onbase mark which leg
 * is active. JumpEnd, TakePartEnd, DropPart and JumpWith are public and are not called here, so
 * animations or other code must invoke them in step with the triggers set here. The cycle is Jump,
 * JumpEnd, walk, TakePartStart, TakePartEnd, walk back, Jump, DropPart.
 */
using UnityEngine;

public class CrabController : MonoBehaviour
{

	public AudioSource mainSound;
	public AudioSource otherSound;
	public AudioClip jumpSound;
	public AudioClip dropSound;
	public AudioClip takeSound;
	public AudioClip alertSound;

	public Animator anim;
	public SpriteRenderer sr;

	public Transform taker;
	public Transform container;
	public Transform dropPoint;

	/// <summary>
	/// Next Time.time at which an idle crab scans; each scan pushes it 0.5 to 3.1 s ahead.
	/// </summary>
	float timetocheck;
	Transform myTransform;
	Transform partTransform;
	bool inway;
	bool goback;
	float destinationX;
	bool onbase = true;
	LayerMask mask;
	LayerMask enemyMask;

	void Start()
	{
		myTransform = transform;
		mask = LayerMask.GetMask("DroppedParts");
		timetocheck = Time.time + Random.Range (0.5f, 3.1f);
		enemyMask = LayerMask.GetMask("Enemy");
	}

	void Update()
	{
		if(inway)
		{
			// Only x matters, because the target keeps the crab's own y. Within 0.1 units counts
			// as arrived.
			if (Vector2.Distance (myTransform.position, new Vector2 (destinationX, myTransform.position.y)) > 0.1f)
			{
				// While heading out, the part's x is re-read every frame, so the crab follows a
				// part that moves.
				if (!goback)
					destinationX = partTransform.position.x;
				else
					destinationX = dropPoint.position.x;
				myTransform.position = Vector2.MoveTowards (myTransform.position, new Vector2 (destinationX, myTransform.position.y), 5 * Time.deltaTime);
			} else
			{
				inway = false;
				anim.SetTrigger ("Stop");
				mainSound.Stop ();
				// Arriving back at dropPoint only fires Jump; the base state is restored later by
				// DropPart.
				if (goback)
				{
					anim.SetTrigger ("Jump");
					otherSound.PlayOneShot (jumpSound);
				} else
					TakePartStart ();
			}
		} else if (onbase)
		{
			// Scans happen only while idle on base, not while walking or waiting on animations.
			if (Time.time >= timetocheck)
			{
				timetocheck = Time.time + Random.Range (0.5f, 3.1f);
				CheckParts ();
			}
		}
	}

	void CheckParts()
	{
		Collider2D[] others = Physics2D.OverlapCircleAll (myTransform.position, 50, mask);
		if (others.Length > 0)
		{
			int index = 0;
			// Distance is horizontal only. For example, with the crab at x 0 and parts at x 4 and
			// -2, the loop picks the part at -2 with distance 2.
			float distance = Vector2.Distance (myTransform.position, new Vector2 (others[0].transform.position.x, myTransform.position.y));
			for (int i = 1; i < others.Length; i++)
			{
				if (Vector2.Distance (myTransform.position, new Vector2 (others[i].transform.position.x, myTransform.position.y)) < distance)
				{
					distance = Vector2.Distance (myTransform.position, new Vector2 (others[i].transform.position.x, myTransform.position.y));
					index = i;
				}
			}
			// Any Enemy collider within that nearest-part distance cancels the trip, and the crab
			// stays on base to rescan later.
			Collider2D enemy = Physics2D.OverlapCircle (myTransform.position, distance, enemyMask);
			if (!enemy)
			{
				otherSound.PlayOneShot (alertSound);
				onbase = false;
				destinationX = others [index].transform.position.x;
				anim.SetTrigger ("Jump");
				otherSound.PlayOneShot (jumpSound);
				partTransform = others [index].transform;
			}
		}
	}

	public void JumpEnd()
	{
		inway = true;
		anim.SetTrigger ("Walk");
		mainSound.Play ();
	}

	public void JumpWith()
	{
		// Only the first child named Decal is removed.
		for (int i = 0; i < partTransform.childCount; i++)
		{
			if (partTransform.GetChild (i).name == "Decal")
			{
				Destroy (partTransform.GetChild (i).gameObject);
				break;
			}
		}
	}

	public void TakePartStart()
	{
		otherSound.PlayOneShot (takeSound);
		sr.flipX = true;
		anim.SetTrigger ("Take");
		// Parenting the part to taker and making its body kinematic makes it ride with the crab
		// instead of falling under physics.
		partTransform.parent = taker;
		partTransform.GetComponent<Rigidbody2D> ().isKinematic = true;
		goback = true;
	}

	public void TakePartEnd()
	{
		// Snaps the carried part onto the taker origin once the take animation ends.
		partTransform.localPosition = Vector3.zero;
		anim.SetBool ("With", true);
		anim.SetTrigger ("Walk");
		destinationX = dropPoint.position.x;
		inway = true;
		mainSound.Play ();
	}

	public void DropPart()
	{
		otherSound.PlayOneShot (dropSound);
		sr.flipX = false;
		anim.SetBool ("With", false);
		onbase = true;
		partTransform.parent = container;
		partTransform.localScale = new Vector3 (0.5f, 0.5f, 1);
		partTransform.GetComponent<Rigidbody2D> ().isKinematic = false;
		Helpers.SetLayer (8, partTransform);
		partTransform.gameObject.tag = "Part";
		Helpers.SetSortingLayer ("Truck", partTransform);
		// Clearing partTransform and goback returns the crab to the idle state that Update
		// expects; the next successful scan reassigns the part.
		partTransform = null;
		goback = false;
	}
}
