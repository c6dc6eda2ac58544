/*
 * Forwards a button press to the manager's UI with this item's robot ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddRobotItem : MonoBehaviour
{
    public int robotID;
    public Image ava;
    public Text robotName;
    public Text robotOverall;
    public Manager gm;

    public void AddRobot()
    {
        gm.ui.AddRobot(robotID);
    }
}
