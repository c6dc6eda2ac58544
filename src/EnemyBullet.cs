/*
 * A bullet that resolves its hit once at spawn, with a leftward raycast of length distance against
 * Player and Ground. After that it only animates: it slides left each frame and is destroyed on
 * reaching the hit x. If nothing was hit, it is destroyed after 1.5 s.
 */
using UnityEngine;

public class EnemyBullet : MonoBehaviour
{
	public int moveSpeed = 230;
	//сила урона
	public float damage;
	//дистанция выстрела описывается здесь. на эту длину выстреливается рейкаст
	public float distance;
	public ParticleSystem bulletHit;
	/// <summary>
	/// -500 marks that there was no hit; Update checks against it before comparing positions.
	/// </summary>
	float destroyPosX = -500;

	void Start()
	{
		LayerMask mask = LayerMask.GetMask("Player", "Ground");
		RaycastHit2D hit = Physics2D.Raycast(transform.position, transform.right * -1, distance, mask);

		if (hit)
		{
			Instantiate(bulletHit, hit.point, transform.rotation);
			// Hits on layer 11 look for Parts on the collider or its parents and pass its partType
			// and the damage to the owning PlayerController.
			if (hit.collider.gameObject.layer == 11)
			{
				Parts parts = hit.collider.gameObject.GetComponent<Parts>();
				if (!parts)
					parts = hit.collider.gameObject.GetComponentInParent<Parts>();
				PlayerController player = hit.collider.gameObject.GetComponentInParent<PlayerController>();
				if (player)
				{
					player.TakeDamage(parts.partType, damage, true, transform.right * -1);
				}
			}
			destroyPosX = hit.point.x;
		} else
		{
			Destroy (gameObject, 1.5f);
		}
	}

	void Update()
	{
		// Translate works in local space, so the bullet moves along its rotated -right, the same
		// direction as the raycast.
		transform.Translate(Vector3.left * Time.deltaTime * moveSpeed);
		if (destroyPosX != -500)
		{
			if (transform.position.x <= destroyPosX)
			{
				DestroyImmediate (gameObject);
			}
		}
	}
}
