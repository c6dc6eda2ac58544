/*
 * Runs the power-up and power-down feedback for a robot: enabling fills an energy bar over several
 * frames, then tells the owning player or enemy controller to set its energy. Disabling hides the
 * bar and plays the shutdown sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BatteryController : MonoBehaviour
{
    public _2dxFX_EnergyBar energyBar;
    public GameObject energyGO;

    public AudioSource sound;
    public AudioClip roboton;
    public AudioClip robotoff;



    private void OnEnable()
    {
        EnableBattery();
    }

    private void OnDisable()
    {
        energyGO.SetActive(false);
        sound.PlayOneShot(robotoff);

    }

    public void EnableBattery()
    {
        StartCoroutine(EngineStart());
        sound.PlayOneShot(roboton);
    }

    /// <summary>
    /// The bar climbs in 25 end-of-frame steps of 0.04, so it reaches 1.0 after 25 frames. Only
    /// then is the controller notified. A PlayerController in the parents takes precedence, and an
    /// EnemyController is looked up only when none is found.
    /// </summary>
    private IEnumerator EngineStart()
    {
        energyGO.SetActive(true);
        energyBar.BarProgress = 0;
        for (int i = 0; i < 25; i++)
        {
            yield return new WaitForEndOfFrame();
            energyBar.BarProgress = energyBar.BarProgress + 0.04f;
        }
        PlayerController player = GetComponentInParent<PlayerController>();
        if (player)
        {
            player.SetCurrentEnergy();
        }
        else
        {
            EnemyController enemy = GetComponentInParent<EnemyController>();
            enemy.SetCurrentEnergy();
        }

    }
}
