/*
 * An end-of-game score popup. show first makes every element transparent, then picks the buttons
 * by whether a multiplayer match is in progress and sets the title from the end reason. It then
 * starts the showFull coroutine, which fills in the numbers and fades the rows in one after
 * another, each with a sound, and ends by starting the ButtonFuse components on its children.
 * Those fuses get callbacks that click their buttons, and hide stops them before closing.
 * saveGame, newGame and exitGame close the popup and pass the action on to gameDelegate, while
 * updateScore can rewrite the final and best scores afterwards.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class ScoreSummaryView : MonoBehaviour
{
    #region Data

    [FoldoutGroup("Refs")] public SummaryAudioModel audioModel;
    /// <summary>
    /// When false, showFull skips the base-score and time rows and goes straight to the separator
    /// and final score.
    /// </summary>
    [FoldoutGroup("Refs")] public bool showStages = true;
    
    [FoldoutGroup("Refs")] public GameObject background;
    [FoldoutGroup("Refs")] public GameObject popupWindow;
    [FoldoutGroup("Refs")] public Text windowTitle;
    [FoldoutGroup("Refs")] public TMPro.TMP_Text tm_windowTitle;

    [FoldoutGroup("Refs")] public Text scoreValue;
    [FoldoutGroup("Refs")] public Text scoreLabel;
    [FoldoutGroup("Refs")] public Text timeValue;
    [FoldoutGroup("Refs")] public Text timeLabel;
    [FoldoutGroup("Refs")] public Text timeSubtext;
    [FoldoutGroup("Refs")] public Text cardsValue;
    [FoldoutGroup("Refs")] public Text cardsLabel;

    [FoldoutGroup("Refs")] public Image  finalSeparator;
    [FoldoutGroup("Refs")] public Text   finalValue;
    [FoldoutGroup("Refs")] public Text   finalLabel;
    [FoldoutGroup("Refs")] public Text   finalSubtext;
    /// <summary>
    /// Chooses whether finalSubtext fades in with the final score or is forced to transparent
    /// white.
    /// </summary>
    [FoldoutGroup("Refs")] public bool   showFinalSubtext;

    [FoldoutGroup("Refs")] public Text       dayScoreValue;
    [FoldoutGroup("Refs")] public Text       dayScoreLabel;
    [FoldoutGroup("Refs")] public Text       dayScoreNew;
    [FoldoutGroup("Refs")] public GameObject dayScoreNewParent;

    [FoldoutGroup("Refs")] public Text       highScoreValue;
    [FoldoutGroup("Refs")] public Text       highScoreLabel;
    [FoldoutGroup("Refs")] public Text       highScoreNew;
    [FoldoutGroup("Refs")] public GameObject highScoreNewParent;

    [FoldoutGroup("Refs")] public Button submitBtn;
    [FoldoutGroup("Refs")] public Button quitBtn;
    [FoldoutGroup("Refs")] public Button restartBtn;
    
    /// <summary>
    /// Duration of the popup's spring scale-in; it is also part of the first wait in showFull.
    /// </summary>
    protected float       springSpeed    = 0.8f;
    /// <summary>
    /// Base unit for every fade, pause and row spacing; with the default 0.3, each row takes 0.45 s
    /// (animSpeed * 1.5).
    /// </summary>
    protected float       animSpeed = 0.3f;

    /// <summary>
    /// Stored by show so the button handlers can reach the controller later; when it is null, those
    /// handlers only hide the popup.
    /// </summary>
    public IGameControllerDelegate gameDelegate;

    #endregion

    #region Private

    /// <summary>
    /// In a multiplayer match only submit is shown; otherwise restart and quit are shown.
    /// Unassigned buttons are skipped. This must run before showFull, which fades in only the
    /// buttons that are active in the hierarchy.
    /// </summary>
    protected void setupButton()
    {
        if (MultiplayerModel.IsMatchInProgress())
        {
            if (submitBtn != null)
            {
                submitBtn.gameObject.SetActive(true);
            }

            if (restartBtn != null)
            {
                restartBtn.gameObject.SetActive(false);
            }

            if (quitBtn != null)
            {
                quitBtn.gameObject.SetActive(false);
            }
        }
        else
        {
            if (submitBtn != null)
            {
                submitBtn.gameObject.SetActive(false);
            }

            if (restartBtn != null)
            {
                restartBtn.gameObject.SetActive(true);
            }

            if (quitBtn != null)
            {
                quitBtn.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// GetComponentsInChildren without arguments skips inactive objects, so fuses on buttons that
    /// setupButton hid are not started. A fuse whose object has no Button is skipped, and the
    /// callback it gets clicks that button through onClick.Invoke.
    /// </summary>
    protected void startFuses(float delay = 0f)
    {
        ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (fuses.Length == 0)
        {
            return;
        }

        foreach (ButtonFuse fuse in fuses)
        {
            Button btn = fuse.gameObject.GetComponent<Button>();
            if (btn != null)
            {
                fuse.startFuse(delay, () => { btn.onClick.Invoke(); });
            }
        }
    }

    /// <summary>
    /// Uses the same child lookup as startFuses, so it reaches only fuses on active objects.
    /// </summary>
    protected void stopFuses()
    {
        ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (fuses.Length == 0)
        {
            return;
        }

        foreach (ButtonFuse fuse in fuses)
        {
            fuse.stopFuse();
        }
    }

    /// <summary>
    /// Writes only the legacy Text title, never tm_windowTitle. Any reason not listed here falls
    /// back to "Game Over".
    /// </summary>
    protected void setTitle(GameSession.EndGameReason reason)
    {
        switch (reason)
        {
            case GameSession.EndGameReason.Timeout:  windowTitle.text = "Time's Up";    break;
            case GameSession.EndGameReason.NoMoves:  windowTitle.text = "Out of Moves"; break;
            case GameSession.EndGameReason.Complete: windowTitle.text = "Game Complete";    break;
            default:                                 windowTitle.text = "Game Over";    break;
        }
    }

    /// <summary>
    /// Sets alpha to 0 so showFull can fade each element back in. The time row is guarded only by
    /// timeValue. The "new record" parents are deactivated and come back only when a record is
    /// matched or beaten. Buttons become transparent but keep their active state.
    /// </summary>
    protected virtual void hideComponents()
    {
        Tools.setAlpha(background,    0);
        Tools.setAlpha(popupWindow,   0);
        Tools.setAlpha(scoreLabel,    0);
        Tools.setAlpha(scoreValue,    0);

        if (timeValue != null)
        {
            Tools.setAlpha(timeLabel,   0);
            Tools.setAlpha(timeValue,   0);
            Tools.setAlpha(timeSubtext, 0);
        }

        Tools.setAlpha(finalSeparator, 0);
        Tools.setAlpha(finalLabel,     0);
        Tools.setAlpha(finalValue,     0);
        Tools.setAlpha(finalSubtext,   0);

        Tools.setAlpha(dayScoreNew,   0);
        Tools.setAlpha(dayScoreLabel, 0);
        Tools.setAlpha(dayScoreValue, 0);
        if (dayScoreNewParent != null) {
            dayScoreNewParent.Deactivate();
        }
        
        Tools.setAlpha(highScoreNew,   0);
        Tools.setAlpha(highScoreLabel, 0);
        Tools.setAlpha(highScoreValue, 0);
        if (highScoreNewParent != null) {
            highScoreNewParent.Deactivate();
        }

        if (submitBtn != null)  Tools.setAlpha(submitBtn.gameObject,  0);
        if (restartBtn != null) Tools.setAlpha(restartBtn.gameObject, 0);
        if (quitBtn != null)    Tools.setAlpha(quitBtn.gameObject,    0);
    }

    /// <summary>
    /// The base-score row shows finalScore minus scoreFromStage, and the time row shows
    /// scoreFromStage. For example, finalScore 1500 with scoreFromStage 1200 puts 300 in scoreValue
    /// and 1,200 in timeValue.
    /// </summary>
    protected IEnumerator showFull(int finalScore, int scoreFromStage, int stage = 0, int highScore = 0, int topScoreToday = 0)
    {
        int scoreFromTimeBonus = finalScore - scoreFromStage;
        
        // White at zero alpha, used to hide finalSubtext when it is not wanted.
        Color hideColor = Colors.white(0);
        
        if (dayScoreValue != null)
        {
            dayScoreValue.text = Formatter.commaSep(topScoreToday);
        }

        if (highScoreValue != null)
        {
            highScoreValue.text    = Formatter.commaSep(highScore);
        }
        
        finalValue.text        = Formatter.commaSep(finalScore);
        if (timeValue != null)
        {
            timeValue.text         = Formatter.commaSep(scoreFromStage);
        }

        // The subtext is written only when stage is positive; otherwise it keeps whatever text it
        // already had.
        if (timeSubtext != null && stage > 0)
        {
            timeSubtext.text       = $"{Formatter.commaSep(stage)} cleared";            
        }

        if (scoreValue != null)
        {
            scoreValue.text        = Formatter.commaSep(scoreFromTimeBonus);            
        }

        // Stays 0, so the buttons and fuses start right after the last row's wait.
        float delay = 0;

        StartCoroutine(Anims.fadeIn(background,  animSpeed));
        StartCoroutine(Anims.fadeIn(popupWindow, animSpeed));
        StartCoroutine(Anims.scale(popupWindow.transform, 0.3f, 1f, springSpeed, 0, Anims.Modes.SpringTight));

        // Holds the rows until the popup has mostly appeared: with the defaults, 0.3 * 0.5 + 0.8 =
        // 0.95 s.
        yield return new WaitForSeconds(animSpeed * 0.5f + springSpeed);

        if (showStages)
        {
            if (scoreValue != null)
            {
                audioModel.Play(audioModel.baseScoreRow);
                StartCoroutine(Anims.fadeIn(scoreLabel, animSpeed));
                // Each value starts a third of animSpeed (about 0.1 s) after its label, and this
                // stagger repeats in every row.
                StartCoroutine(Anims.fadeIn(scoreValue, animSpeed, animSpeed * 0.333f));
                yield return new WaitForSeconds(animSpeed * 1.5f);
            }

            if (timeValue != null)
            {
                audioModel.Play(audioModel.timeRow);
                StartCoroutine(Anims.fadeIn(timeLabel, animSpeed));
                if (timeSubtext != null)
                {
                    StartCoroutine(Anims.fadeIn(timeSubtext, animSpeed));
                }

                // The separator's sound and slide-in are passed as the callback of the time
                // value's fade, so on this path they depend on that fade rather than on a separate
                // step.
                StartCoroutine(Anims.fadeIn(timeValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut, () =>
                {
                    audioModel.Play(audioModel.separatorRow);
                    StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed,   0,  Anims.Modes.EaseOut));
                }));
                yield return new WaitForSeconds(animSpeed * 1.5f);
            }

            finalSeparator.color  = finalSeparator.color.alpha(0);
        }
        else
        {
            // Without stages, only the separator appears: it is set transparent, then slid in from
            // the left before the final row.
            audioModel.Play(audioModel.separatorRow);
            finalSeparator.color  = finalSeparator.color.alpha(0);
            StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed,   0,  Anims.Modes.EaseOut));
            yield return new WaitForSeconds(animSpeed * 1.5f);
        }

        // An extra pause of one animSpeed after the separator, before the final score.
        yield return new WaitForSeconds(animSpeed);

        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(finalLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f));

        if (showFinalSubtext)
        {
            // The subtext starts two thirds of animSpeed after the label, after the value.
            StartCoroutine(Anims.fadeIn(finalSubtext, animSpeed, animSpeed * 0.666f));
        }
        else if (finalSubtext != null)
        {
            finalSubtext.color = hideColor;
        }

        yield return new WaitForSeconds(animSpeed * 1.5f);

        // The day row appears only when its label is assigned. The check uses >=, so tying today's
        // top counts as new: finalScore 800 with topScoreToday 800 goes yellow with NEW. With the
        // default topScoreToday of 0, any non-negative score counts as new.
        if (dayScoreLabel != null)
        {
            if (finalScore >= topScoreToday)
            {
                // Colours are set with alpha 0 so the fades that follow reveal them; setting them
                // at full alpha would pop them in before the fade.
                dayScoreLabel.color = Colors.yellowLt(0);
                dayScoreValue.color = Colors.yellowLt(0);
                dayScoreNew.color   = Colors.yellowLt(0);
                StartCoroutine(Anims.fadeIn(dayScoreNew, animSpeed, animSpeed * 0.666f));
                audioModel.Play(audioModel.highScoreRowNew);
                
                if (dayScoreNewParent != null) {
                    dayScoreNewParent.Activate();
                }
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
            yield return new WaitForSeconds(animSpeed * 1.5f);
        }

        // The high-score row has no null guard, unlike the day row, so its Text fields must be
        // assigned. The same >= rule applies, and with the default highScore of 0 every
        // non-negative score shows as a new best.
        if (finalScore >= highScore)
        {
            highScoreLabel.color = Colors.yellowLt(0);
            highScoreValue.color = Colors.yellowLt(0);
            highScoreNew.color   = Colors.yellowLt(0);
            if (highScoreNewParent != null) {
                highScoreNewParent.Activate();
            }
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

        yield return new WaitForSeconds(animSpeed * 1.5f);

        // activeInHierarchy reflects what setupButton chose, so only the buttons enabled for this
        // mode fade in.
        if (submitBtn != null && submitBtn.gameObject.activeInHierarchy) {
            StartCoroutine(Anims.fadeIn(submitBtn.gameObject, animSpeed, delay));
        }
        if (restartBtn != null && restartBtn.gameObject.activeInHierarchy) {
            StartCoroutine(Anims.fadeIn(restartBtn.gameObject, animSpeed, delay));
        }
        if (quitBtn != null && quitBtn.gameObject.activeInHierarchy) {
            StartCoroutine(Anims.fadeIn(quitBtn.gameObject, animSpeed, delay));
        }

        // Runs last, so the fuses start only after every row has been shown.
        startFuses(delay);
    }

    #endregion

    #region Public
    
    /// <summary>
    /// The order matters: hideComponents must zero the alphas, and setupButton must set the
    /// buttons' active state, before showFull reads them. The optional scores default to 0, which
    /// affects the record comparisons in showFull.
    /// </summary>
    public virtual void show(IGameControllerDelegate del, GameSession.EndGameReason reason, 
        int finalScore, int scoreFromStage,
        int stage = 0, int highScore = 0, int topScoreToday = 0)
    {
        gameDelegate     = del;

        hideComponents();
        setupButton();
        setTitle(reason);

        StartCoroutine(showFull(finalScore, scoreFromStage, stage, highScore, topScoreToday));
    }

    public void hide(bool animated)
    {
        // Fuses are stopped first so a pending fuse cannot click a button while the popup closes.
        stopFuses();

        if (animated)
        {
            StartCoroutine(Anims.fadeOut (background,  animSpeed));
            // Shrinks the popup from 1 to 0.3 over animSpeed * 1.1 (0.33 s by default) and
            // deactivates the whole object from the callback. Deactivating the object also stops
            // any coroutines still running on it.
            StartCoroutine(Anims.scale   (popupWindow.transform, 1f, 0.3f, animSpeed * 1.1f, 0, Anims.Modes.EaseIn, () =>
            {
                gameObject.SetActive(false);
            }, null));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public virtual void saveGame()
    {
        // Hides before forwarding; with no delegate the popup just closes.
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
    
    /// <summary>
    /// With no delegate, it falls back to loading AppModel.HomeScene through TransitionView with a
    /// black transition colour.
    /// </summary>
    public virtual void exitGame()
    {
        hide(true);
        if (gameDelegate != null)
        {
            gameDelegate.exitGame();
        }
        else
        {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
        }
    }
    
    /// <summary>
    /// Recolours only the base, time, cards, final and title texts at the colour's own alpha; the
    /// day and high-score rows keep the colours showFull gave them. scoreLabel, timeLabel,
    /// cardsLabel and finalLabel are assumed assigned whenever their matching value is.
    /// </summary>
    public virtual void setColors(Color colorText, Color colorBG)
    {
        if (scoreValue != null)
        {
            scoreValue.color    = colorText;
            scoreLabel.color    = colorText;
        }
        windowTitle.color      = colorText;
        if (timeValue != null)
        {
            timeValue.color = colorText;
            timeLabel.color = colorText;
            if (timeSubtext != null) timeSubtext.color = colorText;
        }
        if (cardsValue != null)
        {
            cardsValue.color   = colorText;
            cardsLabel.color   = colorText;
        }
        if (finalValue != null)
        {
            finalValue.color = colorText;
            finalLabel.color = colorText;
        }
    }

    /// <summary>
    /// Can run during or after showFull. It keeps each element's current alpha and only swaps the
    /// hue, so a row still fading in is not revealed early. It uses the same &gt;= rule as
    /// showFull: a score of 900 against a best of 900 turns the row yellow.
    /// </summary>
    public void updateScore(int newScore, int newHighScore)
    {
        if (finalValue != null)
        {
            finalValue.text = Formatter.commaSep(newScore);
        }

        if (highScoreValue != null)
        {
            highScoreValue.text = Formatter.commaSep(newHighScore);
            if (newScore >= newHighScore)
            {
                highScoreLabel.color = Colors.yellowLt(highScoreLabel.color.a);
                highScoreValue.color = Colors.yellowLt(highScoreValue.color.a);
                highScoreNew.color   = Colors.yellowLt(highScoreNew.color.a);
            }
            else
            {
                highScoreLabel.color = Colors.grayVeryLight(highScoreLabel.color.a);
                highScoreValue.color = Colors.grayVeryLight(highScoreValue.color.a);
                highScoreNew.color   = Colors.grayVeryLight(highScoreNew.color.a);
            }
        }
    }
    
    #endregion
}
