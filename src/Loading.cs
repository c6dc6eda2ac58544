/*
 * Runs a loading screen. Start reads the persistent Loader, mirrors the scene for the reverse
 * direction, scatters stones and starts the level load. Update slides the truck, and later the
 * crab, toward movePos, and activates the scene on a click once the prompt shows. Trigger hits
 * make the truck jump and start the crab drops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loading : MonoBehaviour {

	public bool backMove;
	
	[Header("UI")]
	public Image progressBar;
	public GameObject anytouch;

	[Header("Truck")]
	public Transform truck;
	public Animator anim;
	public ParticleSystem truckParts;
	public AudioSource truckSound;
	public AudioClip jumpClip;

	[Header("Crab")]
	public Transform crab;
	public ParticleSystem crabParts;
	public AudioSource crabSound;
	public AudioClip[] dropClips;
	bool crabActive;

	[Header("Misc")]
	public GameObject[] stones;
	
	AsyncOperation asyncOperation;

	float stonesMin;
	float stonesMax;
	float movePos;

	Loader loader; 

	void Start() {
		
		// The Loader comes from an earlier scene; its back flag picks the direction, and musicTime
		// is reset here.
		loader = GameObject.FindGameObjectWithTag("Loader").GetComponent<Loader>();
		loader.musicTime = 0;
		
		backMove = loader.back;

		if (!backMove) {
			stonesMin = -3.01f;
			stonesMax = 8.41f;
			movePos = 21.8f; // normal
		}
		else {
			// For a reverse run, truck and crab are mirrored by negating x position and x scale,
			// and the stone range and target flip sign.
			truck.position = new Vector3(truck.position.x * -1, truck.position.y, truck.position.z);
			truck.localScale = new Vector3(truck.localScale.x * -1, truck.localScale.y, truck.localScale.z);
			
			crab.position = new Vector3(crab.position.x * -1, crab.position.y, crab.position.z);
			crab.localScale = new Vector3(crab.localScale.x * -1, crab.localScale.y, crab.localScale.z);
			
			movePos = -21.8f; // back move
			stonesMin = -8.41f;
			stonesMax = 3.01f;
		}
		// shuffle
		int stoneCount = Random.Range(3,6);
		// Spawns 3 to 5 stones, because the integer Random.Range excludes its upper bound, at a
		// random x within the range, a fixed height and a random rotation.
		for (int i=0; i<stoneCount; i++) Instantiate(stones[Random.Range(0, stones.Length)], new Vector3(Random.Range(stonesMin, stonesMax), -4.11f, 0), Quaternion.Euler(0, 0, Random.Range(0.1f, 359.9f)));

		progressBar.fillAmount = 0;

        StartCoroutine("LoadingDelay");
	}

	void Update() {

		// Moves 2 units per second along x. Assigning a Vector2 sets z to 0.
		if (truck.position.x != movePos) truck.position = Vector2.MoveTowards(truck.position, new Vector2(movePos, truck.position.y), 2 * Time.deltaTime);

		if (crabActive)
			if (crab.position.x != movePos) crab.position = Vector2.MoveTowards(crab.position, new Vector2(movePos, crab.position.y), 2 * Time.deltaTime);

		if (anytouch.activeSelf)
			if (Input.GetMouseButtonDown(0)) asyncOperation.allowSceneActivation = true; 

	}

    IEnumerator LoadingDelay() { 
        
		asyncOperation = SceneManager.LoadSceneAsync(loader.level);
        asyncOperation.allowSceneActivation = false;

        // Activation is held back while the bar gains 0.05 every three frames, so it fills after
        // 20 steps (60 frames) and the loop lasts 300 frames. After that it waits for progress
        // 0.9, where a held load stops, and then shows the tap prompt.
        for (int i=0; i<100; i++) {
            progressBar.fillAmount += 0.05f;
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

        while (asyncOperation.progress < 0.9f) yield return new WaitForEndOfFrame(); 
        anytouch.SetActive(true);

    }

	/// <summary>
	/// Disabling the hit object's PolygonCollider2D makes each obstacle trigger only once. Only the
	/// first hit starts CrabDrop.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collision) {
	
		// switch off collider
		collision.GetComponent<PolygonCollider2D>().enabled = false;

		// anim
		anim.SetTrigger("Jump");
		
		truckParts.Emit(Random.Range(5,11));
		
		truckSound.PlayOneShot(jumpClip);
		truckSound.PlayOneShot(dropClips[Random.Range(0, dropClips.Length)]);
		// crab drops

		if (!crabActive) {
			crabActive = true;
			StartCoroutine(CrabDrop());
		}
	}

	/// <summary>
	/// Plays 15 drops, each after a random pause of 0.31 to 2.51 seconds, emitting 2 to 7
	/// particles.
	/// </summary>
	IEnumerator CrabDrop() {
		for (int i=0; i<15; i++) {
			yield return new WaitForSeconds(Random.Range(0.31f, 2.51f));
			crabParts.Emit(Random.Range(2, 8));
			crabSound.PlayOneShot(dropClips[Random.Range(0, dropClips.Length)]);
		}
	}

}
