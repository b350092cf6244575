/*
 * Plays the end-of-game score summary for the chess mode, adding a move-bonus row to the shared
 * summary view. Show hides every row, prepares the buttons and title, then starts the showFull
 * coroutine. showFull fills in every value up front, then reveals the rows one at a time, each
 * with its own sound. Every wait is a multiple of animSpeed, so that one field sets the length of
 * the whole reveal. Buttons and fuses come last, after the final row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class ChessScoreSummaryView : ScoreSummaryView 
{
  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------

  // Components
  [FoldoutGroup("Refs")] public Text moveValue;
  [FoldoutGroup("Refs")] public Text moveLabel;

  // ---------------------------------------------------------------------------
  // LIFECYCLE
  // ---------------------------------------------------------------------------
  public virtual void Show(IGameControllerDelegate del,
                           GameSession.EndGameReason reason,
                           int finalScore, int scoreFromTime, int scoreFromMoves,
                           int highScore=0, int topScoreToday=0)
  {
    gameDelegate = del;

    // reset
    hideComponents();
    setupButton();
    setTitle(reason);

    StartCoroutine(showFull(finalScore,  scoreFromTime, scoreFromMoves, highScore, topScoreToday));
  }
  
  protected override void hideComponents()
  {
    base.hideComponents();

    // The move row fields belong to this subclass only, so they are hidden here after the base
    // class hides its own rows.
    Tools.Hide(moveValue);
    Tools.Hide(moveLabel);
  }

  public IEnumerator showFull(int finalScore,
                              int scoreFromTime,
                              int scoreFromMoves,
                              int highScore=0,
                              int topScoreToday=0)
  {
    // The base score row shows whatever part of the final score came from neither time nor moves;
    // a final of 1,500 with 300 from time and 200 from moves shows 1,000.
    var extra = finalScore - scoreFromTime - scoreFromMoves;

    // initialize content
    finalValue.text     = Formatter.commaSep(finalScore);
    timeValue.text      = Formatter.commaSep(scoreFromTime);
    moveValue.text      = Formatter.commaSep(scoreFromMoves);
    scoreValue.text     = Formatter.commaSep(extra);
    dayScoreValue.text  = Formatter.commaSep(topScoreToday);
    highScoreValue.text = Formatter.commaSep(highScore);

    // intro sequence, fade in background and background card
    var delay = 0f;
    StartCoroutine(Anims.fadeIn(background, animSpeed));
    StartCoroutine(Anims.fadeIn(popupWindow, animSpeed));
    StartCoroutine(Anims.scale(popupWindow.transform, 0.3f, 1f, springSpeed, 0f, Anims.Modes.SpringTight));
    // Waits half the fade time plus springSpeed before the first row starts.
    yield return new WaitForSeconds((animSpeed*0.5f) + springSpeed);

    // staggered
    // base score
    audioModel.Play(audioModel.baseScoreRow);
    StartCoroutine(Anims.fadeIn(scoreLabel, animSpeed));
    // Each value fades in a third of animSpeed after its label, and each row waits 1.5 × animSpeed
    // before the next; with animSpeed 0.4 the value starts about 0.13 s in and the next row at 0.6
    // s.
    StartCoroutine(Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f));
    yield return new WaitForSeconds((animSpeed*1.5f));

    // card count multiplier
    if (cardsValue != null)
    {
      // Optional row: when no card value is assigned, its sound and wait are skipped and the time
      // bonus follows directly.
      audioModel.Play(audioModel.bonusRow);
      StartCoroutine(Anims.fadeIn(cardsLabel, animSpeed));
      StartCoroutine(Anims.fadeIn(cardsValue, animSpeed, animSpeed * 0.333f));
      yield return new WaitForSeconds((animSpeed*1.5f));
    }

    // time bonus
    audioModel.Play(audioModel.bonusRow);
    StartCoroutine(Anims.fadeIn(timeLabel, animSpeed));
    StartCoroutine(Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f));
    yield return new WaitForSeconds((animSpeed*1.5f));

    // move bonus
    audioModel.Play(audioModel.bonusRow);
    StartCoroutine(Anims.fadeIn(moveLabel, animSpeed));
    // The separator sound and slide start from the move value's completion callback, so they
    // follow the end of that fade rather than the row's wait.
    StartCoroutine(Anims.fadeIn(moveValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, delegate {
      // separator
      audioModel.Play(audioModel.separatorRow);
      StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed, 0f, Anims.Modes.EaseOut));
    }));
    yield return new WaitForSeconds((animSpeed*1.5f));

    // hide the separator
    finalSeparator.color = Colors.alpha(finalSeparator.color, 0f);
    yield return new WaitForSeconds(animSpeed);

    // final value
    audioModel.Play(audioModel.finalScoreRow);
    StartCoroutine(Anims.fadeIn(finalLabel, animSpeed));
    StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f));
    yield return new WaitForSeconds((animSpeed*1.5f));

    // day score
    if (dayScoreLabel != null) // only for games that show day score
    {
      // A score equal to today's top counts as new, so a tie gets the yellow tint and the NEW
      // marker.
      if (finalScore >= topScoreToday)
      {
        // Colours are set before the fade-in starts, so the row appears already tinted.
        dayScoreLabel.color = Colors.yellowLt(0);
        dayScoreValue.color = Colors.yellowLt(0);
        dayScoreNew.color   = Colors.yellowLt(0);
        StartCoroutine(Anims.fadeIn(dayScoreNew, animSpeed, animSpeed * 0.666f));
        audioModel.Play(audioModel.highScoreRowNew);
      }
      else
      {
        dayScoreLabel.color = Colors.grayVeryLight(0);
        dayScoreValue.color = Colors.grayVeryLight(0);
        dayScoreNew.color   = Colors.grayVeryLight(0);
        audioModel.Play(audioModel.highScoreRowOld);
      }

      StartCoroutine(Anims.fadeIn(dayScoreLabel, animSpeed));
      StartCoroutine(Anims.fadeIn(dayScoreValue, animSpeed, animSpeed * 0.333f));
      yield return new WaitForSeconds((animSpeed*1.5f));
    }

    // high score
    if (finalScore >= highScore)
    {
      // Same >= rule as the day row: a final of 800 against a best of 800 shows as a new high
      // score.
      highScoreLabel.color = Colors.yellowLt(0);
      highScoreValue.color = Colors.yellowLt(0);
      highScoreNew.color   = Colors.yellowLt(0);
      StartCoroutine(Anims.fadeIn(highScoreNew, animSpeed, animSpeed * 0.666f));
      audioModel.Play(audioModel.highScoreRowNew);
    } 
    else
    {
      highScoreLabel.color = Colors.grayVeryLight(0);
      highScoreValue.color = Colors.grayVeryLight(0);
      highScoreNew.color   = Colors.grayVeryLight(0);
      audioModel.Play(audioModel.highScoreRowOld);
    }

    StartCoroutine(Anims.fadeIn(highScoreLabel, animSpeed));
    StartCoroutine(Anims.fadeIn(highScoreValue, animSpeed, animSpeed * 0.333f));
    yield return new WaitForSeconds((animSpeed*1.5f));

    // buttons
    if (submitBtn != null && submitBtn.gameObject.activeInHierarchy)
    {
      // Only buttons that are assigned and active in the hierarchy are faded in; the others are
      // left untouched.
      StartCoroutine(Anims.fadeIn(submitBtn.gameObject, animSpeed, delay));
    }
    if (restartBtn != null && restartBtn.gameObject.activeInHierarchy)
    {
      StartCoroutine(Anims.fadeIn(restartBtn.gameObject, animSpeed, delay));
    }
    if (quitBtn != null && quitBtn.gameObject.activeInHierarchy)
    {
      StartCoroutine(Anims.fadeIn(quitBtn.gameObject, animSpeed, delay));
    }

    // Fuses start only after the last row's wait, once the whole summary is on screen.
    startFuses(delay);
  }


}
