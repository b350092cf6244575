/*
 * Holds one session's score counters and bonus tables. countMoves advances both totalMoves and
 * movesSinceLastKingMove. The king-move methods index kingMovesBonus by that counter, clamped to
 * the last entry, and ScoreKingAdvanced resets the counter.
 */
using UnityEngine;

namespace Chessy
{
public class ChessyGameSession : GameSession
{
	new public static ChessyGameSession ActiveGame
    {
		get
		{
			GameSession game = GameSession.ActiveGame;
			if (game is ChessyGameSession)
				return (ChessyGameSession)game;
			return null;
		}
		set
		{
			GameSession.ActiveGame = value;
		}
	}
	
	public float timeBonus = 0f;
	public float movesBonus = 0f;
	//bonus points per second remaining if you finish, may be 0
	private float scorePtsPerSecondRemaining = 15f;
	
	public int totalMoves = 0;
	public float movesSinceLastKingMove = 0f;
	
	public int[] kingMovesBonus = new int[]{800,500,300,200,100,-50,-100};
	public int[] moveTiers = new int[]{40,45,50,55,60};
	public float[] moveTierScores = new float[]{5000f, 4000f, 3000f, 1000f, 50f};
	
	public ChessyGameController.GameTypeEnum gameType;
	
	/// <summary>
	/// Counts the thresholds that totalMoves exceeds: 45 gives 1 because 45 &lt;= 45 breaks, 46
	/// gives 2, and 61 gives 5.
	/// </summary>
	public int getMoveTier()
	{
		int result = 0;
		int length = moveTiers.Length;
		for (int i=0; i<length; i++)
		{
			//We need to detect the breaking line between 45 and 46, 50 and 51, etc.
			if (totalMoves <= moveTiers[i])
				break;
			result = i+1;
		}
		return result;
	}
	
	public void InitializeMoveTiers(ChessyGameController.GameTypeEnum gameType)
	{
		kingMovesBonus = new int[]{800,500,300,200,100,-50,-100};
	}
	
	public void countMoves(int num = 1)
	{
		totalMoves += num;
		movesSinceLastKingMove += num;
	}
	
	public override void resetScore()
	{
		base.resetScore();
		timeBonus = 0f;
		movesBonus = 0f;
		totalMoves = 0;
		movesSinceLastKingMove = 0;
	}
	
	public void ScoreTimeBonus(float timeRemaining)
	{
		// For example, 10 seconds left at 15 points per second adds 150.
		timeBonus = timeRemaining * scorePtsPerSecondRemaining;
		score += timeBonus;
	}
	
	public void ScoreMovesBonus(int movesRemaining)
	{
		movesBonus = movesRemaining * 100;
		score += movesBonus;	
	}
	
	/// <summary>
	/// Adds and returns only a negative entry. With the default table, 5 moves give -50 and 9 moves
	/// clamp to index 6, giving -100. A positive entry returns 0.
	/// </summary>
	public int ScorePieceMoved()
	{
		int idx = (int)Mathf.Clamp(movesSinceLastKingMove, 0, kingMovesBonus.Length-1);
		int bonusScore = kingMovesBonus[idx];
		if (bonusScore < 0)
		{
			score += bonusScore;
			return bonusScore;
		}
		return 0;
	}
	
	/// <summary>
	/// Adds only a positive entry but returns the raw value, then restarts the count.
	/// </summary>
	public int ScoreKingAdvanced()
	{
		int idx = (int)Mathf.Clamp(movesSinceLastKingMove, 0, kingMovesBonus.Length-1);
		int bonusScore = kingMovesBonus[idx];
		if (bonusScore > 0) {
			score += bonusScore;
		}
		movesSinceLastKingMove = 0;
		return bonusScore;
	}
	
	public int GetKingMoveBonus()
	{
		int idx = (int)Mathf.Clamp(movesSinceLastKingMove, 0, kingMovesBonus.Length-1);
		return kingMovesBonus[idx];
	}
}
}
