/*
 * Shows a localized closing text with a typewriter effect and reveals the quit button once typing
 * finishes. Quitting shows a loading message, then loads the main menu scene in the background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Final : MonoBehaviour
{
    public Text loadConsole;
    public TW_Regular typing;
    public Animator anim;

    public GameObject quitButton;

    bool isFinished;

    // Start is called before the first frame update
    void Start()
    {
        typing.ORIGINAL_TEXT = Locale.GetDescription("final");
        typing.StartTypewriter();
    }

    // Update is called once per frame
    void Update()
    {
        // The isFinished latch makes the button get enabled only once, not again on every later
        // frame.
        if(!isFinished && typing.Finished())
        {
            isFinished = true;
            quitButton.SetActive(true);
        }
    }

    public void Quit()
    {
        loadConsole.text += Locale.GetDescription("loading").ToUpper() + "...";
        anim.SetTrigger("Loading");

        StartCoroutine("Loading");
    }

    IEnumerator Loading()
    {
        yield return new WaitForEndOfFrame();
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("MainMenu");

        // Don't let the Scene activate until you allow it to
        asyncOperation.allowSceneActivation = false;
        // Holds scene activation for 300 frames so the loading message and animation stay visible
        // before the main menu replaces this scene.
        for (int i = 0; i < 300; i++)
        {
            yield return new WaitForEndOfFrame();
        }
        asyncOperation.allowSceneActivation = true;
    }

}
