/*
 * Stages a truck's arrival, opening, closing and departure in a battle scene by playing engine and
 * tire sounds, dust particles and robot animator triggers at each step. The Manager is looked up
 * in Start and shared by every stage method, so none of them may run before Start. Stopping after
 * the ride-in spawns the saved parts and loads the battle, and the last opening step hands the
 * controls to the player.
 */
using System.Collections;
using UnityEngine;
public class Truck : MonoBehaviour
{
    public BattleTutorial tutorial;
    [Header("Audio")]
    public AudioSource engineAudio;
    public AudioSource tiresAudio;
    public AudioClip engineStop;
    public AudioClip tiresStop;
    public AudioClip locksOpen;
    public AudioClip roofUp;
    public AudioClip doorDrop;
    [Header("Effects")]
    public ParticleSystem dustSide;
    public ParticleSystem dustBack;
    public ParticleSystem dustWheels;
    public ParticleSystem dustOut;
    [Header("Parts")]
    public Transform container;
    public Transform partsloadPoint;
    public Transform robotloadPoint;
    public Animator botAnim;
    public Transform roof;
    /// <summary>
    /// Found by the "Manager" tag in Start, so a scene without that tag fails there.
    /// </summary>
    private Manager gm;
    private void Start()
    {
        gm = GameObject.FindGameObjectWithTag("Manager").GetComponent<Manager>();
    }
    /// <summary>
    /// Spawns one part per saved truck entry, waiting ten end-of-frame yields before each, so the
    /// parts drop one at a time; three entries put the last part about 30 frames after the start.
    /// </summary>
    IEnumerator LoadParts()
    {
        if (gm.xml.isLoaded == false)//если игра не была сохранена ранее
        {
            gm.xml.Load(); //load default parameters
        }
        for (int i = 0; i < gm.xml.tbotxml.truckParts.Count; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                yield return new WaitForEndOfFrame();
            }
            GameObject loadedpart;
            // The entry's id indexes gm.parts, and each part gets a random Z rotation and is
            // parented to partsloadPoint.
            loadedpart = Instantiate
                (
                gm.parts[gm.xml.tbotxml.truckParts[i].id],
                partsloadPoint.position,
                Quaternion.Euler(0f, 0f, Random.Range(-180f, 180f)),
                partsloadPoint
                );
            loadedpart.GetComponent<Parts>().health = gm.xml.tbotxml.truckParts[i].health;
        }
    }
    public void TruckRideInEp1()
    {
        engineAudio.Play();
        tiresAudio.Play();
    }
    public void TruckRideInEp2()//остановились
    {
        engineAudio.Stop();
        tiresAudio.Stop();
        engineAudio.PlayOneShot(engineStop);
        tiresAudio.PlayOneShot(tiresStop);
        StartCoroutine(LoadParts());
        // Runs at once, without waiting for the coroutine to finish spawning parts.
        gm.LoadBattle();
    }

    public void TruckRideOutEp1()
    {
        engineAudio.Play();
        tiresAudio.Play();
        tiresAudio.PlayOneShot(tiresStop);
        // Made kinematic and parented to the truck, the project rides out with it instead of being
        // left behind by physics.
        if (gm.svarka.project)
        {
            gm.svarka.project.GetComponent<Rigidbody2D>().isKinematic = true;
            gm.svarka.project.parent = transform;
        }
        dustOut.Play();
    }
    public void TruckRideOutEp2()
    {
        engineAudio.Stop();
        tiresAudio.Stop();
    }
    public void TruckOpenEp1()
    {
        engineAudio.PlayOneShot(locksOpen);
        dustWheels.Play();
    }
    public void TruckOpenEp2()
    {
        engineAudio.PlayOneShot(roofUp);
        botAnim.SetTrigger("Rotate");
    }
    public void TruckOpenEp3()
    {
        engineAudio.PlayOneShot(doorDrop);
        dustBack.Play();
    }
    public void TruckOpenEp4()
    {
        engineAudio.PlayOneShot(doorDrop);
        dustSide.Play();
        gm.ui.truckControls.SetActive(true);
        // Detached here and attached to the roof again in TruckCloseEp1.
        gm.crab.transform.parent = null;
        gm.crab.enabled = true;
        gm.ui.rightButton.SetActive(true);
        gm.ui.pauseButton.SetActive(true);
        gm.ui.runawayButton.SetActive(true);
        // Starts the robot only when a saved active robot exists.
        if (gm.xml.tbotxml.activeRobot != null)
        {
            gm.svarka.StartRobot();
        }
        if (tutorial != null)
        {
            tutorial.CheckTutorial();
        }
    }

    public void TruckCloseEp1()
    {
        engineAudio.PlayOneShot(roofUp);
        gm.crab.transform.parent = roof;
    }
    public void TruckCloseEp2()
    {
        engineAudio.PlayOneShot(doorDrop);
        engineAudio.PlayOneShot(roofUp);
        botAnim.SetTrigger("RotateBack");
    }
    public void TruckCloseEp3()
    {
        engineAudio.PlayOneShot(locksOpen);
        // Closing the truck ends in the Lose screen.
        gm.ui.Lose();
    }
}
