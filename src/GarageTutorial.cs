/*
 * Starts the first garage tutorial unless a saved preference marks it as done. It also offers
 * hooks the tutorial can call to disable the joystick and every garage button, and to record
 * completion.
 */
using UnityEngine;
using UnityEngine.UI;

public class GarageTutorial : MonoBehaviour
{
    public HardCodeLab.TutorialMaster.TutorialMasterManager tutorial;

    public GameObject handle;
    public Button kran;
    public Button svarka;
    public Button switchtool;
    public Button startrobot;
    public Button pause;
    public Button sklad;
    public Button robots;
    public Button bots;
    public Button shop;
    public Button orders;

    // Start is called before the first frame update
    void Start()
    {
        // A missing key counts as not done, so a first run starts the tutorial; a stored 0 also
        // starts it, while any other value skips it.
        if (PlayerPrefs.HasKey("Tutorial1"))
        {
            if (PlayerPrefs.GetInt("Tutorial1") == 0)
            {
                tutorial.StartTutorial(0);
            }
        }
        else
            tutorial.StartTutorial(0);
    }

    public void LockButtons()
    {
        handle.GetComponent<UnityStandardAssets.CrossPlatformInput.Joystick>().enabled = false;
        kran.enabled = false;
        svarka.enabled = false;
        switchtool.enabled = false;
        startrobot.enabled = false;
        pause.enabled = false;
        sklad.enabled = false;
        robots.enabled = false;
        bots.enabled = false;
        shop.enabled = false;
        orders.enabled = false;
    }

    public void TutorialComplete()
    {
        // Saving 1 here makes Start skip the tutorial on later loads of this scene.
        PlayerPrefs.SetInt("Tutorial1", 1);
        PlayerPrefs.Save();
    }
}
