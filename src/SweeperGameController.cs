/*
 * Controls one timed round of a grid game where the player reveals tiles, flags bombs and gets
 * strikes for hitting them. Awake gets the SignalManager and reuses or creates the shared session.
 * Start registers the signals, binds this object's ListenTo handlers and starts BeginGame, which
 * resets the grid, timer and score, then reveals the first tile. Grid signals drive play: reveals
 * add score and may flood fill, bombs count strikes, and flags move BombsRemaining, whose setter
 * republishes the count. Timeout, a solved board, a third bomb and the end dialog all end the game
 * through confirmEndGame. confirmEndGame records high scores in PlayerPrefs and shows the summary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SimpleSignals;
using Sirenix.OdinInspector;
public class SweeperGameController : TimedGameController, IPointerDownHandler, IPointerUpHandler, IGameControllerDelegate
{
    [FoldoutGroup("Refs")] public SweeperGameGrid gameGrid;
    [FoldoutGroup("Refs")] public SweeperScoreSummaryView scoreSummaryView;
    [FoldoutGroup("Refs")] public PauseAlertDialog endGameDialog;
    [FoldoutGroup("Refs")] public PauseAlertDialog pauseGameDialog;
    [FoldoutGroup("Refs")] public CubeCubeAudioModel audioModel;
    [FoldoutGroup("Animation")] public float gameEndDelay = 2f;

    /// <summary>
    /// Static, so each Awake replaces it with the newest controller's manager.
    /// </summary>
    public static SignalManager SignalManager;

    #region Local game vars
    public int strikeCount;
    public SweeperGameSession session;
    bool gameEnded;
    private int topScoreToday;
    private int bombsRemaining;
    #endregion

    public int BombsRemaining { 
        get
        {
            return bombsRemaining;
        }
        // Each write publishes UpdateBombsRemaingSignal, so the bomb counter display follows every
        // flag and bomb change.
        set 
        { 
            bombsRemaining = value; 
            SignalManager.Invoke<UpdateBombsRemaingSignal>(bombsRemaining); 
        } 
    }

    void Awake()
    {
        SignalManager = GetComponent<SignalManager>();
        SignalManager.RegisterSignalTypes(null);

        // The session outlives this scene; a new one is made only when none is active yet.
        if (SweeperGameSession.ActiveGame == null) SweeperGameSession.ActiveGame = new SweeperGameSession();
        session = SweeperGameSession.ActiveGame;
    }

    void Start()
    {
        GlobalContext.RegisterSignals(new SweeperSignalContext());
        
        // Input stays paused until the first flood-filling reveal finishes in DelayFloodScore.
        inputPause(true);
        StartCoroutine(BeginGame(.5f));
        
        // BeginGame runs synchronously up to its wait, so the grid is set up before binding; the
        // first tile is revealed only after the delay, when the handlers are bound.
        SignalManager.BindSignals(SignalManager, this);
    }

    IEnumerator BeginGame(float delay)
    {
        inputPause(true);

        gameGrid.Reset();
        gameGrid.setupGrid();
        
        gameEnded = false;
        strikeCount = 0;

        // Each round lasts 180 seconds.
        setRoundTime(180);
        timerReset();

        timerView.setScore(0f, false);
        session.resetScore();

        // NextBoard passes 0, so the wait is skipped and the whole setup, including the first
        // reveal, runs within the StartCoroutine call.
        if (delay > 0) yield return new WaitForSeconds(delay); // don't allow actions until setup animation completes


        // Written to the field to avoid a second signal from the setter, then published once by
        // hand.
        bombsRemaining = gameGrid.BombsPlaced;
        SignalManager.Invoke<UpdateBombsRemaingSignal>(bombsRemaining);

        gameGrid.GetFirstTile().Reveal(EnumRevealedBy.Player);
    }

    public void requestEndGame()
    {
        // Ignored while input is paused, e.g. while a dialog is already open.
        if (!isInputActive()) return;

        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic();

        inputPause(true);
        conditionalTimerPause();

        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show();
    }

    public void cancelEndGame()
    {
        inputStart();
        timerStart();

        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic();

        endGameDialog.hide();
    }

    public void confirmEndGame(int reasonCode = -1)
    {
        // Several paths can end the round, such as a solved board or the timeout; only the first
        // call acts.
        if (gameEnded) return;
        gameEnded = true;

        inputPause(true);
        timerPause();

        // disable pause dialog if active
        if (endGameDialog.gameObject.activeInHierarchy)
            endGameDialog.hide();

        var endReason = GameSession.EndGameReason.Unknown;
        // Any code not listed, including the default -1, plays the manual-end sound and reports
        // Unknown.
        switch (reasonCode)
        {
            case GameSession.REASON_TIMEOUT:
                audioModel.Play(audioModel.gameDoneTimeout);
                endReason = GameSession.EndGameReason.Timeout;
                break;
            case GameSession.REASON_NO_MOVES:
                audioModel.Play(audioModel.gameDoneNoMoves);
                endReason = GameSession.EndGameReason.NoMoves;
                break;
            case GameSession.REASON_MANUAL:
                audioModel.Play(audioModel.gameDoneManual);
                endReason = GameSession.EndGameReason.Manual;
                break;
            case GameSession.REASON_COMPLETE:
                audioModel.Play(audioModel.gameDoneComplete);
                endReason = GameSession.EndGameReason.Complete;
                break;
            default:
                audioModel.Play(audioModel.gameDoneManual);
                endReason = GameSession.EndGameReason.Unknown;
                break;
        }

        audioModel.PauseMusic(true);

        if (endReason == GameSession.EndGameReason.Complete)
        {
            // A time bonus based on timeNow is only given for a cleared board.
            session.ScoreTimeBonus(timeNow);
        }

        scoreSummaryView.gameObject.SetActive(true);
        scoreSummaryView.SetStatsLabels(session);

        // Arguments are evaluated left to right, so RecordHiScore has already updated
        // topScoreToday before it is passed.
        scoreSummaryView.Show(this, endReason, Mathf.RoundToInt(session.score), Mathf.RoundToInt(session.timeBonus), RecordHiScore(), topScoreToday);
    }
    
    private int RecordHiScore()
    {
        var hiscore = PlayerPrefs.GetInt("HIGHSCORE_sweeper", 0);
        int score = Mathf.RoundToInt(session.score);
        // The stored best only grows; the returned value is the larger of the old best and this
        // score.
        if (hiscore < score)
        {
            hiscore = score;
            PlayerPrefs.SetInt("HIGHSCORE_sweeper", score);
        }

        var now = System.DateTime.Now;
        var topScoreTodayDay = PlayerPrefs.GetInt("Sweeper_TopScoreTodayDay", -1);
        var topScoreTodayYear = PlayerPrefs.GetInt("Sweeper_TopScoreTodayYear", -1);
        // Today is matched on both day of year and year. If today's date differs from the stored
        // date, for example stored day 45 but today is day 46, today's best starts at 0.
        if (now.DayOfYear != topScoreTodayDay || now.Year != topScoreTodayYear)
        {
            topScoreToday = 0;
        }
        else
        {
            topScoreToday = PlayerPrefs.GetInt("Sweeper_TopScoreToday");
        }
        // Strictly greater, so a score of 0 on a new day writes nothing and the old date stays
        // stored.
        if(topScoreToday < score)
        {
            topScoreToday = score;
            PlayerPrefs.SetInt("Sweeper_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt("Sweeper_TopScoreTodayDay", now.DayOfYear);
            PlayerPrefs.SetInt("Sweeper_TopScoreTodayYear", now.Year);
        }

        return hiscore;
    }
    
    public void NextBoard()
    {
        StartCoroutine(BeginGame(0));
        // BeginGame(0) has already reset strikeCount to 0 by now, so this clears the strike
        // display.
        SignalManager.Invoke<UpdateStrikeCountSignal>(strikeCount);
    }

    [ListenTo(typeof(BombRevealedSignal))]
    public void OnBombRevealedSignal(SweeperTile bombTile)
    {
        Debug.Log("Bomb revealed! ", bombTile.gameObject);
        // Strike counts 0 and 1 reveal the bomb and keep playing; the third bomb ends the game,
        // though strikeCount still rises to 3 and is published.
        if (strikeCount < 2)
        {
            gameGrid.DoBombReveal(bombTile);
            BombsRemaining--;
            HapticManager.TriggerImpactHeavy();
        }
        else
        {
            confirmEndGame(GameSession.REASON_NO_MOVES);
        }
        ++strikeCount;

        SignalManager.Invoke<UpdateStrikeCountSignal>(strikeCount);
    }

    [ListenTo(typeof(TileRevealedSignal))]
    public void OnTileRevealedSignal(SweeperTile tile, EnumRevealedBy revealedBy)
    {
        session.ScoreTileRevealed(revealedBy);
        // The solved check runs on every reveal, including automatic ones from a flood fill.
        if (gameGrid.IsBoardSolved())
        {
            confirmEndGame(GameSession.REASON_COMPLETE);
            Debug.LogWarning("Board Solved!");
        }

        if(revealedBy == EnumRevealedBy.Player)
        {
            audioModel.Play(audioModel.buttonTapped);
            Coroutine floodRoutine = null;
            // TryToFloodFill hands back its coroutine through ref so the score popup can wait for
            // the fill to finish.
            if(gameGrid.TryToFloodFill(tile, ref floodRoutine))
            {
                StartCoroutine(DelayFloodScore(tile.mTransform.position, floodRoutine));
            }
            else
            {
                timerView.setScore(session.score, true, tile.mTransform.position);
            }
        }
    }

    IEnumerator DelayFloodScore(Vector3 position, Coroutine floodRoutine)
    {
        // Yielding a Coroutine waits until it has finished.
        yield return floodRoutine;

        timerView.setScore(session.score, true, position);

        // Input and the timer first start here, after the opening flood fill, so the clock does
        // not run during the first reveal animation.
        if (session.isFirstAction)
        {
            inputStart();
            timerStart();

            session.isFirstAction = false;
        }
    }

    [ListenTo(typeof(FlagPlacedSignal))]
    public void OnFlagPlacedSignal(SweeperTile flagTile)
    {
        Debug.Log("Flag placed!", flagTile.gameObject);
        flagTile.SetFlagged(true);
        // The count drops for every flag, right or wrong, and goes back up when a flag is
        // dismissed.
        BombsRemaining--;

        HapticManager.TriggerImpactMedium();
        audioModel.Play(audioModel.buttonTapped);
    }


    [ListenTo(typeof(FlagDismissedSignal))]
    public void OnFlagDismissedSignal(SweeperTile flagTile)
    {
        Debug.Log("Flag dismissed!", flagTile.gameObject);
        BombsRemaining++;

        audioModel.Play(audioModel.shapePlaced);
    }

    //-----
    // score summary button handlers
    public void saveGame()
    {
        audioModel.StopMusic();

        // The session is handed to GameSession.ActiveGame before leaving the scene.
        GameSession.ActiveGame = session;

        // During a match the rounded score is reported behind a black blocker; otherwise the home
        // scene loads.
        if (MultiplayerModel.IsMatchInProgress())
        {
            TransitionView.ShowBlocker(Colors.black(1), () =>
            {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(session.score));
            });
        }
        else
        {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1));
        }
    }

    public void startNewGame()
    {
        NextBoard();
    }

    public void exitGame()
    {
        TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1));
    }

    //-----
    // support for game timer

    protected override void timeout()
    {
        inputPause(true);
        timerPause();

        timerView.spawnTimesUp();
        audioModel.Play(audioModel.timesUp);

        endGameDialog.hide();
        // Waits gameEndDelay seconds (2 by default) so the times-up effect shows before the
        // summary.
        StartCoroutine(Anims.delay(gameEndDelay, () =>
        {
            confirmEndGame(GameSession.REASON_TIMEOUT);
        }));
    }
    #region App Focus Hanlders

    protected override void appPaused()
    {
        base.appPaused();
        audioModel.PauseMusic();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(false);
    }

    protected override void appResumed()
    {
        // Both resume-on-foreground flags are cleared before the base call; appPaused has opened
        // the pause dialog, and requestUnpauseGame restarts input and the timer.
        timeResumeOnForeground = false;
        inputResumeOnForeground = false;
        base.appResumed();
    }

    #endregion //Focus events

    #region Pause and Unpause

    public void requestPauseGame()
    {
        if (!isInputActive()) return;

        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic();

        inputPause(true);
        conditionalTimerPause();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show();
    }

    public void requestUnpauseGame()
    {
        inputStart();
        timerStart();

        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic();

        // disable end game dialog if active
        if (endGameDialog.gameObject.activeInHierarchy)
            endGameDialog.hide(false);

        pauseGameDialog.hide();
    }

    #endregion //Pause and Unpause

    /// <summary>
    /// Pointer events on this object are passed straight to the grid.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        gameGrid.OnPointerDown(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        gameGrid.OnPointerUp(eventData);
    }
}
