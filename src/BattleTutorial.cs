/*
 * Shows the battle tutorial until it has been completed once, using the "Tutorial3" PlayerPrefs
 * flag. The game is paused while the tutorial runs.
 */
using HardCodeLab.TutorialMaster;
using UnityEngine;
public class BattleTutorial : MonoBehaviour
{
    public TutorialMasterManager tutorial;
    public void CheckTutorial()
    {
        // A missing key or a stored 0 both start the tutorial; any other stored value skips it.
        if (PlayerPrefs.HasKey("Tutorial3"))
        {
            if (PlayerPrefs.GetInt("Tutorial3") == 0)
            {
                tutorial.StartTutorial(0);
                Time.timeScale = 0;
            }
        }
        else
        {
            tutorial.StartTutorial(0);
            Time.timeScale = 0;
        }
    }
    /// <summary>
    /// Saves the flag at once so a crash cannot replay the tutorial, and resumes normal time.
    /// </summary>
    public void TutorialComplete()
    {
        PlayerPrefs.SetInt("Tutorial3", 1);
        PlayerPrefs.Save();
        Time.timeScale = 1;
    }
}
