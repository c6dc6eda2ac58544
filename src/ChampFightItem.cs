/*
 * Holds two UI Text references, robotName and robotOverall, for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChampFightItem : MonoBehaviour {

	public Text robotName;
	public Text robotOverall;
}
