/*
 * Plain data record for one order: its name, an overall rating and seven per-stat ratings, and the
 * coins, kits, bots and parts it awards.
 */
using UnityEngine;

public class Orders: System.Object
{
	public string orderName;

	public float overallRating;

	public float speedRating;
	public float damageRating;
	public float firerateRating;
	public float distanceRating;
	public float resistanceRating;
	public float weightRating;
	public float healthRating;

	public int awardCoins;
	public int awardKits;
	public int awardBots;
	public int awardParts;
}
