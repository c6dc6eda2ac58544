/*
 * Logs a message whenever particles collide with this object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingCollision : MonoBehaviour {

	void OnParticleCollision(GameObject other) {
        
		Debug.Log("Collision");

    }

}
