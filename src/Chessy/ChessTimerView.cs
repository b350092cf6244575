/*
 * Shows the animated bonus popup for each king move and mirrors the move count into a label.
 * SetScoreForKingMove takes the score change, gets a start delay from getBonusDelayTime, and hands
 * both to SpawnOrUpdateStreakEffect. That method takes a pooled popup, picks its text and color by
 * clamped index, and passes it to animateEffect, which moves it and schedules its removal with the
 * addScore callback. Shared state is nextBonusTime for staggering, moveCoroutine for the current
 * move animation, and the inherited currentScore.
 */
using UnityEngine;
using System;
using TMPro;
using Sirenix.OdinInspector;
using SimpleSignals;
using UnityEngine.UI;

namespace Chessy
{
public class ChessTimerView : GameTimerView {

	[FoldoutGroup("Prefabs")] public BackgammonStreakView bonusPrefabText;
	
	[Title("Scoring Bonuses")]
	[FoldoutGroup("Animation")] public float bonusScaleMax = 0.75f;
	[FoldoutGroup("Animation")] public float bonusScaleTime = 0.9f;
	[FoldoutGroup("Animation")] public Anims.Modes bonusScaleMode = Anims.Modes.Spring;
	
	[FoldoutGroup("Animation")] public float bonusMoveTime = 0.9f;
	[FoldoutGroup("Animation")] public Anims.Modes bonusMoveMode = Anims.Modes.EaseOut;
	[FoldoutGroup("Animation")] public Vector3 bonusMove = new Vector3(30,100,0);	
	[FoldoutGroup("Animation")] public float minBonusTime = 1f;
	
	[FoldoutGroup("Bonuses")] public Color[] bonusTextColors;
	[FoldoutGroup("Bonuses")] public string[] bonusTextStrings;
	
	/// <summary>
	/// Editor button that overwrites every entry after the first by stepping the previous color
	/// with Colors.next by 1/count; with four entries each step is 0.25.
	/// </summary>
	[Button]
	void fillColors()
	{
		var from = bonusTextColors[0];
		var count = bonusTextColors.Length;
		var amt = 1f /count;
		for(var c=1; c<count; c++)
		{
			from = Colors.next(from, amt);
			bonusTextColors[c] = from;
		}
	}
	
	//these are class-level variables so bonus text and effects show up
	//in consecutive order, one after another
	float nextBonusTime;
	
	//prevent multi-spawning of combo effects
	BackgammonStreakView streakBonusView;
	
	[FoldoutGroup("Refs")] public TMP_Text movesValue;
	
	/// <summary>
	/// Only fires after BindSignals in Start has registered this view.
	/// </summary>
	[ListenTo(typeof(UpdateMovesCountSignal))]
	public void OnUpdateMovesCountSignal(int count)
	{
		movesValue.text = count.ToString();
	}
	
	protected override void Start()
	{
		base.Start();
		
		GlobalContext.BindSignals (this);
	}

	public override void warmup()
	{
		base.warmup();
	}
	
	Coroutine moveCoroutine;
	
	/// <summary>
	/// Returns how long a new popup must wait, and pushes nextBonusTime forward by minBonusTime so
	/// that close requests start minBonusTime apart. With minBonusTime 1, a call at 10.0 with
	/// nextBonusTime already past returns 0 and sets it to 11. A call at 10.2 returns 0.8 and sets
	/// it to 12, and one at 10.3 returns 1.7 and sets it to 13.
	/// </summary>
	float getBonusDelayTime()
	{
		var delay = 0f;
		var ctime = Time.timeSinceLevelLoad;
		if (nextBonusTime < ctime) //no need to wait
		{
			//this is accurate knowledge of when it SHOULD start
			//this is how we stagger consecutive effects
			nextBonusTime = ctime + minBonusTime;
			delay = 0f;
		}
		else //need to wait extra
		{
			//we keep it as the starting point for consecutive effects
			delay = nextBonusTime - ctime;
			//better visual consecutive look
			nextBonusTime += minBonusTime;
		}
		return delay;
	}
	
	public float SetScoreForKingMove(float newScore, Vector3 startPos, int moveCount)
	{
		// The delta is taken before currentScore is overwritten below, so the popup shows only
		// this move's change.
		float delta = (newScore - this.currentScore);
		
		var delay = getBonusDelayTime();
		
		// Removal callback; only a positive value spawns the fly-to-score effect and starts
		// collecting.
		Action<Vector3, float> addScore = delegate(Vector3 pos, float scoreValue)
		{
			if (scoreValue > 0f)
			{
				spawnScoreDeltaEffect(scoreValue, pos, GameTimerView.ScoreDeltaStyle.FlyToScore);
				this.startCollecting(scoreValue);
			}
			streakBonusView = null;
		};
		
		int bonusIndex = Mathf.Clamp (moveCount, 0, bonusTextStrings.Length -1);
		streakBonusView = SpawnOrUpdateStreakEffect(delay, delta, startPos, bonusIndex, false, addScore, streakBonusView);
		this.currentScore = newScore;
		
		return delay;
	}
	
	BackgammonStreakView SpawnOrUpdateStreakEffect(float delay, float delta, Vector3 startPos, int streak, bool moveDown, Action<Vector3, float> onDone, BackgammonStreakView bonusView)
	{
		// isViewUpdate stays false and a pooled instance is always fetched, so animateEffect takes
		// the popout branch.
		bool isViewUpdate = false;
		
		bonusView = prefabPool.getInstance(bonusPrefabText.gameObject).GetComponent<BackgammonStreakView>();
		
		bonusView.customize(Colors.white(1f), 1f);
		
		int colorIndex = Mathf.Clamp(streak, 0, bonusTextColors.Length- 1);
		int textIndex = Mathf.Clamp(streak, 0, bonusTextStrings.Length- 1);
		Color textColor = bonusTextColors[ colorIndex ];
		Color suffixColor =  Colors.lighter(textColor, 2);
		
		// A zero delta draws the value in the lighter suffix color as well.
		if (delta != 0)
			bonusView.show(delta, bonusTextStrings[textIndex], "MOVE", textColor, suffixColor, isViewUpdate);
		else
			bonusView.show(delta, bonusTextStrings[textIndex], "MOVE", suffixColor, suffixColor, isViewUpdate);
		
		animateEffect(bonusView, bonusView.gameObject, isViewUpdate, delay, startPos, moveDown, onDone);
		
		return bonusView;
	}
	
	void animateEffect(BackgammonStreakView bonusView, GameObject go, bool isViewUpdate, float delay, Vector3 startPos, bool moveDown, Action<Vector3, float> onDone)
	{
					
		var trans = go.transform;
		
		trans.SetParent(fxParent, false);
		
		trans.localScale = Vector3.one;
		
		// moveDown turns the direction from (0,1,0) to about (0,-1,0); with the default bonusMove
		// (30,100,0), the two path points lie 30 and 100 units from startPos.
		Vector3 moveDir; float realAngle;
		if (moveDown)
			realAngle = 180f * Mathf.Deg2Rad; else realAngle = 0f * Mathf.Deg2Rad;
		moveDir = new Vector3(Mathf.Sin(realAngle), Mathf.Cos(realAngle), 0);	
		
		var end = startPos + moveDir * bonusMove.x;
		
		
		var effectStart = startPos + moveDir * bonusMove.y;
		
		var showTime = 0.25f;
		// scaleTm only sets the removal time: delay + 0.6 × 2.5, so delay + 1.5 seconds.
		var scaleTm = 0.6f;
		var hideTime = 0.15f;
		var hideDelay = 0.4f;
		
		// Stops animations still running on the reused pooled view before new ones start.
		bonusView.StopAllCoroutines();
		DeviceMonitor.highFPS();
		
		if (!isViewUpdate) //anim the popout effect and then moving
		{
			bonusView.appear(delay, showTime, 0f, this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);
			moveCoroutine = StartCoroutine( Anims.move(trans, end, effectStart, bonusMoveTime, delay, bonusMoveMode));
		}
		else //simply reappear
		{
			StopCoroutine(moveCoroutine);
			bonusView.reappear(0f, 0f, this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);
			moveCoroutine = StartCoroutine( Anims.move(trans, end, effectStart, bonusMoveTime, 0.2f, bonusMoveMode));
		}				
		//scale down and sets done to remove from the display area
		bonusView.scheduleRemove(delay + scaleTm * 2.5f, bonusScaleMax, hideDelay, hideTime, onDone);
	}
	
}
}
