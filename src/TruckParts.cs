/*
 * Plain data records of a part id with its health; MyParts also keeps a count.
 */
using UnityEngine;

public class TruckParts: System.Object
{
	public int id;
	public float health;
}

public class MyParts: System.Object
{
	public int id;
	public float health;
	public int count;
}
