using UnityEngine;

/// <summary>
/// The hologram test's bullet: it flies like Bullet along -transform.right and is gone after
/// distance, or after 1.5 seconds. Nothing in the hologram room takes damage, so damage is only
/// carried.
/// </summary>
public class HoloBullet : MonoBehaviour
{
    public float damage;
    public float distance;
    public int moveSpeed = 230;

    Vector3 startPos;

    void Start()
    {
        startPos = transform.position;
        Destroy(gameObject, 1.5f);
    }

    void Update()
    {
        transform.Translate(Vector3.left * Time.deltaTime * moveSpeed);
        if (Vector3.Distance(startPos, transform.position) >= distance)
        {
            DestroyImmediate(gameObject);
        }
    }
}
