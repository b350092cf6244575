using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

#if UNITY_IOS
using UnityEngine.iOS;
#endif

public class GolfGameController : TimedGameController, IGameControllerDelegate, IAdDisplayDelegate, IGolfGameDelegate, IAudioPanelDelegate
{
	public static GolfGameController instance;

	public int forceShape = -1;
	public GolfGameSession game;
	public GolfShotMeter shotMeter;
	public ScoreSummaryView scoreSummaryView;
	public GolfPauseAlertDialog endGameDialog;
	public AlertDialog pauseGameDialog;
	public GolfAudioModel audioModel;
	public AudioPanel audioPanel;
	public GolfPregameTipView pregameView;
	public GolfTimerView golfTimerView;
	public GolfDifficultyView difficultyView;
	public Camera gameCamera;
	public GolfTerrainSpawner terrainSpawner;
	public GolfClub golfClub;
	public GolfBall golfBall;
	public GameObject golfBallPrefab;
	public float gameEndDelay = 2.0f;
	
	public Transform currentTee;
	public GolfHole prevFlag;
	public GolfHole currentFlag;
	public GolfHoleTee currentHoleTee;
	
	public Vector3 lastFirePos;
	public GameObject skipHoleBtn;
	
	public float bonusDelayStep = 1.333f;
	public float perfectBonusScale = 1.333f;
	
	public float tooCloseGroanDist = 3;
	
	public Vector2 killBufferMin = Vector2.zero;
	public Vector2 killBufferMax = Vector2.zero;
	
	[NonSerialized] public bool gameBegun;
	[NonSerialized] public bool gameEnded;
	[NonSerialized] public bool shotStarted;
	[NonSerialized] public bool shotEnded;
	
	private bool firstInput;
	
	private int topScore;
	private int topScoreToday;

	public float timeScalePaused;

	private void Awake() {
		instance = this;
		Input.multiTouchEnabled = false;
		
		if (GolfGameSession.ActiveGame == null) {
			GolfGameSession.ActiveGame = new GolfGameSession();
		}
		game = GolfGameSession.ActiveGame;
		game.setDefaultParams();
		game.resetScore();

		AudioModel.loadSettings();
		
		audioPanel.init(this);

		golfClub.gameDelegate = this;
		golfBall.gameDelegate = this;

		terrainSpawner.init();
		
		prepareView();
	}

    // Start is called before the first frame update
    private void Start() {
		getGameParameters();
		
		setupTerrain();
		
		// Setup initial weather
		CloudSpawner.instance.SpawnClouds(game.weatherSeed, game.stageMax * 200.0f);
		GradientSky.instance.setTime(timeMax, timeMax);
		BackgroundLayerSelector.instance.selectLayers(game.clutterSeed);


		
		// Setup initial camera 
		updateGolfTee();
		Vector3 terrainBoundsMin;
		Vector3 terrainBoundsMax;
		GolfTerrainSpawner.instance.getTerrainLimits(0, out terrainBoundsMin, out terrainBoundsMax);
		GolfCamera.instance.showHoleObjects(currentTee, currentFlag.transform, false, terrainBoundsMin, terrainBoundsMax);
		
		golfTimerView.warmup();
		GolfBallSpawner.instance.init();
		GolfBallSpawner.instance.warmup();

		GolfFX.instance.warmup();

		pregameView.gameObject.Activate();
		pregameView.show();

		inputPause(true);
		StartCoroutine(beginGame(1.0f));
	}
	
	private void setupTerrain() {
		terrainSpawner.spawnTerrain = true;
		terrainSpawner.spawnTerrainForStage(-1, game, true);
		GameObject gameHole = terrainSpawner.getTerrainObject(-1);
		if (gameHole != null) {
			gameHole.GetComponentInChildren<GolfHoleTee>().raiseTee(false);
			gameHole.GetComponentInChildren<GolfHole>().lowerFlag(false);
		}
		terrainSpawner.spawnTerrainForStage(0, game, true);
		terrainSpawner.spawnTerrainForStage(1, game, true);
	}

	private void setKillLimits() {
		if (golfBall == null) {
			return;
		}


		
		Vector3 screenMin = new Vector3(0, 0, gameCamera.transform.position.z);
		Vector3 screenMax = new Vector3(1, 1, gameCamera.transform.position.z);
		Vector3 worldMin = gameCamera.ViewportToWorldPoint(screenMin);
		Vector3 worldMax = gameCamera.ViewportToWorldPoint(screenMax);
		golfBall.setKillLimits(
			Mathf.Min(worldMin.x, worldMax.x) - killBufferMin.x,
			Mathf.Min(worldMin.y, worldMax.y) - killBufferMin.y,
			Mathf.Max(worldMin.x, worldMax.x) + killBufferMax.x,
			Mathf.Max(worldMin.y, worldMax.y) + killBufferMax.y
		);
	}
	
	private void Update() {
		if (!firstInput) {
			timeBuffer = Time.deltaTime * 2.0f;
		}
		if (timeFlowing) {
			updateTimer();
			GradientSky.instance.setTime(timeNow, timeMax);
		}

	}

	public bool isShotInputActive() {
		if (!isInputActive() || shotStarted || shotEnded || gameEnded || endGameDialog.gameObject.activeSelf) {
			return false;
		}
		return true;
	}
	
	protected override bool canTimeout() {
		if (shotStarted && !shotEnded) {
			return false;
		}
		return true;
	}
	private void OnDisable() {

	}

	bool updateLayoutDirection() {
		return false;
	}

	protected override void timeout() {
		inputPause(true);
		timerPause();
		golfClub.drop();
		golfClub.aimDisabled = true;

		golfTimerView.spawnTimesUp(null);

		StartCoroutine(Anims.delay(gameEndDelay, delegate () {
			confirmEndGame(GameSession.REASON_TIMEOUT);
		}));
	}
	
	protected override void appPaused() {
		if (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy) {
			return;
		}
		base.appPaused();
		
		audioModel.PauseMusic(false);
		
		inputPause(false);

		Time.timeScale = timeScalePaused;
		
		pauseGameDialog.gameObject.SetActive(true);
		pauseGameDialog.show(false);
	}
	
	protected override void appResumed() {
		if (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy) {
			return;
		}
		timeResumeOnForeground = false;
		inputResumeOnForeground = false;

		base.appResumed();

		if (gameBegun) {
			requestUnpauseGame();
		}
	}
		
	public void audioPanelShown() {
		inputPause(false);
	}
	
	public void audioPanelHidden() {
		inputStart();
	}

	public void requestPauseGame(bool forced = false) {
		if (!forced && !isInputActive()) {
			return;
		}
		audioModel.Play(audioModel.buttonTapped, 0);
		audioModel.PauseMusic(false);
		inputPause(false);

		timerPause();
		
		Time.timeScale = timeScalePaused;
		
		pauseGameDialog.gameObject.SetActive(true);
		pauseGameDialog.show(true);
	}
	
	public void requestUnpauseGame() {
		inputStart();

		timerStart();

		audioModel.ResumeMusic(true);

		Time.timeScale = 1.0f;

		golfClub.aimDisabled = true;
		if (endGameDialog.gameObject.activeSelf) {
			endGameDialog.hide(true);
		}
		pauseGameDialog.hide(true);
	}

	private void prepareView() {
		golfClub.audioModel = audioModel;

		golfTimerView.setStage(0, false, Vector3.zero, 0.0f);
		golfTimerView.setScore(0.0f, false, GameTimerView.ScoreDeltaStyle.Default);
		setRoundTime(game.roundTime);
		timerReset();

		shotMeter.reset();
	}
	
	private void resetAndBegin() {
		audioModel.StopMusic(false);

		firstInput = false;
		
		game.resetScore();
		
		game.computeStageSeeds();
		terrainSpawner.init();
		setupTerrain();
		
		updateGolfTee();
		Vector3 terrainBoundsMin;
		Vector3 terrainBoundsMax;
		GolfTerrainSpawner.instance.getTerrainLimits(game.stage, out terrainBoundsMin, out terrainBoundsMax);
		GolfCamera.instance.showHoleObjects(currentTee, currentFlag.transform, false, terrainBoundsMin, terrainBoundsMax);
		
		GolfBallSpawner.instance.init();
		StartCoroutine(beginGame(0));
	}
	
	private IEnumerator beginGame(float delay) {
		gameBegun = true;
		gameEnded = false;
		shotEnded = false;
		shotStarted = false;
		currentFlag.raiseFlag(false);
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		audioModel.PlayMusic(audioModel.music, true, true);

		golfTimerView.setStage(game.stage, false, Vector3.zero, 0.0f);
		timerReset();
		

		game.resetScore();
		golfTimerView.setScore(game.score, false, GameTimerView.ScoreDeltaStyle.Default);

		shotMeter.setStrokes(game.allStrokes, game.stageStrokes);
		shotMeter.hideLastStroke();
		
		if (Mathf.Abs(game.difficulty - 0.5f) > 0.05f) {
			difficultyView.show(game.difficulty, true);
		}

		golfBall = GolfBallSpawner.instance.spawnBall(this, audioModel);
		
		golfBall.teleport(currentTee.position);

		GolfFX.instance.spawnHoleEffect(currentFlag.transform, game.stage + 1);
		audioModel.Play(audioModel.ballReadyFirst, 0.3f);

		updateDistanceToHole();

		Vector3 terrainBoundsMin;
		Vector3 terrainBoundsMax;
		GolfTerrainSpawner.instance.getTerrainLimits(game.stage, out terrainBoundsMin, out terrainBoundsMax);
		GolfCamera.instance.showHoleObjects(currentTee, currentFlag.transform, false, terrainBoundsMin, terrainBoundsMax);

		
		inputStart();
		timerStart();
	}
	
	public void clubPullStart() {
		firstInput = true;
		
		pregameView.hide();

		audioModel.Play(audioModel.clubPull, 0);
	}
	
	public void clubPullCancel() {
		audioModel.Play(audioModel.clubRelease, 0);
	}
	
	public void clubAimUpdate(int degrees) {
		audioModel.Play(audioModel.clubAdjust, 0);
	}
	
	public void clubAimLoosened() {
		audioModel.Play(audioModel.clubAimLoosened, 0);
	}
	
	public void clubAimTightened() {
		audioModel.Play(audioModel.clubAimTightened, 0);
	}

	private IEnumerator MonkeyMode() {
		yield return null;
	}

	// Random value around the mean, between half and one and a half times it
	private float about(float mean) {
		return mean / 2.0f * (1.0f + UnityEngine.Random.value + UnityEngine.Random.value);
	}

	// Fires an automatic shot towards the current hole
	private void strokeTheMonkey() {
		float effectiveDistance = currentFlag.currentDistance + currentFlag.currentAltitude * 0.25f;
		if (UnityEngine.Random.value * 60.0f > effectiveDistance && currentFlag.currentAltitude < 4.0f) {
			float puttPower = Mathf.Max(0.02f, about(0.015f * effectiveDistance));
			float puttSide = currentFlag.currentDirection ? 1.0f : -1.0f;
			fireBall(new Vector3(puttSide, 0, 0), puttPower);
			return;
		}
		float angle = about((currentFlag.currentAltitude + 50.0f) * Mathf.Deg2Rad);
		float doubleAngleSin = Mathf.Sin(angle * 2.0f);
		float power = Mathf.Max(0.04f, about(Mathf.Sqrt(0.0043f * effectiveDistance / doubleAngleSin)));
		float dirX = Mathf.Cos(angle);
		float side = currentFlag.currentDirection ? 1.0f : -1.0f;
		float dirY = Mathf.Sin(angle);
		fireBall(new Vector3(dirX * side, dirY, 0), power);
	}
	
	public bool fireBall(Vector3 dir, float forcePct) {
		shotStarted = true;
		shotEnded = false;
		lastFirePos = golfBall.mTransform.position;

		inputAllowResume = false;
		
		setKillLimits();

		game.addStroke(1);
		shotMeter.setStrokes(game.allStrokes, game.stageStrokes);
		shotMeter.setLastStroke(golfClub.displayAimPower, golfClub.displayAimAngle);
		shotMeter.setSpin(golfBall);
		audioModel.Play(audioModel.ballShot, Mathf.FloorToInt(audioModel.ballShot.Length * forcePct), 0);

		golfBall.launch(dir, forcePct);

		currentFlag.hideDistance(true);
		
		return false;
	}
	
	public bool ballAudioActive(GolfBall ball) {
		return shotStarted;
	}

	public void ballCollided (GolfBall ball, Vector3 moveDelta) {
	}

	public void ballBounced(GolfBall ball, int size) {
	}

	public void ballStopped(GolfBall ball) {
		if (!shotEnded) {
			shotStarted = false;
			shotEnded = true;
			
			inputStart();
			
			if (timeNow > 0.0f) {
				shotEnded = false;
				GolfFX.instance.spawnReadyEffect(ball.mTransform);
				audioModel.Play(audioModel.ballReady, 0);
			}
			
			if ((ball.mTransform.position - currentFlag.transform.position).magnitude <= tooCloseGroanDist) {
				audioModel.Play(audioModel.tooCloseGroan, 0);
			}
		}
		
		shotMeter.stopSpin();
		updateDistanceToHole();
	}
	
	public void ballEnteredHole(GolfBall ball) {
		if (!shotEnded) {
			shotStarted = false;
			shotEnded = true;
			
			shotMeter.stopSpin();
			StartCoroutine(scoreShot());
		}
	}
	
	private IEnumerator scoreShot() {
		float extraDelay = 0;
		currentFlag.hideDistance(false);
		if (game.scoreStageStrokes() > 0) {
			golfTimerView.setScoreWithShotBonus(game.score, golfBall.mTransform.position, game.stageStrokes, true, 1.0f);
			audioModel.Play(audioModel.scoreBonuses, game.stageStrokes - 1);
			extraDelay += bonusDelayStep;
		}
		if (game.stageStrokes <= 1) {
			audioModel.Play(audioModel.ballInHoleOne, 0);
			if (game.streak > 1) {
				GolfFX.instance.spawnBombEffect(currentFlag.transform.position);

				game.scoreStreak();
				if (game.streak >= game.stageMax) {
					golfTimerView.setScoreWithShotBonus(game.score, golfBall.mTransform.position, 0, true, perfectBonusScale);
				} else {
					golfTimerView.setScoreWithShotBonus(game.score, golfBall.mTransform.position, game.streak - 2, false, 1.0f);
				}
				audioModel.Play(audioModel.scoreStreaks, game.streak - 2, bonusDelayStep);
				extraDelay += bonusDelayStep;
			}
			golfBall.enableDrums (true);
		} else {
			audioModel.Play(audioModel.ballInHole, 0);
			game.resetStreak();
		}
		game.scoreStageDone();
		golfTimerView.setScore(game.score, true, golfBall.mTransform.position, GameTimerView.ScoreDeltaStyle.FlyToScore3D);

		game.nextStage();
		shotMeter.setStrokes(game.allStrokes, game.stageStrokes);
		shotMeter.hideLastStroke();

		if (timeNow <= 0.0f) {
			inputStart();
		} else if (game.stage >= game.stageMax) {
			if (extraDelay > 0.0f) {
				yield return new WaitForSeconds(extraDelay);
			}
			confirmEndGame(GameSession.REASON_COMPLETE);
		} else {
			yield return advanceHole(false);
		}
	}

	public void confirmSkipHole() {
		StartCoroutine(skipHole());
	}

	private IEnumerator skipHole() {
		if (shotStarted) {
			shotStarted = false;
			shotEnded = true;
			
			shotMeter.stopSpin();

			golfBall.deactivate();

			golfBall = GolfBallSpawner.instance.spawnBall(this, audioModel);
			golfBall.mTransform.position = lastFirePos;
		}
		
		// Restore the game
		Time.timeScale = 1.0f;
		audioModel.Play(audioModel.buttonTapped, 0);
		audioModel.ResumeMusic(true);

		endGameDialog.hide(true);
		golfClub.aimDisabled = true;
		
		currentFlag.hideDistance(false);
		game.resetStreak();
		game.nextStage();

		shotMeter.setStrokes(game.allStrokes, game.stageStrokes);
		shotMeter.hideLastStroke();
		
		if (timeNow <= 0.0f) {
			inputStart();
		} else if (game.stage >= game.stageMax) {
			confirmEndGame(GameSession.REASON_COMPLETE);
		} else {
			timerStart();
			yield return advanceHole(true);
		}
	}
	
	private IEnumerator advanceHole(bool moveBall) {
		updateGolfTee();

		if (!moveBall) {
			float duration = 1.5f;
			yield return new WaitForSeconds(duration);
		}

		if (currentHoleTee != null) {
			if (moveBall) {
				golfBall.teleport(currentHoleTee.ballSpawnTransform.position);
			}

			currentHoleTee.raiseTee(true);
			prevFlag.lowerFlag(true);
			currentFlag.raiseFlag(false);
			updateDistanceToHole();

			audioModel.Play(audioModel.lowerFlag, 0);
			audioModel.Play(audioModel.raiseTee, 0);

			float pan_delay = 1.0f;
			yield return new WaitForSeconds(pan_delay);

			Vector3 terrainBoundsMin;
			Vector3 terrainBoundsMax;
			GolfTerrainSpawner.instance.getTerrainLimits(game.stage, out terrainBoundsMin, out terrainBoundsMax);
			GolfCamera.instance.showHoleObjects(currentHoleTee.transform, currentFlag.transform, true, terrainBoundsMin, terrainBoundsMax);

			if (game.streak > 0) {
				audioModel.Play(audioModel.levelTransitionStreak, 0);
			} else {
				audioModel.Play(audioModel.levelTransition, 0);
			}
		} else {
			GolfCamera.instance.showHole(game.stage, true);
			currentFlag.raiseFlag(false);
			golfBall.teleport(currentTee.position);
		}
		
		yield return new WaitForSeconds(0.5F);
		
		setKillLimits();
		
		shotEnded = false;
		inputStart();
		
		yield return new WaitForSeconds(0.667F);
		GolfFX.instance.spawnHoleEffect(currentFlag.transform, game.stage + 1);
		audioModel.Play(audioModel.ballReadyFirst, 0);
	}
	
	public void killBall(GolfBall ball, bool nearGround) {
		bool leftwards = ball.mTransform.position.x < lastFirePos.x;
		
		shotStarted = false;
		shotEnded = true;
		
		if (!nearGround) {
			GolfFX.instance.spawnForeEffect(ball.mTransform.position, leftwards ? Vector3.right : Vector3.left);
		}
		
		shotMeter.stopSpin();
		ball.deactivate();

		golfBall = GolfBallSpawner.instance.spawnBall(this, audioModel);

		if (leftwards) {
			golfBall.mTransform.position = currentTee.position;
		} else {
			golfBall.mTransform.position = lastFirePos;
		}
		
		audioModel.Play(audioModel.outOfBounds, 0);
		audioModel.Play(audioModel.ballReadyFirst, 0.3f);
		
		setKillLimits();
		updateDistanceToHole();
		
		shotEnded = false;
		inputStart();
	}
	
	private void updateGolfTee() {
		// This is made more complicated because the tee for one hole is the destination of the previous hole
		if (game.stage > 0) {
			GameObject prevTerrain = terrainSpawner.getTerrainObject(game.stage - 1);
		
			currentHoleTee = prevTerrain.GetComponentInChildren<GolfHoleTee>();
			prevFlag = prevTerrain.GetComponentInChildren<GolfHole>();
		
			currentTee = currentHoleTee.ballSpawnTransform;
			GameObject currentTerrain = terrainSpawner.getTerrainObject(game.stage);
			currentFlag = currentTerrain.GetComponentInChildren<GolfHole>();
		} else {
			GameObject currentTerrain = terrainSpawner.getTerrainObject(game.stage);
			currentFlag = currentTerrain.GetComponentInChildren<GolfHole>();
			GolfTee golfTee = currentTerrain.GetComponentInChildren<GolfTee>();
			currentTee = golfTee.transform;
			currentHoleTee = null;
			prevFlag = null;
		}
	}
	
	private void updateDistanceToHole() {
		if (golfBall != null && currentFlag != null) {
			currentFlag.setDistance(golfBall.mTransform.position);
			currentFlag.showDistance(true);
		}
	}
	
	public void requestEndGame() {
		if (!isInputActive()) {
			return;
		}
		audioModel.Play(audioModel.buttonTapped, 0);

		Time.timeScale = timeScalePaused;
		
		inputPause(false);

		timerPause();

		if (game.stage >= game.stageMax - 1) {
			endGameDialog.setSkips (0);
		} else {
			endGameDialog.setSkips (1);
		}
		endGameDialog.show (false);
	}
	
	public void cancelEndGame() {
		inputStart();

		timerStart();

		Time.timeScale = 1.0f;
		
		audioModel.Play(audioModel.buttonTapped, 0);
		endGameDialog.hide(true);
		golfClub.aimDisabled = true;
	}

	private int recordHiScore() {
		topScore = PlayerPrefs.GetInt("GOLF_TopScoreAllTime", 0);

		int scoreNow = Mathf.RoundToInt(game.score);
		if (topScore < scoreNow) {
			topScore = scoreNow;
			PlayerPrefs.SetInt("GOLF_TopScoreAllTime", scoreNow);
		}

        DateTime nowTime = DateTime.Now;
        int lastTopDay = PlayerPrefs.GetInt("GOLF_TopScoreTodayDay", -1);
        int lastTopYear = PlayerPrefs.GetInt("GOLF_TopScoreTodayYear", -1);
		if (nowTime.DayOfYear != lastTopDay || nowTime.Year != lastTopYear) {
			topScoreToday = 0;
		} else {
			topScoreToday = PlayerPrefs.GetInt("GOLF_TopScoreToday");
		}
		
		if (topScoreToday < scoreNow) {
			topScoreToday = scoreNow;
			PlayerPrefs.SetInt("GOLF_TopScoreToday", topScoreToday);
			PlayerPrefs.SetInt("GOLF_TopScoreTodayDay", nowTime.DayOfYear);
			PlayerPrefs.SetInt("GOLF_TopScoreTodayYear", nowTime.Year);
		}

		return topScore;
	}
	
	public void confirmEndGame(int reasonCode = -1) {
		if (gameEnded) {
			return;
		}
		gameEnded = true;
		
		// Restore state
		Time.timeScale = 1.0f;

		inputPause(true);
		timerPause();

		if (endGameDialog.gameObject.activeInHierarchy) {
			endGameDialog.hide(true);
		}
		
		if (golfBall != null) {

			golfBall.gameObject.Deactivate();

			golfBall = null;
		}

		game.scoreGameDone();
		golfTimerView.setScore(game.score, true, GameTimerView.ScoreDeltaStyle.Default);

		
		GameSession.EndGameReason endGameReason;
		switch (reasonCode) {
		case GameSession.REASON_TIMEOUT:
			audioModel.Play(audioModel.gameDoneTimeout, 0);
			endGameReason = GameSession.EndGameReason.Timeout;
			break;
		case GameSession.REASON_NO_MOVES:
			audioModel.Play(audioModel.gameDoneNoMoves, 0);
			endGameReason = GameSession.EndGameReason.NoMoves;
			break;
		case GameSession.REASON_MANUAL:
			audioModel.Play(audioModel.gameDoneManual, 0);
			endGameReason = GameSession.EndGameReason.Manual;
			break;
		case GameSession.REASON_COMPLETE:
			audioModel.Play(audioModel.gameDoneComplete, 0);
			endGameReason = GameSession.EndGameReason.Complete;
			break;
		default:
			audioModel.Play(audioModel.gameDoneManual, 0);
			endGameReason = GameSession.EndGameReason.Unknown;
			break;
		}
		audioModel.PauseMusic(true);
		
		if (game.scoreBonusTime(timeNow, timeMax) > 0) {
			golfTimerView.setScore(game.score, true, golfTimerView.timer.transform.position, GameTimerView.ScoreDeltaStyle.Default);
		}
		
		scoreSummaryView.gameObject.SetActive(true);
		scoreSummaryView.show(this, endGameReason, Mathf.RoundToInt(game.score), Mathf.RoundToInt(game.scoreFromTime), game.stage, recordHiScore(), topScoreToday);
		
		bool isCash = false;
		float entryFee = 0;
		if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
			if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash.HasValue) {
				isCash = TetherSkillzDelegateCommon.lastMatchInfo.IsCash.Value;
			}
			if (isCash) {
				if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.HasValue) {
					entryFee = (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.Value * 100;
				}
			} else if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints.HasValue) {
				entryFee = TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints.Value * 100;
			}
		}
		Analytics.track("game Done", "score", Mathf.RoundToInt(game.score), "isCash", isCash, "entryFee", ((int)entryFee).ToString());
	}
	
	public void saveGame() {
		audioModel.StopMusic(false);
		GameSession.ActiveGame = game;
		Color sceneColor = ColorController.instance.getColor(ColorController.Element.Background1);

		if (MultiplayerModel.IsMatchInProgress()) {
			TransitionView.ShowBlocker(sceneColor, delegate () {
				MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score)); 
			});
		} else {
			TransitionView.LoadScene(true, AppModel.HomeScene, sceneColor); 
		}
	}
	
	public void startNewGame() {
		Ads.Instance.showInterstitial(this);
	}
	
	public void exitGame() {
		Color sceneColor = ColorController.instance.getColor(ColorController.Element.Background1);
		TransitionView.LoadScene(true, AppModel.HomeScene, sceneColor); 
	}

	private void getGameParameters() {
        if (MultiplayerModel.IsMatchInProgress()) {
            Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
            if (rules != null) {
				float gp_roundTime = Tools.getFloat("RoundTime", rules, -1);
				float gp_scoreBonusTime = Tools.getFloat("ScoreBonusTime", rules, -1);
				float gp_scoreStreak = Tools.getFloat("ScoreStreak", rules, -1);
				float gp_scoreGameDone = Tools.getFloat("ScoreGameDone", rules, -1);

				float gp_scoreStageClear = Tools.getFloat("ScoreStageClear", rules, -1);
				float gp_scoreStroke1 = Tools.getFloat("ScoreStroke1", rules, -1);
				float gp_scoreStroke2 = Tools.getFloat("ScoreStroke2", rules, -1);
				float gp_scoreStroke3 = Tools.getFloat("ScoreStroke3", rules, -1);
				float gp_scoreStroke4 = Tools.getFloat("ScoreStroke4", rules, -1);
				float gp_scoreStroke5 = Tools.getFloat("ScoreStroke5", rules, -1);
				float gp_scoreStroke6 = Tools.getFloat("ScoreStroke6", rules, -1);
				float gp_scoreStroke7 = Tools.getFloat("ScoreStroke7", rules, -1);

				int gp_stageMax = Tools.getInt("StageMax", rules, -1);
				int gp_strokeMax = Tools.getInt("StrokeMax", rules, -1);

				// Ball Max
				int gp_ballMax = Tools.getInt("BallMax", rules, -1);

				// Skillz difficulty
				int gp_skillDifficulty = Tools.getInt("skillz_difficulty", rules, -1);

				// Give Course Difficulty
				int gp_courseDifficulty = Tools.getInt("CourseDifficulty", rules, -1);

				// Setup Params
				game.addParams(gp_roundTime, gp_scoreBonusTime, gp_scoreStreak, gp_scoreGameDone, gp_scoreStageClear, gp_scoreStroke1, gp_scoreStroke2, gp_scoreStroke3, gp_scoreStroke4, gp_scoreStroke5, gp_scoreStroke6, gp_scoreStroke7, gp_stageMax, gp_strokeMax, gp_ballMax, gp_skillDifficulty, gp_courseDifficulty);
			}
        }
		game.computeStageSeeds();
		setRoundTime(game.roundTime);
    }
	
	public void adShown() {
		audioModel.PauseMusic(false);
		
		inputPause(true);
		timerPause();
	}
	
	public void adHidden() {
		resetAndBegin();
	}
	
	public void adFailed() {
		resetAndBegin();
	}
}
