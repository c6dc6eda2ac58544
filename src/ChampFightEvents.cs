/*
 * Public no-argument methods that play the vs, counter and fight clips through champFight's shared
 * sound source, or forward to champFight.Battle.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChampFightEvents : MonoBehaviour
{

	public ChampFight champFight;

	public void VSsound()
	{
		champFight.sound.PlayOneShot (champFight.vsClip);
	}

	public void CounterSound()
	{
		champFight.sound.PlayOneShot (champFight.counterClip);
	}

	public void FightSound()
	{
		champFight.sound.PlayOneShot (champFight.fightClip);
	}

	public void Battle()
	{
		champFight.Battle ();
	}
}
