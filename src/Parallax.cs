/*
 * Scrolls the object left from its start position at a steady speed, jumping back after each tile
 * length.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{

    public float scrollSpeed;
    public float tileSizeZ;

    private Vector3 startPosition;
    private Transform myTransform;

    // Use this for initialization
    void Start()
    {
        myTransform = transform;
        startPosition = myTransform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Repeat wraps the distance into 0..tileSizeZ: speed 2 and tile 10 at time 7 give 14,
        // wrapped to 4 units left.
        float newPosition = Mathf.Repeat(Time.time * scrollSpeed, tileSizeZ);
        myTransform.position = startPosition + Vector3.left * newPosition;
    }
}
