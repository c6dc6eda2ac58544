// Stand-in for the typewriter text effect: types ORIGINAL_TEXT into the object's Text a few characters a frame.
using UnityEngine;
using UnityEngine.UI;

public class TW_Regular : MonoBehaviour
{
    public string ORIGINAL_TEXT;

    const int CharsPerFrame = 3;
    int shown = -1;

    public void StartTypewriter() { shown = 0; Show(); }

    public void RestartTypewriter() { StartTypewriter(); }

    public void SkipTypewriter()
    {
        shown = ORIGINAL_TEXT.Length;
        Show();
    }

    /// <summary>True once the whole text shows.</summary>
    public bool Finished() { return shown >= 0 && shown >= ORIGINAL_TEXT.Length; }

    void Update()
    {
        if (shown < 0 || Finished()) return;
        shown = Mathf.Clamp(shown + CharsPerFrame, 0, ORIGINAL_TEXT.Length);
        Show();
    }

    void Show() { GetComponent<Text>().text = ORIGINAL_TEXT.Substring(0, shown); }
}
