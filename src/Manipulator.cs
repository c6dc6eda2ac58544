/*
 * Drives a hanging claw crane from cross-platform input: horizontal input pushes the crane body's
 * rigidbody sideways, vertical input raises or lowers the hinge anchor the claw hangs from, and
 * the two claw IK targets close or open to grab and release parts. Each frame Update runs either
 * an automatic return toward a fixed x position or, while isActive is set, manual control followed
 * by the claw state machine. Take, Drop and Return only set flags and play sounds, and Update then
 * does the work over later frames. Start must run before a part is picked or released, because
 * those paths use the Manager it looks up.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class Manipulator : MonoBehaviour
{
    [Header ("Objects")]
    public Transform kran;
    public Transform kranCircle;
    public Transform tube;
    public SpriteRenderer tubeSR;
    public AudioSource soundLR;
    public AudioSource soundUD;
    public Transform leftIK;
    public Transform rightIK;
    public Transform gearL;
    public Transform gearR;

    public Rigidbody2D kranRB;
    public HingeJoint2D kranJoint;
    public Animator botAnim;

    public Transform rayLeftPoint;
    public Transform rayRightPoint;

    public bool isActive = false;

    [Header ("Limits")]
    public float minY = -4.31f;
    public float maxY = -0.92f;

    [Header ("Audio")]
    public AudioClip motorStartLR;
    public AudioClip motorEndLR;
    public AudioClip motorStartUD;
    public AudioClip motorEndUD;
    public AudioClip kranOpen;
    public AudioClip kranClose;

    [Header ("Variables")]
    public float moveSpeed = 2f;
    public float scaleSpeed = 0.4f;

    float horizontal;
    float vertical;
    float oldH;
    float oldV;
    bool taking;
    bool taked = true;
    LayerMask mask;
    [HideInInspector]
    public GameObject pickedObject;

    Manager gm;

    /// <summary>
    /// Finds the scene object tagged "Manager" and builds the layer mask for "Parts", so only
    /// colliders on that layer can be grabbed.
    /// </summary>
    void Start ()
    {
        gm = GameObject.FindGameObjectWithTag ("Manager").GetComponent<Manager>();
        mask = LayerMask.GetMask ("Parts");
    }

    float oldAnchor;
    bool returning;

    void Update ()
    {
        // The return move takes priority over player input and over the claw state machine, so
        // claws requested to move during a return only start once returning ends and isActive is
        // set.
        if (returning) {
            if (Vector2.Distance (kran.position, new Vector2 (5.31903f, kran.position.y)) > 0.01f) {
                if (kran.position.x < 5.31903f) {
                    // The push scales with the remaining distance, so the crane slows as it nears
                    // the target; at 2 units away and a 0.02 s frame the force is 2 * 0.02 * 50000
                    // = 2000.
                    kranRB.AddForce (Vector2.right * Vector2.Distance (kran.position, new Vector2 (5.31903f, kran.position.y)) * Time.deltaTime * 50000f);
                } else {
                    kranRB.AddForce (Vector2.right * Vector2.Distance (kran.position, new Vector2 (5.31903f, kran.position.y)) * -1f * Time.deltaTime * 50000f);
                }
                gearL.Rotate (new Vector3 (0f, 0f, 1f), -360f * Time.deltaTime);
                gearR.Rotate (new Vector3 (0f, 0f, 1f), -360f * Time.deltaTime);
            } else {
                soundLR.Stop ();
                returning = false;
            }
        } else if (isActive) {
            // The previous axis values are kept so the start and stop sounds and animation flags
            // fire once on each change between zero and non-zero input, not every frame.
            oldH = horizontal;
            oldV = vertical;
            horizontal = CrossPlatformInputManager.GetAxis ("Horizontal");
            vertical = CrossPlatformInputManager.GetAxis ("Vertical");
            if (oldH == 0f && horizontal != 0f) {
                botAnim.SetFloat ("LR", 1f);
                soundLR.PlayOneShot (motorStartLR);
                soundLR.Play ();
            } else if (oldH != 0f && horizontal == 0f) {
                botAnim.SetFloat ("LR", 0f);
                soundLR.Stop ();
                soundLR.PlayOneShot (motorEndLR);
            }

            if (oldV == 0f && vertical != 0f) {
                botAnim.SetFloat ("UD", 1f);
                soundUD.PlayOneShot (motorStartUD);
                soundUD.Play ();
            } else if (oldV != 0f && vertical == 0f) {
                botAnim.SetFloat ("UD", 0f);
                soundUD.Stop ();
                soundUD.PlayOneShot (motorEndUD);
            }


            // Saved so the anchor can be put back below if this frame's vertical move pulls it too
            // far from where the claw actually hangs.
            oldAnchor = kranJoint.connectedAnchor.y;

            if (horizontal != 0f) {
                kranRB.AddForce (Vector2.right * horizontal * Time.deltaTime * 50000f);
                gearL.Rotate (new Vector3 (0f, 0f, 1f), horizontal * -360f * Time.deltaTime);
                gearR.Rotate (new Vector3 (0f, 0f, 1f), horizontal * -360f * Time.deltaTime);
            }
            if (vertical != 0f) {
                // Clamping keeps the anchor height between minY and maxY whatever the input.
                kranJoint.connectedAnchor = new Vector2 (kranJoint.connectedAnchor.x, Mathf.Clamp (kranJoint.connectedAnchor.y + moveSpeed * vertical * Time.deltaTime, minY, maxY));
            }

            // The tube sprite is stretched to fill the vertical gap down to the claw; a gap of 2.1
            // gives a height of 2.1 / 0.7 = 3.
            tubeSR.size = new Vector2 (tubeSR.size.x, (tube.position.y - kranCircle.position.y) / 0.7f);

            // If the claw's real distance from the crane and the anchor's distance differ by more
            // than 0.1, the anchor has run ahead of the physics, so the move is undone and the
            // tube resized again.
            if (Mathf.Abs (Vector2.Distance (kran.localPosition, kranCircle.localPosition) - Vector2.Distance (kran.localPosition, kranJoint.connectedAnchor)) > 0.1f) {
                kranJoint.connectedAnchor = new Vector2 (kranJoint.connectedAnchor.x, oldAnchor);
                tubeSR.size = new Vector2 (tubeSR.size.x, (tube.position.y - kranCircle.position.y) / 0.7f);
            }

            // taking means the claws are moving; taked says which way: false closes them, true
            // opens them.
            if (taking)
            {
                if (!taked)
                {
                    // Closing moves the left target down toward 0.08 and the right one up toward
                    // -0.08, mirrored on each side.
                    leftIK.localPosition = new Vector2(Mathf.Clamp(leftIK.localPosition.x - moveSpeed * Time.deltaTime, 0.08f, 0.78f), leftIK.localPosition.y);
                    rightIK.localPosition = new Vector2(Mathf.Clamp(rightIK.localPosition.x + moveSpeed * Time.deltaTime, -0.78f, -0.08f), rightIK.localPosition.y);

                    // Each claw tip is probed with a small circle just inside its target, and only
                    // on the Parts layer.
                    Collider2D hitLeft = Physics2D.OverlapCircle(leftIK.position + rayLeftPoint.right * 0.04f, .07f, mask);
                    Collider2D hitRight = Physics2D.OverlapCircle(rightIK.position - rayRightPoint.right * 0.04f, .07f, mask);

                    if (hitLeft && hitRight)
                    {
                        taking = false;
                        taked = true;
                        // The claws stop on any two hits, but an object is held only when both
                        // tips touch the same collider and it has a Rigidbody2D.
                        if (hitLeft == hitRight)
                        {
                            pickedObject = hitLeft.gameObject;
                            if (pickedObject.GetComponent<Rigidbody2D>())
                            {
                                // The targets are pushed a little further inward so the claws
                                // visibly press on the held object.
                                leftIK.position += leftIK.right * 0.04f;
                                rightIK.position -= rightIK.right * 0.04f;
                                pickedObject.transform.parent = kranCircle;
                                // Removing the rigidbody lets the object ride along as a child of
                                // the claw instead of being simulated.
                                Destroy(pickedObject.GetComponent<Rigidbody2D>());

                                if (pickedObject.GetComponent<Parts>())
                                {
                                    gm.ui.partsText.text = Locale.GetDescription("itemname" + pickedObject.GetComponent<Parts>().partID);
                                    gm.ui.partsPanel.SetActive(true);
                                }
                            }
                            else
                                pickedObject = null;
                        }
                    }
                    else
                    {
                        // Exact comparison works because Clamp returns the bound itself, so fully
                        // closed claws with nothing between them finish the close.
                        if (leftIK.localPosition.x == 0.08f)
                        {
                            if (rightIK.localPosition.x == -0.08f)
                            {
                                taking = false;
                                taked = true;
                            }
                        }
                    }
                }
                else
                {
                    leftIK.localPosition = new Vector2(Mathf.Clamp(leftIK.localPosition.x + moveSpeed * Time.deltaTime, 0.08f, 0.78f), leftIK.localPosition.y);
                    rightIK.localPosition = new Vector2(Mathf.Clamp(rightIK.localPosition.x - moveSpeed * Time.deltaTime, -0.78f, -0.08f), rightIK.localPosition.y);

                    // The release only happens once both claws reach their fully open bounds.
                    if (leftIK.localPosition.x == 0.78f)
                    {
                        if (rightIK.localPosition.x == -0.78f)
                        {
                            taking = false;
                            taked = false;
                            if (pickedObject)
                            {
                                pickedObject.transform.parent = null;
                                // A new rigidbody hands the object back to physics; continuous
                                // collision detection keeps it from tunnelling through colliders
                                // as it falls.
                                Rigidbody2D rb2d = pickedObject.AddComponent<Rigidbody2D>();
                                rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
                                pickedObject = null;
                                gm.ui.partsPanel.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while the claws are still moving; otherwise starts them toward the other state,
    /// playing kranOpen when they are open and kranClose when they are closed.
    /// </summary>
    public void Take()
    {
        if (!taking)
        {
            taking = true;
            if (!taked)
                soundLR.PlayOneShot(kranOpen);
            else
                soundLR.PlayOneShot(kranClose);
        }
    }

    /// <summary>
    /// Unlike Take, this only starts opening claws that are closed, and does nothing if they are
    /// open or moving.
    /// </summary>
    public void Drop()
    {
        if (!taking)
        {
            if (taked)
            {
                taking = true;
                soundLR.PlayOneShot(kranClose);
            }
        }
    }

    /// <summary>
    /// Forgets the held object and hides its panel without unparenting it or restoring its
    /// rigidbody.
    /// </summary>
    public void DropObject()
    {
        pickedObject = null;
        gm.ui.partsPanel.SetActive(false);
    }

    private void OnDisable()
    {
        soundLR.Stop();
        soundUD.Stop();
    }

    /// <summary>
    /// When holding something, requests opening the claws first; they open after the return
    /// finishes. The looping horizontal motor sound plays until Update reaches the target and stops
    /// it.
    /// </summary>
    public void Return()
    {
        if (pickedObject != null)
        {
            Drop();
            gm.ui.partsPanel.SetActive(false);
        }
        returning = true;
        soundLR.Play();
    }
}
