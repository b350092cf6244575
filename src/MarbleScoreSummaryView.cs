/*
 * Runs the end-of-round summary. showAnimated fills every label and hides all parts, then starts
 * one coroutine that reveals the window, the bonus stats, the score rows and the buttons in that
 * order, with a sound cue per row. The three button handlers share inputDelayUntil, which is set
 * when the summary opens, and ignore presses until it passes. Timing comes from animSpeed, which
 * showAnimated overrides with customAnimSpeed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class MarbleScoreSummaryView : ScoreSummaryView
{
    [FoldoutGroup("Refs")]
    public GameObject scoreWindow;

    /// <summary>
    /// The Time.timeSinceLevelLoad value before which save, new game and exit presses are dropped.
    /// </summary>
    float inputDelayUntil;

    [FoldoutGroup("Stats Window")]
    public TMP_Text chainScoreLabel,comboScoreLabel,gapScoreLabel,pathScoreLabel;

    [FoldoutGroup("Stats Window")]
    public GameObject statsWindow,statParentChain,statParentCombo,statParentGap,statParentPath;

    protected override void hideComponents()
    {
        base.hideComponents();

        popupWindow.transform.localScale = Vector3.one;

        Tools.Hide(windowTitle);
        Tools.Hide(scoreWindow);
        Tools.Hide(statsWindow);
        Tools.Hide(statParentChain);
        Tools.Hide(statParentCombo);
        Tools.Hide(statParentGap);
        Tools.Hide(statParentPath);
    }

    void setLabels(MarbleGameSession game,int finalScore, int highScore, int topScoreToday)
    {
       
        finalValue.text = Formatter.commaSep(finalScore);

        dayScoreValue.text = Formatter.commaSep(topScoreToday);
        highScoreValue.text = Formatter.commaSep(highScore);


        // Each bonus is rounded on its own, the same way it is subtracted below, so the shown rows
        // add up exactly to the final value.
        chainScoreLabel.text = Formatter.commaSep(Mathf.RoundToInt(game.playerChainBonus));
        comboScoreLabel.text = Formatter.commaSep(Mathf.RoundToInt(game.playerComboBonus));
        gapScoreLabel.text = Formatter.commaSep(Mathf.RoundToInt(game.playerGapShotBonus));
        pathScoreLabel.text = Formatter.commaSep(Mathf.RoundToInt(game.pathBonus));
        // The base score is what remains after the four rounded bonuses. A final of 5000 with
        // bonuses 1200.4, 300, 250 and 99.6 shows 1200, 300, 250 and 100, leaving 3150.
        scoreValue.text = Formatter.commaSep(finalScore - Mathf.RoundToInt(game.playerChainBonus) - Mathf.RoundToInt(game.playerComboBonus) - Mathf.RoundToInt(game.playerGapShotBonus) - Mathf.RoundToInt(game.pathBonus));
    }

    public IEnumerator showScores(bool newToday, bool newHigh)
    {
        // Each row waits 1.5 × animSpeed before the next starts, which is 0.375 seconds at the
        // 0.25 speed showAnimated sets. Values start fading a third of animSpeed after their
        // labels.
        yield return Anims.fadeIn(scoreWindow, animSpeed);
        audioModel.Play(audioModel.baseScoreRow);
        StartCoroutine(Anims.fadeIn(scoreLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f));
        yield return new WaitForSeconds(animSpeed * 1.5f);

        /* BONUS */
        audioModel.Play(audioModel.bonusRow);
        StartCoroutine(Anims.fadeIn(timeLabel, animSpeed));
        // The bonus row uses the time label and value. The separator slides in only when the
        // value's fade completes, through this callback.
        StartCoroutine(Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, () =>
        {
            audioModel.Play(audioModel.separatorRow);
            StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed));
        }));

        yield return new WaitForSeconds(animSpeed * 1.5f);
        finalSeparator.color = Colors.alpha(finalSeparator.color, 0f);
        yield return new WaitForSeconds(animSpeed * 1f);

        /* FINAL */
        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(finalLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f));
        yield return new WaitForSeconds(animSpeed * 1.5f);

        // The day-best row is optional: without its label, the row, its sound and its wait are all
        // skipped.
        if(dayScoreLabel != null)
        {
            // Row colors are set before the fade, so the row appears yellow for a new day best and
            // light gray otherwise. dayScoreNew is faded in only in the first case.
            if (newToday)
            {
                dayScoreLabel.color = Colors.yellowLt(0f);
                dayScoreValue.color = Colors.yellowLt(0f);
                dayScoreNew.color = Colors.yellowLt(0f);
                StartCoroutine(Anims.fadeIn(dayScoreNew, animSpeed, animSpeed * 0.666f));
                audioModel.Play(audioModel.highScoreRowNew);
            }
            else
            {
                dayScoreLabel.color = Colors.grayVeryLight(0f);
                dayScoreValue.color = Colors.grayVeryLight(0f);
                dayScoreNew.color = Colors.grayVeryLight(0f);
                audioModel.Play(audioModel.highScoreRowOld);
            }

            StartCoroutine(Anims.fadeIn(dayScoreLabel, animSpeed));
            StartCoroutine(Anims.fadeIn(dayScoreValue, animSpeed, animSpeed * 0.333f));
            yield return new WaitForSeconds(animSpeed * 1.5f);
        }

        if (newHigh)
        {
            highScoreLabel.color = Colors.yellowLt(0f);
            highScoreValue.color = Colors.yellowLt(0f);
            highScoreNew.color = Colors.yellowLt(0f);
            StartCoroutine(Anims.fadeIn(highScoreNew, animSpeed, animSpeed * 0.666f));
            audioModel.Play(audioModel.highScoreRowNew);
        }
        else
        {
            highScoreLabel.color = Colors.grayVeryLight(0f);
            highScoreValue.color = Colors.grayVeryLight(0f);
            highScoreNew.color = Colors.grayVeryLight(0f);
            audioModel.Play(audioModel.highScoreRowOld);
        }

        StartCoroutine(Anims.fadeIn(highScoreLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(highScoreValue, animSpeed, animSpeed * 0.333f));
        yield return new WaitForSeconds(animSpeed * 1.5f);
    }

    public IEnumerator showButtons()
    {
        // Only buttons that exist and are active in the hierarchy are faded in, so buttons turned
        // off elsewhere stay off.
        if(submitBtn != null && submitBtn.gameObject.activeInHierarchy)
        {
            StartCoroutine(Anims.fadeIn(submitBtn.gameObject, animSpeed));
        }

        if (restartBtn != null && restartBtn.gameObject.activeInHierarchy)
        {
            StartCoroutine(Anims.fadeIn(restartBtn.gameObject, animSpeed));
        }

        if (quitBtn != null && quitBtn.gameObject.activeInHierarchy)
        {
            StartCoroutine(Anims.fadeIn(quitBtn.gameObject, animSpeed));
        }

        startFuses();
        yield return new WaitForSeconds(animSpeed);
    }
    
    public IEnumerator showStats()
    {
        // Stat rows appear one after another, and each fade is awaited. The path row's fade is
        // only started, so showScores begins while it is still running.
        yield return Anims.fadeIn(statsWindow, animSpeed);
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(statParentChain, animSpeed * 0.666f);
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(statParentCombo, animSpeed * 0.666f);
        audioModel.Play(audioModel.baseScoreRow);
        yield return Anims.fadeIn(statParentGap, animSpeed * 0.666f);
        audioModel.Play(audioModel.baseScoreRow);
        StartCoroutine(Anims.fadeIn(statParentPath, animSpeed * 0.666f));
    }

    public IEnumerator showWindow()
    {
        yield return Anims.fadeIn(background, animSpeed);
        yield return Anims.fadeIn(windowTitle, animSpeed);
    }

    /// <summary>
    /// Hides the inherited setTitle. showAnimated passes no strikes, so there a NoMoves ending
    /// always takes the branch for fewer than three strikes.
    /// </summary>
    private new void setTitle(GameSession.EndGameReason reason, int strikes = 0)
    {
        switch (reason)
        {
            case GameSession.EndGameReason.Timeout:
                this.windowTitle.text = "Time's Up";
                break;
            case GameSession.EndGameReason.NoMoves:
                if (strikes >= 3)
                    this.windowTitle.text = "Out of Moves";
                else
                    this.windowTitle.text = "Out of Cards";
                break;
            case GameSession.EndGameReason.Complete:
                this.windowTitle.text = "Game Complete";
                break;
            default:
                this.windowTitle.text = "Game Over";
                break;
        }
    }

    /// <summary>
    /// customAnimSpeed replaces animSpeed for this summary. inputDelayMax is how many seconds
    /// presses stay blocked after opening.
    /// </summary>
    float customAnimSpeed = 0.25f, inputDelayMax = 0.5f;

    public void showAnimated(IGameControllerDelegate del, GameSession.EndGameReason reason, MarbleGameSession game, int finalScore, int highScore, int topScoreToday)
    {
        this.gameDelegate = del;
        // A summary shown 12.0 seconds into the level answers presses from 12.5 seconds.
        this.inputDelayUntil = Time.timeSinceLevelLoad + inputDelayMax;

        setupButton();
        setTitle(reason);
        // Labels are filled before the parts are hidden, so every text is final before any fade
        // reveals it.
        setLabels(game, finalScore, highScore, topScoreToday);
        hideComponents();

        animSpeed = customAnimSpeed;

        // Ties count as new: a final score equal to today's best or to the high score gets the
        // highlighted row. Stats are always shown from this path.
        StartCoroutine(showSequence(true, finalScore >= topScoreToday, finalScore >= highScore));
    }

    IEnumerator showSequence(bool shouldShowStats, bool newToday , bool newHigh )
    {
        // The stats window is switched on or off before any reveal, so showStats has an active
        // object to fade in.
        if (shouldShowStats)
            statsWindow.Activate();
        else
            statsWindow.Deactivate();

        yield return showWindow();
        if (shouldShowStats)
        {
            yield return showStats();
        }
        yield return showScores(newToday, newHigh);
        yield return showButtons();
    }

    public override void saveGame()
    {
        // Presses before inputDelayUntil are dropped, not queued. The same check guards newGame
        // and exitGame.
        if (this.inputDelayUntil <= Time.timeSinceLevelLoad)
            base.saveGame();
    }

    public override void newGame()
    {
        if (this.inputDelayUntil <= Time.timeSinceLevelLoad)
            base.newGame();
    }

    public override void exitGame()
    {
        if (this.inputDelayUntil <= Time.timeSinceLevelLoad)
            base.exitGame();
    }

}
