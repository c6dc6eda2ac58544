/*
 * One robot's entry in a list. It holds the text and image fields for the robot's stats, and its
 * button handlers pass the stored id or robotID to the UI or the Map.
 */
using UnityEngine;
using UnityEngine.UI;

public class RobotItem : MonoBehaviour {

public string id;
public Image ava;
public Text robotName;
public Text robotSpeed;
public Text robotDamage;
public Text robotFirerate;
public Text robotDistance;
public Text robotResistance;
public Text robotWeight;
public Text robotHealth;
public Text robotOverall;
public Manager gm;
public Map map;
public int robotID;
public UI ui;

public void RepairRobot () {
    gm.ui.OpenRepairRobot(id);
}

/// <summary>
/// The confirm button's old listeners are removed before the new one is added, so confirming acts
/// only on this robot and not on entries opened earlier.
/// </summary>
public void DisasRobot () {
	gm.ui.sound.PlayOneShot(gm.ui.click);
	gm.ui.disasAsk.SetActive(true);
	gm.ui.disasRobotYesButton.onClick.RemoveAllListeners();
	gm.ui.disasRobotYesButton.onClick.AddListener(() => gm.ui.DisasRobotYes(id));
}

public void ChooseRobot () {
        map.ChooseRobot(id);
    }

public void CompleteOrder () {
    ui.CompleteOrder(robotID);
}

}
