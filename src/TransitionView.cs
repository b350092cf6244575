/*
 * Drives a full-screen colored wipe reached through the static Instance. LoadScene slides it in
 * from one screen width to the right over animTime and loads the scene once it covers the screen.
 * ShowBlocker does the same slide over blockTime and then runs a callback, and HideBlocker slides
 * it back out to the right and deactivates it. PrepareForGame stops running wipes, hides the wipe
 * at once and makes it the last sibling.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TransitionView : MonoBehaviour {
	public static TransitionView Instance;
	public CanvasGroup canvasGroup;
	public Image image;

	public float animTime = 0.4f;
	public float blockTime = 0.1f;

	void Awake () {
		Instance = this;
		// Hides without animation so each scene starts uncovered.
		_hideBlocker(false);
	}

	void _loadScene (string sceneName, Color color) {
		DeviceMonitor.highFPS();

		this.gameObject.SetActive(true);
		canvasGroup.alpha = 1;
		canvasGroup.blocksRaycasts = true;
		image.color = color;

		// The wipe starts one screen width to the right and ends at local zero, covering the
		// screen.
		var show_x = Screen.width;
		var show_pos = new Vector3(show_x, 0, 0);
		var bottom_pos = new Vector3(0f, 0f, 0);

		StartCoroutine(
			Anims.localMove(
				this.transform,
				show_pos,
				bottom_pos,
				animTime,
				0f,
				Anims.Modes.EaseInOut,
				() => {
					// Loads only after the slide ends, so the old scene stays covered during the
					// load.
					SceneManager.LoadScene(sceneName);
				}
			)
		);
	}

	/// <summary>
	/// Without animation or an instance the scene loads at once; the color defaults to black.
	/// </summary>
	static public void LoadScene (bool animated, string sceneName, Color? color=null) {
		if (animated && Instance != null) {
			DeviceMonitor.highFPS();
			Instance._loadScene(sceneName, color ?? Colors.black());
		} else {
			SceneManager.LoadScene(sceneName);
		}
	}

	void _showBlocker (Color color, Action onDone) {
		DeviceMonitor.highFPS();

		this.gameObject.SetActive(true);
		canvasGroup.alpha = 1;
		canvasGroup.blocksRaycasts = true;
		image.color = color;

		var show_x = Screen.width;
		var show_pos = new Vector3(show_x, 0, 0);
		var bottom_pos = new Vector3(0f, 0f, 0);

		transform.position = show_pos;
		StartCoroutine(
			Anims.localMove(
				this.transform,
				show_pos,
				bottom_pos,
				blockTime,
				0f,
				Anims.Modes.EaseInOut,
				() => {
					onDone?.Invoke();
				}
			)
		);
	}

	public static void ShowBlocker (Color color, Action onDone) {
		Instance._showBlocker(color, onDone);
	}

	void _hideBlocker (bool animated = true) {
		if (!animated) {
			this.canvasGroup.alpha = 0;
			this.canvasGroup.blocksRaycasts = false;
			this.gameObject.SetActive(false);
			return;
		}
		DeviceMonitor.highFPS();

		if (!this.gameObject.activeSelf) {
			image.color = Colors.black();
		}
		this.gameObject.SetActive(true);
		canvasGroup.alpha = 1;
		canvasGroup.blocksRaycasts = true;

		var show_x = Screen.width;
		var show_pos = new Vector3(show_x, 0, 0);
		var bottom_pos = new Vector3(0f, 0f, 0);

		transform.position = show_pos;
		// Runs the show path in reverse, from zero to the right edge, and the completion makes the
		// wipe transparent, click-through and inactive.
		StartCoroutine(
			Anims.localMove(
				this.transform,
				bottom_pos,
				show_pos,
				blockTime,
				0f,
				Anims.Modes.EaseInOut,
				() => {
					this.canvasGroup.alpha = 0;
					this.canvasGroup.blocksRaycasts = false;
					this.gameObject.SetActive(false);
				}
			)
		);
	}
	public static void HideBlocker () {
		Instance._hideBlocker();
	}

	public static void PrepareForGame () {
		if (Instance == null) {
			return;
		}
		Instance.StopAllCoroutines();
		Instance._hideBlocker(false);
		// Last sibling renders after the others, placing the wipe above them in UI order.
		Instance.transform.SetAsLastSibling();
	}
}
