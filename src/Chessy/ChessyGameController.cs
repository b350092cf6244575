/*
 * Runs one timed round of a chess-path puzzle. Awake reuses or creates the shared active session,
 * and Start reads the match rules before launching BeginGame, which resets the grid, timer, score,
 * undo stack and move budget before enabling input. Piece-moved signals drive scoring. A king move
 * that passes its furthest path index earns a king-advance bonus and clears the undo stack; any
 * other move is counted, pushed for undo and scored as a regular move. Path completion, timeout
 * and the end dialog all funnel into confirmEndGame, which runs once per round, adds bonuses only
 * on completion, records high scores in PlayerPrefs and shows the summary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ChessPieceSignals;
using Sirenix.OdinInspector;
using SimpleSignals;
using Tether;
using UnityEngine;
using UnityEngine.UI;

namespace Chessy
{
	public class ChessyGameController : TimedGameController, IGameControllerDelegate
	{
		public enum GameTypeEnum
		{
			Default = 0,
			NoMoveBonus = 1
		}

		[FoldoutGroup("Refs", 0)]
		public ChessyGameGrid gameGrid;
		[FoldoutGroup("Refs", 0)]
		public ChessScoreSummaryView scoreSummaryView;
		[FoldoutGroup("Refs", 0)]
		public MovesBarView movesBarView;
		[FoldoutGroup("Refs", 0)]
		public ChessPathBonusView pathBonusView;
		[FoldoutGroup("Refs", 0)]
		public PauseAlertDialog endGameDialog;
		[FoldoutGroup("Refs", 0)]
		public PauseAlertDialog pauseGameDialog;
		[FoldoutGroup("Refs", 0)]
		public BackgammonAudioModel audioModel;
		[FoldoutGroup("Refs", 0)]
		public Button undoButton;

		[FoldoutGroup("Animation", 0)]
		public float gameEndDelay = 2.0f;

		public GameTypeEnum GameType = GameTypeEnum.Default;

		/// <summary>
		/// Holds only regular moves, each with the square its piece left, and is cleared whenever
		/// the king advances, so an undo never reaches back past a king advance; 10 is an initial
		/// capacity, not a limit.
		/// </summary>
		private Stack<ChessyMove> UndoMoves = new Stack<ChessyMove>(10);

		public ChessyGameSession session;
		private bool gameEnded;
		private int topScoreToday;
		/// <summary>
		/// movesRemaining starts at five per path square and drops by one per move, while
		/// prevKingMovePoints keeps the last king bonus until a regular move resets it to 0.
		/// </summary>
		private int kingsFurthestIndex, movesRemaining, prevKingMovePoints;

		void Awake()
		{
			// A session left in the static ActiveGame is reused as is, so its state carries into
			// this controller; otherwise a fresh one is created.
			if (ChessyGameSession.ActiveGame == null)
			{
				ChessyGameSession.ActiveGame = new ChessyGameSession();
			}
			session = ChessyGameSession.ActiveGame;
		}
		 

		void Start()
		{
			GlobalContext.RegisterSignals(new ChessySignalContext());
			inputPause();
            GetGameParameters();
			// The coroutine runs synchronously only up to its first yield, and its signal
			// invocations come after that, by which time BindSignals below has hooked up this
			// object's listeners.
			StartCoroutine(BeginGame(1.0f));
			GlobalContext.BindSignals(this);
		}

		void GetGameParameters()
		{
            // Custom rules are read only during a match; otherwise GameType keeps its serialized
            // value. Enum.Parse throws if the rule value names no member of GameTypeEnum.
            if (MultiplayerModel.IsMatchInProgress())
            {
                GameType = GameTypeEnum.Default;
                var customRules = MultiplayerModel.GetMatchRules();
                if (customRules != null)
                {
                    var gameTypeName = string.Empty;
                    if (customRules.TryGetValue("gameType", out gameTypeName))
                    {
                        GameType = (GameTypeEnum)System.Enum.Parse(typeof(GameTypeEnum), gameTypeName);
                    }
                }
            }
		}

		[ListenTo(typeof(ChessPieceSelectedSignal))]
		public void OnChessPieceSelectedSignal(ChessPiece piece, ChessPiece wasSelected)
        {
            // Deselection signals carry null as the first argument, as the undo animation sends,
            // and so play no sound.
            if (piece != null)
            {
                audioModel.Play(audioModel.stackSelect, 0);
            }
		}

		[ListenTo(typeof(ChessPieceMovedSignal))]
		public void OnChessPieceMovedSignal(ChessPiece piece, GridPosition previousGridPosition, int moveIndex, int numMoves)
        {
			// scores
			if (piece.Type == ChessPieceEnum.King && gameGrid.kingsPathIndex > kingsFurthestIndex)
			{
				this.UndoMoves.Clear();
				this.undoButton.interactable = false;

                kingsFurthestIndex = gameGrid.kingsPathIndex;
				// Captured before ScoreKingAdvanced runs, so the timer view gets the count as it
				// stood before scoring.
				var movesSinceLast = (int)session.movesSinceLastKingMove;
                var bonus = session.ScoreKingAdvanced();
				GlobalContext.Invoke<KingAdvancedSignal>(piece);
				((ChessTimerView)timerView).SetScoreForKingMove(session.score, piece.transform.position + new Vector3(0, 40f, 0),  movesSinceLast);
                // The callout adds the previous king bonus, which is nonzero only when no regular
                // move came between two king advances. For example, a prior bonus of 50 followed
                // by a tier-0 bonus of 100 shows 150.
                if (bonus == session.kingMovesBonus[0])
                {
                   GlobalContext.Invoke<ShowMoveCalloutSignal>(bonus + prevKingMovePoints); 
                }
                prevKingMovePoints = bonus;
			}
			else
			{
				// regular moves
				session.countMoves();
					
				this.UndoMoves.Push(new ChessyMove { Piece = piece, PreviousPosition = previousGridPosition });
				this.undoButton.interactable = true;
				var score = session.ScorePieceMoved();
				// Negative scores raise a penalty callout only for non-king pieces.
				if (score < 0 && piece.Type != ChessPieceEnum.King)
				{
					GlobalContext.Invoke<ShowPenaltyCalloutSignal>(score);
				}

                prevKingMovePoints = 0;
				timerView.setScore(session.score, true, piece.transform.position, GameTimerView.ScoreDeltaStyle.FloatUp);
				
			}
			
			movesBarView.showTotalMoves(session);
			// Both branches spend one move; nothing here ends the round when the count reaches
			// zero.
			movesRemaining--;
			GlobalContext.Invoke<UpdateMovesCountSignal>(movesRemaining);
			AudioModel.TriggerImpact(AudioModel.Impact.Light, 0);
			audioModel.Play(audioModel.playerCheckPlaced);
		}

		[ListenTo(typeof(PathCompletedSignal))]
		public void OnPathCompleteSignal()
		{
			// The Complete reason is what later unlocks the time and moves bonuses in
			// confirmEndGame.
			StartCoroutine(DelayedEndGame(GameSession.REASON_COMPLETE, 1f));
		}

		public void UndoLastMove()
		{
			if (UndoMoves.Count > 0)
			{
				// The move is refunded right away, before the undo animation finishes.
				ChessyMove lastMove = UndoMoves.Pop();
				StartCoroutine(UndoMoveAnim(lastMove));
				this.movesRemaining++;
				GlobalContext.Invoke<UpdateMovesCountSignal>(movesRemaining);
			}
			// Also runs when the stack was already empty, so the button is never left enabled with
			// nothing to undo.
			if (UndoMoves.Count == 0)
			{
				this.undoButton.interactable = false;
			}
		}

		private IEnumerator UndoMoveAnim(ChessyMove chessyMove)
		{
			GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(chessyMove.Piece, null);

			gameGrid.ShowGlowAt(chessyMove.Piece.gridPosition);

			yield return new WaitForSeconds(0.1f); //brief delay so that the player gets audio on selection

			gameGrid.ShowGlowAt(chessyMove.PreviousPosition);

			// On arrival the callback broadcasts the undo and deselects the piece. It also lowers
			// the session's count of moves since the last king move.
			yield return StartCoroutine(gameGrid.MoveToGridPos(chessyMove.Piece, chessyMove.PreviousPosition, 0.1f, prevPos =>
			{
				GlobalContext.Invoke<ChessPieceMoveUndoneSignal>(chessyMove.Piece);
				GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(null, chessyMove.Piece);
				AudioModel.TriggerImpact(AudioModel.Impact.Light, 0);
				audioModel.Play(audioModel.playerCheckPlaced);
				session.movesSinceLastKingMove--;
			}));

			yield return new WaitForSeconds(0.1f);
			gameGrid.ResetGlows();
		}

		private IEnumerator DelayedEndGame(int reasonCode, float minDelay = 0)
		{
			// Input and timer stop at once, so no move or timeout can land during the delay.
			inputPause();
			timerPause();

			if (minDelay > 0)
			{
				yield return new WaitForSeconds(minDelay);
			}

			confirmEndGame(reasonCode);
		}

		private IEnumerator BeginGame(float delay, bool reuseBoard = false)
		{
			switch (GameType)
			{
				// Both game types hide the moves bar and the path bonus view.
				case GameTypeEnum.Default:
					movesBarView.gameObject.Deactivate();
					pathBonusView.gameObject.Deactivate();
					break;
				case GameTypeEnum.NoMoveBonus:
					movesBarView.gameObject.Deactivate();
					pathBonusView.gameObject.Deactivate();
					break;
			}

			endGameDialog.hide(false);
			scoreSummaryView.hide(false);
			
			inputPause();

			gameGrid.Reset();
			// Both callers here leave reuseBoard false.
			gameGrid.SetupGrid(session, reuseBoard);

			this.gameEnded = false;

			// The round length is 180 seconds regardless of game type.
			setRoundTime(180); //fixed 3 mins each
			timerReset();

			timerView.setScore((float)0);
			session.resetScore();
			session.gameType = GameType;

			this.kingsFurthestIndex = 0;
			this.prevKingMovePoints = 0;
			// For example, a path length of 12 gives a budget of 60 moves.
			this.movesRemaining = gameGrid.pathLength * 5;
			session.InitializeMoveTiers(GameType);
			this.UndoMoves.Clear();
			this.undoButton.interactable = false;

			movesBarView.showTotalMoves(session);
			pathBonusView.SetSession(session);
			// The path reveal runs as a separate coroutine, concurrently with the wait below.
			StartCoroutine(gameGrid.RevealPath());

			// With a delay of 0, as NextBoard passes, only a single frame passes before play
			// starts.
			if (0 < delay) { yield return new WaitForSeconds(delay); }
			else yield return 0;

			GlobalContext.Invoke<UpdateMovesCountSignal>(movesRemaining);
			GlobalContext.Invoke<SessionInitializedSignal>(session);
			
			inputStart();
			timerStart();
		}

		public void requestEndGame()
		{
			// Ignored while input is paused, so the dialog cannot open during an ending or over
			// another dialog.
			if (!isInputActive()) return;

			audioModel.Play(audioModel.buttonTapped);
			audioModel.PauseMusic();
			inputPause();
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
			// The first call of a round wins; a later timeout, completion or button press returns
			// here until BeginGame clears the flag.
			if (gameEnded) return;
			else gameEnded = true;

			inputPause();
			timerPause();

			if (endGameDialog.gameObject.activeInHierarchy)
			{
				endGameDialog.hide();
			}

			GameSession.EndGameReason endReason;

			// The default -1 and any unlisted code play the manual sound and report Unknown.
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
				// The time bonus is computed from timeNow and the moves bonus from movesRemaining.
				session.ScoreTimeBonus(timeNow);
				session.ScoreMovesBonus(movesRemaining);
			}

			scoreSummaryView.gameObject.SetActive(true);
			// Arguments are evaluated left to right, so RecordHiScore updates topScoreToday before
			// the last argument reads it.
			scoreSummaryView.Show
			(
				this,
				endReason,
				Mathf.RoundToInt(session.score),
                Mathf.RoundToInt(session.timeBonus),
                Mathf.RoundToInt(session.movesBonus),
				RecordHiScore(),
				topScoreToday
			);
		}

		private int RecordHiScore()
		{
			// The rounded score replaces the stored best only when it is higher; the returned
			// value therefore includes this round.
			int hiScore = PlayerPrefs.GetInt("HIGHSCORE_sweeper", 0);
			int score = Mathf.RoundToInt( session.score);

			if (hiScore < score)
			{
				hiScore = score;
				PlayerPrefs.SetInt("HIGHSCORE_sweeper", score);
			}

			DateTime now = DateTime.Now;
			var day = PlayerPrefs.GetInt("Sweeper_TopScoreTodayDay", -1);
			var year = PlayerPrefs.GetInt("Sweeper_TopScoreTodayYear", -1);
			// Today's best is stored together with its day of year and year. If either differs
			// from now, the stored value counts as 0; for example, a value saved on day 40 is
			// ignored on day 41.
			if (now.DayOfYear != day || now.Year != year)
			{
				// it's a new day
				this.topScoreToday = 0;
			}
			else
			{
				this.topScoreToday = PlayerPrefs.GetInt("Sweeper_TopScoreToday");
			}

			// A new daily best is saved together with today's day and year.
			if (this.topScoreToday < score)
			{
				this.topScoreToday = score;
				PlayerPrefs.SetInt("Sweeper_TopScoreToday", this.topScoreToday);
				PlayerPrefs.SetInt("Sweeper_TopScoreTodayDay", now.DayOfYear);
				PlayerPrefs.SetInt("Sweeper_TopScoreTodayYear", now.Year);
			}

			return hiScore;
		}

		public void NextBoard()
		{
			StartCoroutine(BeginGame(0));
		}

		public void saveGame()
		{
			audioModel.StopMusic();
			// During a match, the score is reported once the black blocker is shown; otherwise
			// play returns to the home scene.
			GameSession.ActiveGame = session;
			if (MultiplayerModel.IsMatchInProgress())
			{
				TransitionView.ShowBlocker(Colors.black(), delegate {
					MultiplayerModel.ReportScore(Mathf.RoundToInt(session.score));
				});
			}
			else
			{
				TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
			}
		}

		public void startNewGame()
		{
			NextBoard();
		}

		public void exitGame()
		{
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}

		protected override void timeout()
		{
			inputPause();
			timerPause();
			timerView.spawnTimesUp();
			audioModel.Play(audioModel.timesUp);
			endGameDialog.hide();

			// The summary waits gameEndDelay seconds so the times-up effect can play first.
			StartCoroutine(Anims.delay(gameEndDelay, delegate
			{
				confirmEndGame(GameSession.REASON_TIMEOUT);
			}));
		}

		protected override void appPaused()
		{
			base.appPaused();

			audioModel.PauseMusic();
			pauseGameDialog.gameObject.SetActive(true);
			pauseGameDialog.show(false);
		}

		protected override void appResumed()
		{
			// Resuming input and the timer is left to requestUnpauseGame through the pause dialog
			// opened in appPaused; these flags are cleared before the base handler runs.
			this.timeResumeOnForeground = false;
			this.inputResumeOnForeground = false;

			base.appResumed();
		}

		public void requestPauseGame()
		{
			if (!isInputActive()) return;

			audioModel.Play(audioModel.buttonTapped);
			audioModel.PauseMusic();
			inputPause();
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
			// An end dialog left open under the pause dialog is hidden as well.
			if (endGameDialog.gameObject.activeInHierarchy)
			{
				endGameDialog.hide(false);
			}
			pauseGameDialog.hide(true);
		}
	}
}
