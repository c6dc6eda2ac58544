/*
 * Models a shield whose resistance pool is drained by hits. While resistance stays above zero, a
 * hit flashes the hologram colour. When it runs out, the collider is disabled, the hologram alpha
 * is set to 1, and after reloadTime the alpha fades down over ten frames before the collider
 * returns. The working flag records whether ShieldOn was called last, so the loop sound resumes
 * after a break only if the shield is still on. Colour and alpha are written to the renderer's
 * sharedMaterial, so every renderer using that material changes too.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShieldController : MonoBehaviour {

    [HideInInspector]
    public float reloadTime = 1.0f;
    [HideInInspector]
    public float maxResistance = 10f;

    public GameObject shieldGO;
    public CircleCollider2D shieldCol;
    public AudioSource sound;
    public AudioClip hitSound, disableSound;
    public SpriteRenderer hologram;
    public Color holoColor = Color.blue;

    float currentResistance;
    bool working;

    void Start() {
        currentResistance = maxResistance;
    }

    private void OnEnable() {
        currentResistance = maxResistance;
    }

    public void SetResistance() {
        currentResistance = maxResistance;
    }

    public void RecalculateResistance() {
        currentResistance = maxResistance;
    }

    private void OnDisable() {
        shieldGO.SetActive(false);
        working = false;
        sound.Stop();
    }

    public void ShieldOn() {
        shieldGO.SetActive(true);
        // The loop sound starts only when alpha is near zero, not during a post-break fade; the
        // coroutine restarts it later if working is still set.
        if (hologram.sharedMaterial.GetFloat("_Alpha") < .01f) {
            if (!sound.isPlaying) sound.Play();
        }
        working = true;
    }

    public void ShieldOff() {
        currentResistance = maxResistance;
        shieldGO.SetActive(false);
        if (sound.isPlaying) sound.Stop();
        working = false;
    }

    public void MakeShieldHit(float damage) {
        // Damage is subtracted before the coroutine starts. Each hit starts its own coroutine, so
        // rapid hits can overlap flashes.
        currentResistance -= damage;
        StartCoroutine(ShieldHit());
    }

    IEnumerator ShieldHit() {
        if (currentResistance > 0) {
            sound.PlayOneShot(hitSound);
            hologram.sharedMaterial.SetColor("_ColorX", Color.white);
            // Fifteen steps of three end-of-frame waits give about 45 frames. PingPong(Time.time,
            // 1) swings 0..1..0 each two seconds, blending holoColor toward white.
            for (int i = 0; i < 15; i++) {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                hologram.sharedMaterial.SetColor("_ColorX", Color.Lerp(holoColor, Color.white, Mathf.PingPong(Time.time, 1)));
            }
            hologram.sharedMaterial.SetColor("_ColorX", holoColor);
        } else {
            // Resistance refills at once, so hits landing during the reload count against a full
            // pool.
            currentResistance = maxResistance;
            if (sound.isPlaying) sound.Stop();
            sound.PlayOneShot(disableSound);
            shieldCol.enabled = false;
            hologram.sharedMaterial.SetFloat("_Alpha", 1.0f);
            yield return new WaitForSeconds(reloadTime);
            float holoAlpha = 1f;
            for (int i = 0; i < 10; i++) {
                yield return new WaitForEndOfFrame();
                // Ten steps of .1 take alpha from 1 to roughly 0, below the .01 check in ShieldOn.
                holoAlpha -= .1f;
                hologram.sharedMaterial.SetFloat("_Alpha", holoAlpha);
            }
            shieldCol.enabled = true;
            if (working) sound.Play();
        }
    }
}
