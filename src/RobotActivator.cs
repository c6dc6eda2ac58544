/*
 * Shows the start button while an object tagged "Player" is inside this trigger, and hides it
 * again when that object leaves.
 */
using UnityEngine;

public class RobotActivator : MonoBehaviour {
	public GameObject startButton;

	private void OnTriggerEnter2D(Collider2D collision) {
		if (collision.gameObject.CompareTag("Player")) {
			startButton.SetActive(true);
		}
	}

	private void OnTriggerExit2D(Collider2D collision) {
		if (collision.gameObject.CompareTag("Player")) {
			startButton.SetActive(false);
		}
	}
}
