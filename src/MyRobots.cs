/*
 * Plain data record for one saved robot: its name, an avatar file name, health per part slot,
 * eight rating values, a RobotParts entry for each of its five slots, and its seams.
 */
using UnityEngine;

public class MyRobots: System.Object
{
	public string robotName;
	public string avaFile;
	public float wheelsHealth;
	public float gunHealth;
	public float shieldHealth;
	public float batteryHealth;
	public float otherHealth;
	public float overallRating;
	public float speedRating;
	public float damageRating;
	public float firerateRating;
	public float distanceRating;
	public float resistanceRating;
	public float weightRating;
	public float healthRating;
	public RobotParts wheels;
	public RobotParts gun;
	public RobotParts shield;
	public RobotParts battery;
	public RobotParts other;
	public Seams[] seams;
}
