/*
 * Shows the end-of-match summary popup. showAnimated fills in the title, score labels and stat or
 * bonus subview, resets everything to hidden, then runs one coroutine chain that reveals the
 * window, the subview, the score rows and finally the buttons. Buttons with a ButtonFuse get a
 * callback that invokes their onClick, unless stopFuses has already set blockFuses. The save,
 * new-game and exit handlers share one input-delay timestamp and hide the view before calling the
 * game delegate.
 */
using System.Collections;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
 
public class MatchScoreSummaryView : MonoBehaviour {

	public IGameControllerDelegate gameDelegate;
	
	[FoldoutGroup("Refs")] public SummaryAudioModel audioModel;
	[FoldoutGroup("Refs")] public MatchScoreSummaryStatView statsView;
	[FoldoutGroup("Refs")] public MatchScoreSummaryBonusView bonusView;
	[FoldoutGroup("Refs")] public MatchScoreSummaryRatingView ratingView;

	/// <summary>
	/// Cleared by showAnimated and set by stopFuses. While it is true, startFuses does nothing, so
	/// hiding mid-sequence keeps a later showButtons from arming fuses.
	/// </summary>
	private bool blockFuses;
	
	[FoldoutGroup("Refs")] public GameObject background;
	[FoldoutGroup("Refs")] public GameObject mainWindow;
	[FoldoutGroup("Refs")] public GameObject popupWindow;
	[FoldoutGroup("Refs")] public GameObject scoreWindow;
	[FoldoutGroup("Refs")] public TMP_Text windowTitle;
	
	private float inputDelayMax = 0.5f;
	/// <summary>
	/// Value of Time.timeSinceLevelLoad before which the button handlers ignore input. showAnimated
	/// sets it inputDelayMax (0.5 s) ahead so an early tap on a just-shown button does nothing.
	/// </summary>
	private float inputDelayUntil;
	
	[FoldoutGroup("Animation")] public float animSpeed = 0.25f;
	[FoldoutGroup("Animation")] public float animSpeedFast = 0.15f;
	[FoldoutGroup("Animation")] public float animSpeedRow = 0.3f;
	[FoldoutGroup("Animation")] public float windowScaleTime = 0.6f;
	[FoldoutGroup("Animation")] public float windowScaleDelay;
	[FoldoutGroup("Animation")] public float windowScaleMin;
	[FoldoutGroup("Animation")] public Anims.Modes windowScaleMode;
	[FoldoutGroup("Animation")] public AnimationCurve windowScaleCurve;

	[FoldoutGroup("Refs")] public GameObject windowTitleParent;
	
	[FoldoutGroup("Refs")] public Button submitBtn;
	[FoldoutGroup("Refs")] public Button quitBtn;
	[FoldoutGroup("Refs")] public Button restartBtn;
	
	[FoldoutGroup("Score Window")] public TMP_Text baseScoreTitle;
	[FoldoutGroup("Score Window")] public TMP_Text baseScoreLabel;
	[FoldoutGroup("Score Window")] public TMP_Text bonusScoreTitle;
	[FoldoutGroup("Score Window")] public TMP_Text bonusScoreLabel;
	[FoldoutGroup("Score Window")] public GameObject finalSeparator;
	[FoldoutGroup("Score Window")] public TMP_Text finalScoreTitle;
	[FoldoutGroup("Score Window")] public TMP_Text finalScoreLabel;
	[FoldoutGroup("Score Window")] public TMP_Text todayScoreTitle;
	[FoldoutGroup("Score Window")] public TMP_Text todayScoreLabel;
	[FoldoutGroup("Score Window")] public TMP_Text highScoreTitle;
	[FoldoutGroup("Score Window")] public TMP_Text highScoreLabel;
	[FoldoutGroup("Score Window")] public GameObject todayNewParent;
	[FoldoutGroup("Score Window")] public GameObject highNewParent;
	
	
	/// <summary>
	/// Puts every animated element into its starting state so each reveal fades in from nothing.
	/// The popup scale is reset because an animated hide leaves it shrunk to 0.3.
	/// </summary>
	protected void hideComponents() {
	
		popupWindow.transform.localScale = Vector3.one;
	
		Tools.Hide(windowTitleParent);
		Tools.setAlpha(background, 0.0f);
		Tools.setAlpha(mainWindow, 0.0f);
		Tools.setAlpha(popupWindow, 0.0f);
		
		Tools.Hide(baseScoreTitle);
		Tools.Hide(baseScoreLabel);
		Tools.Hide(bonusScoreTitle);
		Tools.Hide(bonusScoreLabel);
		
		Tools.Hide(finalScoreTitle);
		Tools.Hide(finalScoreLabel);
		Tools.Hide(finalSeparator);
		Tools.Hide(todayScoreTitle);
		Tools.Hide(todayScoreLabel);
		Tools.Hide(highScoreTitle);
		Tools.Hide(highScoreLabel);
		todayNewParent.Deactivate();
		highNewParent.Deactivate();

		if (submitBtn != null) Tools.setAlpha(submitBtn.gameObject, 0.0f);
		if (restartBtn != null) Tools.setAlpha(restartBtn.gameObject, 0.0f);
		if (quitBtn != null) Tools.setAlpha(quitBtn.gameObject, 0.0f);
		
	}
	
	private void setLabels(MatchGameSession game, int finalScore, int highScore, int topScoreToday) {
		
		finalScoreLabel.text = Formatter.commaSep(finalScore);

		// Base score is derived by subtraction. With final 12000, boost 1500.4 and move 499.7,
		// bonus is round(2000.1) = 2000 and base is 10000.
		int bonusScore = Mathf.RoundToInt(game.scoreFromBonusBoost + game.scoreFromBonusMove);
		int baseScore = finalScore - bonusScore;
		
		baseScoreLabel.text = Formatter.commaSep(baseScore);

		if (bonusScoreLabel != null) {
			bonusScoreLabel.text = Formatter.commaSep(bonusScore);
		}
		
		todayScoreLabel.text = Formatter.commaSep(topScoreToday);
		highScoreLabel.text = Formatter.commaSep(highScore);
		
	}
	
	/// <summary>
	/// Background and title fades run alongside the rest. Only the scale animation is awaited, so
	/// the coroutine ends when the main window reaches full size.
	/// </summary>
	public IEnumerator showWindow() {
		StartCoroutine(Anims.fadeIn(background, animSpeed, 0.0f));
		StartCoroutine(Anims.fadeIn(windowTitleParent, animSpeed, animSpeed));
		// The main window waits windowScaleDelay before it fades and scales up.
		yield return new WaitForSeconds(windowScaleDelay);
		StartCoroutine(Anims.fadeIn(mainWindow, animSpeed * 0.5f, 0.0f));
		yield return Anims.scale(mainWindow.transform, windowScaleMin, 1.0f, windowScaleTime, 0f, windowScaleMode, null, windowScaleCurve);
	}
	
	/// <summary>
	/// Reveals the final, today and high rows in that order, each with its own sound. A row holding
	/// a new record turns light yellow and shows its "new" badge; otherwise it is very light gray
	/// and the badge is deactivated.
	/// </summary>
	public IEnumerator showScores(bool newToday, bool newHigh) {
		yield return Anims.fadeIn(scoreWindow, animSpeedFast);
		
		audioModel.Play(audioModel.finalScoreRow);
		StartCoroutine(Anims.fadeIn(finalScoreTitle, animSpeed));
		StartCoroutine(Anims.fadeIn(finalScoreLabel, animSpeed, animSpeed * 0.333f));
		yield return new WaitForSeconds(animSpeedRow);
		
		if (newToday) {
			audioModel.Play(audioModel.highScoreRowNew);
			todayScoreTitle.color = Colors.yellowLt();
			todayScoreLabel.color = todayScoreTitle.color;
			todayNewParent.Activate();
			StartCoroutine(Anims.fadeIn(todayNewParent, animSpeed, animSpeed * 0.666f));
		}
		else {
			audioModel.Play(audioModel.highScoreRowOld);
			todayNewParent.Deactivate();
			todayScoreTitle.color = Colors.grayVeryLight();
			todayScoreLabel.color = Colors.grayVeryLight();
		}
		StartCoroutine(Anims.fadeIn(todayScoreTitle, animSpeed));
		StartCoroutine(Anims.fadeIn(todayScoreLabel, animSpeed, animSpeed * 0.333f));
		// The gap before the high row is only a third of the row delay. The last fades are not
		// awaited, so the caller continues straight away.
		yield return new WaitForSeconds(animSpeedRow * 0.333f);
		
		if (newHigh) {
			highScoreTitle.color = Colors.yellowLt();
			highScoreLabel.color = highScoreTitle.color;
			highNewParent.Activate();
			StartCoroutine(Anims.fadeIn(highNewParent, animSpeed, animSpeed * 0.666f));
			audioModel.Play(audioModel.highScoreRowNew);
		}
		else {
			audioModel.Play(audioModel.highScoreRowOld);
			highNewParent.Deactivate();
			highScoreTitle.color = Colors.grayVeryLight();
			highScoreLabel.color = highScoreTitle.color;
		}
		StartCoroutine(Anims.fadeIn(highScoreTitle, animSpeed));
		StartCoroutine(Anims.fadeIn(highScoreLabel, animSpeed, animSpeed * 0.333f));
	}
	
	/// <summary>
	/// Called from showButtons after the buttons start fading in.
	/// </summary>
	private void startFuses(float delay = 0.0f) {
		
		if (blockFuses) return;
		
		// GetComponentsInChildren skips inactive objects by default, so fuses on buttons that
		// setupButton deactivated are not started.
		var fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
		foreach (var fuse in fuses) {
			
			var btn = fuse.gameObject.GetComponent<Button>();
			// A fuse without a Button on the same object is left unarmed.
			if (btn != null) {
				fuse.startFuse(delay, () => btn.onClick.Invoke());
			}
			
		}
		
	}
	
	/// <summary>
	/// Sets the flag before stopping, so fuses stay off even if showButtons runs later in a
	/// sequence still playing.
	/// </summary>
	public void stopFuses() {
				
		blockFuses = true;
		var fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
		if (fuses.Length > 0) {
			foreach (var fuse in fuses) {
				fuse.stopFuse();
			}
		}
		
	}
	
	public IEnumerator showButtons() {
		
		// The activeInHierarchy check skips buttons that setupButton turned off for the current
		// mode.
		if (submitBtn != null && submitBtn.gameObject.activeInHierarchy) {
			StartCoroutine(Anims.fadeIn(submitBtn.gameObject, animSpeed));
		}

		if (restartBtn != null && restartBtn.gameObject.activeInHierarchy) {
			StartCoroutine(Anims.fadeIn(restartBtn.gameObject, animSpeed));
		}

		if (quitBtn != null && quitBtn.gameObject.activeInHierarchy) {
			StartCoroutine(Anims.fadeIn(quitBtn.gameObject, animSpeed));
		}
		
		startFuses(0.0f);
		yield return new WaitForSeconds(animSpeed);
	}
	
	/// <summary>
	/// Any reason other than the three listed gets the generic "Game Over" title.
	/// </summary>
	private void setTitle(GameSession.EndGameReason reason) {
		switch (reason) {

			case GameSession.EndGameReason.Timeout:
				windowTitle.text = "Time's Up";
				break;

			case GameSession.EndGameReason.NoMoves:
				windowTitle.text = "Out of Moves";
				break;
				
			case GameSession.EndGameReason.Complete:
				windowTitle.text = "Game Complete";
				break;

			default:
				windowTitle.text = "Game Over";
				break;
		}
	}

	protected void setupButton() {
		// A multiplayer match offers only submit. Otherwise restart and quit are shown instead.
		if (MultiplayerModel.IsMatchInProgress()) {
			if (submitBtn != null) submitBtn.gameObject.Activate();
			if (restartBtn != null) restartBtn.gameObject.Deactivate();
			if (quitBtn != null) quitBtn.gameObject.Deactivate();
		}
		else {
			if (submitBtn != null) submitBtn.gameObject.Deactivate();
			if (restartBtn != null) restartBtn.gameObject.Activate();
			if (quitBtn != null) quitBtn.gameObject.Activate();
		}
	}
	
	/// <summary>
	/// Order matters here. Labels and subviews are filled in before hideComponents resets
	/// visibility, and blockFuses is cleared before the sequence so the new buttons can arm their
	/// fuses.
	/// </summary>
	public void showAnimated(IGameControllerDelegate del, GameSession.EndGameReason reason, MatchGameSession game, int finalScore, int highScore, int topScoreToday) {

		this.gameDelegate = del;
		inputDelayUntil = Time.timeSinceLevelLoad + inputDelayMax;

		setupButton();
		setTitle(reason);
		setLabels(game, finalScore, highScore, topScoreToday);
		if (statsView != null) statsView.prepareView(game, reason);
		if (bonusView != null) bonusView.prepareView(game, reason);
		blockFuses = false;
		
		hideComponents();
		
		// The comparisons use >=, so tying a record counts as new. A final of 500 against a today
		// best of 500 gets the highlighted row.
		StartCoroutine(showSequence(true, finalScore >= topScoreToday, finalScore >= highScore));
	}

	private IEnumerator showSequence(bool shouldShowStats, bool newToday, bool newHigh) {
		yield return showWindow();
		
		// The bonus view takes precedence. The stats view is shown only when no bonus view is
		// assigned.
		if (bonusView != null) {
			yield return bonusView.show();
		} else {
			yield return statsView.show();
		}
		yield return showScores(newToday, newHigh);
		yield return showButtons();
		
	}

	/// <summary>
	/// Fuses are stopped first so none can fire during the fade. Animated hides fade the background
	/// and shrink the popup to 30% scale with ease-in over 1.1 × animSpeed, then deactivate the
	/// object in the scale callback.
	/// </summary>
	public void hide(bool animated) {
		
		stopFuses();
		if (animated) {
			StartCoroutine(Anims.fadeOut(background, animSpeed));
			StartCoroutine(Anims.scale(popupWindow.transform, 1.0f, 0.3f, animSpeed * 1.1f, 0.0f, Anims.Modes.EaseIn, () => {
				gameObject.SetActive(false);
			}));
			
		}
		else {
			gameObject.SetActive(false);
		}
	}

	public void saveGame() {
		
		// Pushing the timestamp forward again means a double tap triggers the action once.
		if (inputDelayUntil > Time.timeSinceLevelLoad) return;
		inputDelayUntil = Time.timeSinceLevelLoad + inputDelayMax;
		
		// The view starts hiding before the delegate is told, so the delegate's work begins while
		// the popup animates out.
		hide(true);
		
		if (gameDelegate != null) {
			gameDelegate.saveGame();
		}
		
	}
	
	public void newGame() {
			
		if (inputDelayUntil > Time.timeSinceLevelLoad) return;
		inputDelayUntil = Time.timeSinceLevelLoad + inputDelayMax;

		hide(true);

		if (gameDelegate != null) {
			gameDelegate.startNewGame();
		}
		
	}
	
	public void exitGame() {
		
		if (inputDelayUntil > Time.timeSinceLevelLoad) return;
		inputDelayUntil = Time.timeSinceLevelLoad + inputDelayMax;
		
		hide(true);

		if (gameDelegate != null) {
			gameDelegate.exitGame();
		}
		else {
			// With no delegate, exiting falls back to loading the home scene with a black
			// transition.
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1.0f));
		}
		
	}
	
}
