/*
 * Plain data records for a robot's placed parts and seams. Each stores a position, rotation and
 * scale.
 */
using UnityEngine;

public class RobotParts: System.Object
{
	public int id;
	public float health;

	public Vector3 partPos;
	public Quaternion partRot;
	public Vector3 partScale;
}

public class Seams: System.Object
{
	/// <summary>
	/// The seam is tied to a part by its Parts.PartType value rather than by part id.
	/// </summary>
	public Parts.PartType seamParent;
	public float seamWidth;
	public float seamHeight;

	public Vector3 seamPos;
	public Quaternion seamRot;
	public Vector3 seamScale;
}
