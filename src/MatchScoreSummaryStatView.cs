/*
 * Shows the score breakdown on the match summary. prepareView stores the session and end reason,
 * fills the score labels, colours the move pips and picks which goal check marks are active. It
 * then hides the rows and zeroes the check-mark and pip scales. The show coroutine reveals the
 * window and rows one by one with fades and a row sound, pops the pips in with staggered scale
 * animations, and finally scales in only the active check marks. prepareView must run before show,
 * which reads movesUsed and the active flags it leaves behind.
 */
using Sirenix.OdinInspector;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MatchScoreSummaryStatView : MonoBehaviour
{
    
    #region Public properties

    [FoldoutGroup("Refs")]
    public SummaryAudioModel audioModel;

    [FoldoutGroup("Stats Window")]
    public GameObject statsWindow;

    [FoldoutGroup("Stats Window")]
    public TMP_Text labelBase;
    [FoldoutGroup("Stats Window")]
    public TMP_Text labelPups;
    [FoldoutGroup("Stats Window")]
    public TMP_Text labelComboPups;
    [FoldoutGroup("Stats Window")]
    public TMP_Text labelMoves;
    [FoldoutGroup("Stats Window")]
    public TMP_Text labelMoveBonus;

    [FoldoutGroup("Stats Window")]
    public GameObject parentStatTitleBase;
    [FoldoutGroup("Stats Window")]
    public GameObject parentStatBase;

    [FoldoutGroup("Stats Window")]
    public GameObject parentStatPups;
    [FoldoutGroup("Stats Window")]
    public GameObject parentStatComboPups;

    [FoldoutGroup("Stats Window")]
    public GameObject parentStatTitleBonus;
    [FoldoutGroup("Stats Window")]
    public GameObject parentStatMoves;
    [FoldoutGroup("Stats Window")]
    public GameObject parentMoveRemain;
    [FoldoutGroup("Stats Window")]
    public GameObject parentMoveBonus;
    /// <summary>
    /// Needs at least 25 entries: each pip stands for two moves, and setLabels and show both index
    /// pips 0 to 24.
    /// </summary>
    [FoldoutGroup("Stats Window")]
    public Image[] parentMovePips;

    /// <summary>
    /// Row holding the three goal pairs below; each pair has a parent that setLabels activates and
    /// a check mark whose scale show grows from 0 to 1.
    /// </summary>
    [FoldoutGroup("Stats Window")]
    public GameObject parentStatGoal;
    // Goal completion
    [FoldoutGroup("Stats Window")]
    public Transform parentGoal1, transformGoal1;
    [FoldoutGroup("Stats Window")]
    public Transform parentGoal2, transformGoal2;
    [FoldoutGroup("Stats Window")]
    public Transform parentGoal3, transformGoal3;
    /// <summary>
    /// Used pips take colorPipUsed and the rest colorPipRemain.
    /// </summary>
    [FoldoutGroup("Stats Window")]
    //Pip states
    public Color colorPipUsed = Colors.gray();
    [FoldoutGroup("Stats Window")]
    public Color colorPipRemain = Colors.green();

    #endregion

    #region Private properties

    /// <summary>
    /// Set by prepareView; setLabels reads every score from it, so it must be assigned before
    /// setLabels runs.
    /// </summary>
    MatchGameSession game = null;
    GameSession.EndGameReason reason;
    /// <summary>
    /// Fade durations: animSpeed for the window and move row, animSpeedFast for the
    /// remaining-moves, move-bonus and goal rows, and animSpeedScores for the title and score rows.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float animSpeed = 0.3f;
    [FoldoutGroup("Animation")]
    public float animSpeedFast = 0.2f;
    [FoldoutGroup("Animation")]
    public float animSpeedScores = 0.05f;

    [FoldoutGroup("Animation")]
    public float statMoveDelay = 0.333f;
    [FoldoutGroup("Animation")]
    public float statGoalDelay = 0.333f;
    /// <summary>
    /// Wait after each active check mark starts scaling; checkScaleTime is the length of that scale
    /// animation.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float checkScaleDelay = 0.25f;
    [FoldoutGroup("Animation")]
    public float checkScaleTime = 0.7f;
    [FoldoutGroup("Animation")]
    public Anims.Modes checkScaleMode = Anims.Modes.Spring;


    /// <summary>
    /// Gap between starting successive pips; used pips grow to pipUsedScale and remaining ones to
    /// pipScale, each with its own time and mode.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float pipAnimDelay = 0.05f;
    [FoldoutGroup("Animation")]
    public float pipAnimTime = 0.7f;
    [FoldoutGroup("Animation")]
    public Vector2 pipUsedScale = Vector2.one;
    [FoldoutGroup("Animation")]
    public Vector2 pipScale = Vector2.one;
    [FoldoutGroup("Animation")]
    public Anims.Modes pipAnimMode = Anims.Modes.Spring;

    [FoldoutGroup("Animation")]
    public float pipUsedAnimTime = 0.7f;
    [FoldoutGroup("Animation")]
    public Anims.Modes pipUsedAnimMode = Anims.Modes.Spring;
    /// <summary>
    /// Filled by setLabels; show compares each pip's first move, twice its index, against
    /// movesUsed.
    /// </summary>
    int movesRemain = 0;
    int movesUsed = 0;

    #endregion

    #region Private methods

    /// <summary>
    /// Hides the window and all rows before show fades them in. It also zeroes the check-mark
    /// scales again, so they start at zero even though setLabels already did this.
    /// </summary>
    protected void hideComponents()
    {
        statsWindow.Hide();
        parentStatTitleBase.Hide();
        parentStatTitleBonus.Hide();
        parentStatBase.Hide();
        parentStatPups.Hide();
        parentStatComboPups.Hide();
        parentStatGoal.Hide();
        parentStatMoves.Hide();
        parentMoveRemain.Hide();
        parentMoveBonus.Hide();

        transformGoal1.localScale = Vector3.zero;
        transformGoal2.localScale = Vector3.zero;
        transformGoal3.localScale = Vector3.zero;
    }

    /// <summary>
    /// Pips walk moves 0, 2, ... 48, and a pip counts as used when its move is below movesUsed.
    /// With movesUsed 7, pips 0 to 3 (moves 0, 2, 4, 6) are used and 4 to 24 remain. Every pip
    /// scale is zeroed so show can grow it.
    /// </summary>
    private void setLabels()
    {
        labelBase.text = Formatter.commaSep(game.scoreFromClear);
        labelPups.text = Formatter.commaSep(game.scoreFromPups);
        labelComboPups.text = Formatter.commaSep(game.scoreFromComboPups);
        labelMoves.text = Formatter.commaSep(game.movesRemain);
        labelMoveBonus.text = Formatter.commaSep(game.scoreFromBonusMove);

        movesRemain = game.movesRemain;
        movesUsed = game.stageMax - movesRemain;
        int pipIndex = 0;
        for (int move = 0; move < 50; move +=2)
        {
            parentMovePips[pipIndex].transform.localScale = Vector3.zero;
            if (move < movesUsed)
            {
                parentMovePips[pipIndex].color = colorPipUsed;
            }
            else
            {
                parentMovePips[pipIndex].color = colorPipRemain;
            }
            pipIndex++;
        }
        // Set goal graphics
        // Start them all hidden/zeroed for anim later
        transformGoal1.localScale = Vector3.zero;
        transformGoal2.localScale = Vector3.zero;
        transformGoal3.localScale = Vector3.zero;

        if (parentGoal1 != null)
        {
            parentGoal1.gameObject.Activate();
            parentGoal2.gameObject.Activate();
            parentGoal3.gameObject.Activate();
        }
        // A Manual end hides every check mark and Complete shows all three. Any other reason shows
        // the first, plus the second when at least one sub-goal was scored; in that branch the
        // third is never shown.
        if (this.reason == GameSession.EndGameReason.Manual)
        {
            transformGoal1.gameObject.Deactivate();
            transformGoal2.gameObject.Deactivate();
            transformGoal3.gameObject.Deactivate();
        }
        else if (this.reason == GameSession.EndGameReason.Complete)
        {
            transformGoal1.gameObject.Activate();
            transformGoal2.gameObject.Activate();
            transformGoal3.gameObject.Activate();
        }
        else
        {
            if (game.goalScored1 || game.goalScored2 || game.goalScored3)
            {
                transformGoal1.gameObject.Activate();
                transformGoal2.gameObject.Activate();
                transformGoal3.gameObject.Deactivate();
            }
            else
            {
                transformGoal1.gameObject.Activate();
                transformGoal2.gameObject.Deactivate();
                transformGoal3.gameObject.Deactivate();
            }
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// The base block fades in title, combo power-ups, power-ups, then base, with a row sound
    /// between fades. Pip scale coroutines start without waiting, spaced pipAnimDelay apart, so
    /// show moves on after 25 delays while the last pips may still be growing.
    /// </summary>
    public System.Collections.IEnumerator show()
    {
        yield return Anims.fadeIn(statsWindow, animSpeed);

        // Scores
        yield return Anims.fadeIn(parentStatTitleBase, animSpeedScores);
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(parentStatComboPups, animSpeedScores);
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(parentStatPups, animSpeedScores);
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(parentStatBase, animSpeedScores);

        // Moves
        yield return Anims.fadeIn(parentStatTitleBonus, animSpeedScores);
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(parentStatMoves, animSpeed);
        yield return Anims.fadeIn(parentMoveRemain, animSpeedFast);
        // Pips
        var pipPause = new WaitForSeconds(pipAnimDelay);
        for (int pip = 0; pip < 25; pip++)
        {
            if (pip * 2 < movesUsed)
            {
                StartCoroutine(Anims.scale2(parentMovePips[pip].transform, Vector2.zero, pipUsedScale, pipUsedAnimTime, 0, 
                    this.pipUsedAnimMode));
            }
            else
            {
                StartCoroutine(Anims.scale2(parentMovePips[pip].transform, Vector2.zero, pipScale, pipAnimTime, 0, 
                    this.pipAnimMode));
            }
            yield return pipPause;
        }
        yield return Anims.fadeIn(parentMoveBonus, animSpeedFast);

        // Goal
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(parentStatGoal, animSpeedFast);

        // Inactive check marks add no delay; show ends checkScaleDelay after the last active one
        // starts, possibly before it finishes scaling.
        if (transformGoal1.gameObject.activeSelf)
        {
            StartCoroutine(Anims.scale(transformGoal1, 0, 1, checkScaleTime,0, this.checkScaleMode));
            yield return new WaitForSeconds(checkScaleDelay);
        }
        if (transformGoal2.gameObject.activeSelf)
        {
            StartCoroutine(Anims.scale(transformGoal2, 0, 1, checkScaleTime, 0, this.checkScaleMode));
            yield return new WaitForSeconds(checkScaleDelay);
        }
        if (transformGoal3.gameObject.activeSelf)
        {
            StartCoroutine(Anims.scale(transformGoal3, 0, 1, checkScaleTime, 0, this.checkScaleMode));
            yield return new WaitForSeconds(checkScaleDelay);
        }
    }
    #endregion

    #region Drawing

    /// <summary>
    /// setLabels must come first because it reads the session and reason just stored;
    /// hideComponents then hides the rows so show can reveal them.
    /// </summary>
    public void prepareView(MatchGameSession newGame, GameSession.EndGameReason newReason)
    {
        this.game = newGame;
        this.reason = newReason;

        // Base
        this.setLabels();

        // The show part
        this.hideComponents();
    }

    #endregion
}
