/*
 * Holds the text fields for one playoff pairing: each of the two fighters' names and overall
 * scores.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayoffItem : MonoBehaviour{

public Text fighterOneName;
public Text fighterOneOverall;
public Text fighterTwoName;
public Text fighterTwoOverall;

}
