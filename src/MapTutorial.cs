/*
 * Runs the map screen tutorial: Start launches tutorial 0 unless the saved "Tutorial2" value is
 * nonzero, TutorialComplete stores that value, and the other public steps switch individual Button
 * components and the scroll view's vertical scrolling on or off.
 */
using UnityEngine;
using HardCodeLab.TutorialMaster;
using UnityEngine.UI;

public class MapTutorial : MonoBehaviour
{
    public bool isTutorial;
    public TutorialMasterManager tutorial;
    public GameObject smallModule;

    public Button base1;
    public Button base2;
    public Button base3;
    public Button base4;
    public Button fight;
    public Button construct;
    public Button trash;
    public Button prev;
    public Button next;
    public Button home;
    public Button part1;
    public Button part2;
    public Button part3;
    public Button part4;
    public Button truckyes;
    public Button truckno;
    public Button addrobot;
    public Button robotno;
    public Button trashno;
    public ScrollRect scroll;


    // Use this for initialization
    void Start()
    {
        // A missing key or a stored 0 starts the tutorial; any other value, such as the 1 written
        // by TutorialComplete, skips it.
        if (PlayerPrefs.HasKey("Tutorial2")) {
            if (PlayerPrefs.GetInt("Tutorial2") == 0)
            {
                tutorial.StartTutorial(0);
            }
        } else {
            tutorial.StartTutorial(0);
        }
    }
	
    public void TutorialComplete() {
        // Save writes the preference to disk right away instead of waiting for the application to
        // quit.
        PlayerPrefs.SetInt("Tutorial2", 1);
        PlayerPrefs.Save();
    }

    public void TutorialBase1()
    {
        isTutorial = true;
        base1.enabled = true;
        trash.enabled = false;
    }
    /// <summary>
    /// Leaves trash as the only enabled button among those listed, blocking the bases, fight,
    /// construct, paging, home and trashno.
    /// </summary>
    public void TutorialTrash()
    {
        isTutorial = true;
        base1.enabled = false;
        base2.enabled = false;
        base3.enabled = false;
        base4.enabled = false;
        fight.enabled = false;
        construct.enabled = false;
        trash.enabled = true;
        prev.enabled = false;
        next.enabled = false;
        home.enabled = false;
        trashno.enabled = false;
    }
    public void TutorialAddToTruck()
    {
        smallModule.SetActive(true);
        part1.enabled = false;
        part2.enabled = false;
        part3.enabled = false;
        part4.enabled = false;
        truckyes.enabled = false;
        truckno.enabled = false;
    }
    public void TutorialChooseRobot()
    {
        robotno.enabled = false;
        scroll.vertical = false;
    }
    /// <summary>
    /// Re-enables truckyes, which TutorialAddToTruck turned off; truckno stays disabled.
    /// </summary>
    public void TutorialToBase()
    {
        addrobot.enabled = false;
        truckyes.enabled = true;
    }
}
