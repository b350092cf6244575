/*
 * Runs one loading overlay reached through the static Instance, which Awake sets before it makes
 * the overlay transparent and deactivates it. Show turns the overlay on, sets the label and
 * records the time. Hide returns how many seconds remain until the overlay is gone, so callers can
 * wait that long. The activated flag turns repeated Show or Hide calls into no-ops, and Update
 * spins the icon while alpha is above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenView : MonoBehaviour {
	/// <summary>
	/// Static Show does nothing and Hide returns 0 while this is null.
	/// </summary>
	public static LoadingScreenView Instance;

	public float spinSpeed = 180f;
	public float entrySpeed = 0.25f;
	public float exitSpeed = 0.25f;
	/// <summary>
	/// Hide holds off the exit animation until at least this many seconds have passed since Show.
	/// </summary>
	public float minShowTime = 0.5f;

	public enum EntryStyle {
		Fade, Slide, None
	}
	public EntryStyle entryStyle = EntryStyle.None;
	public EntryStyle exitStyle = EntryStyle.Slide;

	public CanvasGroup canvasGroup;
	public Text label;
	public Image icon;

	private float timeActivated;
	private bool activated;
	private Coroutine exitRoutine;
	private Vector3? exitStartPos;

	void Awake () {
		Instance = this;

		canvasGroup.alpha = 0;
		canvasGroup.blocksRaycasts = false;
		this.gameObject.SetActive(false);
	}

    void Start() {
    }

	static public void Show(string text, bool animated) {
		if (Instance != null) { Instance.showInstance(text, animated); }
	}
	static public float Hide(bool animated = true) {
		if (Instance != null) { return Instance.hideInstance(animated); }
		return 0f;
	}

	void showInstance(string text, bool animated) {
		if (activated) {
			return;
		}
		if (exitRoutine != null) { StopCoroutine(exitRoutine); exitRoutine = null; }
		if (exitStartPos.HasValue) { this.transform.position = exitStartPos.Value; exitStartPos = null; }
		this.gameObject.SetActive(true);
		Instance.label.text = text;

		canvasGroup.blocksRaycasts = true;
		activated = true;
		timeActivated = Time.timeSinceLevelLoad;
		// Without animation the overlay appears at full alpha, and the label slide and entry style
		// are skipped.
		if (!animated) { canvasGroup.alpha = 1; return; }

		StartCoroutine(Anims.slideIn(label, Anims.SlideDir.Left, entrySpeed, 0, Anims.Modes.EaseInOut));
		switch (entryStyle) {
			case EntryStyle.Fade: StartCoroutine(Anims.fadeIn(this.gameObject, entrySpeed)); break;
			case EntryStyle.Slide: StartCoroutine(Anims.slideIn(this.transform, Anims.SlideDir.Right, entrySpeed)); break;
			default: canvasGroup.alpha = 1; break;
		}
	}

	float hideInstance(bool animated) {
		if (!activated) {
			return 0f;
		}
		canvasGroup.blocksRaycasts = false;
		activated = false;

		var timeSoFar = 0f;
		// The non-animated path only zeroes alpha and leaves the object active.
		if (!animated) { canvasGroup.alpha = 0; return timeSoFar; }

		var curTime = Time.timeSinceLevelLoad;
		// Example: shown at 2.0 and hidden at 2.2 with minShowTime 0.5 gives dt 0.3, so the exit
		// waits 0.3 s; a longer display makes dt negative, which clamps to 0.
		var dt = minShowTime - (curTime - timeActivated);
		timeSoFar = Mathf.Max(0f, dt);

		switch (exitStyle) {
			case EntryStyle.Fade: exitRoutine = StartCoroutine(Anims.fadeOut(this.gameObject, exitSpeed, timeSoFar, Anims.Modes.Linear, () => { this.gameObject.SetActive(false); })); break;
			case EntryStyle.Slide:
				// Slides right by the overlay's own world width, and the completion puts it back
				// at startPos so later slides begin from the same place.
				var startPos = this.transform.position;
				var endPos = startPos;
				var worldRect = this.transform.worldRect();
				endPos.x += worldRect.width;
				exitStartPos = startPos;
				exitRoutine = StartCoroutine(Anims.move(this.transform, startPos, endPos, exitSpeed, timeSoFar, Anims.Modes.EaseIn, () => {
					canvasGroup.alpha = 0;
					this.transform.position = startPos;
					exitStartPos = null;
					this.gameObject.SetActive(false);
				}));
				break;
			default: canvasGroup.alpha = 0; this.gameObject.SetActive(false); break;
		}

		// Example: a 0.3 s delay plus an exitSpeed of 0.25 returns 0.55.
		return timeSoFar + exitSpeed;
	}

	void updateIcon() {
		var rot = icon.transform.eulerAngles;
		// spinSpeed is in degrees per second; at 180 and 60 fps each frame adds 3 degrees.
		rot.z += Time.deltaTime * spinSpeed;
		icon.transform.eulerAngles = rot;
	}

	void Update () {
		if (canvasGroup.alpha > 0f) {
			updateIcon();
		}
	}
}
