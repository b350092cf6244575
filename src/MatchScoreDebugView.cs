/*
 * Shows the match session's score split into six categories as comma-formatted whole numbers.
 * Awake starts every label at "0", and each updateScore call overwrites them with the session's
 * current totals.
 */
using UnityEngine;
using TMPro;

public class MatchScoreDebugView : MonoBehaviour
{
	public TMP_Text labelClear;
	public TMP_Text labelGoal;
	public TMP_Text labelBoost;
	public TMP_Text labelMoves;
	public TMP_Text labelPup;
	public TMP_Text labelComboPup;

	void Awake()
	{
		reset();
	}

	public void reset()
	{
		// Writes literal "0" strings rather than going through Formatter.
		labelClear.text = "0";
		labelGoal.text = "0";
		labelBoost.text = "0";
		labelMoves.text = "0";
		labelPup.text = "0";
		labelComboPup.text = "0";
	}
	
	public void updateScore(MatchGameSession game)
	{
		labelClear.text = Formatter.commaSep(game.scoreFromClear,0);
		labelPup.text = Formatter.commaSep(game.scoreFromPups,0);
		labelComboPup.text = Formatter.commaSep(game.scoreFromComboPups,0);
		labelGoal.text = Formatter.commaSep(game.scoreFromGoal,0);
		labelMoves.text = Formatter.commaSep(game.scoreFromBonusMove,0);
		labelBoost.text = Formatter.commaSep(game.scoreFromBonusBoost,0);
	}
}
