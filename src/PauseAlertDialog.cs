/*
 * Fills a pause notice depending on whether pausing is allowed. It writes the title to the
 * TextMesh Pro field when one is assigned and to the Unity UI text otherwise, then shows one of
 * two body texts. When pausing is allowed, the paused body states how many timeouts remain.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PauseAlertDialog : AlertDialog {
	public TMP_Text tm_title;
	public Text title;
	public Text bodyPaused;
	public Text bodyNoPause;

	public void setTimeouts(int timeouts, bool canPause) {
		if (canPause) {
			if (tm_title != null) {
				tm_title.text = "Game Paused";
			} else {
				title.text = "Game Paused";
			}
			if (bodyNoPause != null) { bodyNoPause.gameObject.Deactivate(); }

			if (bodyPaused != null) {
				bodyPaused.gameObject.Activate();
				// 3 gives "You have 3 timeouts remaining.", 1 uses the singular wording, 0 warns
				// that the clock keeps running, and a negative count hides the paused body.
				if (timeouts > 1) {
					bodyPaused.text = "You have " + timeouts.ToString() + " timeouts remaining.";
				} else if (timeouts > 0) {
					bodyPaused.text = "You have 1 timeout remaining.";
				} else if (timeouts == 0) {
					bodyPaused.text = "Zero timeouts remaining.\nThe clock will continue to run until the game ends.";
				} else {
					bodyPaused.gameObject.Deactivate();
				}
			}

		} else {
			if (tm_title != null) {
				tm_title.text = "Game NOT Paused";
			} else {
				title.text = "Game NOT Paused";
			}
			if (bodyNoPause != null) { bodyNoPause.gameObject.Activate(); }
			if (bodyPaused != null) { bodyPaused.gameObject.Deactivate(); }
		}
	}
}
