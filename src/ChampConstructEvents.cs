/*
 * Relays calls to the linked ChampConstruct: four methods play one of its clips through its sound
 * source, and StartRound hands off to its own.
 */
using UnityEngine;

public class ChampConstructEvents : MonoBehaviour {

	/// <summary>
	/// Must be assigned before any method runs, or every call throws.
	/// </summary>
	public ChampConstruct champConstruct;

	public void CheckSound()
	{
		champConstruct.sound.PlayOneShot (champConstruct.checkClip);
	}

	public void GroupSound()
	{
		champConstruct.sound.PlayOneShot (champConstruct.groupClip);
	}

	public void CounterSound()
	{
		champConstruct.sound.PlayOneShot (champConstruct.counterClip);
	}

	public void FightSound()
	{
		champConstruct.sound.PlayOneShot (champConstruct.fightClip);
	}

	public void StartRound()
	{
		champConstruct.StartRound ();
	}

}
