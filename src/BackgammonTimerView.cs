using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class BackgammonTimerView : GameTimerView
{

#region Scoring Bonuses

	[FoldoutGroup ("Prefabs")]
	public GameObject noMovePrefab;
	[FoldoutGroup ("Prefabs")]
	public GameObject blockBreakPrefab;
	[FoldoutGroup ("Prefabs")]
	public GameObject capBreakPrefab;
	[FoldoutGroup ("Prefabs")]
	public GameObject bonusPrefabText;

	[FoldoutGroup ("Bonuses")]
	public Color[] bonusTextColors;
	[FoldoutGroup ("Bonuses")]
	public string[] bonusTextStrings;
	[FoldoutGroup ("Bonuses")]
	public Color[] blockTextColors;
	[FoldoutGroup ("Bonuses")]
	public string[] blockTextStrings;
	[FoldoutGroup ("Bonuses")]
	public Color[] noCapTextColors;
	[FoldoutGroup ("Bonuses")]
	public string[] noCapTextStrings;

	[Title ("Scoring Bonuses")]
	[FoldoutGroup ("Animation")]
	public float bonusScaleMax = 0.75f;
	[FoldoutGroup ("Animation")]
	public float bonusScaleTime = 0.9f;
	[FoldoutGroup ("Animation")]
	public Anims.Modes bonusScaleMode = Anims.Modes.Spring;
	[FoldoutGroup ("Animation")]
	public float bonusMoveTime = 0.9f;
	[FoldoutGroup ("Animation")]
	public Anims.Modes bonusMoveMode = Anims.Modes.EaseOut;
	[FoldoutGroup ("Animation")]
	public Vector3 bonusMove = new Vector3 (30.0f, 100.0f, 0.0f);

	[FoldoutGroup ("Animation")]
	public float minBonusTime = 1.0f;

	[FoldoutGroup ("Animation")]
	public float streakAngleOffset = 30.0f;

	[Button]
	private void fillColors ()
	{
		Color currColor = bonusTextColors [0];
		int numColors = bonusTextColors.Length;
		float lerp = 1.0f / numColors;
		for (int i = 1; i < numColors; i++) {
			currColor = Colors.next (currColor, lerp);
			bonusTextColors [i] = currColor;
		}
	}

	private float nextBonusTime;

	public override void warmup ()
	{
		base.warmup ();
		prefabPool.warmup (capBreakPrefab, 1);
		prefabPool.warmup (noMovePrefab, 1);
		prefabPool.warmup (bonusPrefabText, 4);
	}

	float getBonusDelayTime ()
	{
		float delayTime = 0.0f;
		float currTime = Time.timeSinceLevelLoad;
		if (nextBonusTime < currTime) {
			delayTime = 0.0f;
			nextBonusTime = currTime + minBonusTime;
		} else {
			delayTime = nextBonusTime - currTime;
			nextBonusTime = nextBonusTime + minBonusTime;
		}
		return delayTime;
	}

	public void spawnCantMove (Vector3 pos, Vector3 dir)
	{
		GameObject breakFx = prefabPool.getInstance (noMovePrefab);
		animateBreakEffect (breakFx, pos, dir);
	}

	public void spawnBlockBreak (Vector3 pos, Vector3 dir)
	{
		GameObject blockBreakFx = prefabPool.getInstance (blockBreakPrefab);
		animateBreakEffect (blockBreakFx, pos, dir);
	}

	public void spawnCapBreak (Vector3 pos, Vector3 dir)
	{
		GameObject capBreakFx = prefabPool.getInstance (capBreakPrefab);
		animateBreakEffect (capBreakFx, pos, dir);
	}

	void animateBreakEffect (GameObject go, Vector3 startPos, Vector3 dir)
	{
		Transform tf = go.transform;
		tf.SetParent (fxParent, false);
		tf.localScale = Vector3.one;

		Vector3 target1 = startPos + (dir * bonusMove.x);
		Vector3 target2 = startPos + (dir * bonusMove.y);

		float fadeOutTime = 0.15f;
		float fadeOutDelay = 0.5f;

		Tools.setAlpha (go, 1.0f);
		StartCoroutine (Anims.scale (tf, 0.0f, bonusScaleMax, bonusScaleTime, 0.0f, bonusScaleMode));
		StartCoroutine (Anims.move (tf, target1, target2, bonusMoveTime, 0.0f, bonusMoveMode, () => {
			DeviceMonitor.highFPS ();
			StartCoroutine (Anims.fadeOut (go, fadeOutTime, fadeOutDelay));
			float shrinkTime = 0.4f;
			StartCoroutine (Anims.scale (tf, bonusScaleMax, 0.0f, shrinkTime, fadeOutDelay, Anims.Modes.EaseIn, () => {
				Extensions.Deactivate (go);
			}));
		}));
	}

#region Scoring

	Dictionary<CheckerStack, BackgammonStreakView> blockComboFx = new Dictionary<CheckerStack, BackgammonStreakView> ();

	public float setScoreWithStreakBonus (float newScore, Vector3 startPos, CheckerStack checkerStack, int streak, Backgammon.EffectType effectType, bool moveDown = false, int turnId = 0)
	{
		if (Mathf.Abs (currentScore - newScore) < Mathf.Epsilon) {
			return 0.0f;
		}
		float delta = newScore - currentScore;
		float delay = getBonusDelayTime ();

		if (lastStreakTurn != turnId) {
			lastStreakTurn = turnId;
			streaksThisTurn = 0;
		} else {
			streaksThisTurn++;
		}

		BackgammonStreakView bonusView = null;
		if (effectType == Backgammon.EffectType.Block && blockComboFx.ContainsKey (checkerStack)) {
			bonusView = blockComboFx [checkerStack];
		}

		Action<Vector3, float> onDone = (pos, scoreValue) => {
			spawnScoreDeltaEffect (scoreValue, pos);
			startCollecting (scoreValue);
			if (effectType == Backgammon.EffectType.Block) {
				blockComboFx.Remove (checkerStack);
			}
		};

		bonusView = spawnOrUpdateStreakEffect (delay, delta, startPos, streak, effectType, moveDown, onDone, bonusView);

		if (effectType == Backgammon.EffectType.Block ) {
			blockComboFx [checkerStack] = bonusView;
		}

		currentScore = newScore;
		return delay;
	}

	int streaksThisTurn;
	int lastStreakTurn;

	public BackgammonStreakView spawnOrUpdateStreakEffect (float delay, float delta, Vector3 startPos, int streak, Backgammon.EffectType effectType, bool moveDown, Action<Vector3, float> onDone, BackgammonStreakView bonusView = null)
	{
		bool isViewUpdate = false;
		if (bonusView == null) {
			GameObject goText = prefabPool.getInstance (bonusPrefabText);
			bonusView = goText.GetComponent <BackgammonStreakView> ();
			bonusView.customize (Colors.white (), 1.0f);
		} else {
			isViewUpdate = true;
		}

		switch (effectType) {
		case Backgammon.EffectType.Block:
			int blockStreak = streak - 1;
			int textIndex1 = Mathf.Min (blockStreak, blockTextStrings.Length - 1);
			int colorIndex1 = Mathf.Min (blockStreak, blockTextColors.Length - 1);
			Color mainColor1 = blockTextColors [colorIndex1];
			Color subColor1 = Colors.lighter (mainColor1, 2);
			string text1 = blockTextStrings [textIndex1];
			bonusView.show (delta, text1, "BLOCK", mainColor1, subColor1, isViewUpdate);
			break;
		case Backgammon.EffectType.Streak:
			int textIndex = Mathf.Min (streak, bonusTextStrings.Length - 1);
			int colorIndex = Mathf.Min (streak, bonusTextColors.Length - 1);
			Color mainColor = bonusTextColors [colorIndex];
			Color subColor = Colors.lighter (mainColor, 2);
			string text = bonusTextStrings [textIndex];
			bonusView.show (delta, text, "STREAK", mainColor, subColor, false);
			break;
		case Backgammon.EffectType.Bonus:
			int textIndex2 = Mathf.Min (streak, noCapTextStrings.Length - 1);
			int colorIndex2 = Mathf.Min (streak, noCapTextColors.Length - 1);
			Color mainColor2 = noCapTextColors [colorIndex2];
			Color subColor2 = Colors.lighter (mainColor2, 2);
			string text2 = noCapTextStrings [textIndex2];
			bonusView.show (delta, text2, "BONUS", mainColor2, subColor2, false);
			break;
		}

		animateEffect (bonusView, bonusView.gameObject, isViewUpdate, delay, startPos, moveDown, onDone);
		return bonusView;
	}

	void animateEffect (BackgammonStreakView bonusView, GameObject go, bool isViewUpdate, float delay, Vector3 startPos, bool moveDown, Action<Vector3, float> onDone)
	{
		Transform tf = go.transform;
		tf.SetParent (fxParent, false);
		tf.localScale = Vector3.one;

		Vector3 direction;
		float angleInDegrees;
		if (moveDown) {
			angleInDegrees = 180.0f;
		} else {
			angleInDegrees = 0.0f;
		}
		angleInDegrees = angleInDegrees * Mathf.Deg2Rad;

		direction = new Vector3 (Mathf.Sin (angleInDegrees), Mathf.Cos (angleInDegrees), 0.0f);
		Vector3 target1 = startPos + (direction * bonusMove.x);
		Vector3 target2 = startPos + (direction * bonusMove.y);
	
		float fadeInTime = 0.25f;
		float fadeOutTime = 0.15f;
		float effectPersistTime = 0.6f;
		float effectPersistTime2 = 0.4f;
		float scaleBump = 0.0f;

		bonusView.StopAllCoroutines ();

		DeviceMonitor.highFPS ();
		if (!isViewUpdate) {
			bonusView.appear (delay, fadeInTime, scaleBump, bonusScaleMax, bonusScaleTime, bonusScaleMode);
		} else {
			scaleBump = 0.5f;
			bonusView.reappear (delay, scaleBump, bonusScaleMax, bonusScaleTime, bonusScaleMode);
		}

		if (!isViewUpdate) {
			StartCoroutine (Anims.move (tf, target1, target2, bonusMoveTime, delay, bonusMoveMode));
		}
		bonusView.scheduleRemove (delay + (effectPersistTime * 2.5f), bonusScaleMax, effectPersistTime2, fadeOutTime, onDone);
	}

#endregion


#endregion

}
