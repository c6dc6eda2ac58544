/*
 * Runs an intro slideshow. A left click skips the typewriter to its full text or, once typing has
 * finished, advances a slide: it swaps the active slide object, types localized text "story" plus
 * the index and plays that slide's clip. The click after the last slide appends a loading message,
 * fires the Animator's Loading trigger and starts a coroutine that loads the Garage scene
 * asynchronously. A tagged Loader object carries music position across scenes: Awake resumes from
 * it and Loading resets it to zero just before the scene switches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Story : MonoBehaviour {

    public GameObject[] slides;
    public Text storyText, loadConsole;
    public TW_Regular typing;
    public Animator anim;
    public AudioSource sound, music;
    public AudioClip clip1, clip2, clip3, clip4, clip5;

    int currentSlide;


    private void Awake() {
        Loader loader = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>();
        // Awake runs before Start, so the music jumps to the saved position before any slide text
        // appears.
        music.time = loader.musicTime;
    }

    void Start() {
        // Only slide 0's text is set here; NextSlide sets the text for every later slide.
        typing.ORIGINAL_TEXT = Locale.GetDescription("story0");
        typing.StartTypewriter();
    }

    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            if (typing.Finished()) NextSlide();
            else typing.SkipTypewriter();
        }
    }

    void NextSlide() {
        currentSlide += 1;
        // Slides 0..5 need six entries in slides and locale keys story0..story5, and the click
        // after slide 5 starts loading; later clicks do nothing.
        if (currentSlide <= 5) {
            slides[currentSlide - 1].SetActive(false);
            slides[currentSlide].SetActive(true);
            typing.ORIGINAL_TEXT = Locale.GetDescription("story" + currentSlide);
            typing.RestartTypewriter();
            switch (currentSlide) {
                case 1:
                    sound.PlayOneShot(clip1);
                    break;
                case 2:
                    sound.PlayOneShot(clip2);
                    break;
                case 3:
                    sound.PlayOneShot(clip3);
                    break;
                case 4:
                    sound.PlayOneShot(clip4);
                    break;
                case 5:
                    // The last slide alone enlarges the story font, and nothing sets it back.
                    storyText.fontSize = 62;
                    sound.PlayOneShot(clip5);
                    break;
            }
        }
        else if (currentSlide == 6) {
            loadConsole.text += Locale.GetDescription("loading").ToUpper() + "...";
            anim.SetTrigger("Loading");
            StartCoroutine("Loading");
        }
    }

    IEnumerator Loading() {
        yield return new WaitForEndOfFrame();
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("Garage");
        // Activation is held so the current scene stays up for the 150 waits below. At 60 frames
        // per second that is about 2.5 seconds, longer on slower frames.
        asyncOperation.allowSceneActivation = false;
        for (int i = 0; i < 150; i++) {
            yield return new WaitForEndOfFrame();
        }
        Loader loader = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>();
        // Zeroed so the next scene's music starts from the beginning rather than at the story's
        // position.
        loader.musicTime = 0f;
        asyncOperation.allowSceneActivation = true;
    }

}
