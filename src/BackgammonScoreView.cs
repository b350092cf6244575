/*
 * Drives the in-game score panel for a backgammon session: a moves bar with five tier medals,
 * player cap and block counters backed by pooled checker icons, and their labels. reset returns
 * the panel to its start state. showCap and showBlock add or hide checker icons. showTotalMoves
 * places the bar within the current move tier and colours the bar, the threshold label and the
 * medals for that tier. The summary view also reads colorTiers and the medal colours when it
 * replays the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class BackgammonScoreView : MonoBehaviour {

	[FoldoutGroup ("Move Bar")]
	public UnityEngine.UI.Slider moveBarSlider;
	[FoldoutGroup ("Move Bar")]
	public UnityEngine.UI.Image moveBarFill;
	[FoldoutGroup ("Move Bar")]
	public TMPro.TMP_Text moveBarMedal1;
	[FoldoutGroup ("Move Bar")]
	public TMPro.TMP_Text moveBarMedal2;
	[FoldoutGroup ("Move Bar")]
	public TMPro.TMP_Text moveBarMedal3;
	[FoldoutGroup ("Move Bar")]
	public TMPro.TMP_Text moveBarMedal4;
	[FoldoutGroup ("Move Bar")]
	public TMPro.TMP_Text moveBarMedal5;
	[FoldoutGroup ("Move Bar")]
	public Color expiredColor;
	[FoldoutGroup ("Move Bar")]
	public Color activeColor;
	[FoldoutGroup ("Move Bar")]
	public Color inactiveColor;

	/// <summary>
	/// Bar colour for each tier, with index 0 as the start colour. showTotalMoves clamps the tier
	/// to the last index of this array.
	/// </summary>
	[HorizontalGroup ("Tiers")]
	public Color[] colorTiers;

	[Title ("Labels")]
	public TextMeshProUGUI labelCapPlayer;
	public TextMeshProUGUI labelCapCPU;
	public TextMeshProUGUI labelBlocks;

	public TextMeshProUGUI labelScoreCPU;
	public TextMeshProUGUI labelScorePlayer;

	public TextMeshProUGUI labelTotalMoves;
	public TextMeshProUGUI labelNextBonusThreshold;
	public Graphic separatorNextBonusThreshold;

	[Title ("Checker Stacks")]
	public Transform parentCapPlayer;
	public Transform parentScorePlayer;
	public Transform parentBlockPlayer;
	// -- none of the following are used as separate stacks
	public Transform parentCapCPU;
	public Transform parentScoreCPU;
	public Transform parentBlockCPU;

	public GameObject prefabPlayer;
	public GameObject prefabComputer;
	private PrefabPool prefabPool;

	// ---------------------------------------------------------------------
	// INIT

	void Awake () {
		// Creates two instances of each checker prefab ahead of time, under this object.
		prefabPool = new PrefabPool (transform);
		prefabPool.warmup (prefabPlayer, 2);
		prefabPool.warmup (prefabComputer, 2);
	}

	// ---------------------------------------------------------------------
	// REMOVE ALL

	public void reset () {
		// Full slider and the first tier colour, the same start state the summary view uses. The
		// separator keeps its own alpha.
		moveBarSlider.value = moveBarSlider.maxValue;
		moveBarFill.color = colorTiers [0];
		labelNextBonusThreshold.color = colorTiers [0];
		separatorNextBonusThreshold.color = Colors.alpha (colorTiers [0], separatorNextBonusThreshold.color.a);

		moveBarMedal1.setAlpha (1f);
		moveBarMedal2.setAlpha (1f);
		moveBarMedal3.setAlpha (1f);
		moveBarMedal4.setAlpha (1f);
		moveBarMedal5.setAlpha (1f);

		labelCapPlayer.text = "-";
		labelBlocks.text = "-";

		parentCapPlayer.DeactivateChildren ();
		parentBlockPlayer.DeactivateChildren ();
	}

	/// <summary>
	/// For the computer team this only clears the player's caps. For the player, childCount also
	/// counts inactive children, so existing icons are reused before new ones come from the pool.
	/// With 3 children and num 5, all 3 are activated and 2 are added; with 5 children and num 2,
	/// the last 3 are deactivated.
	/// </summary>
	public void showCap (Checker.Team team, int num) {

		if (team == Checker.Team.Computer) {
			clearCaps ();
			return;
		}

		labelCapPlayer.text = Formatter.commaSep (num);

		int activeChildrenCount = parentCapPlayer.childCount;

		if (activeChildrenCount > num) {
			for (int i = activeChildrenCount - 1; i >= num; i--) {
				parentCapPlayer.GetChild (i).gameObject.Deactivate ();
			}
			for (int i = 0; i < num; i++) {
				parentCapPlayer.GetChild (i).gameObject.Activate ();
			}
		} else {
			for (int i = 0; i < activeChildrenCount; i++) {
				parentCapPlayer.GetChild (i).gameObject.Activate ();
			}
			for (int i = activeChildrenCount; i < num; i++) {
				prefabPool.getInstance (prefabPlayer).transform.SetParent (parentCapPlayer, false);
			}
		}
	}

	public void showGoal (Checker.Team team, int num) {
		// score checkers only come off the board one at a time, nothing to do here
	}

	/// <summary>
	/// num only sets the label; each call parents one more pooled icon under the block stack.
	/// </summary>
	public void showBlock (int num) {
		// only adds blocks, clear out first
		labelBlocks.text = Formatter.commaSep (num);
		prefabPool.getInstance (prefabPlayer).transform.SetParent (parentBlockPlayer, false);
	}

	public void clearCaps () {
		parentCapPlayer.DeactivateChildren ();
		labelCapPlayer.text = "-";
	}

	public void clearBlocks () {
		parentBlockPlayer.DeactivateChildren ();
		labelBlocks.text = "-";
	}

	/// <summary>
	/// Splits the bar into moveTiers.Length + 1 equal pieces. It fills myTier whole pieces plus the
	/// share of the current piece between the previous threshold and the next. With tiers 10, 20,
	/// 30, 40, 50, 25 moves and tier 2: interval is 1/6, tail is (25 - 20) / (30 - 20) = 0.5, and
	/// pct is 2/6 + 0.5/6 ≈ 0.42. Past the last tier, the upper bound is twice the last threshold.
	/// </summary>
	public void showTotalMoves (BackgammonGameSession game) {
		int turns = game.totalMoves;
		labelTotalMoves.text = Formatter.commaSep (turns);

		// score bar

		int myTier = game.getMoveTier ();
		int moveTiersCount = game.moveTiers.Length;
		float interval = 1f / (moveTiersCount + 1);
		float piece = myTier * interval;

		int min = myTier > 0 ? game.moveTiers [myTier - 1] : 0; // min based on previous move tier
		int max = myTier < moveTiersCount ? game.moveTiers [myTier] : game.moveTiers [moveTiersCount - 1] * 2;
		float tail = Mathf.Clamp01 ((float)(turns - min) / (float)(max - min));
		float pct = Mathf.Clamp01 (piece + interval * tail);
		// Lerps from max to min, so the slider empties as pct grows.
		moveBarSlider.value = Mathf.Lerp (moveBarSlider.maxValue, moveBarSlider.minValue, pct);


		// -----------------------
		// COLOR
		// tier transition color
		// -----------------------
		int colorIndex = Mathf.Min (myTier, colorTiers.Length - 1); // the number of levels & colors always differs by one
		moveBarFill.color = colorTiers [colorIndex];

		// The threshold label shows the current tier's upper threshold, clamped to the last one
		// once every tier is passed.
		int set = Mathf.Min (colorIndex, game.moveTiers.Length - 1);
		labelNextBonusThreshold.text = Formatter.commaSep (game.moveTiers [set]);

		labelNextBonusThreshold.color = colorTiers [colorIndex];
		separatorNextBonusThreshold.color = Colors.alpha (colorTiers [colorIndex], separatorNextBonusThreshold.color.a);

		// Medal k, counting from 1, is active when myTier is k - 1, inactive when myTier is below
		// that and expired when it is above.
		moveBarMedal1.color = myTier > 0 ? expiredColor : activeColor;
		moveBarMedal2.color = myTier == 1 ? activeColor : myTier < 1 ? inactiveColor : expiredColor;
		moveBarMedal3.color = myTier == 2 ? activeColor : myTier < 2 ? inactiveColor : expiredColor;
		moveBarMedal4.color = myTier == 3 ? activeColor : myTier < 3 ? inactiveColor : expiredColor;
		moveBarMedal5.color = myTier == 4 ? activeColor : myTier < 4 ? inactiveColor : expiredColor;
	}
}
