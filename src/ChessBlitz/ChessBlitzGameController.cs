/*
 * Runs one timed chess blitz round from start to end: it builds the board, alternates turns
 * between the player and the computer using a per-turn action budget, keeps an undo stack of
 * non-capturing moves, and shows the score summary when the round ends. Game state lives in a
 * session object that survives scene reloads through a static slot. Most input comes in as
 * GlobalContext signals bound in Start, so moves, captures and action consumption drive each other
 * without direct calls. Every end path (timeout, manual, completion) goes through confirmEndGame,
 * which allows only one summary per round.
 */
using SimpleSignals;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Sirenix.OdinInspector;
using ChessPieceSignals;

namespace ChessBlitz {

/// <summary>
/// controller for the chess blitz game
/// </summary>
public class ChessBlitzGameController : TimedGameController, IGameControllerDelegate
{

    //---------------------------------------------------
    // Properties
    //---------------------------------------------------

    // references
    [FoldoutGroup("Refs")]
    public ChessBlitzGameGrid gameGrid;
    /// <summary>
    /// Shown by confirmEndGame with the rounded score, time bonus, moves bonus, all-time record and
    /// today's top score.
    /// </summary>
    [FoldoutGroup("Refs")]
    public ChessScoreSummaryView scoreSummaryView;      // end of game score summary (view controller)
    [FoldoutGroup("Refs")]
    public BackgammonAudioModel audioModel;             // container for game sound effects
    [FoldoutGroup("Refs")]
    public Button undoButton;

    /// <summary>
    /// Seconds between the times-up effects and the score summary in timeout.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float gameEndDelay = 2f;                     // length of game end animation


    /// <summary>
    /// In a multiplayer match GetGameParameters overwrites this from the match rules; outside a
    /// match the value set on the component is kept.
    /// </summary>
    public GameTypeEnum GameType;

    /// <summary>
    /// Actions each side gets per turn; copied into the session at the start of every round and
    /// used again whenever a turn passes.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int actionPointCount = 1;


    //---------------------------------------------------
    // Members
    //---------------------------------------------------


    public ChessBlitzGameSession session;               // session of current game


    /// <summary>
    /// Set by confirmEndGame and cleared by BeginGame, so a second end request in the same round
    /// does nothing.
    /// </summary>
    private bool gameEnded = false;

    /// <summary>
    /// Filled by RecordHiScore before it is passed to the summary view.
    /// </summary>
    private int topScoreToday = 0;

    private int kingsFurthestIndex = 0;                 // how far the king has traveled in a straight line from the initial square

    /// <summary>
    /// Reset to 10 in BeginGame and raised by one for every undone move.
    /// </summary>
    private int movesRemaining;

    private int prevKingMovePoints = 0;

    /// <summary>
    /// Holds only moves made since the last capture; a capture clears it, so no undo can cross a
    /// capture. The 10 is an initial capacity, not a limit.
    /// </summary>
    private Stack<ChessBlitzGameController.ChessMove> UndoMoves = new Stack<ChessMove>(10);

    /// <summary>
    /// Set by the capture handler and read by the next moved signal, so the captured signal of a
    /// move has to arrive before its moved signal for the move to skip the undo stack.
    /// </summary>
    private bool moveCaptured;

    //---------------------------------------------------
    // Structs & Enums
    //---------------------------------------------------
    public struct ChessMove {
        /// <summary>
        /// The piece that moved and the square it left, enough for UndoMoveAnim to move it back.
        /// </summary>
        public ChessPiece Piece;
        public GridPosition PreviousPosition;
    }

    /// <summary>
    /// Member names must match the "gameType" match rule string exactly, because GetGameParameters
    /// parses it by name.
    /// </summary>
    public enum GameTypeEnum {
        Default,
        NoMoveBonus
    }

    //---------------------------------------------------
    // Setup & Init
    //---------------------------------------------------

    private void Awake(){

        // resume a previous game if there is one
        if (ChessBlitzGameSession.ActiveGame == null) {
            // Reusing the static session lets a game saved by saveGame carry over into the next
            // load of this scene.
            ChessBlitzGameSession.ActiveGame = new ChessBlitzGameSession();
        }
        session = ChessBlitzGameSession.ActiveGame;
    }

    // invoked when view is first loaded, controller is attached, & model is set
    void Start()
    {

        // register signals with the global context
        GlobalContext.RegisterSignals(new ChessBlitzSignals());

        // don't allow input until everything is ready
        inputPause (true);

        // Must run before BeginGame so GameType is set for the whole round.
        GetGameParameters();

        // start the game after a second
        StartCoroutine(BeginGame(1));

        // StartCoroutine runs BeginGame synchronously up to its first yield, so the
        // StartTurnSignal sent there goes out before this controller binds its own listeners.
        GlobalContext.BindSignals(this);
    }

    void GetGameParameters () {
        // Defaults to Default whenever a match is running; a "gameType" rule that names no enum
        // member makes Enum.Parse throw.
        if (MultiplayerModel.IsMatchInProgress()){
            this.GameType = GameTypeEnum.Default;
            var rules = MultiplayerModel.GetMatchRules();
            if (rules != null) {
                var strGameType = string.Empty;
                if(rules.TryGetValue("gameType", out strGameType)) {
                    this.GameType = (GameTypeEnum) Enum.Parse(typeof(GameTypeEnum), strGameType);
                }
            }
        }
    }


    //---------------------------------------------------
    // Game Flow
    //---------------------------------------------------

    // when starting a level or restarting
    private IEnumerator BeginGame(float delay, bool reuseBoard = false)
    {
        // Steps run in order: hide the old summary, block input, rebuild the grid from the
        // session, then reset timer, score, counters and turn state. Input and timer only start
        // after the delay and SessionInitializedSignal.
        scoreSummaryView.hide(false);

        inputPause (true);
        gameGrid.Reset ();
        gameGrid.SetupGrid (session, reuseBoard);
        gameEnded = false;

        // Every round lasts 180 seconds.
        setRoundTime (180);
        timerReset ();
        GlobalContext.Invoke<StartTurnSignal>(ChessTeamEnum.Player);
        timerView.setScore (0, false, GameTimerView.ScoreDeltaStyle.Default);
        session.resetScore ();

        kingsFurthestIndex = 0;
        prevKingMovePoints = 0;
        movesRemaining = 10;
        UndoMoves.Clear();
        undoButton.interactable = false;

        // The player always opens with the full action budget; actions, team and budget are
        // written into the session that other listeners read.
        session.currentTurnNumActions = actionPointCount;
        session.currentTurnTeam = ChessTeamEnum.Player;
        session.actionPointCount = actionPointCount;

        // wait a delay by convention so player can get oriented
        if (delay > 0) {
            yield return new WaitForSeconds (delay);
        } else {
            yield return 0;
        }
        
        // Sent only after the delay, so listeners get the fully reset session.
        GlobalContext.Invoke<SessionInitializedSignal>(session);

        // enable player input
        inputStart();
        timerStart();
    }


    #region "signals"


    [ListenTo(typeof(RequestEndGameSignal), ListenerType.Every)]
    public void OnRequestEndGameSignal() {        
        // prevent showing multiple end game prompts if input isn't active
        if (!isInputActive()){
            // Input is paused while an overlay is up, so a repeated request while the prompt is
            // showing is ignored.
            return;
        }

        audioModel.Play (audioModel.buttonTapped);
        audioModel.PauseMusic();
        inputPause (true);
        conditionalTimerPause ();
    }

    [ListenTo(typeof(ResumeGameSignal), ListenerType.Every)]
    public void OnResumeGameSignal() {
        inputStart ();
        timerStart ();
        audioModel.Play (audioModel.buttonTapped);
    }

    [ListenTo(typeof(EndGameSignal), ListenerType.Every)]
    public void OnEndGameSignal() {
        // Goes straight to the summary with the manual reason; confirmEndGame's guard stops it
        // from showing twice.
        confirmEndGame(GameSession.REASON_MANUAL);
    }

    [ListenTo(typeof(ChessPieceSelectedSignal), ListenerType.Every)]
    public void OnChessPieceSelectedSignal(ChessPiece piece, ChessPiece wasSelected) {
        if (piece != null) {
            audioModel.Play (audioModel.stackSelect);
        }
    }

    [ListenTo(typeof(ChessPieceMovedSignal), ListenerType.Every)]
    public void OnChessPieceMovedSignal(ChessPiece piece, GridPosition previousGridPosition, int moveIndex, int numMoves) 
    {
        AudioModel.TriggerImpact (AudioModel.Impact.Light);
        audioModel.Play (audioModel.playerCheckPlaced);
        // A capturing move clears the whole undo history instead of being pushed. Each move also
        // spends one action through ConsumeTurnActionSignal, which may hand the turn over.
        if (moveCaptured) {
            moveCaptured = false;
            UndoMoves.Clear();
            undoButton.interactable = false;
        } else {
            UndoMoves.Push(new ChessMove { Piece = piece, PreviousPosition = previousGridPosition });
            undoButton.interactable = true;
        }
        GlobalContext.Invoke<ConsumeTurnActionSignal>(1);
    }

    [ListenTo(typeof(ChessPieceCapturedSignal), ListenerType.Every)]
    public void OnChessPieceCapturedSignal(ChessPiece piece, ChessPiece capturedByPiece) 
    {
        moveCaptured = true;
        // Moved to the end of its sibling list so it draws above the other pieces while it fades
        // and rises.
        piece.mTransform.SetAsLastSibling();
        // The fade of 0.49 s ends just before the 0.5 s rise, whose callback deactivates the
        // piece.
        StartCoroutine (FadeOutCanvasGroup (piece.canvasGroup, 0.49f));
        StartCoroutine (Anims.move (
            piece.transform, 
            piece.transform.position, 
            piece.transform.position + new Vector3 (0, 50), 
            0.5f, 
            0, 
            Anims.Modes.Linear, 
            () => { piece.gameObject.Deactivate();}
        ));
    }

    [ListenTo(typeof(ConsumeTurnActionSignal), ListenerType.Every)]
    public void OnConsumeTurnActionSignal(int numActionsToConsume)
    {
        // With actionPointCount 1: the player has 1 action, a move consumes 1, leaving 0, so the
        // count is refilled to 1, the turn goes to the computer and StartTurnSignal is sent for
        // it.
        session.currentTurnNumActions -= numActionsToConsume;

        if (session.currentTurnNumActions <= 0)
        {
            session.currentTurnNumActions = actionPointCount;
            session.currentTurnTeam = session.currentTurnTeam == ChessTeamEnum.Computer
                ? ChessTeamEnum.Player
                : ChessTeamEnum.Computer;
            GlobalContext.Invoke<StartTurnSignal>(session.currentTurnTeam);
        }
    }
    
    /// <summary>
    /// Lowers alpha at a constant rate so it reaches zero in about duration seconds; e.g. alpha 1
    /// and duration 0.49 gives a step of about 2.04 per second. The loop stops once alpha is at or
    /// below zero.
    /// </summary>
    IEnumerator FadeOutCanvasGroup(CanvasGroup cg, float duration) {
        float startAlpha = cg.alpha;
        float step = startAlpha/duration;
        while (cg.alpha > 0){
            cg.alpha -= step*Time.deltaTime;
            yield return 0;
        }
    }



    #endregion


    /// <summary>
    /// Waits one second before the summary with the Complete reason, which also earns the time
    /// bonus in confirmEndGame.
    /// </summary>
    public void OnPathCompleteSignal() {
        //delay so we can see it animate out
        StartCoroutine(DelayedEndGame(GameSession.REASON_COMPLETE, 1f));
    }

    public void UndoLastMove() {
        if (UndoMoves.Count > 0) {
            var chessyMove = UndoMoves.Pop();
            // If the undone move belongs to the side not on turn, the turn goes back to that side
            // with 0 actions, and the next line gives it 1. E.g. the player moved, the turn passed
            // to the computer, undo returns the turn to the player with 1 action. Otherwise the
            // current side just regains one action.
            if (session.currentTurnTeam != chessyMove.Piece.Team) {
                session.currentTurnTeam = chessyMove.Piece.Team;
                session.currentTurnNumActions = 0;
                GlobalContext.Invoke<StartTurnSignal>(session.currentTurnTeam);
            }
            session.currentTurnNumActions++;

            StartCoroutine(UndoMoveAnim(chessyMove));
       
            this.movesRemaining = this.movesRemaining + 1;
        }
        // Checked after the pop, so undoing the last stored move disables the button.
        if (UndoMoves.Count == 0) {
            this.undoButton.interactable = false;
        }
    }

    IEnumerator UndoMoveAnim(ChessMove chessyMove) {
        // Selects the piece and glows its current square, then its old square, before moving it
        // back over 0.1 s.
        GlobalContext.Invoke<ChessPieceSelectedSignal>(chessyMove.Piece, null);
        gameGrid.ShowGlowAt(chessyMove.Piece.gridPosition);
        yield return new WaitForSeconds(0.1f);
        gameGrid.ShowGlowAt(chessyMove.PreviousPosition);
        yield return StartCoroutine(gameGrid.MoveToGridPos(chessyMove.Piece, chessyMove.PreviousPosition, 0.1f, (GridPosition prevPos)=> {
            GlobalContext.Invoke<ChessPieceMoveUndoneSignal>(chessyMove.Piece);
            GlobalContext.Invoke<ChessPieceSelectedSignal>(null, chessyMove.Piece);
            AudioModel.TriggerImpact (AudioModel.Impact.Light);
            audioModel.Play (audioModel.playerCheckPlaced);
            // Runs inside the move callback, so the session counter drops only once the piece has
            // arrived back.
            session.movesSinceLastKingMove--;
        }));
        yield return new WaitForSeconds(0.1f);
        gameGrid.ResetGlows();
    }

    /// <summary>
    /// Input and timer stop at once, so nothing changes during the delay before the summary.
    /// </summary>
    IEnumerator DelayedEndGame(int reasonCode, float minDelay) {
                
        inputPause (true);
        timerPause();
        if (minDelay > 0) {
            yield return new WaitForSeconds (minDelay);
        }
        confirmEndGame(reasonCode);
    }

    public void requestEndGame() {
        // prevent showing multiple end game prompts if input isn't active
        if (!isInputActive()){
            return;
        }

        audioModel.Play (audioModel.buttonTapped);
        audioModel.PauseMusic();
        inputPause (true);
        conditionalTimerPause ();
    }

    public void cancelEndGame() {
        inputStart();
        timerStart();
        audioModel.Play (audioModel.buttonTapped);
        audioModel.ResumeMusic();
    }

    /// <summary>
    /// Unknown reason codes, including the default -1, play the manual sound and report Unknown.
    /// </summary>
    public void confirmEndGame(int reasonCode = -1){

        // prevent screens from appearing if the overlay is already up
        if (gameEnded) {
            return;
        }
        gameEnded = true;

        inputPause (true);
        timerPause();

        // play end game audio effect
        GameSession.EndGameReason reason;
        switch (reasonCode){
            case GameSession.REASON_TIMEOUT:
                audioModel.Play (audioModel.gameDoneTimeout);
                reason = GameSession.EndGameReason.Timeout;
                break;
            case GameSession.REASON_NO_MOVES:
                audioModel.Play (audioModel.gameDoneNoMoves);
                reason = GameSession.EndGameReason.NoMoves;
                break;
            case GameSession.REASON_MANUAL:
                audioModel.Play (audioModel.gameDoneManual);
                reason = GameSession.EndGameReason.Manual;
                break;
            case GameSession.REASON_COMPLETE:
                audioModel.Play (audioModel.gameDoneComplete);
                reason = GameSession.EndGameReason.Complete;
                break;
            default:
                audioModel.Play (audioModel.gameDoneManual);
                reason = GameSession.EndGameReason.Unknown;
                break;
        }
        audioModel.PauseMusic (true);

        // Only a completed board earns a time bonus, computed from the time the timer holds at
        // this point.
        if (reason == GameSession.EndGameReason.Complete) {
            session.ScoreTimeBonus (timeNow);
        }

        scoreSummaryView.gameObject.SetActive (true);
        // Arguments are evaluated left to right, so RecordHiScore runs and updates topScoreToday
        // before that field is read as the last argument.
        scoreSummaryView.Show (
            this, 
            reason, 
            Mathf.RoundToInt (session.score), 
            Mathf.RoundToInt (session.timeBonus),
            Mathf.RoundToInt (session.movesBonus),
            RecordHiScore (), 
            topScoreToday
        );
    }

    private int RecordHiScore () {
        // E.g. stored record 120 and session score 150.4: the score rounds to 150, which is saved
        // and returned as the new record.
        int record = PlayerPrefs.GetInt ("HIGHSCORE_sweeper", 0);
        int score = Mathf.RoundToInt (session.score);
        if (record < score) {
            record = score;
            PlayerPrefs.SetInt ("HIGHSCORE_sweeper", score);
        }

        // Record top score today
        DateTime now = DateTime.Now;
        int day = PlayerPrefs.GetInt ("Sweeper_TopScoreTodayDay", -1);
        int year = PlayerPrefs.GetInt ("Sweeper_TopScoreTodayYear", -1);
        // a hi score for today was never recorded
        if (now.DayOfYear != day || now.Year != year) {
            topScoreToday = 0;

            // there is a record for today
        } else {
            topScoreToday = PlayerPrefs.GetInt ("Sweeper_TopScoreToday");
        }
        // check for a new record
        if (topScoreToday < score) {
            // Day and year are written along with the score, so the next call on the same date
            // reads the saved value back.
            topScoreToday = score;
            PlayerPrefs.SetInt ("Sweeper_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt ("Sweeper_TopScoreTodayDay", now.DayOfYear);
            PlayerPrefs.SetInt ("Sweeper_TopScoreTodayYear", now.Year);
        }

        return record;
    }

    public void NextBoard() {
        // A zero delay makes BeginGame yield one frame before starting input and timer; the board
        // is rebuilt rather than reused.
        StartCoroutine (BeginGame (0));
    }

    public void saveGame() {
        audioModel.StopMusic (false);

        // save the game state in memory, next board is already cued
        GameSession.ActiveGame = session;

        // if this is a match, report the match score first
        if (MultiplayerModel.IsMatchInProgress()){
            // In a match the score is reported behind a black blocker instead of loading the home
            // scene.
            TransitionView.ShowBlocker (Colors.black (1), () => {
                MultiplayerModel.ReportScore (Mathf.RoundToInt (session.score));
            });

        // not a match, go back to the home screen
        } else {
            TransitionView.LoadScene (true, AppModel.HomeScene, Colors.black (1));
        }
    }

    public void startNewGame() {
        NextBoard();
    }

    public void exitGame () {
        TransitionView.LoadScene (true, AppModel.HomeScene, Colors.black (1));
    }

    /// <summary>
    /// Input and timer stop at once; the summary follows after gameEndDelay seconds with the
    /// Timeout reason.
    /// </summary>
    protected override void timeout() {

        // end the game
        inputPause (true);
        timerPause ();

        // play time's up graphics and effects
        timerView.spawnTimesUp ();
        audioModel.Play (audioModel.timesUp);

        // give a little pause before game score shows up
        StartCoroutine(Anims.delay (gameEndDelay, ()=> {
            confirmEndGame(GameSession.REASON_TIMEOUT);
        })); 
    }
    #region --- Handle App Pause ------------------

    protected override void appPaused() {
        base.appPaused();
        audioModel.PauseMusic ();

        // pause effects
        GlobalContext.Invoke<PauseGameSignal>();
    }

    /// <summary>
    /// Both inherited flags are cleared before the base handler runs, so it sees them as false when
    /// returning to the foreground.
    /// </summary>
    protected override void appResumed(){
        // clear the next frame action flags
        timeResumeOnForeground = false;
        inputResumeOnForeground = false;
        
        base.appResumed();
        audioModel.ResumeMusic();
    }

    public void requestPauseGame () {
        // prevent showing the pause overlay or multiple pause overlays if paused already
        if (!isInputActive()){
            // Same guard as the end request: no overlay is shown while input is already paused.
            return;
        }

        audioModel.Play (audioModel.buttonTapped);
        audioModel.PauseMusic ();
        inputPause (true);
        conditionalTimerPause ();

        // Lets other listeners pause their own effects along with the game.
        GlobalContext.Invoke<PauseGameSignal>();
    }

    public void requestUnpauseGame () {
        inputStart();
        timerStart();
        audioModel.Play (audioModel.buttonTapped);
        audioModel.ResumeMusic();

        // unpause effects
        GlobalContext.Invoke<ResumeGameSignal>();
    }

    #endregion

}

}
