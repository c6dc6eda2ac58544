/*
 * Unity component holding UI references for one robot's avatar, name and eight rating labels; it
 * has no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersusBlock : MonoBehaviour
{

	public Image robotAva;
	public Text robotName;

	public Text overallRating;
	public Text speedRating;
	public Text damageRating;
	public Text firerateRating;
	public Text distanceRating;
	public Text resistanceRating;
	public Text weightRating;
	public Text healthRating;
}
