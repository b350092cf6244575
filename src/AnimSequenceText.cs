/*
 * Shows each string in messages on the label in turn, fading it in, holding it, fading it out and
 * pausing before the next. Enabling the component restarts from the first message, and disabling
 * stops it and clears the label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimSequenceText : MonoBehaviour {

	public float displayTime = 2;
	public float delayTime = 1;
	public float delayChar = 0.01f;
	public Text label;
	public string[] messages;

	void OnEnable () {
		reset();
		StartCoroutine(displayMessages());
	}

	void OnDisable () {
		reset();
	}


	void reset () {
		StopAllCoroutines();
		label.text = string.Empty;
	}

	IEnumerator displayMessages() {
		label.Hide();

		for (int i=0; i<messages.Length; i++ ) {
			label.text = messages[i];

			yield return label.fadeIn(0.3f, 0);

			// Wait longer depending on how much message is displayed, factored by delayChar
			// The hold time grows with length: with displayTime 2 and delayChar 0.01, a
			// 50-character message stays for 2 + 0.5 = 2.5 seconds.
			float lengthDelay = messages[i].Length * delayChar;

			yield return new WaitForSeconds(
				 displayTime + lengthDelay);

			yield return label.fadeOut(0.3f, 0);

			yield return new WaitForSeconds(delayTime);
		}
	}
}
