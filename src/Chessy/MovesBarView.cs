/*
 * Draws the total-move progress bar, its next-threshold label and four medal labels from the
 * session's move tier. reset restores tier-0 colors and an empty fill. showTotalMoves splits the
 * bar into equal slices, one per tier.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Chessy {
public class MovesBarView : MonoBehaviour
{
	[FoldoutGroup("Move Bar")] public Image moveBarFillParent;
	[FoldoutGroup("Move Bar")] public Image moveBarFill;
	[FoldoutGroup("Move Bar")] public TMP_Text moveBarMedal1;
	[FoldoutGroup("Move Bar")] public TMP_Text moveBarMedal2;
	[FoldoutGroup("Move Bar")] public TMP_Text moveBarMedal3;
	[FoldoutGroup("Move Bar")] public TMP_Text moveBarMedal4;
	[FoldoutGroup("Move Bar")] public Color expiredColor;
	[FoldoutGroup("Move Bar")] public Color activeColor;
	[FoldoutGroup("Move Bar")] public Color inactiveColor;
	
	[HorizontalGroup("Tiers")]
	public Color[] colorTiers;
	
	public TMP_Text labelTotalMoves;
	
	public TMP_Text labelNextBonusThreshold;
	public Graphic separatorNextBonusThreshold;
	

	public void reset()
	{
		moveBarFill.fillAmount = 0f;
		moveBarFillParent.color = colorTiers[0];
		labelNextBonusThreshold.color = colorTiers[0];
		separatorNextBonusThreshold.color = colorTiers[0].alpha(separatorNextBonusThreshold.color.a);
		
		moveBarMedal1.setAlpha(1f); moveBarMedal2.setAlpha(1f);
		moveBarMedal3.setAlpha(1f); moveBarMedal4.setAlpha(1f);
	}

	public void showTotalMoves(ChessyGameSession session)
	{
		int totalMoves = session.totalMoves;
		labelTotalMoves.text = Formatter.commaSep(totalMoves);

		int tier = session.getMoveTier();

		// With moveTiers {40,45,50,55,60}, each of the six tiers spans 1/6 of the bar. For 47
		// moves, the tier is 2, prev is 45 and the threshold is 50. The fill is 2/6 + 1/6 × 0.4,
		// which is 0.4.
		int thresholdIdx = session.moveTiers.Length;
		float totalTierTime = 1.0f/(thresholdIdx+1);
		float baseTierPercent = tier*totalTierTime;
		int prevThreshold = tier > 0 ? session.moveTiers[tier-1] : 0;
		// In the last tier the target is twice the final threshold, 120 for 60.
		int tierThreshold = tier < thresholdIdx ? session.moveTiers[tier]: session.moveTiers[thresholdIdx-1]*2;
		float percentToNextTier = Mathf.Clamp01((float)(totalMoves - prevThreshold)/(float)(tierThreshold-prevThreshold));
		moveBarFill.fillAmount = Mathf.Clamp01( baseTierPercent + totalTierTime*percentToNextTier  );
		int colorTierIdx = Mathf.Min(tier, colorTiers.Length-1);
		moveBarFillParent.color = colorTiers[ colorTierIdx ];
		
		int moveThresholdMax = Mathf.Min(colorTierIdx, session.moveTiers.Length-1);
		labelNextBonusThreshold.text = Formatter.commaSep(session.moveTiers[moveThresholdMax]);
		labelNextBonusThreshold.color = colorTiers[ colorTierIdx ];
		separatorNextBonusThreshold.color = colorTiers[ colorTierIdx ].alpha(separatorNextBonusThreshold.color.a);
		
		// A medal is active for its own tier, inactive for higher tiers and expired once passed.
		moveBarMedal1.color = tier <= 0 ? activeColor : expiredColor;
		
		moveBarMedal2.color = tier == 1 ? activeColor : (tier < 1 ? inactiveColor : expiredColor);
		moveBarMedal3.color = tier == 2 ? activeColor : (tier < 2 ? inactiveColor : expiredColor);
		moveBarMedal4.color = tier == 3 ? activeColor : (tier < 3 ? inactiveColor : expiredColor);
	}
}
}
