/*
 * Data component describing one robot part: its ID, kind and health, plus stats grouped under
 * inspector headers for shields, guns and wheels.
 */
using UnityEngine;

public class Parts : MonoBehaviour {
    public int partID;
    public enum PartType
    {
        Wheels,
        Shield,
        Gun,
		Battery,
		ShieldAura,
		EnemyBase,
		EnemyTurret,
        Other
    }
    public PartType partType;
    public float health;
	public float maxhealth;
	public float weight;
	[Header("Shield")]
	public float resistance;
	public float reloadtime;
	[Header("Gun")]
	public float distance;
	public float firerate;
	public float damage;
	[Header("Wheels")]
    public float speed;
}
