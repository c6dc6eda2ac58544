/*
 * Holds an AudioSource that loops one clip and fades its volume toward a target. Play and Stop
 * only set the target, so the fading happens only when the owner calls Update each frame.
 */
using UnityEngine;

namespace DigitalRuby.RainMaker
{
    public class LoopingAudioSource
    {
        public LoopingAudioSource(MonoBehaviour script, AudioClip clip)
        {
            // The source is added to the script's GameObject and starts silent and stopped,
            // waiting for Play.
            AudioSource = script.gameObject.AddComponent<AudioSource>();
            AudioSource.loop = true;
            AudioSource.clip = clip;
            AudioSource.playOnAwake = false;
            AudioSource.volume = 0.0f;
            AudioSource.Stop();
            TargetVolume = 1.0f;
        }

        public AudioSource AudioSource { get; private set; }
        public float TargetVolume { get; private set; }

        public void Play(float targetVolume)
        {
            // A restart begins from silence so it fades in. Calling Play while the source is
            // already playing only changes the target, with no jump in volume.
            if (!AudioSource.isPlaying)
            {
                AudioSource.volume = 0.0f;
                AudioSource.Play();
            }
            TargetVolume = targetVolume;
        }

        public void Stop()
        {
            TargetVolume = 0.0f;
        }

        public void Update()
        {
            if (AudioSource.isPlaying)
            {
                // Using deltaTime as the lerp fraction closes that share of the gap each frame.
                // For example, volume 0, target 1 and a deltaTime of 0.02 give 0.02 after the
                // first frame.
                float newV = Mathf.Lerp(AudioSource.volume, TargetVolume, Time.deltaTime);
                AudioSource.volume = newV;
                // The lerp never reaches zero exactly, so a fade-out stops the source once the
                // volume is close to it.
                if (TargetVolume == 0.0f && newV < 0.01f)
                {
                    AudioSource.Stop();
                }
            }
        }
    }
}
