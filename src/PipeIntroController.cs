/*
 * Runs a paged intro. Awake stores the static instance, turns off multitouch, hides every page and
 * dims its key label, and Start then opens startPage. The next, previous and restart actions work
 * out a target index and all pass through gotoStage. gotoStage lets the current page veto leaving,
 * shuts it down, then clamps the target and shows that page with its key highlighted. The static
 * forcedPlay flag relabels the home button, and on exit it launches multiplayer and clears itself
 * instead of loading the home scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

public class PipeIntroController : MonoBehaviour {
	public static PipeIntroController instance;
	public static bool forcedPlay;

	public Camera mainCam;
	public Image gradientBG;
	public InstructionAnimView[] pages;
	public Text[] pageKeys;
	public int startPage;
	public Color transitionColor;

	/// <summary>
	/// -1 means no page is shown; gotoStage skips the leave-current-page step whenever this is
	/// outside the pages range.
	/// </summary>
	private int pageVisible = -1;
	public Text homeLabel;

	//-----
	// init

	void Awake() {
		instance = this;

		Input.multiTouchEnabled = false;

		prepareView();
	}

	void prepareView() {
		// setup intro pages
		for (int i = 0; i < pages.Length; i++) {
			// pageKeys is indexed by page here, so it needs at least as many entries as pages.
			pages[i].gameObject.Deactivate();
			// display page keys
			pageKeys[i].color = pageKeys[i].color.alpha(0.25f);
		}
		// Taken from the first key's parent, so pageKeys must not be empty.
		pageKeyParent = pageKeys[0].transform.parent.gameObject;
		// Passing -1 hides the key row and leaves every key at 0.25 alpha.
		highlightKey(-1, false);

		// FTUE - start player on free play intro
		if (forcedPlay) {
			homeLabel.text = "Play";
		}
	}

	void Start() {
		viewHelp();
	}

	void Update() {

	}

	//-----
	// page key buttons

	private GameObject pageKeyParent;
	/// <summary>
	/// Also records key as pageVisible, so gotoStage's index and the highlighted key stay in step.
	/// </summary>
	void highlightKey(int key, bool animated) {
		if (key < 0) {
			// hide keys
			pageKeyParent.Deactivate();
		} else {
			// The fade-in only runs when the row goes from hidden to shown, not on every page
			// change.
			if (!pageKeyParent.activeInHierarchy) {
				pageKeyParent.Activate();
				StartCoroutine(Anims.fadeIn(pageKeyParent, 0.3f, 0, Anims.Modes.EaseInOut));
			}
		}

		for (int i = 0; i < pageKeys.Length; i++) {
			pageKeys[i].color = (i == key) ? pageKeys[i].color.alpha(1) : pageKeys[i].color.alpha(.25f);
		}
		pageVisible = key;

		// key may be -1 here, so the bounds check keeps pageKeys from being indexed out of range.
		if (animated && pageVisible >= 0 && pageVisible < pageKeys.Length) {
			StartCoroutine(Anims.scale(pageKeys[pageVisible].transform, 0, 1, 1, 0, Anims.Modes.Spring));
		}
	}

	public void viewHelp() {
		LoadingScreenView.Hide(true);

		// track # of times viewed intro page
		int seen = PlayerPrefs.GetInt("FTUE_seen_pipe", 0);
		// Counts every time the intro is opened, not only the first.
		PlayerPrefs.SetInt("FTUE_seen_pipe", seen + 1);

		// Setting -1 first makes gotoStage skip the canSkip check, so the start page always opens.
		pageVisible = -1;
		gotoStage(startPage);
	}

	public void nextStage() {
		// At the last page the clamp keeps the index, e.g. with 3 pages 2+1 → 2, so that page is
		// shut down and shown again.
		gotoStage(pageVisible + 1);
	}

	public void prevStage() {
		gotoStage(pageVisible - 1);
	}

	public void restart() {
		gotoStage(0);
	}

	void gotoStage(int stage) {
		if (pageVisible >= 0 && pageVisible < pages.Length) {
			// leave the current page only if allowed
			if (!pages[pageVisible].canSkip()) return;

			// Stops all of this component's coroutines, including the previous page's show and any
			// key animations, before the new ones start.
			StopAllCoroutines();
			pages[pageVisible].shutdown();
			pages[pageVisible].gameObject.Deactivate();
		}

		// show requested page
		pageVisible = Mathf.Clamp(stage, 0, pages.Length - 1);
		pages[pageVisible].gameObject.Activate();
		pages[pageVisible].reset();
		highlightKey(pageVisible, true);
		StartCoroutine(pages[pageVisible].show());

		// track
		Analytics.track("home FTUE Stage " + pageVisible);
	}

	public void exitGame() {

		if (forcedPlay) {
			forcedPlay = false;

			// launch multiplayer
			Analytics.track("FTUE Done");
			TransitionView.ShowBlocker(transitionColor, () => {
				MultiplayerModel.Launch();
			});
		} else {
			TransitionView.LoadScene(true, AppModel.HomeScene, transitionColor);
		}
	}
}
