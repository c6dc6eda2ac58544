/*
 * Drops any rigid "Part" that enters this trigger: it moves to layer 12, is retagged, and joins
 * the "Crab" sorting layer.
 */
using UnityEngine;
using UnityEngine.Rendering;
public class BackDoor : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Part") && collision.GetComponent<Rigidbody2D>())
        {
            Helpers.SetLayer(12, collision.transform);
            collision.gameObject.tag = "DroppedPart";
            Helpers.SetSortingLayer("Crab", collision.transform);
        }
    }
}
