/*
 * Destroys its GameObject a fixed delay after it starts.
 */
using UnityEngine;
public class Autodestruct : MonoBehaviour
{
    public float timeToDie = 1f;

    void Start()
    {
        Destroy(gameObject, timeToDie);
    }

}
