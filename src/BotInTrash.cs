/*
 * Plays the particle and random sound effects for a bot dropping into the trash, and sometimes
 * fires the "Found" animation trigger.
 */
using UnityEngine;

public class BotInTrash : MonoBehaviour
{
    public Animator anim;
    public ParticleSystem dropL;
    public ParticleSystem dropR;
    public ParticleSystem dropFound;
    public AudioSource botSound;
    public AudioClip[] dropClips;

    public void BotDropLeft()
    {
        dropL.Play();
        // Random.Range with int arguments excludes the upper bound, so any clip in the array can
        // be picked.
        botSound.PlayOneShot(dropClips[Random.Range(0,dropClips.Length)]);
    }

    public void BotDropRight()
    {
        dropR.Play();
        botSound.PlayOneShot(dropClips[Random.Range(0, dropClips.Length)]);
        // Random.value lies in [0,1], so about 40% of right drops trigger "Found".
        if (Random.value <= 0.4f)
        {
            anim.SetTrigger("Found");
        }
    }    public void BotDropFound()
    {
        // Plays a random clip from the same pool as the left and right drops.
        dropFound.Play();
        botSound.PlayOneShot(dropClips[Random.Range(0, dropClips.Length)]);
    }
}
