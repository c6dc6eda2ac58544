/*
 * Plain data record for one base: an active flag, per-part, turret and base health values, and
 * arrays of dropped part IDs and health values.
 */
using UnityEngine;

public class BaseData: System.Object
{
	public bool isActive;
	public float wheelsHealth;
	public float gunHealth;
	public float shieldHealth;
	public float batteryHealth;
	public float otherHealth;
	public float turretHealth;
	public float baseHealth;
	public float turretMaxHealth;
	public float baseMaxHealth;
	public int[] droppedPartsID;
	public float[] droppedPartsHealth;
}
