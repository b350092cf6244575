/*
 * Shows an end-of-game score summary popup that reveals its rows one after another and then offers
 * buttons. show stores the delegate, makes every element transparent, picks which buttons are
 * active, sets the title, and starts the showFull coroutine. showFull staggers fades, a spring
 * scale and row sounds with WaitForSeconds pauses. It then fades in only the buttons left active
 * and starts fuses on them. The action methods hide the view first and then pass the chosen action
 * to the delegate, and hide stops all fuses before fading out or deactivating the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using TMPro;
using Sirenix.OdinInspector;

//---------------------------------------------------------------------------
// Super21: game player wins score summary time
//---------------------------------------------------------------------------

public class ScoreSummaryViewTMPro : MonoBehaviour
{
    //---------------------------------------------------------------------------
    // delegate
    //---------------------------------------------------------------------------
    #region Public Properties
    public IGameControllerDelegate gameDelegate;
    #endregion
    //---------------------------------------------------------------------------
    // audio
    //---------------------------------------------------------------------------
    #region Public Visibles
    [FoldoutGroup("Refs")]
    public SummaryAudioModel audioModel;
    #endregion
    //---------------------------------------------------------------------------
    // refs
    //---------------------------------------------------------------------------
    #region Public Visibles
    [FoldoutGroup("Refs")]
    public GameObject background;
    [FoldoutGroup("Refs")]
    public GameObject popupWindow;
    [FoldoutGroup("Refs")]
    public TMP_Text windowTitle;
    [FoldoutGroup("Refs")]
    public TMP_Text scoreValue;
    [FoldoutGroup("Refs")]
    public TMP_Text scoreLabel;
    [FoldoutGroup("Refs")]
    public TMP_Text timeValue;
    [FoldoutGroup("Refs")]
    public TMP_Text timeLabel;
    [FoldoutGroup("Refs")]
    public TMP_Text timeSubtext;
    [FoldoutGroup("Refs")]
    public TMP_Text cardsValue;
    [FoldoutGroup("Refs")]
    public TMP_Text cardsLabel;
    [FoldoutGroup("Refs")]
    public Image finalSeparator;
    [FoldoutGroup("Refs")]
    public TMP_Text finalValue;
    [FoldoutGroup("Refs")]
    public TMP_Text finalLabel;
    [FoldoutGroup("Refs")]
    public TMP_Text finalSubtext;
    /// <summary>
    /// When false, showFull does not fade the final subtext in and instead sets it to fully
    /// transparent white.
    /// </summary>
    [FoldoutGroup("Refs")]
    public bool showFinalSubtext;
    /// <summary>
    /// When false, showFull skips the base score and time rows and goes straight to the separator
    /// and the final score.
    /// </summary>
    [FoldoutGroup("Refs")]
    public bool showStages = true;
    [FoldoutGroup("Refs")]
    public TMP_Text dayScoreValue;
    [FoldoutGroup("Refs")]
    public TMP_Text dayScoreLabel;
    [FoldoutGroup("Refs")]
    public TMP_Text dayScoreNew;
    /// <summary>
    /// Deactivated by hideComponents and activated again only when the final score reaches today's
    /// top score.
    /// </summary>
    [FoldoutGroup("Refs")]
    public GameObject dayScoreNewParent;
    [FoldoutGroup("Refs")]
    public TMP_Text highScoreValue;
    [FoldoutGroup("Refs")]
    public TMP_Text highScoreLabel;
    [FoldoutGroup("Refs")]
    public TMP_Text highScoreNew;
    /// <summary>
    /// Deactivated by hideComponents and activated again only when the final score reaches the high
    /// score.
    /// </summary>
    [FoldoutGroup("Refs")]
    public GameObject highScoreNewParent;
    [FoldoutGroup("Refs")]
    public Button submitBtn;
    [FoldoutGroup("Refs")]
    public Button quitBtn;
    [FoldoutGroup("Refs")]
    public Button restartBtn;
    #endregion

    //---------------------------------------------------------------------------
    // button setup
    //---------------------------------------------------------------------------
    protected void setupButton()
    {
        // if match mode, we want to show submit lets encourage enrollment
        if (MultiplayerModel.IsMatchInProgress())
        {
            // During a match only submit stays active; showFull later fades in and fuses only
            // active buttons, so this choice decides what the player sees.
            if (submitBtn != null) submitBtn.gameObject.SetActive(true);
            if (restartBtn != null) restartBtn.gameObject.SetActive(false);
            if (quitBtn != null) quitBtn.gameObject.SetActive(false);
        }
        else
        {
            if (submitBtn != null) submitBtn.gameObject.SetActive(false);
            if (restartBtn != null) restartBtn.gameObject.SetActive(true);
            if (quitBtn != null) quitBtn.gameObject.SetActive(true);
        }
    }

    //---------------------------------------------------------------------------
    // fuses
    //---------------------------------------------------------------------------
    protected void startFuses(float delay=0)
    {
        // GetComponentsInChildren without includeInactive skips inactive objects, so buttons
        // turned off by setupButton get no fuse.
        var fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (fuses.Length > 0)
        {
            foreach (var fuse in fuses)
            {
                var cbtn = fuse.gameObject;
                var btn = cbtn.GetComponent<Button>();
                // A fuse with no Button on its own object is skipped.
                if (btn != null)
                {
                    // The callback handed to the fuse invokes the button's onClick listeners, so
                    // it runs the same action as a click.
                    fuse.startFuse(delay, () => btn.onClick.Invoke());
                }
            }
        }
    }
    protected void stopFuses()
    {
        // hide calls this before any fade-out starts.
        var fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (fuses.Length > 0)
        {
            foreach (var fuse in fuses)
            {
                fuse.stopFuse();
            }
        }
    }

    //---------------------------------------------------------------------------
    // views
    //---------------------------------------------------------------------------
    protected float springSpeed = 0.8f;
    /// <summary>
    /// Base fade duration, with springSpeed (0.8) used for the popup spring; most pauses in
    /// showFull are multiples of this, e.g. 0.3 * 1.5 = 0.45 s per row.
    /// </summary>
    protected float animSpeed = 0.3f;
    /// <summary>
    /// Any reason not listed here falls through to the default title.
    /// </summary>
    protected virtual void setTitle(GameSession.EndGameReason reason)
    {
        switch (reason)
        {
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
    /// <summary>
    /// Zeroes every alpha so showFull can fade each piece in from nothing; the time row is touched
    /// only when timeValue exists, and buttons only when assigned.
    /// </summary>
    protected virtual void hideComponents()
    {
        // scores
        Tools.setAlpha(background, 0);
        Tools.setAlpha(popupWindow, 0);
        Tools.setAlpha(scoreLabel, 0);
        Tools.setAlpha(scoreValue, 0);
        if (timeValue != null)
        {
            Tools.setAlpha(timeLabel, 0);
            Tools.setAlpha(timeValue, 0);
            Tools.setAlpha(timeSubtext, 0);
        }
        Tools.setAlpha(finalSeparator, 0);
        Tools.setAlpha(finalLabel, 0);
        Tools.setAlpha(finalValue, 0);
        Tools.setAlpha(finalSubtext, 0);
        Tools.setAlpha(dayScoreNew, 0);
        Tools.setAlpha(dayScoreLabel, 0);
        Tools.setAlpha(dayScoreValue, 0);
        Tools.setAlpha(highScoreNew, 0);
        Tools.setAlpha(highScoreLabel, 0);
        Tools.setAlpha(highScoreValue, 0);
        if (dayScoreNewParent != null) dayScoreNewParent.Deactivate();
        if (highScoreNewParent != null) highScoreNewParent.Deactivate();

        // buttons
        if (submitBtn != null) Tools.setAlpha(submitBtn.gameObject, 0);
        if (restartBtn != null) Tools.setAlpha(restartBtn.gameObject, 0);
        if (quitBtn != null) Tools.setAlpha(quitBtn.gameObject, 0);
    }
    protected IEnumerator showFull(int finalScore, int scoreFromStage, int stage=0, int highScore=0, int topScoreToday=0)
    {
        // The score row shows the part not earned from stages: finalScore 1,500 with
        // scoreFromStage 400 gives 1,100.
        var score = finalScore - scoreFromStage;

        // update time value
        var hideColor = Colors.white(0);
        if (dayScoreValue != null) dayScoreValue.text = Formatter.commaSep(topScoreToday);
        if (highScoreValue != null) highScoreValue.text = Formatter.commaSep(highScore);
        finalValue.text = Formatter.commaSep(finalScore);
        if (timeValue != null) timeValue.text = Formatter.commaSep(scoreFromStage);
        // The subtext is written only for a positive stage count; with stage 0 it keeps whatever
        // text it already had.
        if (timeSubtext != null && stage > 0) timeSubtext.text = Formatter.commaSep(stage) + " cleared";

        // default just show total
        if (scoreValue != null) scoreValue.text = Formatter.commaSep(score);

        // score background box and win box
        var delay = 0f;
        StartCoroutine(Anims.fadeIn(background, animSpeed, 0, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(popupWindow, animSpeed, 0, Anims.Modes.EaseInOut));
        // The popup grows from 0.3 to full scale over springSpeed while both fades run alongside
        // it.
        StartCoroutine(Anims.scale(popupWindow.transform, 0.3f, 1.0f, springSpeed, 0, Anims.Modes.SpringTight));

        // Waits for the spring plus half a fade: 0.3 * 0.5 + 0.8 = 0.95 s before the first row.
        yield return new WaitForSeconds((animSpeed * 0.5f) + springSpeed);

        // if fewer stages, skip the scoree
        if (showStages)
        {
            // score value
            if (scoreValue != null)
            {
                audioModel.Play(audioModel.baseScoreRow);
                StartCoroutine(Anims.fadeIn(scoreLabel, animSpeed, 0, Anims.Modes.EaseInOut));
                // The value starts a third of a fade after its label (0.1 s at animSpeed 0.3),
                // giving a short label-then-value cascade.
                StartCoroutine(Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));
                yield return new WaitForSeconds(animSpeed * 1.5f);
            }

            // time value
            if (timeValue != null)
            {
                audioModel.Play(audioModel.timeRow);
                StartCoroutine(Anims.fadeIn(timeLabel, animSpeed, 0, Anims.Modes.EaseInOut));
                if (timeSubtext != null)
                {
                    StartCoroutine(Anims.fadeIn(timeSubtext, animSpeed, 0, Anims.Modes.EaseInOut));
                }
                // The separator sound and slide are passed as this fade's callback, so when
                // timeValue is null the separator is not slid in on this path.
                StartCoroutine(Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, () =>
                {
                    // now the final score bits
                    audioModel.Play(audioModel.separatorRow);
                    StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed, 0, Anims.Modes.EaseOut));
                }));

                yield return new WaitForSeconds(animSpeed * 1.5f);
            }
            finalSeparator.color = finalSeparator.color.alpha(0);
        }
        else  // hide the separator, just show final score
        {
            audioModel.Play(audioModel.separatorRow);
            finalSeparator.color = finalSeparator.color.alpha(0);
            StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed, 0, Anims.Modes.EaseOut));
            yield return new WaitForSeconds(animSpeed * 1.5f);
        }

        // more about final score
        yield return new WaitForSeconds(animSpeed);
        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(finalLabel, animSpeed, 0, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));
        if (showFinalSubtext)
        {
            // Starts after two thirds of a fade so it follows the label and the value.
            StartCoroutine(Anims.fadeIn(finalSubtext, animSpeed, animSpeed * 0.666f, Anims.Modes.EaseInOut));
        }
        else if (finalSubtext != null)
        {
            finalSubtext.color = hideColor;
        }
        yield return new WaitForSeconds(animSpeed * 1.5f);

        // day high score
        if (dayScoreLabel != null)
        {
            // A tie counts as a new best: final 900 against today's top 900 takes the highlighted
            // branch. Only dayScoreLabel is null-checked, so dayScoreValue and dayScoreNew must be
            // assigned whenever it is.
            if (finalScore >= topScoreToday)
            {
                dayScoreLabel.color = Colors.yellowLt();
                dayScoreValue.color = Colors.yellowLt();
                dayScoreNew.color = Colors.yellowLt();
                StartCoroutine(Anims.fadeIn(dayScoreNew, animSpeed, animSpeed * 0.666f, Anims.Modes.EaseInOut));
                audioModel.Play(audioModel.highScoreRowNew);
                if (dayScoreNewParent != null) dayScoreNewParent.Activate();
            }
            else
            {
                dayScoreLabel.color = Colors.grayVeryLight();
                dayScoreValue.color = Colors.grayVeryLight();
                dayScoreNew.color = Colors.grayVeryLight();
                audioModel.Play(audioModel.highScoreRowOld);
            }
            StartCoroutine(Anims.fadeIn(dayScoreLabel, animSpeed, 0, Anims.Modes.EaseInOut));
            StartCoroutine(Anims.fadeIn(dayScoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));
            yield return new WaitForSeconds(animSpeed * 1.5f);
        }

        // high score
        if (finalScore >= highScore)
        {
            // This row has no null checks, so its label, value and new text must be assigned; with
            // the default highScore 0, any non-negative final score is highlighted.
            highScoreLabel.color = Colors.yellowLt();
            highScoreValue.color = Colors.yellowLt();
            highScoreNew.color = Colors.yellowLt();
            if (highScoreNewParent != null) highScoreNewParent.Activate();
            StartCoroutine(Anims.fadeIn(highScoreNew, animSpeed, animSpeed * 0.666f, Anims.Modes.EaseInOut));
            audioModel.Play(audioModel.highScoreRowNew);
        }
        else
        {
            highScoreLabel.color = Colors.grayVeryLight();
            highScoreValue.color = Colors.grayVeryLight();
            highScoreNew.color = Colors.grayVeryLight();
            audioModel.Play(audioModel.highScoreRowOld);
        }
        StartCoroutine(Anims.fadeIn(highScoreLabel, animSpeed, 0, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(highScoreValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));
        yield return new WaitForSeconds(animSpeed * 1.5f);

        // submit button, restart button, and quit button
        if (submitBtn != null && submitBtn.gameObject.activeInHierarchy)
        {
            // delay stays 0, so all active buttons fade in together; activeInHierarchy reflects
            // what setupButton chose.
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
        // Fuses start only after every row has been revealed.
        startFuses(delay);
    }
    /// <summary>
    /// Order matters: hideComponents must zero the alphas before showFull fades them in, and
    /// setupButton must run before showFull checks which buttons are active.
    /// </summary>
    public virtual void show(IGameControllerDelegate del, GameSession.EndGameReason reason, int finalScore, int scoreFromStage, int stage=0, int highScore=0, int topScoreToday=0)
    {
        gameDelegate = del;
        hideComponents();
        setupButton();
        setTitle(reason);
        StartCoroutine(showFull(finalScore, scoreFromStage, stage, highScore, topScoreToday));
    }

    //---------------------------------------------------------------------------
    // hide
    //---------------------------------------------------------------------------
    public void hide(bool animated)
    {
        stopFuses();
        if (animated)
        {
            StartCoroutine(Anims.fadeOut(background, animSpeed, 0, Anims.Modes.EaseInOut));
            // The popup shrinks from full scale to 0.3 over 0.33 s while the background fades, and
            // the callback passed to the scale deactivates the object.
            StartCoroutine(Anims.scale(popupWindow.transform, 1.0f, 0.3f, animSpeed * 1.1f, 0, Anims.Modes.EaseIn, () =>
            {
                gameObject.SetActive(false);
            }));
        }
        else
        {
            // Without animation the object is deactivated at once, skipping both fades.
            gameObject.SetActive(false);
        }
    }

    //---------------------------------------------------------------------------
    // actions
    //---------------------------------------------------------------------------
    public virtual void saveGame()
    {
        // The view starts hiding before the delegate is called; with no delegate, hiding is all
        // this does.
        hide(true);
        if (gameDelegate != null)
        {
            gameDelegate.saveGame();
        }
    }
    public virtual void newGame()
    {
        hide(true);
        if (gameDelegate != null)
        {
            gameDelegate.startNewGame();
        }
    }
    public virtual void exitGame()
    {
        hide(true);
        if (gameDelegate != null)
        {
            gameDelegate.exitGame();
        }
        else
        {
            // With no delegate, exit falls back to loading the home scene through a black
            // transition.
            TransitionView.LoadScene(animated: true, AppModel.HomeScene, Colors.black());
        }
    }
    /// <summary>
    /// Applies colorText to the title and to each present row's label and value; a row is skipped
    /// when its value text is null, so its label must exist whenever the value does.
    /// </summary>
    public virtual void setColors(Color colorText, Color colorBG)
    {
        if (scoreValue != null)
        {
            scoreValue.color = colorText;
            scoreLabel.color = colorText;
        }
        windowTitle.color = colorText;
        if (timeValue != null)
        {
            timeValue.color = colorText;
            timeLabel.color = colorText;
            if (timeSubtext != null) timeSubtext.color = colorText;
        }
        if (cardsValue != null)
        {
            cardsValue.color = colorText;
            cardsLabel.color = colorText;
        }
        if (finalValue != null)
        {
            finalValue.color = colorText;
            finalLabel.color = colorText;
        }
    }
    /// <summary>
    /// Keeps each element's current alpha while switching hue, so a row still hidden mid-animation
    /// stays hidden; ties highlight as in showFull, and the day score row is left unchanged.
    /// </summary>
    public void updateScore(int newScore, int newHighScore)
    {
        if (finalValue != null) finalValue.text = Formatter.commaSep(newScore);
        if (highScoreValue != null)
        {
            highScoreValue.text = Formatter.commaSep(newHighScore);
            if (newScore >= newHighScore)
            {
                highScoreLabel.color = Colors.yellowLt(highScoreLabel.color.a);
                highScoreValue.color = Colors.yellowLt(highScoreValue.color.a);
                highScoreNew.color = Colors.yellowLt(highScoreNew.color.a);
            }
            else
            {
                highScoreLabel.color = Colors.grayVeryLight(highScoreLabel.color.a);
                highScoreValue.color = Colors.grayVeryLight(highScoreValue.color.a);
                highScoreNew.color = Colors.grayVeryLight(highScoreNew.color.a);
            }
        }
    }
}
