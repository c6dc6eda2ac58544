/*
 * Shows a countdown row for bots sent to an area, along with a cost for finishing early. When the
 * countdown ends, it calls the same UI speed-up path as the button.
 */
using UnityEngine;
using UnityEngine.UI;
public class BotItem : MonoBehaviour
{
    public Text botTxt;
    public Text cost;
    public int area;
    public int count;
    public float returnTime;
    public string timeStamp;
    public UI ui;

    string cached;
    bool isActive = true;
    void Start()
    {
        // The localized prefix is built once and reused, so each frame only the formatted time is
        // appended and the closing tag added.
        cached = Locale.GetDescription("bots") + " <color=#FDA439>(" + count + ")</color> - <color=#FDA439>" + Locale.GetDescription("area" + area) + "</color> - " + Locale.GetDescription("remainTime") + " <color=#FDA439>";
        botTxt.text = cached + Helpers.FormatSeconds(returnTime) + "</color>";
        // Cost is the number of hours left times the bot count, rounded, with a minimum of 1. For
        // example, 1800 seconds and 1 bot gives 0.5, which rounds to 0 and is raised to 1. The
        // cost is set only once, at Start, and does not go down as time passes.
        int costM = Mathf.RoundToInt(returnTime / 3600f * count);
        if (costM<1)
        {
            costM = 1;
        }
        cost.text = costM.ToString();
    }
    private void Update()
    {
        if (isActive)
        {
            returnTime = returnTime - Time.deltaTime;
            botTxt.text = cached + Helpers.FormatSeconds(returnTime) + "</color>";
            // Clearing isActive makes SpeedUp fire exactly once, and the display is pinned to zero
            // rather than a negative time.
            if (returnTime <= 0)
            {
                isActive = false;
                botTxt.text = cached + "00:00:00</color>";
                SpeedUp();
            }
        }
    }
    public void SpeedUp()
    {
        ui.SpeedUpBots(area, count, timeStamp);
    }
}
