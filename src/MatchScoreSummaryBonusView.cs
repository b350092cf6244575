/*
 * Animates the end-of-match bonus breakdown: moves left, a row of move pips, goal check marks, and
 * the goal and move bonus scores. prepareView stores the session and end reason, then sets every
 * label, colour and goal visibility. It then zeros scales and calls Tools.Hide on the stats
 * window. show and show2 reveal the same pieces by fading and scaling them up, differing only in
 * whether the goal row or the pip row comes first. Both read movesUsed and each goal's active
 * state, so prepareView must run before either.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class MatchScoreSummaryBonusView : MonoBehaviour
{
	private MatchGameSession game;
	private GameSession.EndGameReason reason;
	
	[FoldoutGroup("Refs")]
	public SummaryAudioModel audioModel;
	
	[FoldoutGroup("Stats Window")]
	public GameObject statsWindow;
	[FoldoutGroup("Stats Window")]
	public Color colorPipUsed = Colors.gray();
	[FoldoutGroup("Stats Window")]
	public Color colorPipRemain = Colors.green();
	[FoldoutGroup("Stats Window")]
	public TMP_Text labelMoves;
	[FoldoutGroup("Stats Window")]
	public TMP_Text labelMoveBonus;
	[FoldoutGroup("Stats Window")]
	public TMP_Text labelGoalBonus;
	[FoldoutGroup("Stats Window")]
	public GameObject parentGroupMoves;
	[FoldoutGroup("Stats Window")]
	public GameObject parentMoveRemain;
	[FoldoutGroup("Stats Window")]
	public Image[] parentMovePips;
	[FoldoutGroup("Stats Window")]
	public GameObject parentGroupGoal;
	[FoldoutGroup("Stats Window")]
	public GameObject parentGoal1;
	[FoldoutGroup("Stats Window")]
	public GameObject parentGoal2;
	[FoldoutGroup("Stats Window")]
	public GameObject parentGoal3;
	
	[FoldoutGroup("Animation")]
	public float animSpeed = 0.3f;
	[FoldoutGroup("Animation")]
	public float animSpeedFast = 0.2f;
	[FoldoutGroup("Animation")]
	public float animSpeedScores = 0.05f;
	[FoldoutGroup("Animation")]
	public float statMoveDelay = 0.333f;
	[FoldoutGroup("Animation")]
	public float statGoalDelay = 0.333f;
	[FoldoutGroup("Animation")]
	public float moveScoreScaleDelay = 0.2f;
	[FoldoutGroup("Animation")]
	public float moveScoreScaleWait = 0.2f;
	[FoldoutGroup("Animation")]
	public float goalScoreScaleDelay = 0.1f;
	[FoldoutGroup("Animation")]
	public float goalScoreScaleWait = 0.5f;
	[FoldoutGroup("Animation")]
	public float scoreScaleTime = 0.7f;
	[FoldoutGroup("Animation")]
	public Anims.Modes scoreScaleMode = Anims.Modes.Spring;
	[FoldoutGroup("Animation")]
	public float checkScaleDelay = 0.25f;
	[FoldoutGroup("Animation")]
	public float checkScaleTime = 0.7f;
	[FoldoutGroup("Animation")]
	public Anims.Modes checkScaleMode = Anims.Modes.Spring;
	[FoldoutGroup("Animation")]
	public float pipAnimDelay = 0.05f;
	[FoldoutGroup("Animation")]
	public float pipAnimTime = 0.7f;
	[FoldoutGroup("Animation")]
	public Vector2 pipUsedScale = Vector2.one;
	[FoldoutGroup("Animation")]
	public Vector2 pipScale = Vector2.one;
	[FoldoutGroup("Animation")]
	public Anims.Modes pipAnimMode = Anims.Modes.Spring;
	[FoldoutGroup("Animation")]
	public float pipUsedAnimTime = 0.7f;
	[FoldoutGroup("Animation")]
	public Anims.Modes pipUsedAnimMode = Anims.Modes.Spring;
	[FoldoutGroup("Animation")]
	public AnimationCurve checkScaleCurve;

	/// <summary>
	/// Set in setLabels, where movesUsed is stageMax minus movesRemain; movesUsed decides which
	/// pips get the used colour and scale.
	/// </summary>
	private int movesRemain;
	private int movesUsed;
	
	protected void hideComponents()
	{
		Tools.Hide(statsWindow);
		// Goal marks start at zero scale so show can grow them from 0 to 1.
		parentGoal1.transform.localScale = Vector3.zero;
		parentGoal2.transform.localScale = Vector3.zero;
		parentGoal3.transform.localScale = Vector3.zero;
	}

	private void setLabels()
	{
		// Zero or negative remaining moves show a dash instead of a number.
		if (game.movesRemain <= 0)
		{
			labelMoves.text = "-";
		}
		else
		{
			labelMoves.text = Formatter.commaSep(game.movesRemain);
		}
		
		labelMoveBonus.text = Formatter.commaSep(game.scoreFromBonusMove);
		// The goal bonus label shows everything except the move bonus; for example, a score of
		// 12,000 with a 3,000 move bonus shows 9,000.
		labelGoalBonus.text = Formatter.commaSep(game.score - game.scoreFromBonusMove);
		
		labelMoves.transform.localScale = Vector3.one;
		// Both bonus labels start at zero scale, while the moves label stays at full size until
		// show shrinks it.
		labelMoveBonus.transform.localScale = Vector3.zero;
		labelGoalBonus.transform.localScale = Vector3.zero;

		movesRemain = game.movesRemain;
		movesUsed = game.stageMax - movesRemain;
		int colIndex = 0;
		// Steps i by two over 25 pips, so parentMovePips needs at least 25 entries, and pip k
		// counts as used when 2k+1 < movesUsed. Example: movesUsed 5 marks pips 0 and 1 as used (1
		// and 3 are below 5), and pip 2 onward as remaining.
		for (int i = 0; i < 50; i += 2)
		{
			parentMovePips[colIndex].transform.localScale = Vector3.zero;
			if (i + 1 < movesUsed)
			{
				parentMovePips[colIndex].color = colorPipUsed;
			}
			else
			{
				parentMovePips[colIndex].color = colorPipRemain;
			}
			colIndex++;
		}
		
		parentGoal1.transform.localScale = Vector3.zero;
		parentGoal2.transform.localScale = Vector3.zero;
		parentGoal3.transform.localScale = Vector3.zero;
		// A Manual end shows no goal marks and Complete shows all three. Otherwise any scored goal
		// shows two marks, and none shows one.
		if (reason == GameSession.EndGameReason.Manual)
		{
			parentGoal1.Deactivate();
			parentGoal2.Deactivate();
			parentGoal3.Deactivate();
		}
		else if (reason == GameSession.EndGameReason.Complete)
		{
			parentGoal1.Activate();
			parentGoal2.Activate();
			parentGoal3.Activate();
		}
		else if (game.goalScored1 || game.goalScored2 || game.goalScored3)
		{
			parentGoal1.Activate();
			parentGoal2.Activate();
			parentGoal3.Deactivate();
		}
		else
		{
			parentGoal1.Activate();
			parentGoal2.Deactivate();
			parentGoal3.Deactivate();
		}
	}
	
	public IEnumerator show()
	{
		// STATS WINDOW.
		yield return Anims.fadeIn(statsWindow, animSpeedFast);
		
		yield return Anims.fadeIn(parentGroupGoal, animSpeedFast);
		if (parentGoal1.activeSelf)
		{
			// Each scale runs as its own coroutine while this one waits checkScaleDelay, which
			// staggers the marks; inactive marks add no wait.
			StartCoroutine(Anims.scale(parentGoal1.transform, 0f, 1f, checkScaleTime, 0f, checkScaleMode, null, checkScaleCurve));
			yield return new WaitForSeconds(checkScaleDelay);
		}
		if (parentGoal2.activeSelf)
		{
			StartCoroutine(Anims.scale(parentGoal2.transform, 0f, 1f, checkScaleTime, 0f, checkScaleMode, null, checkScaleCurve));
			yield return new WaitForSeconds(checkScaleDelay);
		}
		if (parentGoal3.activeSelf)
		{
			StartCoroutine(Anims.scale(parentGoal3.transform, 0f, 1f, checkScaleTime, 0f, checkScaleMode, null, checkScaleCurve));
			yield return new WaitForSeconds(checkScaleDelay);
		}
		// Starts the goal bonus pop, passing goalScoreScaleDelay, and plays its sound. It then
		// holds goalScoreScaleWait before the pips begin.
		StartCoroutine(Anims.scale(labelGoalBonus.transform, 0f, 1f, scoreScaleTime, goalScoreScaleDelay, scoreScaleMode));
		audioModel.Play(audioModel.baseScoreRow);
		yield return new WaitForSeconds(goalScoreScaleWait);

		// The WaitForSeconds is built once and reused for every pip pause.
		WaitForSeconds pipPause = new WaitForSeconds(pipAnimDelay);
		// Grows all 25 pips one pipAnimDelay apart, giving the pips setLabels coloured as used the
		// used scale, time and mode.
		for (int i = 0; i < 25; i++)
		{
			if (i * 2 + 1 < movesUsed)
			{
				StartCoroutine(Anims.scale2(parentMovePips[i].transform, Vector2.zero, pipUsedScale, pipUsedAnimTime, 0f, pipUsedAnimMode));
			}
			else
			{
				StartCoroutine(Anims.scale2(parentMovePips[i].transform, Vector2.zero, pipScale, pipAnimTime, 0f, pipAnimMode));
			}
			yield return pipPause;
		}
		
		// Shrink moves label.
		StartCoroutine(Anims.scale(labelMoves.transform, 1f, 0f, animSpeedFast, 0f, Anims.Modes.EaseIn));
		// The moves number shrinks away as the move bonus grows in its place, passing
		// moveScoreScaleDelay.
		StartCoroutine(Anims.scale(labelMoveBonus.transform, 0f, 1f, scoreScaleTime, moveScoreScaleDelay, scoreScaleMode));
		audioModel.Play(audioModel.bonusRow);
		yield return new WaitForSeconds(moveScoreScaleWait);
	}

	/// <summary>
	/// Runs the same steps as show in the other group order: the pips and move bonus come first,
	/// then the goal marks and goal bonus.
	/// </summary>
	public IEnumerator show2()
	{
		// STATS WINDOW.
		yield return Anims.fadeIn(statsWindow, animSpeedFast);

		// Pips.
		WaitForSeconds pipPause = new WaitForSeconds(pipAnimDelay);
		for (int i = 0; i < 25; i++)
		{
			if (i * 2 + 1 < movesUsed)
			{
				StartCoroutine(Anims.scale2(parentMovePips[i].transform, Vector2.zero, pipUsedScale, pipUsedAnimTime, 0f, pipUsedAnimMode));
			}
			else
			{
				StartCoroutine(Anims.scale2(parentMovePips[i].transform, Vector2.zero, pipScale, pipAnimTime, 0f, pipAnimMode));
			}
			yield return pipPause;
		}
		
		// Shrink moves label.
		StartCoroutine(Anims.scale(labelMoves.transform, 1f, 0f, animSpeedFast, 0f, Anims.Modes.EaseIn));
		StartCoroutine(Anims.scale(labelMoveBonus.transform, 0f, 1f, scoreScaleTime, moveScoreScaleDelay, scoreScaleMode));
		audioModel.Play(audioModel.bonusRow);
		yield return new WaitForSeconds(moveScoreScaleWait);
		
		yield return Anims.fadeIn(parentGroupGoal, animSpeedFast);
		if (parentGoal1.activeSelf)
		{
			StartCoroutine(Anims.scale(parentGoal1.transform, 0f, 1f, checkScaleTime, 0f, checkScaleMode, null, checkScaleCurve));
			yield return new WaitForSeconds(checkScaleDelay);
		}
		if (parentGoal2.activeSelf)
		{
			StartCoroutine(Anims.scale(parentGoal2.transform, 0f, 1f, checkScaleTime, 0f, checkScaleMode, null, checkScaleCurve));
			yield return new WaitForSeconds(checkScaleDelay);
		}
		if (parentGoal3.activeSelf)
		{
			StartCoroutine(Anims.scale(parentGoal3.transform, 0f, 1f, checkScaleTime, 0f, checkScaleMode, null, checkScaleCurve));
			yield return new WaitForSeconds(checkScaleDelay);
		}
		StartCoroutine(Anims.scale(labelGoalBonus.transform, 0f, 1f, scoreScaleTime, goalScoreScaleDelay, scoreScaleMode));
		audioModel.Play(audioModel.baseScoreRow);
		yield return new WaitForSeconds(goalScoreScaleWait);
	}
	
	public void prepareView(MatchGameSession newGame, GameSession.EndGameReason newReason)
	{
		game = newGame;
		reason = newReason;
		// setLabels runs before hideComponents, so the stats window goes through Tools.Hide and
		// the goal marks end at zero scale whatever setLabels set.
		setLabels();
		hideComponents();
	}
}
