/*
 * Fires a raycast bullet. At spawn it casts left against enemy and ground layers, spawns the hit
 * effect, and applies damage to the enemy's hit part. After that it only animates the projectile
 * until it reaches the hit point.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float damage;
    public float distance;
    public ParticleSystem bulletHit;
    public int moveSpeed = 230;

    /// <summary>
    /// A value of 500 means nothing was hit; a hit replaces it with the hit point's x.
    /// </summary>
    float destroyPosX= 500;
    void Start()
    {
        LayerMask layer = LayerMask.GetMask("Enemy", "Ground");
        RaycastHit2D hitInfo = Physics2D.Raycast(transform.position, transform.right*-1, distance, layer);
        if (hitInfo)
        {
            Instantiate(bulletHit, hitInfo.point, transform.rotation);
            // Only colliders on layer 9 deal damage. The part is looked up on the collider first
            // and then on its parents.
            if (hitInfo.collider.gameObject.layer==9)
            {
                Parts p = hitInfo.collider.gameObject.GetComponent<Parts>();
                if (!p)
                {
                    p = hitInfo.collider.gameObject.GetComponentInParent<Parts>();
                }
                EnemyController enemy = hitInfo.collider.gameObject.GetComponentInParent<EnemyController>();
                if (enemy)
                {
                    enemy.TakeDamage(p.partType, damage, true, transform.position- Vector3.left);
                }
            }
            destroyPosX= hitInfo.point.x;
        }
        else
        {
            // A miss lets the bullet fly for 1.5 seconds before it is removed.
            Destroy(gameObject, 1.5f);
        }
    }
    void Update()
    {
        transform.Translate(Vector3.left * Time.deltaTime *moveSpeed);
        // Only after a hit does Update check position and remove the bullet once it reaches the
        // recorded point.
        if (destroyPosX != 500)
        {
            if (transform.position.x>=destroyPosX)
            {
                DestroyImmediate(gameObject);
            }
        }
    }

}
