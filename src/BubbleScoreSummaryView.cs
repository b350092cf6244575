/*
 * Shows the end-of-game score popup with a per-color clear summary. The public showBubble stores
 * the scores, sets up buttons and title, fills the texts and hides every component. It then starts
 * a coroutine that reveals the rows one by one with sounds, springs in six summary bubbles in
 * sequence, and ends with the buttons and fuses. setClearedColors must run before the reveal
 * because it fills colorCleared and colorsCleared, which choose the bubble sounds and the clear
 * text. applyTheme swaps the panel sprite and separator colors by powerup index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BubbleScoreSummaryView : ScoreSummaryViewTMPro {

	public Image[] summaryBubbles;
	public Image titleSeparator;
	public GameObject scoreRow;
	public GameObject timeRow;
	public GameObject bubbleRow;
	public Image bubbleBG;
	public TMP_Text bubbleLabel;
	public TMP_Text bubbleValue;
	public TMP_Text bubbleSubtext;
	public TMP_Text bonusLabel;
	public TMP_Text bonusValue;
	public Image popupPanelImage;

	/// <summary>
	/// Indexed by color; true means the color is absent from the valid list. The reveal reads six
	/// entries.
	/// </summary>
	public bool[] colorCleared = new bool[6];

	private int finalScore;
	private int scoreFromTime;
	private int clearBonus;
	private int scoreFromBonus;
	private int highScore;
	private int colorsCleared;

	/// <summary>
	/// A color counts as cleared when its index is missing from validColors. Cleared bubbles dim to
	/// quarter alpha and show their first child. For example, valid {0,2,3} with six bubbles clears
	/// 1, 4 and 5, so colorsCleared is 3. summaryBubbles must not be longer than colorCleared.
	/// </summary>
	public void setClearedColors( List<int> validColors ) {
		colorsCleared = 0;
		for ( int i = 0; i < summaryBubbles.Length; i++ ) {
			if ( validColors.Contains( i ) ) {
				colorCleared[i] = false;
				summaryBubbles[i].color = Colors.white( 1f );
				summaryBubbles[i].transform.GetChild(0).gameObject.SetActive( false );
				
			} else {
				colorCleared[i] = true;
				summaryBubbles[i].color = Colors.white( 0.25f );
				summaryBubbles[i].transform.GetChild(0).gameObject.SetActive( true );
				
				colorsCleared++;
			}
		}
	}

	
	

	protected override void setTitle( GameSession.EndGameReason reason ) {
		switch ( reason ) {
			case GameSession.EndGameReason.Timeout:
				windowTitle.text = "Time's Up";
				break;
			case GameSession.EndGameReason.NoMoves:
				windowTitle.text = "Out of Space";
				break;
			case GameSession.EndGameReason.Complete:
				windowTitle.text = "Game Complete";
				break;
			default:
				windowTitle.text = "Game Over";
				;
				break;
		}
	}

	/// <summary>
	/// Each yield waits for the previous row before the next row's sound plays, so every delay
	/// scales with animSpeed.
	/// </summary>
	IEnumerator showBubble() {

		DeviceMonitor.highFPS( 10f );
		StartCoroutine( Anims.fadeIn( background, animSpeed ) );
		yield return new WaitForSeconds( animSpeed * 0.5f );

		StartCoroutine( Anims.fadeIn( popupWindow, animSpeed ) );
		StartCoroutine( Anims.scale( popupWindow.transform, 0.3f, 1f, springSpeed, 0f,
			Anims.Modes.SpringTight ) );
		yield return new WaitForSeconds( springSpeed );

		audioModel.Play( audioModel.titleRow );
		StartCoroutine( Anims.slideIn( titleSeparator, Anims.SlideDir.Left, animSpeed, 0f, Anims.Modes.EaseOut ) );
		yield return new WaitForSeconds( animSpeed );

		audioModel.Play( audioModel.baseScoreRow );
		StartCoroutine( Anims.fadeIn( scoreLabel, animSpeed ) );
		StartCoroutine( Anims.fadeIn( scoreValue, animSpeed, animSpeed * 0.333f ) );
		yield return new WaitForSeconds( animSpeed * 1.5f );
		
		// The time row is revealed only when timeValue is assigned, matching the check in
		// hideComponents.
		if ( timeValue != null ) {
			audioModel.Play( audioModel.timeRow );
			StartCoroutine( Anims.fadeIn( timeLabel, animSpeed ) );
			StartCoroutine( Anims.fadeIn( timeValue, animSpeed, animSpeed * 0.333f ) );
			yield return new WaitForSeconds( animSpeed * 1.5f );
		}

		audioModel.Play( audioModel.bonusRow );
		StartCoroutine( Anims.fadeIn( bubbleLabel, animSpeed ) );
		StartCoroutine( Anims.fadeIn( bubbleValue, animSpeed, animSpeed * 0.333f ) );
		// After an animSpeed delay, the bubble background fades to half-alpha white.
		StartCoroutine( Anims.interp( animSpeed, animSpeed * 1f, Anims.Modes.EaseInOut, ( pct ) => {
			bubbleBG.color = Colors.white( pct * 0.5f );
		} ) );

		// The first bubble starts at 1.5 times animSpeed and each later one half an animSpeed
		// later. With animSpeed 0.4 that gives 0.6, 0.8, up to 1.6 seconds. Each plays its cleared
		// or not-cleared sound at its own start.
		float nextSummaryStartTime = animSpeed * 1.5f;
		// The fixed count of six requires summaryBubbles and colorCleared to hold at least six
		// entries.
		for ( int i = 0; i < 6; i++ ) {
			audioModel.PlayDelayed( colorCleared[i] ? audioModel.bubbleCleared : audioModel.bubbleNotCleared,
				nextSummaryStartTime );
			StartCoroutine( Anims.scale( summaryBubbles[i].transform, 0.01f, 1f, 1f, nextSummaryStartTime, Anims.Modes.Spring ) );
			nextSummaryStartTime += animSpeed * 0.5f;
		}

		// Four animSpeeds equals the last bubble's start time, e.g. 1.6 seconds at 0.4, so the
		// separator follows as the last bubble springs in.
		yield return new WaitForSeconds( animSpeed * 4f );

		audioModel.Play( audioModel.separatorRow );
		StartCoroutine( Anims.slideIn( finalSeparator, Anims.SlideDir.Left, animSpeed, 0f, Anims.Modes.EaseOut ) );
		yield return new WaitForSeconds( animSpeed );

		audioModel.Play( audioModel.finalScoreRow );
		StartCoroutine( Anims.fadeIn( bonusLabel, animSpeed ) );
		StartCoroutine( Anims.fadeIn( bonusValue, animSpeed, animSpeed * 0.333f ) );
		StartCoroutine( Anims.fadeIn( finalLabel, animSpeed ) );
		StartCoroutine( Anims.fadeIn( finalValue, animSpeed, animSpeed * 0.333f ) );
		yield return new WaitForSeconds( animSpeed * 1.5f );

		// The comparison is greater-or-equal, so tying the high score counts as new. The default
		// highScore of 0 makes any nonnegative score count.
		if ( finalScore >= highScore ) {
			audioModel.Play( audioModel.highScoreRowNew );
			highScoreNewParent.Activate();
			StartCoroutine( Anims.fadeIn( highScoreNewParent, animSpeed, animSpeed * 0.666f ) );
			StartCoroutine( Anims.fadeIn( highScoreNew, animSpeed, animSpeed * 0.666f ) );
		} else {
			audioModel.Play( audioModel.highScoreRowOld );
		}

		if ( finalScore >= highScore ) {
			StartCoroutine( Anims.fadeIn( highScoreLabel, animSpeed ) );
			StartCoroutine( Anims.fadeIn( highScoreValue, animSpeed, animSpeed * 0.333f ) );
		} else {
			// A high score that was not beaten fades only to a fixed partial alpha. Its value lags
			// the label by a third of animSpeed.
			StartCoroutine( Anims.interp( 0.3f, 0f, Anims.Modes.EaseInOut, ( t ) => {
				highScoreLabel.color = highScoreLabel.color.alpha( t * 0.58203125f );
			} ) );

			StartCoroutine( Anims.interp( 0.3f, animSpeed * 0.333f, Anims.Modes.EaseInOut, ( t ) => {
				highScoreValue.color = highScoreValue.color.alpha( t * 0.58203125f );
			} ) );
		}

		yield return new WaitForSeconds( animSpeed * 1.5f );

		// Each button fades in only if it exists and is active in the hierarchy.
		if ( submitBtn != null && submitBtn.gameObject.activeInHierarchy ) {
			StartCoroutine( Anims.fadeIn( submitBtn.gameObject, animSpeed ) );
		}

		if ( restartBtn != null && restartBtn.gameObject.activeInHierarchy ) {
			StartCoroutine( Anims.fadeIn( restartBtn.gameObject, animSpeed ) );
		}

		if ( quitBtn != null && quitBtn.gameObject.activeInHierarchy ) {
			StartCoroutine( Anims.fadeIn( quitBtn.gameObject, animSpeed ) );
		}

		startFuses( 0f );
	}

	/// <summary>
	/// Makes every revealed element invisible. Summary bubbles are scaled to zero because the
	/// reveal scales them in instead of fading them.
	/// </summary>
	protected override void hideComponents() {
		Tools.setAlpha( background, 0f );
		Tools.setAlpha( popupWindow, 0f );

		Tools.setAlpha( titleSeparator, 0f );
		Tools.setAlpha( scoreLabel, 0f );
		Tools.setAlpha( scoreValue, 0f );
		
		if ( timeValue != null ) {
			Tools.setAlpha( timeLabel, 0f );
			Tools.setAlpha( timeValue, 0f );
		}

		Tools.setAlpha( bubbleLabel, 0f );
		Tools.setAlpha( bubbleValue, 0f );
		Tools.setAlpha( bonusLabel, 0f );
		Tools.setAlpha( bonusValue, 0f );
		Tools.setAlpha( bubbleBG, 0f );

		for ( int i = 0; i < 6; i++ ) {
			summaryBubbles[i].transform.localScale = Vector3.zero;
		}

		Tools.setAlpha( finalSeparator, 0f );
		Tools.setAlpha( finalLabel, 0f );
		Tools.setAlpha( finalValue, 0f );
		Tools.setAlpha( finalSubtext, 0f );

		highScoreNewParent.Deactivate();
		Tools.setAlpha( highScoreLabel, 0f );
		Tools.setAlpha( highScoreValue, 0f );

		if ( submitBtn != null ) Tools.setAlpha( submitBtn.gameObject, 0f );
		if ( restartBtn != null ) Tools.setAlpha( restartBtn.gameObject, 0f );
		if ( quitBtn != null ) Tools.setAlpha( quitBtn.gameObject, 0f );
	}

	void setupView() {
		// The level score is the final score minus the bonus, e.g. 12,000 with a 2,000 bonus shows
		// 10,000.
		var scoreFromLevel = finalScore - scoreFromBonus;

		if ( highScoreValue != null ) {
			highScoreValue.text = Formatter.commaSep( highScore );
			// Colors are set at zero alpha because the reveal raises the alpha later.
			if ( finalScore >= highScore ) {
				highScoreLabel.color = Colors.yellowLt( 0f );
				highScoreValue.color = Colors.yellowLt( 0f );
			} else {
				highScoreLabel.color = Colors.grayVeryLight( 0f );
				highScoreValue.color = Colors.grayVeryLight( 0f );
			}
		}

		finalValue.text = Formatter.commaSep( finalScore );

		if ( timeValue != null ) {
			// A time score of zero or less shows a dash.
			if ( scoreFromTime <= 0 ) {
				timeValue.text = "-";
			} else {
				timeValue.text = "+ " + Formatter.commaSep( scoreFromTime );
			}
		}

		if ( scoreValue != null ) {
			scoreValue.text = Formatter.commaSep( scoreFromLevel );
		}

		if ( bonusValue != null ) {
			bonusValue.text = Formatter.commaSep( scoreFromBonus );
		}

		if ( bubbleValue != null ) {
			// A clear bonus of 100 or less reads "none" regardless of colorsCleared. Otherwise the
			// count from setClearedColors is shown, e.g. 2 gives "2 clear".
			if ( clearBonus <= 100 ) {
				bubbleValue.text = "none";
			} else if ( colorsCleared == 1 ) {
				bubbleValue.text = "1 clear";
			} else {
				bubbleValue.text = Formatter.commaSep(colorsCleared) + " clear";
			}
		}
		
		// Hiding comes after the texts are filled, so the reveal starts from a fully invisible
		// popup.
		hideComponents();
	}

	/// <summary>
	/// The powerup index must be within the controller's panel sprite and separator color arrays.
	/// </summary>
	public void applyTheme( int powerupIndex ) {
		popupPanelImage.sprite = BubbleCubeGameController.instance.windowPanelSprites[powerupIndex];
		titleSeparator.color = BubbleCubeGameController.instance.separatorColors[powerupIndex];
		finalSeparator.color = BubbleCubeGameController.instance.separatorColors[powerupIndex];
	}

	/// <summary>
	/// Scores are stored first because setupView and the reveal coroutine read them. highScore
	/// defaults to 0 when omitted.
	/// </summary>
	public void showBubble( IGameControllerDelegate del, GameSession.EndGameReason reason, int finalScore, int scoreFromTime,int scoreFromBonus, int clearBonus, int highScore = 0 ) {
		gameDelegate = del;
		this.finalScore = finalScore;
		this.scoreFromTime = scoreFromTime;
		this.scoreFromBonus = scoreFromBonus;
		this.clearBonus = clearBonus;
		this.highScore = highScore;
		setupButton();
		setTitle( reason );
		setupView();
		StartCoroutine( showBubble() );
	}
}
