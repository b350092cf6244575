/*
 * Shows the end-of-game summary for a backgammon session as a timed sequence of UI animations.
 * showAnimated is the entry point. It records the end reason, fills the title, score rows and
 * stats from the session, hides every animated element, then starts showSequence. showSequence
 * chains the window fade, the stats panel with its animated moves bar, the score rows and finally
 * the buttons. setTotalMovesBar works out progressMax and the fire-effect flag that showStats
 * reads later, so endGameReason must be set before it runs. The save, new-game and exit actions
 * are ignored for a short delay after the summary opens.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class BackgammonScoreSummaryView : ScoreSummaryView {
	[FoldoutGroup ("Stats Window")]
	public float progressFxThreshold = 0.8f;
	/// <summary>
	/// Replaces the inherited animSpeed in showAnimated, so every fade and wait in the sequence
	/// scales from this value.
	/// </summary>
	private float customAnimSpeed = 0.25f;
	private float inputDelayMax = 0.5f;
	/// <summary>
	/// Level-load time before which the button handlers at the end of the class do nothing;
	/// showAnimated sets it to the current time plus inputDelayMax.
	/// </summary>
	private float inputDelayUntil;

	[FoldoutGroup ("Refs")]
	public GameObject scoreWindow;

	[FoldoutGroup ("Refs")]
	public BackgammonScoreView backgammonScoreView;

	[Title ("End Game Bonuses")]
	[FoldoutGroup ("Refs")]
	public Text moveBonusValue;

	[FoldoutGroup ("Refs")]
	public Text moveBonusLabel;

	[FoldoutGroup ("Refs")]
	public GameObject bonusRow;

	[FoldoutGroup ("Stats Window")]
	public GameObject statsWindow;

	[FoldoutGroup ("Stats Window")]
	public GameObject statParentCap;
	[FoldoutGroup ("Stats Window")]
	public GameObject statParentBlock;
	[FoldoutGroup ("Stats Window")]
	public GameObject statParentGoals;
	[FoldoutGroup ("Stats Window")]
	public GameObject statParentMoves;

	[FoldoutGroup ("Stats Window")]
	public Text labelCaps;
	[FoldoutGroup ("Stats Window")]
	public Text labelBlocks;
	[FoldoutGroup ("Stats Window")]
	public Text labelGoals;
	[Title ("Total Moves")]
	[FoldoutGroup ("Stats Window")]
	public Text labelMoves;

	[FoldoutGroup ("Stats Window")]
	public Text labelProgressTitle;
	[FoldoutGroup ("Stats Window")]
	public Color colorNormal = Colors.white ();
	[FoldoutGroup ("Stats Window")]
	public Color colorFire = Colors.orangeLt ();

	[FoldoutGroup ("Stats Window")]
	public Slider imageProgress;
	[FoldoutGroup ("Stats Window")]
	public Image imageBarRemaining;
	[FoldoutGroup ("Stats Window")]
	public GameObject progressFx;
	[FoldoutGroup ("Stats Window")]
	public TMPro.TMP_Text moveBarMedal1;
	[FoldoutGroup ("Stats Window")]
	public TMPro.TMP_Text moveBarMedal2;
	[FoldoutGroup ("Stats Window")]
	public TMPro.TMP_Text moveBarMedal3;
	[FoldoutGroup ("Stats Window")]
	public TMPro.TMP_Text moveBarMedal4;
	[FoldoutGroup ("Stats Window")]
	public TMPro.TMP_Text moveBarMedal5;

	public float moveBarColorLerpSeconds = 0.05f;
	public float moveBarFillTimeSeconds = 1f;

	private float progressMax = 1f;	//in case the CPU ends the game because the CPU won,  gauge won't be complete anyway so don't show fire

	/// <summary>
	/// Move thresholds copied from the session. showStats reads indices 0 to 4 as the points where
	/// the bar changes tier, so it needs at least five entries.
	/// </summary>
	private int[] moveTiers;

	/// <summary>
	/// Set by setTotalMovesBar and read at the end of showStats to decide whether progressFx stays
	/// on.
	/// </summary>
	private bool isProgressFxNeeded;

	private GameSession.EndGameReason endGameReason;
	/// <summary>
	/// Colour fade state used by showStats: when a tier crossing changes targetBarColor, the
	/// current colour and time are captured so the fade restarts from there over
	/// moveBarColorLerpSeconds.
	/// </summary>
	private Color targetBarColor;
	private Color startBarColor;
	private float timeBarColorStarted;

	/// <summary>
	/// Puts every element that the show coroutines fade in back into its hidden state and resets
	/// the popup scale, so the sequence starts from an empty window.
	/// </summary>
	protected override void hideComponents () {

		base.hideComponents ();

		popupWindow.transform.localScale = Vector3.one;

		windowTitle.Hide ();
		scoreWindow.Hide ();
		statsWindow.Hide ();

		statParentCap.Hide ();
		statParentBlock.Hide ();
		statParentGoals.Hide ();
		statParentMoves.Hide ();

		moveBonusLabel.Hide ();
		moveBonusValue.Hide ();
	}

	/// <summary>
	/// The base score row is what remains after the time and move bonuses are removed: finalScore
	/// 1,500 with 200 from time and 300 from moves shows 1,000.
	/// </summary>
	private void setLabels (BackgammonGameSession game, int finalScore, int scoreFromTime, int scoreFromMoves, int highScore, int topScoreToday) {
		finalValue.text = Formatter.commaSep (finalScore);
		timeValue.text = Formatter.commaSep (scoreFromTime);
		moveBonusValue.text = Formatter.commaSep (scoreFromMoves);
		scoreValue.text = Formatter.commaSep (finalScore - (scoreFromTime + scoreFromMoves));

		dayScoreValue.text = Formatter.commaSep (topScoreToday);
		highScoreValue.text = Formatter.commaSep (highScore);

		labelCaps.text = Formatter.commaSep (Mathf.RoundToInt (game.playerCaps));
		labelBlocks.text = Formatter.commaSep (Mathf.RoundToInt (game.playerBlocks));
		labelGoals.text = Formatter.commaSep (Mathf.RoundToInt (game.playerGoals));

		// This must run before the colour choice below, because it recomputes progressMax from
		// this game's move count.
		setTotalMovesBar (game);

		var labelColor = progressMax <= progressFxThreshold ? colorFire : colorNormal;
		labelMoves.color = labelColor;
		labelProgressTitle.color = labelColor;
	}

	/// <summary>
	/// Resets the bar to full, with the first tier colour and only the first medal active, then
	/// works out how much of the slider range the move count leaves. With a 0 to 100 slider and 30
	/// moves, progressMax = (100 - 30) / 100 = 0.7, which is at or below the default 0.8 threshold;
	/// 120 moves clamps to 0.
	/// </summary>
	private void setTotalMovesBar (BackgammonGameSession game) {

		int turns = game.totalMoves;

		progressFx.Deactivate ();
		imageProgress.value = imageProgress.maxValue;
		imageBarRemaining.color = backgammonScoreView.colorTiers [0];
		targetBarColor = imageBarRemaining.color;
		timeBarColorStarted = 0f;
		labelMoves.text = Formatter.commaSep (turns);
		progressMax = Mathf.Clamp01 ((imageProgress.maxValue - turns) / (imageProgress.maxValue - imageProgress.minValue));

		moveTiers = game.moveTiers;

		// dont fire when game is terminated by CPU winning
		if (progressMax <= progressFxThreshold && endGameReason == GameSession.EndGameReason.Complete) {
			isProgressFxNeeded = true;
		} else {
			isProgressFxNeeded = false;
		}

		// Starting medal state: first tier active, the rest inactive. showStats then moves the
		// active medal along as the bar passes each tier.
		moveBarMedal1.color = backgammonScoreView.activeColor;
		moveBarMedal2.color = backgammonScoreView.inactiveColor;
		moveBarMedal3.color = backgammonScoreView.inactiveColor;
		moveBarMedal4.color = backgammonScoreView.inactiveColor;
		moveBarMedal5.color = backgammonScoreView.inactiveColor;
	}

	// ---------------------------------------------------------------------
	// ANIMATIONS

	public System.Collections.IEnumerator showWindow () {
		// Each yield waits for the previous fade to finish, so the background appears fully before
		// the title.
		yield return Anims.fadeIn (background, animSpeed, 0f, Anims.Modes.EaseInOut);
		yield return Anims.fadeIn (windowTitle, animSpeed, 0f, Anims.Modes.EaseInOut);
	}

	/// <summary>
	/// Reveals the score rows one at a time. Each row plays its sound, fades its label at once and
	/// its value a third of animSpeed later, then waits 1.5 animSpeed before the next row, so the
	/// fades overlap slightly but start in order.
	/// </summary>
	public System.Collections.IEnumerator showScores (bool newToday, bool newHigh) {

		yield return Anims.fadeIn (scoreWindow, animSpeed, 0f, Anims.Modes.EaseInOut);

		audioModel.Play (audioModel.baseScoreRow);
		StartCoroutine (Anims.fadeIn (scoreLabel, animSpeed, 0f, Anims.Modes.EaseInOut));
		StartCoroutine (Anims.fadeIn (scoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

		yield return new WaitForSeconds (animSpeed * 1.5f);

		audioModel.Play (audioModel.baseScoreRow);
		StartCoroutine (Anims.fadeIn (moveBonusLabel, animSpeed, 0f, Anims.Modes.EaseInOut));
		StartCoroutine (Anims.fadeIn (moveBonusValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

		yield return new WaitForSeconds (animSpeed * 1.5f);

		audioModel.Play (audioModel.bonusRow);
		StartCoroutine (Anims.fadeIn (timeLabel, animSpeed, 0f, Anims.Modes.EaseInOut));
		// The separator slides in from the completion callback of the time value fade, so it
		// follows that fade rather than the fixed waits.
		StartCoroutine (Anims.fadeIn (timeValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, () => {
			audioModel.Play (audioModel.separatorRow);
			StartCoroutine (Anims.slideIn (finalSeparator, Anims.SlideDir.Left, animSpeed, 0f, Anims.Modes.EaseOut));
		}));

		yield return new WaitForSeconds (animSpeed * 1.5f);

		finalSeparator.color = Colors.alpha (finalSeparator.color, 0f);

		yield return new WaitForSeconds (animSpeed);

		audioModel.Play (audioModel.finalScoreRow);
		StartCoroutine (Anims.fadeIn (finalLabel, animSpeed, 0f, Anims.Modes.EaseInOut));
		StartCoroutine (Anims.fadeIn (finalValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

		yield return new WaitForSeconds (animSpeed * 1.5f);

		// The day score row is optional; without its label the sequence goes straight to the high
		// score row.
		if (dayScoreLabel != null) {


			// Colours are set with zero alpha so the fades below bring them up. A new best gets
			// yellow, the fading-in new marker and its own sound; otherwise the row is light gray
			// with the old-score sound.
			if (newToday) {

				dayScoreLabel.color = Colors.yellowLt (0f);
				dayScoreValue.color = Colors.yellowLt (0f);
				dayScoreNew.color = Colors.yellowLt (0f);

				StartCoroutine (Anims.fadeIn (dayScoreNew, animSpeed, animSpeed * 0.666f, Anims.Modes.EaseInOut));
				audioModel.Play (audioModel.highScoreRowNew);
			} else {
				dayScoreLabel.color = Colors.grayVeryLight (0f);
				dayScoreValue.color = Colors.grayVeryLight (0f);
				dayScoreNew.color = Colors.grayVeryLight (0f);

				audioModel.Play (audioModel.highScoreRowOld);
			}

			StartCoroutine (Anims.fadeIn (dayScoreLabel, animSpeed, 0f, Anims.Modes.EaseInOut));
			StartCoroutine (Anims.fadeIn (dayScoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

			yield return new WaitForSeconds (animSpeed * 1.5f);
		}

		// Treated like the day row. newHigh comes from finalScore >= highScore, so a score equal
		// to the stored best also counts as new.
		if (newHigh) {
			highScoreLabel.color = Colors.yellowLt (0f);
			highScoreValue.color = Colors.yellowLt (0f);
			highScoreNew.color = Colors.yellowLt (0f);

			StartCoroutine (Anims.fadeIn (highScoreNew, animSpeed, animSpeed * 0.666f, Anims.Modes.EaseInOut));
			audioModel.Play (audioModel.highScoreRowNew);
		} else {
			highScoreLabel.color = Colors.grayVeryLight (0f);
			highScoreValue.color = Colors.grayVeryLight (0f);
			highScoreNew.color = Colors.grayVeryLight (0f);

			audioModel.Play (audioModel.highScoreRowOld);
		}

		StartCoroutine (Anims.fadeIn (highScoreLabel, animSpeed, 0f, Anims.Modes.EaseInOut));
		StartCoroutine (Anims.fadeIn (highScoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

		yield return new WaitForSeconds (animSpeed * 1.5f);
	}

	public System.Collections.IEnumerator showButtons () {

		// Only buttons that exist and are active in the hierarchy fade in, all at the same time.
		if (submitBtn != null && submitBtn.gameObject.activeInHierarchy) {
			StartCoroutine (Anims.fadeIn (submitBtn.gameObject, animSpeed, 0f, Anims.Modes.EaseInOut));
		}
		if (restartBtn != null && restartBtn.gameObject.activeInHierarchy) {
			StartCoroutine (Anims.fadeIn (restartBtn.gameObject, animSpeed, 0f, Anims.Modes.EaseInOut));
		}
		if (quitBtn != null && quitBtn.gameObject.activeInHierarchy) {
			StartCoroutine (Anims.fadeIn (quitBtn.gameObject, animSpeed, 0f, Anims.Modes.EaseInOut));
		}
		startFuses ();

		yield return new WaitForSeconds (animSpeed);
	}

	/// <summary>
	/// Fades in the stat rows one after another, then animates the moves bar over
	/// moveBarFillTimeSeconds from empty up to the move count.
	/// </summary>
	public System.Collections.IEnumerator showStats () {

		yield return Anims.fadeIn (statsWindow, animSpeed, 0f, Anims.Modes.EaseInOut);

		audioModel.Play (audioModel.baseScoreRow);
		yield return Anims.fadeIn (statParentCap, animSpeed * 0.666f, 0f, Anims.Modes.EaseInOut);
		audioModel.Play (audioModel.baseScoreRow);
		yield return Anims.fadeIn (statParentBlock, animSpeed * 0.666f, 0f, Anims.Modes.EaseInOut);
		audioModel.Play (audioModel.baseScoreRow);
		yield return Anims.fadeIn (statParentGoals, animSpeed * 0.666f, 0f, Anims.Modes.EaseInOut);
		// Started without waiting, so the moves row fades in while the bar fills.
		StartCoroutine (Anims.fadeIn (statParentMoves, animSpeed * 0.666f, 0f, Anims.Modes.EaseInOut));

		moveBarMedal1.color = backgammonScoreView.activeColor;
		moveBarMedal2.color = backgammonScoreView.expiredColor;
		moveBarMedal3.color = backgammonScoreView.expiredColor;
		moveBarMedal4.color = backgammonScoreView.expiredColor;
		moveBarMedal5.color = backgammonScoreView.expiredColor;

		float timeStart = Time.time;
		float timeEnd = Time.time + moveBarFillTimeSeconds;
		var lastVal = 0f;
		// The loop stops only after a pass whose Time.time is already past timeEnd. That pass
		// clamps the progress to 1, so the last value drawn is always the full one.
		while (Time.time <= timeEnd) {
			yield return null;

			// Example with a 0 to 100 slider and progressMax 0.7: value eases from 0 to 0.3 * 100
			// + 0 = 30, the move count.
			float value = Anims.getPct (Mathf.Clamp01 ((Time.time - timeStart) / moveBarFillTimeSeconds), 1f, Anims.Modes.EaseInOut) * (1f - progressMax) * (imageProgress.maxValue - imageProgress.minValue) + imageProgress.minValue;
			// The slider runs in reverse: value 30 shows as 0 + 100 - 30 = 70, so the bar drains
			// as moves add up.
			imageProgress.value = imageProgress.minValue + imageProgress.maxValue - value;
			var prevTargetBarColor = targetBarColor;
			// A tier is passed when value goes from at or below its threshold to above it between
			// two frames. The current medal expires, the next becomes active and the bar targets
			// the next colour, so colorTiers needs six entries. If one frame crosses several
			// thresholds, each block runs and the last one sets the colour.
			if (lastVal <= moveTiers [0] && value > moveTiers [0]) {
				moveBarMedal1.color = backgammonScoreView.expiredColor;
				moveBarMedal2.color = backgammonScoreView.activeColor;
				targetBarColor = backgammonScoreView.colorTiers [1];
			}
			if (lastVal <= moveTiers [1] && value > moveTiers [1]) {
				moveBarMedal2.color = backgammonScoreView.expiredColor;
				moveBarMedal3.color = backgammonScoreView.activeColor;
				targetBarColor = backgammonScoreView.colorTiers [2];
			}
			if (lastVal <= moveTiers [2] && value > moveTiers [2]) {
				moveBarMedal3.color = backgammonScoreView.expiredColor;
				moveBarMedal4.color = backgammonScoreView.activeColor;
				targetBarColor = backgammonScoreView.colorTiers [3];
			}
			if (lastVal <= moveTiers [3] && value > moveTiers [3]) {
				moveBarMedal4.color = backgammonScoreView.expiredColor;
				moveBarMedal5.color = backgammonScoreView.activeColor;
				targetBarColor = backgammonScoreView.colorTiers [4];
			}
			if (lastVal <= moveTiers [4] && value > moveTiers [4]) {
				moveBarMedal5.color = backgammonScoreView.expiredColor;
				targetBarColor = backgammonScoreView.colorTiers [5];
			}

			// Restarting the fade from the current colour keeps the change smooth even when a new
			// tier arrives in the middle of a fade.
			if (prevTargetBarColor != targetBarColor) {
				timeBarColorStarted = Time.time;
				startBarColor = imageBarRemaining.color;
			}
			imageBarRemaining.color = Color.Lerp (startBarColor, targetBarColor, Mathf.Clamp01 ((Time.time - timeBarColorStarted) / moveBarColorLerpSeconds));
			

			lastVal = value;
		}

		// The fire effect stays on only when setTotalMovesBar flagged it.
		if (isProgressFxNeeded) {
			progressFx.Activate ();
		} else {
			progressFx.Deactivate ();
		}
	}

	/// <summary>
	/// Picks the window title from the end reason; for NoMoves, three or more strikes reads as out
	/// of moves. showAnimated passes no strikes, so its calls use 0 and a NoMoves ending there
	/// shows "Out of Cards".
	/// </summary>
	private void setTitle (GameSession.EndGameReason reason, int strikes = 0) {
		switch (reason) {
		case GameSession.EndGameReason.Timeout:
			windowTitle.text = "Time's Up";
			break;
		case GameSession.EndGameReason.NoMoves:
			if (strikes >= 3) {
				windowTitle.text = "Out of Moves";
			} else {
				windowTitle.text = "Out of Cards";
			}
			break;
		case GameSession.EndGameReason.Complete:
			windowTitle.text = "Game Complete";
			break;
		default:
			windowTitle.text = "Game Over";
			break;
		}
	}

	/// <summary>
	/// Order matters. Labels and bar state are filled before hideComponents hides them, and
	/// animSpeed is replaced before the sequence starts so every fade uses customAnimSpeed. Stats
	/// are always shown when the summary opens from here.
	/// </summary>
	public void showAnimated (IGameControllerDelegate del, GameSession.EndGameReason reason, BackgammonGameSession game, int finalScore, int scoreFromTime, int scoreFromMoves, int highScore, int topScoreToday) {

		gameDelegate = del;
		// Button presses that arrive within inputDelayMax seconds of opening are ignored by the
		// overrides below.
		inputDelayUntil = Time.timeSinceLevelLoad + inputDelayMax;
		endGameReason = reason; // <-- do this before calling setTotalMovesBar()

		setupButton ();
		setTitle (reason);
		setLabels (game, finalScore, scoreFromTime, scoreFromMoves, highScore, topScoreToday);

		hideComponents ();

		animSpeed = customAnimSpeed;

		// A score equal to today's top or to the all-time high counts as new, so a tie also gets
		// the highlighted row.
		StartCoroutine (showSequence (true, finalScore >= topScoreToday, finalScore >= highScore));
	}

	/// <summary>
	/// Runs the stages strictly in order by yielding each nested coroutine. The stats window is
	/// switched on or off before anything fades.
	/// </summary>
	private System.Collections.IEnumerator showSequence (bool shouldShowStats = false, bool newToday = false, bool newHigh = false) {

		if (shouldShowStats) {
			statsWindow.Activate ();
		} else {
			statsWindow.Deactivate ();
		}

		yield return showWindow ();
		if (shouldShowStats) {
			yield return showStats ();
		}

		yield return showScores (newToday, newHigh);

		yield return showButtons ();

	}

	// ---------------------------------------------------------------------
	// CONTROLS

	public override void saveGame () {
		// Presses before inputDelayUntil are dropped, not queued; newGame and exitGame use the
		// same check.
		if (inputDelayUntil <= Time.timeSinceLevelLoad) {
			base.saveGame ();
		}
	}

	public override void newGame () {
		if (inputDelayUntil <= Time.timeSinceLevelLoad) {
			base.newGame ();
		}
	}

	public override void exitGame () {
		if (inputDelayUntil <= Time.timeSinceLevelLoad) {
			base.exitGame ();
		}
	}
}
