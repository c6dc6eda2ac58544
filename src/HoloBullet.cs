using UnityEngine;

public class HoloBullet : MonoBehaviour
{
    public float damage;
    public float distance;

    void Start()
    {
        throw new System.NotImplementedException("issue 3: Helpers, the part catalogue, HoloBullet and the texts");
    }
}
