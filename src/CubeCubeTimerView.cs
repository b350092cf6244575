/*
 * Extends the game timer view to pop up bonus badges when the score rises. arrangeGrid moves the
 * badge anchor to the height of the grid slot at column 0, row rows - 1, plus a device-dependent
 * offset. setCubeScoreWithBonus works out the gain and picks a combo or streak sprite. It starts a
 * badge from the pool, and spaces badges at least minBonusEffectTime apart by delaying them. When
 * the badge has finished growing, its callback spawns the inherited score-delta effect and starts
 * collecting the gain.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

public class CubeCubeTimerView : GameTimerView
{
	[FoldoutGroup("Settings")]
	public float bonusGridOffset;
	[FoldoutGroup("Refs")]
	public Transform bonusTransform;	
	[FoldoutGroup("Settings")]
	public float bonusGridOffsetX;
	[FoldoutGroup("Settings")]
	public float bonusGridOffsetTablet;
	
	/// <summary>
	/// Minimum gap in seconds between the starts of two bonus badges.
	/// </summary>
	protected static float minBonusEffectTime = 1.333f;
	/// <summary>
	/// Level time at which the most recent badge is scheduled to appear, which can lie in the
	/// future once a delay is added.
	/// </summary>
	private float lastBonusEffectTime = 0;
	
	public void arrangeGrid(GameGrid grid)
	{
		// Need to delay start or position is not correct
		base.StartCoroutine(
			Anims.delay(
				0.01f,
				() =>
				{
					Vector3 pos = bonusTransform.position;
					// Only the height changes, and the anchor keeps its own x position.
					pos.y = grid.getSlotPos(new Vector2Int(0, grid.rows - 1)).y;
					if (SmartCanvas.isTablet())
					{
						pos.y += bonusGridOffsetTablet;
					}
					else if (SmartCanvas.useSafeArea())
					{
						pos.y += bonusGridOffsetX;
					}
					else
					{
						pos.y += bonusGridOffset;						
					}
					bonusTransform.position = pos;
				}));
	}
	
	public float setCubeScoreWithBonus(float newScore, int bonusIndex, bool isCombo = true)
	{
		
		// An unchanged score returns 0 and shows no badge.
		if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
		{
			return 0;
		}
		
		float delta = newScore - currentScore;
		float delay = 0;

		float timeBetweenEffect = Time.timeSinceLevelLoad - lastBonusEffectTime;
		lastBonusEffectTime = Time.timeSinceLevelLoad;
		// Example: the last badge is due at 10.0 s and this call comes at 10.5 s. The gap is 0.5,
		// so delay = 0.833 and the badge appears at 11.333. That later time is stored, so a third
		// call spaces itself from when this badge actually appears.
		if (minBonusEffectTime > timeBetweenEffect)
		{
			delay = minBonusEffectTime - timeBetweenEffect;
			lastBonusEffectTime += delay;
		}
		
		GameObject bonusFX = prefabPool.getInstance(bonusAddPrefab);
		if (bonusFX != null)
		{
			Transform bonusFXTransform = bonusFX.transform;
			bonusFXTransform.SetParent(fxParent, false);
			bonusFXTransform.SetAsLastSibling();

			Sprite bonusSprite;
			if (isCombo)
			{
				// An out-of-range index is clamped, so a bonusIndex past the end of the array
				// reuses the last sprite and a negative one uses the first.
				int comboIndex = Mathf.Clamp(bonusIndex, 0, comboSprites.Length - 1);
				bonusSprite = comboSprites[comboIndex];
			}
			else
			{
				int streakIndex = Mathf.Clamp(bonusIndex, 0, streakSprites.Length - 1);
				bonusSprite = streakSprites[streakIndex];				
			}
			
			var cbView = bonusFX.GetComponentInChildren<CubeBonusView>();
			
			cbView.show(delta, bonusSprite);
			cbView.animate(
				bonusTransform.position,
				delay,
				(pos) =>
				{
					// The score effect and collection run only once the badge has grown, starting
					// at the label's position.
					spawnScoreDeltaEffect(delta, pos, GameTimerView.ScoreDeltaStyle.Default);
					startCollecting(delta);
				});
		}
		// The new score is stored and the gain returned even when the pool gives no instance, in
		// which case no badge is shown.
		currentScore = newScore;
		return delta;
	}
}
