/*
 * Drives a gun that aims with the vertical input axis and fires repeatedly while a firing flag is
 * set. Each shot spawns one full-damage bullet, or three bullets sharing the damage for a shotgun.
 * Enabling the gun swaps its body collider from polygon to box and turns on the muzzle collider;
 * disabling reverses this and stops Update from aiming or firing. StartShooting and StopShooting
 * only toggle the flag, and Update applies the fire-rate gate.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class GunController : MonoBehaviour
{
    public enum GunType
    {
        Rifle,
        Shotgun,
        Auto
    }

    public GunType gunType;

    public float fireRate = 0.5f;
    public float shootDistance = 15f;
    public float damage;

    public Transform dulo;
    public Transform rotator;
    public AudioSource sound;
    public AudioClip fireSound;
    public ParticleSystem flash;
    public GameObject bullet;
    public Transform bulletPoint;

    public Animator anim;
    public Transform trail2, trail3;

    float vertical;
    bool isActive;

    float timetoFire;

    bool firing;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        EnableGun();
    }

    private void OnDisable()
    {
        GetComponent<PolygonCollider2D>().enabled = true;
        GetComponent<BoxCollider2D>().enabled = false;
        dulo.gameObject.GetComponent<PolygonCollider2D>().enabled = false;
        isActive = false;
    }

    public void EnableGun()
    {
        GetComponent<PolygonCollider2D>().enabled = false;
        GetComponent<BoxCollider2D>().enabled = true;

        dulo.gameObject.GetComponent<PolygonCollider2D>().enabled = true;

        isActive = true;
        // Delays the first shot by one fireRate after enabling, so re-enabling the gun never fires
        // in the same instant.
        timetoFire = Time.time + fireRate;
    }

    public void Shoot()
    {
        if (gunType == GunType.Shotgun)
        {
            Bullet go1 = GameObject.Instantiate(bullet, bulletPoint.position, Quaternion.Euler(0, 0, dulo.rotation.eulerAngles.z)).GetComponent<Bullet>();
            // Damage is split three ways, so all three pellets together deal one normal shot's
            // damage when they all hit.
            go1.damage = damage / 3;
            go1.distance = shootDistance;

            // Side pellets spread 10.1 to 25.1 degrees either side of the muzzle, and the trail
            // transforms are tilted to match; for example, an angle of 15 gives the second bullet
            // a z rotation 15 degrees below the muzzle's.
            float trail2Angle = Random.Range(10.1f, 25.1f);
            trail2.localRotation = Quaternion.Euler(-trail2Angle, 0, 0);
            Bullet go2 = GameObject.Instantiate(bullet, bulletPoint.position, Quaternion.Euler(0, 0, dulo.rotation.eulerAngles.z - trail2Angle)).GetComponent<Bullet>();
            go2.damage = damage / 3;
            go2.distance = shootDistance;

            float trail3Angle = Random.Range(10.1f, 25.1f);
            trail3.localRotation = Quaternion.Euler(trail3Angle, 0, 0);
            Bullet go3 = GameObject.Instantiate(bullet, bulletPoint.position, Quaternion.Euler(0, 0, dulo.rotation.eulerAngles.z + trail3Angle)).GetComponent<Bullet>();
            go3.damage = damage / 3;
            go3.distance = shootDistance;
        }
        else
        {
            Bullet go = GameObject.Instantiate(bullet, bulletPoint.position, Quaternion.Euler(0, 0, dulo.rotation.eulerAngles.z)).GetComponent<Bullet>();
            go.damage = damage;
            go.distance = shootDistance;
        }

        flash.Play();
        sound.PlayOneShot(fireSound);

        anim.SetTrigger("Shoot");
    }

    public void StartShooting()
    {
        firing = true;
    }

    public void StopShooting()
    {
        firing = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (isActive)
        {
            vertical = CrossPlatformInputManager.GetAxis("Vertical");

            // Maps axis input -1..1 to a rotation of 80..-80 degrees; for example, full up (1)
            // gives -80.
            rotator.localRotation = Quaternion.Euler(0f, 0f, -80 * vertical);

            if (firing && Time.time >= timetoFire)
            {
                // Scheduling from the current time allows at most one shot per frame and per
                // fireRate seconds.
                timetoFire = Time.time + fireRate;
                Shoot();
            }
        }
    }
}
