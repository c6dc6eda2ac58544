using UnityEngine;
using UnityEngine.UI;

public class UI : MonoBehaviour
{
    const string Garage = "issue 5: The garage: UI's lists and questions, and the Garage scene";
    const string Workshop = "issue 6: The workshop: crane, welder, robot start and the hologram test in the garage";
    const string Battles = "issue 7: Battles: UI's battle part and the scenes Battle11 to Battle44";

    [Header("Garage")]
    public AudioSource sound;
    public AudioClip click;
    public Animator anim;
    public GameObject partsPanel;
    public Text partsText;
    public Text svarkaWarning;
    public GameObject disasAsk;
    public Button disasRobotYesButton;
    public Transform botsAwardContent;
    public GameObject botsAwardItem;

    [Header("Battle")]
    public GameObject truckControls;
    public GameObject rightButton;
    public GameObject pauseButton;
    public GameObject runawayButton;
    public GameObject enemySliderPanel;
    public Slider enemySlider;
    public Transform enemyPos;

    public void OpenRepairPart(int id, float health) { throw new System.NotImplementedException(Garage); }
    public void OpenDisasPart(int id, float health) { throw new System.NotImplementedException(Garage); }
    public void OpenRepairRobot(string id) { throw new System.NotImplementedException(Garage); }
    public void DisasRobotYes(string id) { throw new System.NotImplementedException(Garage); }
    public void AddRobot(int robotID) { throw new System.NotImplementedException(Garage); }
    public void SpeedUpBots(int area, int count, string timeStamp) { throw new System.NotImplementedException(Garage); }
    public void OpenOrdersRobots(int orderID) { throw new System.NotImplementedException(Garage); }
    public void CompleteOrder(int robotID) { throw new System.NotImplementedException(Garage); }
    public void GetAdsAward() { throw new System.NotImplementedException(Garage); }

    public void LockControls(bool locked) { throw new System.NotImplementedException(Workshop); }
    public void SwitchTools() { throw new System.NotImplementedException(Workshop); }
    public void HideControlsHolo() { throw new System.NotImplementedException(Workshop); }
    public void ShowControlsHolo() { throw new System.NotImplementedException(Workshop); }
    public void SwipeRightHolo() { throw new System.NotImplementedException(Workshop); }
    public void SwipeLeftHolo() { throw new System.NotImplementedException(Workshop); }

    public void Lose() { throw new System.NotImplementedException(Battles); }
    public void CheckWin() { throw new System.NotImplementedException(Battles); }
}
