// Stand-in for the sprite-shattering package: the pieces are art, so explode just destroys the object.
using UnityEngine;

public class Explodable : MonoBehaviour
{
    public void explode() { Destroy(gameObject); }
}
