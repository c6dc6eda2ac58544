/*
 * Holds data read across scene loads: level name, direction flag, music time and area ID.
 */
using UnityEngine;

public class Loader : MonoBehaviour {

	public string level;
	public bool back;
	public float musicTime;
	public int areaID;

}
