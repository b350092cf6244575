/*
 * Runs one session of a pipe-routing puzzle: each stage places a start piece and an end piece on a
 * grid, the player drags spawned pieces onto it, and a fill advances from the start until it
 * reaches the end, spills, or the player runs out of moves. Awake and Start wire the shared
 * PipeGameSession, solver, grid, spawner and fill controller, then beginGame shows an intro, and
 * beginRound builds the stage from a seeded random sequence. While the fill runs, exitShape
 * decides each next cell, and dropShape and updateSolver react to every placement. advanceLevel
 * scores a cleared stage and either loops to the next intro or calls confirmEndGame, which records
 * scores and shows the summary. Several coroutines spin while the app is backgrounded or the pause
 * dialog is up, so that flow resumes where it stopped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PipeGameController : TimedGameController,
	IGameControllerDelegate,
	IAdDisplayDelegate,
	IPipeDragGameDelegate,
	IPipeRoundIntroDelegate,
	ITimerViewDelegate,
	IAudioPanelDelegate
{
	/// <summary>
	/// Static handle to the live controller, assigned in Awake; a later Awake replaces it.
	/// </summary>
	public static PipeGameController instance;

	public PipeGameSession game;

	public ScoreSummaryView scoreSummaryView;

	public PauseAlertDialog endGameDialog;
	public PauseAlertDialog pauseGameDialog;

	public PipeTrainingIntro trainingIntroView;
	public PipeTrainingSummary trainingSummaryView;

	public PipeRoundIntro roundIntroView;
	public PipeRoundOutro roundOutroView;

	/// <summary>
	/// Seconds waited after a spill or an out-of-moves result before confirmEndGame runs.
	/// </summary>
	public float gameEndDelay = 1f;

	/// <summary>
	/// timeoutRemain is reset to timeoutMax in each beginGame; timeoutMax itself is overwritten
	/// from the session in getGameParameters.
	/// </summary>
	public int timeoutMax = 5;
	public int timeoutRemain = 5;

	/// <summary>
	/// Pacing of the end-of-stage sequence in scoreGridBonus and animateSpill; each value is a
	/// WaitForSeconds length in seconds.
	/// </summary>
	public float roundOutroDelay = 1f;
	public float roundDestroyDelay = 1f;
	public float perfectBonusDelay = 1.0f;
	public float nextLevelCollectDelay = 0.5f;
	public float nextLevelClearDelay = 0.5f;
	public float scorePenaltyDelay = 0.1f;
	public float scoreFillBonusDelay = 0.1f;

	public float startScaleTime = 1.0f;
	public Anims.Modes startScaleMode = Anims.Modes.Spring;

	/// <summary>
	/// Seconds added through addTimeBuffer when the fill enters a BonusTime piece.
	/// </summary>
	public float timeBufferFromPowerup = 3.0f;

	private PipeSolver solver;
   
	public PipeAudioModel audioModel;
	public AudioPanel audioPanel;

	public int colsDefault = 7;
	public int rowsDefault = 7;

	public Camera mainCam;
	public Image imageBG;
	public Image[] fillColorImages;

	public GameObject buttonSpeedFast;
	public GameObject buttonSpeedNormal;
	public Image fastButtonBG;
	public GameObject fastButtonHighlight;
	private Color fastButtonColorDefault;
	private Color fastButtonColorHighlight;

	private Color bombColor;

	public PipeGameGrid gameGrid;
	public SpinPulse borderPulse;

   /// <summary>
   /// Piece currently picked up by the player, or null; dropHeldShape uses its state to decide
   /// whether it goes back to the spawner or back to the grid.
   /// </summary>
   private PipeShape heldShape;
	private PipeShape endShape;

	/// <summary>
	/// Grid coordinates (x = column, y = row) of the stage's start and end pieces; endGridPos also
	/// seeds the next stage's start when getStartCell is asked to start at the end.
	/// </summary>
	private Vector2 startGridPos;
	private Vector2 endGridPos;
	/// <summary>
	/// Last cell the fill entered and the side it entered from; updateSolver passes them to the
	/// solver to test whether the rest of the path is closed.
	/// </summary>
	private Vector2 lastGridPos;
	private Anims.SlideDir lastEnterDir;

	/// <summary>
	/// Filled as an out parameter by getEndCell, and read by the next startGrid to pick a matching
	/// start type.
	/// </summary>
	private PipeShape.ShapeType endPipeType;

	public PipeFillImage fillController;
	/// <summary>
	/// True only between the end of beginRoundAnimated and the start of advanceLevel; the resume
	/// paths restart input, timer and fill only while it is set.
	/// </summary>
	private bool flowActive;

    public Transform inPlayPanel;

    public bool gameBegun;
	/// <summary>
	/// Stays false until the first pickupShape call; while false, Update keeps refreshing the time
	/// buffer.
	/// </summary>
	private bool firstInput;
	/// <summary>
	/// Guards confirmEndGame so that a spill, an out-of-moves result and a finished stage cannot
	/// end the same game twice.
	/// </summary>
	private bool gameEnded;

	/// <summary>
	/// Result of the last solver check; a change from false to true or back drives the closed and
	/// open path visuals.
	/// </summary>
	private bool pathClosed;
	/// <summary>
	/// Set in scoreGridBonus when a fully filled Cross lies on the scored path; read for the
	/// CrossFill training goal.
	/// </summary>
	private bool crossDoubleFilled;

    /// <summary>
    /// allowReplace lets a drop land on an occupied slot, with a scoreDestroy penalty;
    /// allowBoardPickup lets pieces already placed on the board be picked up again.
    /// </summary>
    public bool allowReplace;
    public bool allowBoardPickup;
    public bool isTrainingLevel;

	/// <summary>
	/// autoFastForward switches the fill to fast speed as soon as the path closes. spillSafe makes
	/// exitShape hold the fill instead of spilling when the next cell is only empty or mismatched.
	/// </summary>
	public bool autoFastForward;
	public bool spillSafe;

	/// <summary>
	/// Settings for the current training stage, loaded in setTuningParams; used only when
	/// isTrainingLevel is set.
	/// </summary>
	private PipeTrainingModel.Settings trainingData;

	public Text trainingGoalTip;

	/// <summary>
	/// Best all-time and best-today scores, loaded and updated by recordHiScore.
	/// </summary>
	int topScore;
	int topScoreToday;

	/// <summary>
	/// Runs before Start: reuses the session kept in PipeGameSession.ActiveGame, or creates one, so
	/// that state carried in from a previous scene survives. It then binds the solver to the grid
	/// and prepares the intro view before any stage is built.
	/// </summary>
	void Awake()
	{	
		instance = this;
		// Only one touch is read, so a single piece can be dragged at a time.
		Input.multiTouchEnabled = false;

		if (PipeGameSession.ActiveGame == null)
		{
			PipeGameSession.ActiveGame = new PipeGameSession();
		}
		this.game = PipeGameSession.ActiveGame;
        game.setDefaultParams();


		AudioModel.loadSettings();
		this.audioPanel.init(this);
		
		this.solver = new PipeSolver();
		this.solver.setupGrid(this.gameGrid);

        this.prepareView();
   }

    /// <summary>
    /// Parameter order matters here: getGameParameters applies match rules and round time before
    /// setTuningParams(0) sizes the grid. Input stays paused until the round intro leads to
    /// beginRound.
    /// </summary>
    void Start()
    {
		this.setStageColors(0);

		this.getGameParameters();
		this.setTuningParams(0);

		this.timerView.warmup();
		this.timerView.setDelegate(this);
		PipeFX.instance.warmup();

		this.inputPause(true);
		StartCoroutine(this.beginGame(1.0f));
	}

	/// <summary>
	/// Chooses the grid size and the base fill speed for a stage from one of three sources: a fixed
	/// multiplayer setup, the current training stage's settings, or a tuning block. It then resizes
	/// the grid and the spawner to match.
	/// </summary>
	private void setTuningParams(int stage)
	{
		if (this.trainingGoalTip != null)
		{
			this.trainingGoalTip.text = string.Empty;
			this.trainingGoalTip.Hide();
		}

		int cols, rows;
		float baseSpeed;

		if (MultiplayerModel.IsMatchInProgress())
		{
			cols = 7;
			rows = 7;
			// Speed grows by 0.5 per stage: stage 0 gives 1.0 and stage 2 gives 2.0.
			baseSpeed = 1f + ((float)stage * 0.5f);
		}
		else if (this.isTrainingLevel)
		{
			PipeTrainingProgressModel.LoadSettings();
			this.trainingData = PipeTrainingModel.instance.getParams(PipeTrainingModel.currentStage);
			cols = this.trainingData.cols;
			rows = this.trainingData.rows;
			baseSpeed = this.trainingData.speedBase + ((float)stage * this.trainingData.speedStageScale);
			this.game.setStageMax(this.trainingData.stages);
			this.autoFastForward = this.trainingData.autoFastForward;

			if (this.trainingGoalTip != null)
			{
				this.trainingGoalTip.text = this.trainingData.goalText;
			}
			this.setStageColors(PipeTrainingModel.currentStage);
			Analytics.track("training Start", "level", PipeTrainingModel.currentStage, "stage", stage);
			
		}
		else
		{
			PipeTuningModel.TuningBlock block = PipeTuningModel.instance.getParams(stage);
			cols = block.cols;
			rows = block.rows;
			
			// Speed scales only with stages played since the block's start level, clamped at zero.
			// For example, stage 5 in a block starting at 3 gives base + 2 × scale, and stage 1 in
			// that block gives just base.
			int startStage = block.getStartLevel();
			int startedStage = Mathf.Max(0, stage - startStage);

			baseSpeed = block.speedBase + ((float)startedStage * block.speedStageScale);
		}



		this.fillController.setBaseSpeed(baseSpeed);

		this.gameGrid.setupGrid(cols, rows);

		PipeShapeSpawnerView.instance.warmup();
		// Cap is two fewer than the cell count, matching the start and end pieces that every stage
		// places (47 on a 7×7 grid).
		PipeShapeSpawnerView.instance.setMaxShapes(gameGrid.cols * gameGrid.rows - 2);
		PipeShapeSpawnerView.instance.setCellSize(gameGrid.cellSize, gameGrid.cellSpacing);

	}

    /// <summary>
    /// Before the first pickup, the buffer is refilled each frame to twice the frame time, so it
    /// never runs out while the player has not acted yet.
    /// </summary>
    void Update()
    {
		if (!this.firstInput)
		{
			this.timeBuffer = Time.deltaTime * 2f;
		}

		if (this.timeFlowing)
		{
			this.updateTimer();
		}
	}

	/// <summary>
	/// A buffer at or below zero is replaced rather than added to, so a leftover negative value
	/// does not reduce the bonus. For example, -0.2 plus a 3-second bonus gives 3, not 2.8.
	/// </summary>
	private void addTimeBuffer(float time)
	{
		if (this.timeBuffer <= 0)
		{
			this.timeBuffer = time;
		}
		else
		{
			this.timeBuffer += time;
		}
	}
	
	/// <summary>
	/// Pulses the border only in the last ten seconds: 0:10 pulses, while 0:11 and 1:05 stop it.
	/// </summary>
	public void warnTime(int mins, int secs)
	{ 
		if (mins < 1 && secs <= 10)
		{
			this.startBorderPulse();
		}
		else
		{
			this.stopBorderPulse();
		}
	}

	private void startBorderPulse()
	{
		this.borderPulse.scaleActive = true;
	}

	private void stopBorderPulse()
	{
		this.borderPulse.scaleActive = false;
		// Resets the scale so the border does not freeze at a pulsed size.
		this.borderPulse.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// When time runs out, input stops but the fill keeps going at fast speed. With spillSafe
	/// cleared, any gap now spills, so the game ends through a spill, through advanceLevel's time
	/// check, or through the solver.
	/// </summary>
	protected override void timeout()
	{
		this.inputPause(true);
		this.timerPause();
		this.dropHeldShape();
		this.timerView.spawnTimesUp();
		this.stopBorderPulse();
		this.audioModel.Play(audioModel.timesUp, 0);
		this.setSpeedFast();
		this.spillSafe = false;
	}

	/// <summary>
	/// If an intro or summary view is on screen, only the foreground flag is cleared and no pause
	/// dialog is shown. Coroutines that wait on appInForeground still hold until the app resumes.
	/// </summary>
	protected override void appPaused()
	{
		if ((this.roundIntroView != null && this.roundIntroView.gameObject.activeInHierarchy) ||
			(this.trainingIntroView != null && this.trainingIntroView.gameObject.activeInHierarchy) || 
			(this.trainingSummaryView != null && this.trainingSummaryView.gameObject.activeInHierarchy) || 
			(this.scoreSummaryView != null && this.scoreSummaryView.gameObject.activeInHierarchy))
		{
			GameSession.appInForeground = false;
			return;
		}

		base.appPaused();
		
		this.audioModel.PauseMusic(false);

		this.fillController.pause();
		this.stopBorderPulse();

		this.pauseGameDialog.gameObject.SetActive(true);
		this.pauseGameDialog.show(false);
	}

	/// <summary>
	/// Only restores the foreground flag; a shown pause dialog stays up until requestUnpauseGame.
	/// </summary>
	protected override void appResumed()
	{
		if (!GameSession.appInForeground)
		{
			GameSession.appInForeground = true;
		}
	}

	/// <summary>
	/// Input, timer and fill restart only while a round's flow is active; between rounds they stay
	/// paused for the intro or outro to drive.
	/// </summary>
	public void requestUnpauseGame()
	{
		this.audioModel.Play(audioModel.buttonTapped);

		if (this.endGameDialog.gameObject.activeInHierarchy)
		{
			this.endGameDialog.hide(false);
		}

		this.pauseGameDialog.hide(true);

		if (this.flowActive)
		{
			this.inputStart();
			this.timerStart();
			this.fillController.resume();
		}
	}

	public void audioPanelShown()
	{
		this.inputPause(false);
	}

	public void audioPanelHidden()
	{
		if (this.flowActive)
		{
			this.inputStart();
		}
	}

	/// <summary>
	/// Highlights the fast-forward button only when asked to, the path is closed, and the fill is
	/// not already fast.
	/// </summary>
	private void setSpeedHighlight(bool enabled)
	{
		if (enabled && this.pathClosed && !this.fillController.isSpeedFast())
		{
			this.fastButtonBG.color = this.fastButtonColorHighlight;
			this.fastButtonHighlight.Activate();
		}
		else
		{
			this.fastButtonBG.color = this.fastButtonColorDefault;
			this.fastButtonHighlight.Deactivate();
		}
	}

	/// <summary>
	/// The visible button shows the opposite action: in fast mode the normal-speed button is shown.
	/// </summary>
	private void setSpeedFast()
	{
		this.buttonSpeedNormal.Activate();
		this.buttonSpeedFast.Deactivate();

		this.fillController.setSpeedFast();

		this.setSpeedHighlight(false);
	}

	private void setSpeedNormal()
	{
		this.buttonSpeedNormal.Deactivate();
		this.buttonSpeedFast.Activate();

		this.fillController.setSpeedNormal();

		this.setSpeedHighlight(true);
	}

	/// <summary>
	/// An active normal-speed button means the fill is currently fast, so the tap toggles it back
	/// to normal; otherwise it switches to fast.
	/// </summary>
	public void requestFastForward()
	{
		if (this.buttonSpeedNormal.activeSelf)
		{
			this.audioModel.Play(audioModel.buttonTappedFFWDStop);
			this.setSpeedNormal();
		}
		else
		{
			this.audioModel.Play(audioModel.buttonTappedFFWDGo);
			this.setSpeedFast();
		}
	}
	
	/// <summary>
	/// One-time wiring done from Awake: shares the audio model with the fill, grid and spawner,
	/// resets the timer display, and shows the background of the intro view that matches the game
	/// type.
	/// </summary>
	private void prepareView()
	{
		this.flowActive = false;

		this.fillController.setup(this, this.audioModel);

		this.gameGrid.audioModel = this.audioModel;

		PipeShapeSpawnerView.instance.audioModel = this.audioModel;

		this.timerView.setStage(-1);
		this.timerView.setScore(0f);
		this.setRoundTime(game.roundTime);
		this.timerReset();

		if (this.isTrainingLevel)
		{
			this.trainingIntroView.gameObject.Activate();

			this.trainingIntroView.setup(this, this.audioModel);
			this.trainingIntroView.showBackground();
		}
		else
		{
			this.roundIntroView.gameObject.Activate();

			this.roundIntroView.setup(this, this.audioModel);
			this.roundIntroView.showBackground();
		}

		this.roundOutroView.hide(false);

		this.fastButtonHighlight.Deactivate();
	}

    /// <summary>
    /// Full restart, reached after an interstitial closes or fails. It clears the spawner, grid and
    /// score, recomputes stage seeds, retunes for stage 0 and starts beginGame with no delay.
    /// </summary>
    void resetAndBegin()
	{
		this.audioModel.StopMusic(false);

		PipeShapeSpawnerView.instance.resetShapes();

		this.gameGrid.reset();

		this.setStageColors(0);

		this.game.resetScore();
		this.firstInput = false;
		this.game.computeStageSeeds();

		this.fastButtonHighlight.Deactivate();
		this.setSpeedNormal();
		this.fillController.reset();
		this.setTuningParams(0);

		if (this.isTrainingLevel)
		{
			this.trainingIntroView.gameObject.Activate();
			this.trainingIntroView.showBackground();
		}
		else
		{
			this.roundIntroView.gameObject.Activate();
			this.roundIntroView.showBackground();
		}

		StartCoroutine(this.beginGame(0f));
	}

    /// <summary>
    /// Resets per-game flags and the timer after an optional delay, then shows the intro. The stage
    /// itself is built only when beginRound runs.
    /// </summary>
    IEnumerator beginGame(float delay)
	{
		this.gameBegun = true;
		this.gameEnded = false;
		this.crossDoubleFilled = false;
		
		this.timeoutRemain = this.timeoutMax;

		if (delay > 0f)
		{
            yield return new WaitForSeconds(delay);
        }

		this.timerView.setStage(this.timeoutRemain);
		this.timerReset();

		this.game.resetScore();
		this.timerView.setScore(this.game.score);

		if (this.game.stage <= 0)
		{
			// Music starts only on the first stage; later stages keep the track already playing.
			this.audioModel.PlayMusic(this.audioModel.music, true, true);
		}

		if (this.isTrainingLevel)
		{
			this.trainingIntroView.gameObject.Activate();
			this.trainingIntroView.showBackground();
			this.trainingIntroView.show(PipeTrainingModel.currentStage);
		}
		else
		{
			this.roundIntroView.gameObject.Activate();
			this.roundIntroView.showBackground();
			this.roundIntroView.show(this.game.stage, this.game.stageMax, this.game.stage, (int)this.game.getStreakBaseScore(), this.timeNow);
		}

		yield break;
	}

	/// <summary>
	/// Ends the game after a spill: it stops input, shows the spill at the leaking piece, then
	/// walks the path from the start, draining each piece it visits in turn before calling
	/// confirmEndGame with REASON_NO_MOVES.
	/// </summary>
	IEnumerator animateSpill(Transform xform, Anims.SlideDir dir)
	{
		this.inputPause(true);
		this.timerPause();
		
		this.dropHeldShape();
		
		this.audioModel.Play(this.audioModel.cantPlace);
		PipeFX.instance.spawnSpillEffect(xform, Anims.toVector(dir));

		float readTime = 1f;
		yield return new WaitForSeconds(readTime);
		
		Vector2 pos = this.startGridPos;
		
		Anims.SlideDir enterDir = Anims.SlideDir.None;
		
		// Caps the walk at one step per cell, so a path that loops through a Cross cannot run
		// forever.
		int remain = this.gameGrid.rows * this.gameGrid.cols;
		
		int shapeIndex = 0;
		while (remain > 0)
		{
			PipeShape shape = this.gameGrid.getShapeAtPos(pos);
			if (shape == null)
			{
				remain = 0;
				continue;
			}
			
			if (!shape.canEnter(enterDir))
			{
				remain = 0;
				continue;
			}
			else
			{ 
				// Reaching the end cell stops the walk after this cell is drained.
				Vector2 dif = pos - this.endGridPos;
				if (dif.sqrMagnitude < 0.1f)
				{
					remain = 0;
				}

				// Unfilled player pieces (BoardDynamic) are stepped through without draining; each
				// other piece is emptied, locked as BoardStatic, and given its own sound index.
				if (shape.state != PipeShape.ShapeState.BoardDynamic)
				{
                    this.audioModel.Play(this.audioModel.shapeSpill, shapeIndex++);
                    shape.setState(PipeShape.ShapeState.BoardStatic);
					shape.setFill(0f, enterDir, shape.isPrimaryAxis(enterDir));

					yield return new WaitForSeconds(this.scorePenaltyDelay);
				}
				
				Anims.SlideDir exitDir = shape.getExitDirection(enterDir);
				
				// The next cell is entered from the side opposite this exit; for example, leaving
				// through Right means entering the next cell from Left.
				enterDir = Anims.flip(exitDir);
				
				switch (exitDir)
				{
				case Anims.SlideDir.Top:
					pos.y--;
					break;
				case Anims.SlideDir.Bottom:
					pos.y++;
					break;
				case Anims.SlideDir.Left:
					pos.x--;
					break;
				case Anims.SlideDir.Right:
					pos.x++;
					break;
				}
			}
			remain--;
		}

		yield return new WaitForSeconds(this.gameEndDelay);

		this.confirmEndGame(GameSession.REASON_NO_MOVES);

		yield break;
	}

	/// <summary>
	/// End-of-stage scoring in three passes: first destroy every placed piece the fill never
	/// reached, with a miss penalty each; then award a perfect bonus if there were none; then walk
	/// the path from start to end, awarding a fill bonus per piece. The total is finally flown into
	/// the score display.
	/// </summary>
	IEnumerator scoreGridBonus(Transform parent, int which, Vector3 dir)
	{
		this.audioModel.Play(this.audioModel.goalBonus);
		this.audioModel.Play(this.audioModel.goalBonusFlipToCounter, this.audioModel.goalBonusCounterDelay);

		this.roundOutroView.gameObject.Activate();
		this.roundOutroView.show(parent.position, this.game.stage, dir);

		yield return new WaitForSeconds(this.roundOutroDelay);

		// Stays at (0,0) unless the scan below finds a start piece.
		Vector2 pos = Vector2.zero;
		Anims.SlideDir enterDir = Anims.SlideDir.None;

		int misses = 0; 

		for (int row = 0; row < this.gameGrid.rows; row++)
		{
			for (int col = 0; col < this.gameGrid.cols; col++)
			{
				int index = col + this.gameGrid.cols * row;

				PipeGridSlot slot = this.gameGrid.slots[index];
				if (!slot.isOpen())
				{
					PipeShape shape = slot.shape;
					// Records the start piece position during the same scan, for the bonus walk
					// that follows.
					if (shape.shapeType == PipeShape.ShapeType.StartT ||
						shape.shapeType == PipeShape.ShapeType.StartR ||
						shape.shapeType == PipeShape.ShapeType.StartB ||
						shape.shapeType == PipeShape.ShapeType.StartL)
					{
						pos = new Vector2(col, row);
					}

					// Any piece still BoardDynamic was placed but never filled; it counts as a
					// miss and its slot is cleared.
					if (shape.state == PipeShape.ShapeState.BoardDynamic)
					{
						float broken = this.game.scoreDestroy();

						this.audioModel.Play(this.audioModel.shapeExplode, misses);
						misses++;

						this.roundOutroView.addMiss(1, broken);
						PipeFX.instance.spawnBombEffect(shape.mTransform.position, this.bombColor);
						
						this.timerView.setScore(this.game.score, true, shape.mTransform.position);
						this.gameGrid.clearSlot(new Vector2(col, row));

						// Holds the sequence while the app is backgrounded or the pause dialog is
						// up, so no scoring runs unseen.
						while (!GameSession.appInForeground || this.pauseGameDialog.gameObject.activeInHierarchy)
						{
							yield return null;
						}
						
						yield return new WaitForSeconds(this.scoreFillBonusDelay);
					}
				}
			}
		}

		if (misses <= 0)
		{
			this.audioModel.Play(this.audioModel.goalBonusPerfectFit);

			this.game.enablePerfectFillBonus(true);
			PipeFX.instance.spawnPerfectEffect(this.roundOutroView.getBonusPosition(), Vector3.up);
			yield return new WaitForSeconds(this.perfectBonusDelay);
		}

		yield return new WaitForSeconds(this.roundDestroyDelay);
		
		
		this.audioModel.PlayLoop(this.audioModel.shapeFillLoop);
		
		int shapeIndex = 0;
		// Allows twice the cell count in steps (98 on a 7×7 grid) because a Cross can lie on the
		// path twice and is scored on each pass.
		int remain = this.gameGrid.rows * this.gameGrid.cols * 2;

		while(remain > 0)
		{
			PipeShape shape = this.gameGrid.getShapeAtPos(pos);
			if (shape == null)
			{
				remain = 0;
			}
			else if (!shape.canEnter(enterDir))
			{
				remain = 0;
			}
			else
			{
				Vector2 dif = pos - this.endGridPos;
				if (dif.sqrMagnitude < 0.1f)
				{
					remain = 0;
				}

				if (shape.state != PipeShape.ShapeState.BoardDynamic)
				{
					// A Cross that is fully filled when scored meets the CrossFill training goal.
					if (shape.shapeType == PipeShape.ShapeType.Cross &&
						shape.isFullyFilled())
					{
						this.crossDoubleFilled = true;
					}
					
					this.audioModel.Play(this.audioModel.shapeBonus, shapeIndex);
					shapeIndex++;
					
					float bonus = this.game.scoreFillBonus();
					this.roundOutroView.addHit(1, bonus);

					shape.setDoneColors();

					yield return new WaitForSeconds(this.scorePenaltyDelay);
				}
				
				Anims.SlideDir exitDir = shape.getExitDirection(enterDir);
				enterDir = Anims.flip(exitDir);
				
				switch (exitDir)
				{
				case Anims.SlideDir.Top:
					pos.y--;
					break;
				case Anims.SlideDir.Bottom:
					pos.y++;
					break;
				case Anims.SlideDir.Left:
					pos.x--;
					break;
				case Anims.SlideDir.Right:
					pos.x++;
					break;
				}
			}

			while (!GameSession.appInForeground || this.pauseGameDialog.gameObject.activeInHierarchy)
			{
				yield return null;
			}
		
			remain--;
		}

		this.audioModel.StopLoop(this.audioModel.shapeFillLoop);

		while (!GameSession.appInForeground || this.pauseGameDialog.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		yield return new WaitForSeconds(this.nextLevelCollectDelay);

		this.audioModel.Play(this.audioModel.goalBonusCashIn);
		this.roundOutroView.hideScore();
		
		// Moves the accumulated outro total to the main score display with a fly-to animation.
		this.timerView.setScore(this.game.score, true, this.roundOutroView.scoreValue.transform.position, GameTimerView.ScoreDeltaStyle.FlyToScore);

		yield return new WaitForSeconds(this.nextLevelClearDelay);

		this.roundOutroView.hide();
	}
	
	/// <summary>
	/// Runs when the fill enters the end piece. It stops input and flow, scores the streak and
	/// stage clear, finishes filling the end piece, runs scoreGridBonus, then ends the game or
	/// prepares the next stage.
	/// </summary>
	IEnumerator advanceLevel(Anims.SlideDir enterDir)
	{
		this.flowActive = false;
		this.stopBorderPulse();
		this.inputPause(true);
		this.timerPause();
		
		this.dropHeldShape();
		
		this.game.advanceStreak();
		this.game.scoreStreak();
		this.game.scoreStageClear();
		
		this.timerView.setScore(this.game.score, true, this.endShape.mTransform.position);
		
		yield return this.fillController.fillShape(this.endShape, enterDir, true);

		this.fillController.pause();

		// Points from the end piece toward the panel's local origin, as the direction for the
		// outro view.
		Vector3 localDir = -this.endShape.mTransform.localPosition.normalized;
		yield return this.scoreGridBonus(this.endShape.mTransform, this.game.stage, localDir);

		this.game.nextStage();

		// The grid is cleared before the end check, so a finished game also leaves an empty board.
		this.gameGrid.reset();
		PipeShapeSpawnerView.instance.resetShapes();

		// Finishing the last stage ends with REASON_COMPLETE; a timer already at zero ends with
		// REASON_TIMEOUT; otherwise the next stage is retuned and recoloured and its intro is
		// shown.
		if (this.game.stage >= this.game.stageMax)
		{
			this.confirmEndGame(GameSession.REASON_COMPLETE);
		}
		else if (this.timeNow <= 0f)
		{
			this.confirmEndGame(GameSession.REASON_TIMEOUT);
		}
		else
		{
			this.game.resetStreak();

			this.pathClosed = false;
			this.setSpeedHighlight(false);
			this.setSpeedNormal();
			
			this.setTuningParams(this.game.stage);
			this.setStageColors(this.game.stage);
			this.fillController.reset();
			
			this.audioPanel.hide();

			if (this.isTrainingLevel)
			{
				this.trainingIntroView.gameObject.Activate();
				this.trainingIntroView.show(PipeTrainingModel.currentStage);
			}
			else
			{
				this.roundIntroView.gameObject.Activate();
				this.roundIntroView.show(this.game.stage, this.game.stageMax, this.game.stage, (int)this.game.getStreakBaseScore(), this.timeNow);
			}
		}
		
		
	}

    /// <summary>
    /// Public entry that starts the stage whose intro is showing.
    /// </summary>
    public void beginRound()
	{
		StartCoroutine(this.beginRoundAnimated());
	}

	/// <summary>
	/// Seeds the shared random source with this stage's seed before any layout or shape choice, so
	/// the same seed reproduces the same start, end and spawned shapes. It then builds the grid,
	/// spawns pieces, waits out any pause, and starts fill, input and timer.
	/// </summary>
	IEnumerator beginRoundAnimated()
	{
		MultiplayerModel.Random.SetSeed(this.game.getStageSeed(this.game.stage));

		PipeShapeSpawnerView.instance.rebuildRandomSet();

		if (this.isTrainingLevel)
		{
			this.spillSafe = trainingData.spillSafe; 
		}
		else
		{
			// Outside training, only stage 0 is spill-safe.
			this.spillSafe = game.stage <= 0 ? true : false;
		}
		
		if (this.isTrainingLevel && !this.trainingData.randomStart)
		{
			// Every stage after the first passes startAtEnd, so the new start is placed where the
			// previous end was.
			yield return this.startTrainingGrid(game.stage > 0);
		}
		else
		{
			yield return this.startGrid(game.stage > 0);
		}

		if (this.isTrainingLevel && !this.trainingData.randomShapes)
		{
			PipeShapeSpawnerView.instance.spawnShapes(this, this.trainingData);
		}
		else
		{
			PipeShapeSpawnerView.instance.spawnShapes(this, 0);
		}

		while (!GameSession.appInForeground || this.pauseGameDialog.gameObject.activeInHierarchy)
		{
			yield return null;
		}

		this.fillController.start(this.game.stage);
		this.flowActive = true;

		if (this.trainingGoalTip != null)
		{
			StartCoroutine(Anims.fadeIn(this.trainingGoalTip, 0.3f, 0f));
		}

		this.inputStart();
		this.timerStart();

	}

	/// <summary>
	/// Applies one colour block across the camera, background, fill images, spawner, grid, intro
	/// and outro views, and fill border. It also caches the fast-button colours used later by
	/// setSpeedHighlight.
	/// </summary>
	void setStageColors(int stage)
	{
		PipeColorModel.ColorBlock colorBlock = PipeColorModel.instance.getColorBlockFromBase(stage);
		
		this.mainCam.backgroundColor = colorBlock.cameraBG;
		this.imageBG.color = colorBlock.imageBG;
		foreach (Image fillImage in this.fillColorImages)
		{
			fillImage.color = colorBlock.shapeFill;
		}
		
		PipeShapeSpawnerView.instance.setColors(colorBlock);

		this.gameGrid.setColor(colorBlock.gridBG, colorBlock.gridHighlight, colorBlock.shapeFill);
		
		if (this.trainingIntroView != null)
		{
			this.trainingIntroView.setColor(colorBlock.shapeFill, colorBlock.imageBG);
		}

		if (this.roundIntroView != null)
		{
			this.roundIntroView.setColor(colorBlock.shapeFill, colorBlock.imageBG);
		}

		this.roundOutroView.setColor(colorBlock.shapeFill);
		this.fillController.setBorderColor(colorBlock.shapeFill);

		this.fastButtonColorHighlight = colorBlock.shapeFill;
		this.fastButtonColorDefault = colorBlock.shapeBG;
		this.fastButtonBG.color = this.fastButtonColorDefault;

		this.bombColor = Colors.alpha(colorBlock.shapeFill, 1f);
	}

	/// <summary>
	/// Offers only start types whose exit points to a cell on the grid. For example, the top-left
	/// cell (0,0) can get only StartR or StartB.
	/// </summary>
	PipeShape.ShapeType getValidStartShape(int col, int row)
	{
		List<PipeShape.ShapeType> validTypes = new List<PipeShape.ShapeType>(4);

		if (col > 0)
		{
			validTypes.Add(PipeShape.ShapeType.StartL);
		}

		if (col < this.gameGrid.cols - 1)
		{
			validTypes.Add(PipeShape.ShapeType.StartR);
		}

		if (row > 0)
		{
			validTypes.Add(PipeShape.ShapeType.StartT);
		}

		if (row < this.gameGrid.rows - 1)
		{
			validTypes.Add(PipeShape.ShapeType.StartB);
		}

		int index = MultiplayerModel.Random.SeededRange(0, validTypes.Count);
		return validTypes[index];
	}

	/// <summary>
	/// Picks an end type whose opening faces a cell on the grid and does not face the start cell
	/// directly. Returns Block when no direction is left.
	/// </summary>
	PipeShape.ShapeType getValidEndShape(int col, int row, int startCol, int startRow)
	{
		int dr = row - startRow;
		int dc = col - startCol;


		List<PipeShape.ShapeType> validTypes = new List<PipeShape.ShapeType>(4);

		if (col > 0)
		{
			// Excludes EndL when the end sits one cell right of the start in the same row (dc = 1,
			// dr = 0), where its opening would face the start piece; the other three checks mirror
			// this.
			if (dc != 1 || dr != 0)
			{
				validTypes.Add(PipeShape.ShapeType.EndL);
			}
		}

		if (col < this.gameGrid.cols - 1)
		{
			if (dc != -1 || dr != 0)
			{
				validTypes.Add(PipeShape.ShapeType.EndR);
			}
		}

		if (row > 0)
		{
			if (dr != 1 || dc != 0)
			{
				validTypes.Add(PipeShape.ShapeType.EndT);
			}
		}

		if (row < this.gameGrid.rows - 1)
		{
			if (dr != -1 || dc != 0)
			{
				validTypes.Add(PipeShape.ShapeType.EndB);
			}
		}

		if (validTypes.Count < 1)
		{
			return PipeShape.ShapeType.Block;
		}
		else if (validTypes.Count == 1)
		{
			return validTypes[0];
		}

		int index = MultiplayerModel.Random.SeededRange(0, validTypes.Count);
		return validTypes[index];
	}

	/// <summary>
	/// Returns the linear index of the neighbour the piece opens toward, using index = col + row ×
	/// cols. For example, on a 7-column grid, cell 10 with StartT gives 3 and with StartR gives 11.
	/// Any other type returns the same cell.
	/// </summary>
	int getExitCell(int startCell, PipeShape.ShapeType startType)
	{
		switch (startType)
		{
			case PipeShape.ShapeType.StartT:
			case PipeShape.ShapeType.EndT:
				return startCell - this.gameGrid.cols;
			
			case PipeShape.ShapeType.StartB:
			case PipeShape.ShapeType.EndB:
				return startCell + this.gameGrid.cols;
			
			case PipeShape.ShapeType.StartL:
			case PipeShape.ShapeType.EndL:
				return startCell - 1;
			
			case PipeShape.ShapeType.StartR:
			case PipeShape.ShapeType.EndR:
				return startCell + 1;
			
			default:
				return startCell;
		}
	}

	/// <summary>
	/// Rejects start and end placements whose exit cells would crowd each other: identical exit
	/// cells, an exit in a corner touching the other piece or its exit, or two exits occupying both
	/// neighbours of the same corner. Distances of 1 or cols count as touching.
	/// </summary>
	bool exitCellsBlocked(int startCell, int startExitCell, int endCell, int endExitCell)
	{
		if (endExitCell == startExitCell)
		{
			return true;
		}

		int checkStart = Mathf.Abs(startExitCell - endCell);
		int checkStart2 = Mathf.Abs(startExitCell - endExitCell);
		if (this.gameGrid.isCorner(startExitCell))
		{
			if (checkStart == 1 || checkStart == this.gameGrid.cols ||
				checkStart2 == 1 || checkStart2 == this.gameGrid.cols)
			{
				return true;
			}
		}

		int checkEnd = Mathf.Abs(endExitCell - startCell);
		int checkEnd2 = Mathf.Abs(endExitCell - startExitCell);
		if (this.gameGrid.isCorner(endExitCell))
		{
			if (checkEnd == 1 || checkEnd == this.gameGrid.cols ||
				checkEnd2 == 1 || checkEnd2 == this.gameGrid.cols)
			{
				return true;
			}
		}

		// Linear indices of the four corners; for 7×7 these are 0, 6, 42 and 48. With exits at 1
		// and 7, corner 0 gives dif1 = 1 and dif2 = 7, so the placement is rejected.
		int[] corners = new int[] { 0, this.gameGrid.cols - 1, this.gameGrid.cols * (this.gameGrid.rows - 1), (this.gameGrid.cols * this.gameGrid.rows) - 1 };
		for (int i = 0; i < 4; i++)
		{
			int dif1 = Mathf.Abs(corners[i] - endExitCell);
			int dif2 = Mathf.Abs(corners[i] - startExitCell);
			if (dif1 == 1 && dif2 == this.gameGrid.cols ||
				dif2 == 1 && dif1 == this.gameGrid.cols)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Tries up to 100 seeded random cells for the end piece. It skips the start cell and its exit
	/// cell, rejects blocked exits and directionless cells, and returns false with Block at (0,0)
	/// if all attempts fail.
	/// </summary>
	bool getEndCell(int startCell, int startCol, int startRow, PipeShape.ShapeType startType, out int endCol, out int endRow, out PipeShape.ShapeType endType)
	{

		endType = PipeShape.ShapeType.Block;
		endCol = 0;
		endRow = 0;

		int startExitCell = this.getExitCell(startCell, startType);

		int attempts = 100;
		while (attempts-- > 0)
		{
			int max = this.gameGrid.cols * this.gameGrid.rows;
			int cell = MultiplayerModel.Random.SeededRange(0, max);
			if (cell == startCell || cell == startExitCell)
			{
				Debug.LogFormat("Skipping Cell [{0}]  - due to start {1} and exit {2}", cell, startCell, startExitCell);
				continue;
			}

			// Converts the linear cell into row and column; for example, cell 25 on 7 columns
			// gives row 3, column 4.
			endRow = Mathf.FloorToInt(cell / this.gameGrid.cols);
			endCol = cell - (endRow * this.gameGrid.cols);
			
			endType = this.getValidEndShape(endCol, endRow, startCol, startRow);
			
			int endExitCell = this.getExitCell(cell, endType);
			
			if (this.exitCellsBlocked(startCell, startExitCell, cell, endExitCell))
			{
				Debug.LogFormat("Skipping [{0},{1}]=>{2} - overlap from [{3},{4}]=>{5}", endCol, endRow, endExitCell, startCol, startRow, startExitCell);
				continue;
			}

			if (endType == PipeShape.ShapeType.Block)
			{
				Debug.LogFormat("Skipping [{0},{1}] - no valid direction from [{2},{3}]={4}", endCol, endRow, startCol, startRow, startType);
				continue;
			}

			return true;
		}

		Debug.LogFormat("Failed to find any end?");
		return false;
	}

	/// <summary>
	/// Chooses the start cell: the previous end position when continuing, any seeded cell on later
	/// stages, or on stage 0 a cell at least two in from every edge.
	/// </summary>
	int getStartCell(bool startAtEnd)
	{
		int startCell;

		if (startAtEnd)
		{
			startCell = (int)(this.endGridPos.x + this.endGridPos.y * this.gameGrid.cols);
		}
		else
		{
			if (this.game.stage > 0)
			{
				int max = this.gameGrid.cols * this.gameGrid.rows;
				startCell = MultiplayerModel.Random.SeededRange(0, max);
			}
			else
			{
				// Inner area is cols-4 by rows-4. On 7×7 this is 3×3; cropCell 5 maps to row 1,
				// column 2, then shifts by 2 to row 3, column 4, which is cell 25.
				int cropCols = this.gameGrid.cols - 4;
				int cropRows = this.gameGrid.rows - 4;

				int cropMax = cropCols * cropRows;
				int cropCell = MultiplayerModel.Random.SeededRange(0, cropMax);

				int row = Mathf.FloorToInt(cropCell / cropCols);
				int col = cropCell - (row * cropCols);

				row += 2;
				col += 2;

				startCell = col + (row * this.gameGrid.cols);
			}
		}

		return startCell;
	}

	/// <summary>
	/// Places a fixed Block at the grid centre (rows/2, cols/2), which is (3,3) on 7×7. It skips
	/// the cell when it is either exit cell, and hides the spawned piece if the grid refuses it.
	/// </summary>
	IEnumerator addBlocks(int startExit, int endExit)
	{
		int blockRows = (this.gameGrid.rows / 2);
		int blockCols = (this.gameGrid.cols / 2);
		int blockCell = blockCols + blockRows * this.gameGrid.cols;

		if (blockCell != startExit &&
			blockCell != endExit)
		{
			Vector2 gridPos = new Vector2(blockCols, blockRows);

			PipeShape block = PipeShapeSpawnerView.instance.spawnShape(PipeShape.ShapeType.Block);
			if (this.gameGrid.canPlaceShape(block, gridPos, false))
			{
				this.gameGrid.placeShape(block, gridPos);
				block.place(this.gameGrid, gridPos, false, false);
				block.setState(PipeShape.ShapeState.BoardStatic);
			}
			else
			{
				block.gameObject.Deactivate();
			}
		}

		yield break;
	}

	/// <summary>
	/// Same as addBlocks but one cell down and right of centre, (4,4) on 7×7, with a Cross carrying
	/// the BonusScore powerup.
	/// </summary>
	IEnumerator addBonuses(int startExit, int endExit)
	{
		int blockRows = 1 + (this.gameGrid.rows / 2);
		int blockCols = 1 + (this.gameGrid.cols / 2);
		int blockCell = blockCols + blockRows * this.gameGrid.cols;

		if (blockCell != startExit &&
			blockCell != endExit)
		{
			Vector2 gridPos = new Vector2(blockCols, blockRows);

			PipeShape cross = PipeShapeSpawnerView.instance.spawnShape(PipeShape.ShapeType.Cross);
			cross.setPowerup(PipeShape.ShapePowerup.BonusScore);

			if (this.gameGrid.canPlaceShape(cross, gridPos, false))
			{
				this.gameGrid.placeShape(cross, gridPos);
				cross.place(this.gameGrid, gridPos, false, false);
				cross.setState(PipeShape.ShapeState.BoardStatic);
			}
			else
			{
				cross.gameObject.Deactivate();
			}
		}

		yield break;
	}

	/// <summary>
	/// Builds a training stage from fixed settings instead of seeded choices. The start piece is
	/// placed first, and the end piece follows after a short delay.
	/// </summary>
	IEnumerator startTrainingGrid(bool startAtEnd)
	{
		PipeShape.ShapeType startType = this.trainingData.startType;
		this.startGridPos = this.trainingData.startPos;
		int startCell = (int)startGridPos.x + this.gameGrid.cols * (int)startGridPos.y;

		PipeShape startShape = PipeShapeSpawnerView.instance.spawnShape(startType);
		startShape.mTransform.SetParent(this.inPlayPanel, false);

		// The callback runs once the piece has been placed: it scales the piece in, locks it,
		// registers it as the grid start, warns about its exit cell, and gives it to the fill
		// controller as the fill origin.
		startShape.place(this.gameGrid, startGridPos, false, false, delegate ()
		{
			StartCoroutine(Anims.scale(startShape.mTransform, 0f, startShape.mTransform.localScale.x, this.startScaleTime, 0, this.startScaleMode));
			startShape.setState(PipeShape.ShapeState.BoardStatic);
			gameGrid.placeStart(startShape, (int)startGridPos.x, (int)startGridPos.y);
			gameGrid.showExitWarning(getExitCell(startCell, startType));
			this.fillController.setStart(startShape, startGridPos);
			this.audioModel.Play(this.audioModel.shapePlacedStart);
		}
		);

		this.lastGridPos = this.startGridPos;
		this.lastEnterDir = Anims.SlideDir.None;

		float delay = 0.30f;
		yield return new WaitForSeconds(delay);


		this.endPipeType = this.trainingData.endType;
		this.endGridPos = this.trainingData.endPos;

		this.endShape = PipeShapeSpawnerView.instance.spawnShape(this.endPipeType);
		this.endShape.hideText();

		this.endShape.mTransform.SetParent(this.inPlayPanel, false);

		this.endShape.place(this.gameGrid, this.endGridPos, false, false, delegate ()
		{
			StartCoroutine(Anims.scale(endShape.mTransform, 0f, this.endShape.mTransform.localScale.x, this.startScaleTime, 0, this.startScaleMode));
			this.endShape.setState(PipeShape.ShapeState.BoardStatic);
			
			this.endShape.setInitialColor();
			this.gameGrid.placeEnd(this.endShape, (int)this.endGridPos.x, (int)this.endGridPos.y);
			this.audioModel.Play(this.audioModel.shapePlacedEnd);
		}
		);

	}

	/// <summary>
	/// Builds a random stage: it picks the start cell and type, finds a compatible end with
	/// getEndCell, then places the start and, 0.3 s later, the end. If no end is found, nothing is
	/// placed.
	/// </summary>
	IEnumerator startGrid(bool startAtEnd)
    {
		int startCell = this.getStartCell(startAtEnd);
		int startRow = Mathf.FloorToInt(startCell / this.gameGrid.cols);
		int startCol = startCell - (startRow * this.gameGrid.cols);

		this.startGridPos = new Vector2(startCol, startRow);

		PipeShape.ShapeType startType;

		if (startAtEnd)
		{
			// When continuing from the previous end, each end type maps to the start type of the
			// same side (EndL to StartL, and so on); any other stored type falls back to a random
			// valid start.
			switch (this.endPipeType)
			{
				case PipeShape.ShapeType.EndT:
					startType = PipeShape.ShapeType.StartT;
					break;

				case PipeShape.ShapeType.EndB:
					startType = PipeShape.ShapeType.StartB;
					break;
				
				case PipeShape.ShapeType.EndL:
					startType = PipeShape.ShapeType.StartL;
					break;
				
				case PipeShape.ShapeType.EndR:
					startType = PipeShape.ShapeType.StartR;
					break;
				
				default:
					startType = this.getValidStartShape(startCol, startRow);
					break;
			}
		}
		else
		{
			startType = this.getValidStartShape(startCol, startRow);
		}

		int endCol, endRow;
		// Also overwrites endPipeType through the out parameter, which the next stage reads.
		if (this.getEndCell(startCell, startCol, startRow, startType, out endCol, out endRow, out endPipeType))
		{


			PipeShape startShape = PipeShapeSpawnerView.instance.spawnShape(startType);

			Vector2 startPos = new Vector2(startCol, startRow);
			startShape.mTransform.SetParent(this.inPlayPanel, false);
			startShape.place(this.gameGrid, startPos, false, false, delegate()
			{
				StartCoroutine(Anims.scale(startShape.mTransform, 0f, startShape.mTransform.localScale.x, this.startScaleTime, 0, this.startScaleMode));
				startShape.setState(PipeShape.ShapeState.BoardStatic);
				gameGrid.placeStart(startShape, startCol, startRow);
				gameGrid.showExitWarning(getExitCell(startCell, startType));
				this.fillController.setStart(startShape, startPos);
				this.audioModel.Play(this.audioModel.shapePlacedStart);
			}
			);

			this.lastGridPos = startPos;
			this.lastEnterDir = Anims.SlideDir.None;

			float delay = 0.30f;
			yield return new WaitForSeconds(delay);


			this.endShape = PipeShapeSpawnerView.instance.spawnShape(this.endPipeType);
			this.endShape.hideText();
			this.endGridPos = new Vector2(endCol, endRow);


			this.endShape.mTransform.SetParent(this.inPlayPanel, false);

			this.endShape.place(this.gameGrid, this.endGridPos, false, false, delegate() 
			{
				StartCoroutine(Anims.scale(endShape.mTransform, 0f, this.endShape.mTransform.localScale.x, this.startScaleTime, 0, this.startScaleMode));
				this.endShape.setState(PipeShape.ShapeState.BoardStatic);
				this.endShape.setInitialColor();
				this.gameGrid.placeEnd(this.endShape, endCol, endRow);
				this.audioModel.Play(this.audioModel.shapePlacedEnd);
			}
			);
		}
		else
		{
			Debug.Log("ERROR: Failed to get an endpoint ... um ... ya?");
		}
	}

	//
	// Move Cells
	//
	private void dropHeldShape()
    {
		this.gameGrid.hideHighlight();

		if (this.heldShape != null)
		{
			if (this.heldShape.state == PipeShape.ShapeState.DraggingFromSpawn ||
				this.heldShape.state == PipeShape.ShapeState.DroppingToSpawn ||
				this.heldShape.state == PipeShape.ShapeState.Spawning ||
				this.heldShape.state == PipeShape.ShapeState.Ready)
			{

				PipeShapeSpawnerView.instance.dropShape(this.heldShape);
				this.heldShape.drop();
				this.heldShape = null;
			}
			else
			{
				this.heldShape.returnToGrid(this.gameGrid, true, delegate(Vector2 gridPos)
				{
					this.gameGrid.placeShape(this.heldShape, gridPos);
					this.heldShape = null;
				});
			}
		}
	}

	/// <summary>
	/// Returns false when input is paused, or when a placed piece is picked up without
	/// allowBoardPickup. firstInput is set before the board check, so even a refused board pickup
	/// ends the pre-input buffering.
	/// </summary>
	public bool pickupShape(PipeShape shape, bool forced = false)
    {
		if (!this.isInputActive())
		{
			return false;
		}

		this.firstInput = true;
		
		if (!this.allowBoardPickup && 
			shape.state == PipeShape.ShapeState.BoardDynamic)
		{
			return false;
		}
		
		this.heldShape = shape;

		shape.pickup(this.inPlayPanel, this.gameGrid.dragSize);

		this.audioModel.Play(this.audioModel.shapePickup);

		this.gameGrid.showHighlight(shape);

		return true;
	}

	/// <summary>
	/// If input was paused during a drag, the piece is dropped at once rather than following the
	/// finger.
	/// </summary>
	public void dragShape(PipeShape shape)
    {
		if (!this.isInputActive())
		{
			this.dropShape(shape);
			return;
		}

		this.gameGrid.showHighlight(shape);

		shape.drag();
    }

	/// <summary>
	/// Resolves a drop in one of three ways: place it on a valid cell, replacing any occupant for a
	/// scoreDestroy penalty; swap it with a piece when it was lifted from the board; or send it
	/// back. Every path ends with a solver update.
	/// </summary>
	public void dropShape(PipeShape shape)
    {
		if (this.heldShape == shape)
		{
			this.heldShape = null;
		}

		this.gameGrid.hideHighlight();

		Vector2 gridPos = this.gameGrid.getGridPos(shape);

		if (this.gameGrid.canPlaceShape(shape, gridPos, this.allowReplace))
		{
			this.audioModel.Play(this.audioModel.shapePlaced);

			// The slot is cleared before placement, so the new piece never shares the slot with
			// the one it replaces.
			bool cleared = this.gameGrid.clearSlot(gridPos);
			
			this.gameGrid.placeShape(shape, gridPos);

			if (cleared)
			{
				this.game.scoreDestroy();
				this.timerView.setScore(this.game.score, true, shape.mTransform.position);
			}

			PipeShapeSpawnerView.instance.placeShape(shape);
			shape.place(this.gameGrid, gridPos, true);
		}
		else if (shape.state == PipeShape.ShapeState.DraggingFromBoard ||
			shape.state == PipeShape.ShapeState.DroppingToBoard ||
			shape.state == PipeShape.ShapeState.BoardDynamic)
		{
			if (this.gameGrid.canPlaceShape(shape, gridPos, true))
			{
				Vector2 replacePos = shape.lastGridPos;
				PipeShape replaceShape = this.gameGrid.getShapeAtPos(gridPos);

				// The target's occupant is removed first so that both placements land on empty
				// slots; the two pieces then trade positions and path status.
				this.gameGrid.removeShape(replaceShape, gridPos);
				
				this.gameGrid.placeShape(shape, gridPos);
				this.gameGrid.placeShape(replaceShape, replacePos);

				shape.place(this.gameGrid, gridPos);
				replaceShape.place(this.gameGrid, replacePos, true, true);

				shape.swapPathStatus(replaceShape);
			}
			else
			{
				shape.returnToGrid(this.gameGrid, true, delegate(Vector2 returnPos)
				{
					this.gameGrid.placeShape(shape, returnPos);
				});
			}
		}
		else
		{
			this.audioModel.Play(this.audioModel.shapeDropped);
		
			PipeShapeSpawnerView.instance.dropShape(shape);
			shape.drop();
		}

		this.updateSolver();
	}

   
   /// <summary>
   /// Called as the fill leaves a piece. It works out the next cell and returns the piece to fill
   /// next, or null. At the end cell it either starts advanceLevel or spills; elsewhere a gap or
   /// mismatch spills unless spillSafe allows waiting.
   /// </summary>
   public PipeShape exitShape(PipeShape shape, Vector2 gridPos, Anims.SlideDir exitDir, out Vector2 nextGridPos, out bool stopFill)
    {
		stopFill = false;

		nextGridPos = gridPos;
		switch (exitDir)
		{
			case Anims.SlideDir.Top:
				nextGridPos.y--;
				break;
			
			case Anims.SlideDir.Bottom:
				nextGridPos.y++;
				break;
			
			case Anims.SlideDir.Left:
				nextGridPos.x--;
				break;

			case Anims.SlideDir.Right:
				nextGridPos.x++;
				break;
		}

		Anims.SlideDir enterDir = Anims.flip(exitDir);

		Vector2 dif = nextGridPos - this.endGridPos;
		if (dif.sqrMagnitude < 0.1f)
		{
			// The end piece accepts only entry from its opening side; entering from any other side
			// counts as a spill.
			if (this.endShape.canEnter(enterDir))
			{
				stopFill = true;
				
				this.lastGridPos = nextGridPos;
				this.lastEnterDir = enterDir;

				this.audioModel.Play(this.audioModel.shapeFillGoal);

				StartCoroutine(this.advanceLevel(enterDir));
				return null;
			}
			else
			{
                if (!this.spillSafe)
				{
					stopFill = true;
					
					this.lastGridPos = nextGridPos;
					this.lastEnterDir = enterDir;
					
					StartCoroutine(this.animateSpill(shape.mTransform, exitDir));
				}
				else
				{
					Debug.LogFormat("NO FAIL - PAUSING");
				}
				// When spill-safe, it returns null without setting stopFill, so the caller gets no
				// next piece but is not told to stop.
				return null;
			}
		}
		else
		{
			PipeShape nextShape = this.gameGrid.getShapeAtPos(nextGridPos);

			if (nextShape == null || !nextShape.canEnter(enterDir))
			{
				// Even when spill-safe, it spills if the blocking piece cannot be moved or the
				// next cell is off the grid, because no placement could then fix the path.
				if (!this.spillSafe || 
					((nextShape != null) && !nextShape.canMove()) || (!this.gameGrid.isPosOnGrid(nextGridPos)))
                {
					stopFill = true;

					this.lastGridPos = nextGridPos;
					this.lastEnterDir = enterDir;

					StartCoroutine(this.animateSpill(shape.mTransform, exitDir));

				}
				
				return null;
			}
			else
			{
				this.lastGridPos = nextGridPos;
				this.lastEnterDir = enterDir;

				switch (nextShape.powerup)
				{
					case PipeShape.ShapePowerup.BonusScore:
						// The sound index uses the streak before this step; the streak is advanced
						// just below.
						this.audioModel.Play(this.audioModel.enterBonusShape, game.streak);
						PipeFX.instance.spawnBonusPipeEffect(nextShape.transform.position, Vector3.up);
						this.game.scoreBonusShape();
						break;
						
					case PipeShape.ShapePowerup.BonusTime:
						addTimeBuffer(this.timeBufferFromPowerup);
						PipeFX.instance.spawnTimeEffect(nextShape.transform.position, Vector3.up);
						break;
					
					// Freeze shows only an effect here; no timer change is made in this method.
					case PipeShape.ShapePowerup.Freeze:
						PipeFX.instance.spawnFreezeEffect(nextShape.transform.position, Vector3.up);
						break;
				}
				
				this.audioModel.Play(this.audioModel.shapeFill, game.streak);
				this.game.advanceStreak();
				this.game.scoreStreak();

				this.timerView.setScore(this.game.score, true, nextShape.transform.position);
				return nextShape;
			}
		}
	}

	/// <summary>
	/// Walks the path from leadPos and marks each piece as closed, staggering the animation by 0.03
	/// s per piece. It stops at a gap, at endPos, or after one step per cell.
	/// </summary>
	void showtPathClosed(Anims.SlideDir enterDir, Vector2 leadPos, Vector2 endPos)
	{
		float delayPerShape = 0.03f;
		float time = 1f;
		float delay = 0f;

		Vector2 pos = leadPos;

		int remain = this.gameGrid.rows * this.gameGrid.cols;
		while (remain > 0)
		{
			PipeShape shape = this.gameGrid.getShapeAtPos(pos);
			if (shape == null)
			{
				break;
			}

			bool isPrimary = shape.isPrimaryAxis(enterDir);
			shape.setClosed(isPrimary, time, delay);

			delay += delayPerShape;

			Vector2 dif = pos - endPos;
			if (dif.sqrMagnitude <= 0.1f)
			{
				break;
			}

			Anims.SlideDir exitDir = shape.getExitDirection(enterDir);
			enterDir = Anims.flip(exitDir);
			switch (exitDir)
			{
				case Anims.SlideDir.Top:
					pos.y--;
					break;
				case Anims.SlideDir.Bottom:
					pos.y++;
					break;
				case Anims.SlideDir.Left:
					pos.x--;
					break;
				case Anims.SlideDir.Right:
					pos.x++;
					break;
			}

			remain--;
		}
	}

	/// <summary>
	/// Resets every piece on the grid to the open look, whether or not it is on the path.
	/// </summary>
	void showtPathOpen()
	{
		for (int row = 0; row < this.gameGrid.rows; row++)
		{
			for (int col = 0; col < this.gameGrid.cols; col++)
			{
				PipeShape shape = this.gameGrid.getShapeAtPos(new Vector2(col, row));
				if (shape != null)
				{
					shape.setOpen();
				}
			}
		}
	}
	
	/// <summary>
	/// Runs after every drop. It refills the spawner when it is empty, asks the solver whether the
	/// path from the fill's last cell to the end is closed, reacts to a change in that state, and
	/// ends the game if the solver reports no moves left.
	/// </summary>
	void updateSolver()
	{
		if (PipeShapeSpawnerView.instance.shapes.Count < 1)
		{
			if (this.isTrainingLevel && !this.trainingData.randomShapes)
			{
				PipeShapeSpawnerView.instance.spawnShapes(this, this.trainingData);
			}
			else
			{
				PipeShapeSpawnerView.instance.spawnShapes(this, game.stage);
			}
		}

		// A negative exit cell means no open exit remains, that is, the path reaches the end.
		int checkExitCell = solver.findPathExitCell(this.lastEnterDir, this.lastGridPos, this.endGridPos);
		bool prevClosed = this.pathClosed;
		this.pathClosed = (checkExitCell < 0);

		if (this.pathClosed && !prevClosed)
		{
			this.audioModel.Play(this.audioModel.flowPathClosed);
			// Uses the full path from start to end, not just from the fill's current position.
			this.showtPathClosed(Anims.SlideDir.None, this.startGridPos, this.endGridPos);

			if (this.autoFastForward)
			{
				this.setSpeedFast();
			}
		}
		else if (!this.pathClosed && prevClosed)
		{
			this.showtPathOpen();
		}
		this.setSpeedHighlight(this.pathClosed);
	
		if (this.solver.checkGameComplete())
		{
			this.inputPause(true);
			this.timerPause();
			this.timerView.spawnOutOfMoves();
			this.audioModel.Play(audioModel.cantPlace);

			// Waits gameEndDelay before ending, so the out-of-moves notice can be seen.
			StartCoroutine(Anims.delay(this.gameEndDelay, delegate ()
			{
				this.confirmEndGame(GameSession.REASON_NO_MOVES);
			}));
		}
	}
	
	/// <summary>
	/// Ignored while input is paused, so the dialog cannot open over an intro, outro or spill.
	/// </summary>
	public void requestEndGame()
	{
		if (!this.isInputActive())
		{
			return;
		}

		this.audioModel.Play(this.audioModel.buttonTapped);

		this.fillController.pause();
		this.stopBorderPulse();

		this.inputPause(true);
		this.timerPause();

		this.endGameDialog.gameObject.SetActive(true);
		this.endGameDialog.show(true);
	}

	/// <summary>
	/// Input and timer restart regardless of flowActive; only the fill depends on it.
	/// </summary>
	public void cancelEndGame()
	{
		this.inputStart();
		this.timerStart();

		this.audioModel.Play(this.audioModel.buttonTapped);

		if (this.flowActive)
		{
			this.fillController.resume();
		}

		this.endGameDialog.hide();
	}

	/// <summary>
	/// Updates the stored all-time best and the best for the current calendar day, both stored in
	/// PlayerPrefs. It returns the all-time best and leaves today's best in topScoreToday.
	/// </summary>
	private int recordHiScore()
	{
		this.topScore = PlayerPrefs.GetInt("HIGHSCORE_pipeV2", 0);
		
		int score = Mathf.RoundToInt(game.score);
		
		if (this.topScore < score)
		{
			this.topScore = score;
			PlayerPrefs.SetInt("HIGHSCORE_pipeV2", score);
		}

        System.DateTime now = System.DateTime.Now;
        int topScoreTodayDay = PlayerPrefs.GetInt("PIPE_TopScoreTodayDay", -1);
		int topScoreTodayYear = PlayerPrefs.GetInt("PIPE_TopScoreTodayYear", -1);

        // A stored day from another date, or no stored day (-1), resets today's best to zero
        // before comparing.
        if ((now.DayOfYear != topScoreTodayDay) || 
			now.Year != topScoreTodayYear)
        {
			this.topScoreToday = 0;
        }
		else
		{
			this.topScoreToday = PlayerPrefs.GetInt("PIPE_TopScoreToday");
		}

		if (this.topScoreToday < score)
        {
			this.topScoreToday = score;
			
			PlayerPrefs.SetInt("PIPE_TopScoreToday", this.topScoreToday);
			PlayerPrefs.SetInt("PIPE_TopScoreTodayDay", now.DayOfYear);
			PlayerPrefs.SetInt("PIPE_TopScoreTodayYear", now.Year);
		}
		
		return this.topScore;
	}


	/// <summary>
	/// Ends the game once. It stops fill, input and timer, maps the reason code to an end reason
	/// and sound, then routes to the training summary or the score summary with analytics.
	/// </summary>
	public void confirmEndGame(int reasonCode = -1)
	{
		if (this.gameEnded)
		{
			return;
		}

		this.gameEnded = true;

		this.fillController.pause();
		this.stopBorderPulse();

		this.dropHeldShape();
		
		this.inputPause(true);
		this.timerPause();

		if (this.endGameDialog.gameObject.activeInHierarchy)
		{
			this.endGameDialog.hide();
		}

		GameSession.EndGameReason reason;

		switch (reasonCode)
		{
			case GameSession.REASON_TIMEOUT:
				this.audioModel.Play(this.audioModel.gameDoneTimeout);
				reason = GameSession.EndGameReason.Timeout;
				break;

			case GameSession.REASON_NO_MOVES:
				this.audioModel.Play(this.audioModel.gameDoneNoMoves);
				reason = GameSession.EndGameReason.NoMoves;
				break;

			case GameSession.REASON_MANUAL:
				this.audioModel.Play(this.audioModel.gameDoneManual);
				reason = GameSession.EndGameReason.Manual;
				break;

			// Any code not listed here, including REASON_COMPLETE and the default -1, is reported
			// as Complete.
			default:
				this.audioModel.Play(this.audioModel.gameDoneComplete);
				reason = GameSession.EndGameReason.Complete;
				break;
		}

		this.audioModel.PauseMusic(true);

		if (this.isTrainingLevel)
		{
			this.saveTrainingStatus(reason);
		}
		else
		{
		
			this.scoreSummaryView.gameObject.SetActive(true);
	
			// recordHiScore() is evaluated before the next argument, so topScoreToday is already
			// updated when it is passed.
			this.scoreSummaryView.show(this, reason, Mathf.RoundToInt(game.score), 0, game.stage, this.recordHiScore(), this.topScoreToday);


			// Send to Analytics
	        bool isCashGame = false;
	        float entryFee = 0f;
	        if(TetherSkillzDelegateCommon.lastMatchInfo != null){
	            if(TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null){
	                isCashGame = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
	            }
	            if(isCashGame)
	            {
	                if(TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null)
	                {
	                    // The fee is scaled by 100 and truncated to an int for analytics; an entry
	                    // of 1.5 is sent as "150".
	                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
	                }
	            } 
	            else { //If not cash, then must be gems
	                if(TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null)
	                {
	                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
	                }
	            }
	        }
	        Analytics.track("game Done", "score", Mathf.RoundToInt(game.score), "isCash", isCashGame,"entryFee",((int)entryFee).ToString());
	    }
    }
	
	/// <summary>
	/// Decides whether the training goal was met, saves the level score as completed or merely
	/// updated, and shows the training summary. levelComplete starts from saved progress, so a
	/// level finished before stays open even after a failed retry.
	/// </summary>
	void saveTrainingStatus(GameSession.EndGameReason reason)
	{
		bool levelSuccess = false;
		bool levelComplete = PipeTrainingProgressModel.instance.isComplete(PipeTrainingModel.currentStage);

		bool finalLevel = false;

		switch (this.trainingData.goalType)
		{
			case PipeTrainingModel.GoalType.Finish:
				
				if (reason == GameSession.EndGameReason.Complete)
				{
					levelSuccess = true;
					levelComplete = true;
				}

				break;
			
			case PipeTrainingModel.GoalType.Score:
			
				if (Mathf.RoundToInt(this.game.score) >= this.trainingData.goalThreshold)
				{
					levelSuccess = true;
					levelComplete = true;
				}

				break;
			
			case PipeTrainingModel.GoalType.PipeCount:
				
				// The goal is one less than the threshold; a threshold of 10 is met at streak 9.
				if (this.game.streak >= (this.trainingData.goalThreshold - 1))
				{
					levelSuccess = true;
					levelComplete = true;
				}
				
				break;
			
			case PipeTrainingModel.GoalType.CrossFill:
				
				if (this.crossDoubleFilled)
				{
					levelSuccess = true;
					levelComplete = true;
				}

				break;
		}

		// finalLevel is true only on the last training stage, and only when it is won or was won
		// before.
		if (PipeTrainingModel.currentStage >= (PipeTrainingModel.instance.settings.Length - 1))
		{
			finalLevel = (levelSuccess || levelComplete);
		}

		if (levelSuccess)
		{
			PipeTrainingProgressModel.instance.completeLevel(PipeTrainingModel.currentStage, Mathf.RoundToInt(this.game.score));
		}
		else
		{
			PipeTrainingProgressModel.instance.updateLevelScore(PipeTrainingModel.currentStage, Mathf.RoundToInt(this.game.score));
		}

		int showFlags = 0;
		if (levelSuccess)
		{
			showFlags |= 1;
		}

		if (levelComplete)
		{
			showFlags |= 2;
		}

		Analytics.track("training Done", "level", PipeTrainingModel.currentStage, "complete", levelSuccess ? 1 : 0, "allowNext", levelComplete ? 1 : 0);
		
		this.trainingSummaryView.gameObject.Activate();
		this.trainingSummaryView.show(this, reason, Mathf.RoundToInt(this.game.score), this.trainingData.goalText, levelSuccess, levelComplete, finalLevel);
	}

    /// <summary>
    /// Called when the summary is dismissed. A multiplayer match reports the rounded score behind a
    /// blocker; training moves to the next stage through startNewGame, or returns home after the
    /// last stage; other games return home.
    /// </summary>
    public void saveGame()
	{
		this.audioModel.StopMusic(false);
		GameSession.ActiveGame = this.game;

		if (MultiplayerModel.IsMatchInProgress())
		{
			TransitionView.ShowBlocker(Colors.black(),
			delegate { MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score)); }); 
			return;
		}

		if (this.isTrainingLevel)
		{
			PipeTrainingModel.currentStage++;
			if (PipeTrainingModel.currentStage < PipeTrainingModel.instance.settings.Length)
			{
				this.startNewGame();
			}
			else
			{
				TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
			}
		}
		else
		{
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}
	}

	/// <summary>
	/// Shows an interstitial; its shown, hidden and failed callbacks below pause the game or
	/// restart it through resetAndBegin.
	/// </summary>
	public void startNewGame()
	{
		Ads.Instance.showInterstitial(this);
	}

	public void exitGame()
	{
		if (this.isTrainingLevel)
		{
			TransitionView.LoadScene(true, AppModel.SceneList(AppModel.ActiveConfig)[3], Colors.black());
		}
		else
		{
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}
	}

	/// <summary>
	/// Applies match rules when a multiplayer match is running, passing -1 for any missing key. It
	/// then copies timeout count and round time from the session and recomputes stage seeds, which
	/// beginRoundAnimated reads for every stage.
	/// </summary>
	private void getGameParameters()
	{
		if (MultiplayerModel.IsMatchInProgress())
		{
			Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
			if (rules != null)
			{
				float roundTime = Tools.getFloat("RoundTime", rules, -1f);
				float scoreDestroy = Tools.getFloat("ScoreDestroy", rules, -1f);
				
				float scoreStreak = Tools.getFloat("ScoreStreak", rules, -1f);
				float scoreStreakStageScale = Tools.getFloat("ScoreStreakPerStage", rules, -1f);
				
				float scoreStageClear = Tools.getFloat("ScoreStageClear", rules, -1f);

				float scoreFillBonus = Tools.getFloat("ScoreFillBonus", rules, -1f);
				float scoreFillBonusStageScale = Tools.getFloat("ScoreFillBonusPerStage", rules, -1f);

				float scoreGameDone = Tools.getFloat("ScoreGameDone", rules, -1f);
				float scoreBonusShape = Tools.getFloat("ScoreBonusShape", rules, -1f);

				int stepBonusShape = Tools.getInt("StepBonusShape", rules, -1);
				int timeoutMax = Tools.getInt("TimeoutMax", rules, -1);
				int stageMax = Tools.getInt("StageMax", rules, -1);

				game.addParams(roundTime, scoreDestroy, scoreStreak, scoreStreakStageScale, scoreStageClear, scoreFillBonus, scoreFillBonusStageScale, scoreGameDone, scoreBonusShape, stepBonusShape, timeoutMax, stageMax);
			}
		}

		this.timeoutMax = game.timeoutMax;

		this.setRoundTime(game.roundTime);

		this.game.computeStageSeeds();

	}

	/// <summary>
	/// Pauses music, input and timer while the ad is on screen.
	/// </summary>
	public void adShown()
	{
		this.audioModel.PauseMusic(false);
		this.inputPause(true);
		this.timerPause();
	}

	/// <summary>
	/// Closing the ad and failing to load one both lead to the same full restart.
	/// </summary>
	public void adHidden()
	{
		this.resetAndBegin();
	}

	public void adFailed()
	{
		this.resetAndBegin();
	}

}
