/*
 * Shows the end-of-round summary for training. show fills in the title, score and goal result and
 * picks which buttons appear, then runs showFull, which reveals the window and each row in a timed
 * sequence and finally starts any button fuses. Each button handler hides the popup and forwards
 * to the controller delegate; exitGame loads the home scene instead when no delegate is set. hide
 * stops the fuses first, so none can click a button after the summary closes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PipeTrainingSummary : MonoBehaviour {
    // Delegates
    public IGameControllerDelegate gameDelegate;
    public SummaryAudioModel audioModel;

    // UI Elements
    public GameObject background;
    public GameObject popupWindow;

    public Text windowTitle;
    public Image finalSeparator;
    public Text finalValue, finalLabel, finalSubtext;

    public Text goalTitle, goalText;
    public Text goalResultTitle, goalResultText;
    public Image goalImageSuccess, goalImageFail;

    public GameObject inputRow;
    public GameObject quitBtn, restartBtn, nextBtn, doneBtn;

    //--------------------------------------------------------------------------------------
	protected float springSpeed = 0.8f;
	protected float animSpeed = 0.3f;
    
    /// <summary>
    /// Finished training offers only done and quit. Otherwise quit and restart always show, and
    /// next shows only when allowNext is true.
    /// </summary>
    protected void setupButton(bool allowNext, bool trainingDone) {
        if (trainingDone) {
            doneBtn.Activate();
            nextBtn.Deactivate();
            quitBtn.Activate();
            restartBtn.Deactivate();
        } else {
            quitBtn.Activate();
            restartBtn.Activate();
            doneBtn.Deactivate();
            if (allowNext) {
                nextBtn.Activate();
            } else {
                nextBtn.Deactivate();
            }
        }
    }

    protected void startFuses(float delay=0f) {
        // GetComponentsInChildren without includeInactive finds only active fuses, so buttons
        // switched off by setupButton get no fuse. Each fuse that has a Button on its own object
        // invokes that button's onClick when it runs out.
        ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (fuses.Length > 0) {
            foreach (ButtonFuse fuse in fuses) {
                Button btn = fuse.gameObject.GetComponent<Button>();
                if (btn != null) {
                    fuse.startFuse(delay, () => { 
                        btn.onClick.Invoke();
                    });
                }
            }
        }
    }

    protected void stopFuses() {
        ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (fuses.Length > 0) {
            foreach (ButtonFuse fuse in fuses) {
                fuse.stopFuse();
            }
        }
    }

    // GAME STATE
    private void setText(GameSession.EndGameReason reason, int finalScore, string goalString, bool goalComplete) {
        finalValue.text = Formatter.commaSep(finalScore);

        // Complete is the only reason whose title depends on the goal; any reason not listed falls
        // back to Game Over.
        switch (reason) {
            case GameSession.EndGameReason.Timeout:
                windowTitle.text = "Time's Up";
                break;
            case GameSession.EndGameReason.NoMoves:
                windowTitle.text = "Out of Moves";
                break;
            case GameSession.EndGameReason.Complete:
                if (goalComplete) {
                    windowTitle.text = "Goal Complete";
                } else {
                    windowTitle.text = "Round Complete";
                }
                break;
            default:
                windowTitle.text = "Game Over";
                break;
        }

        goalText.text = goalString;
        if (goalComplete) {
            goalResultText.text = "SUCCESS";
            // Which image is active is what showFull later checks to decide which one to fade in.
            goalImageSuccess.gameObject.Activate();
            goalImageFail.gameObject.Deactivate();
        } else {
            goalResultText.text = "NOPE";
            goalImageSuccess.gameObject.Deactivate();
            goalImageFail.gameObject.Activate();
        }
    }

    /// <summary>
    /// Score elements drop to zero alpha and goal elements are hidden, so showFull can fade each
    /// one in from nothing.
    /// </summary>
    protected virtual void hideComponents() {
        background.setAlpha(0f);
        popupWindow.setAlpha(0f);
        finalSeparator.setAlpha(0f);
        finalLabel.setAlpha(0f);
        finalValue.setAlpha(0f);
        finalSubtext.setAlpha(0f);
        goalTitle.Hide();
        goalText.Hide();
        goalResultTitle.Hide();
        goalResultText.Hide();
        goalImageSuccess.Hide();
        goalImageFail.Hide();
        inputRow.Hide();
    }

    protected IEnumerator showFull() {
        float delay = 0f;
        // With animSpeed 0.3, the separator starts at 0.95 s and each row follows 0.45 s after the
        // last: score at 1.4 s, goal at 1.85 s, result at 2.3 s, and the input row and fuses at
        // 2.75 s.
        StartCoroutine(Anims.fadeIn(background, animSpeed, 0f, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(popupWindow, animSpeed, 0f, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.scale(popupWindow.transform, 0.3f, 1, springSpeed, 0, Anims.Modes.SpringTight));

        // Spring animation time
        yield return new WaitForSeconds(animSpeed * 0.5f + springSpeed);

        // Show the row contents, and updated any text
        audioModel.Play(audioModel.separatorRow);
        // Zeroes the separator's colour alpha so the slide-in starts from invisible.
        finalSeparator.color = Colors.alpha(finalSeparator.color, 0);
        StartCoroutine(Anims.slideIn(finalSeparator, Anims.SlideDir.Left, animSpeed, 0f, Anims.Modes.EaseOut));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(finalLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(finalValue, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(goalTitle, animSpeed));
        StartCoroutine(Anims.fadeIn(goalText, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        audioModel.Play(audioModel.finalScoreRow);
        StartCoroutine(Anims.fadeIn(goalResultTitle, animSpeed));
        StartCoroutine(Anims.fadeIn(goalResultText, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));
        // Relies on setText having activated exactly one of the two images.
        if (goalImageSuccess.gameObject.activeInHierarchy) {
            StartCoroutine(Anims.fadeIn(goalImageSuccess, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));
        } else {
            StartCoroutine(Anims.fadeIn(goalImageFail, animSpeed, animSpeed * 0.333f, Anims.Modes.EaseInOut));
        }

        yield return new WaitForSeconds(animSpeed * 1.5f);

        StartCoroutine(Anims.fadeIn(inputRow, animSpeed, delay, Anims.Modes.EaseInOut));
        startFuses(delay);
    }

    //--------------------------------------------------------------------------------------
    // Buttons
    //--------------------------------------------------------------------------------------

    public void show(IGameControllerDelegate del, GameSession.EndGameReason reason, int finalScore, string goalString, bool goalComplete, bool allowNext, bool isTrainingDone) {
        gameDelegate = del;
        hideComponents();
        setupButton(allowNext, isTrainingDone);
        setText(reason, finalScore, goalString, goalComplete);

        StartCoroutine(showFull());
    }

    public void hide(bool animated) {
        // Fuses stop before hiding on both paths, so a running fuse cannot click a button on a
        // closing popup.
        stopFuses();
        if (animated) {
            StartCoroutine(Anims.fadeOut(this.background, animSpeed, 0f, Anims.Modes.EaseInOut));
            // The window shrinks to 0.3 scale over 0.33 s while the background fades; the object
            // is deactivated only when the shrink finishes.
            StartCoroutine(Anims.scale(popupWindow.transform, 1, 0.3f, animSpeed * 1.1f, 0, Anims.Modes.EaseIn, () => { this.gameObject.SetActive(false); }));
        } else {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each button handler starts the animated hide first, then notifies the delegate if one is
    /// set.
    /// </summary>
    public void saveGame() {
        hide(true);
        if (gameDelegate != null) {
            gameDelegate.saveGame();
        }
    }

    public void newGame() {
        hide(true);
        if (gameDelegate != null) {
            gameDelegate.startNewGame();
        }
    }

    public void exitGame() {
        hide(true);
        if (gameDelegate != null) {
            gameDelegate.exitGame();
        } else {
            // With no controller set, quitting goes straight to the home scene.
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
        }
    }

    public virtual void setColors(Color colorText, Color colorBG) {
        windowTitle.color = colorText;
        // The null check on finalValue also guards finalLabel, so the two are expected to be
        // assigned together.
        if (finalValue != null) {
            finalValue.color = colorText;
            finalLabel.color = colorText;
        }
    }
}
