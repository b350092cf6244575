/*
 * Holds one match-game level goal as an editor-made asset: time and move limits, tile adjustments,
 * entry and easy-mode flags, and a list of subgoals. Move limits and subgoal counts each come as a
 * swap value and a tap value. getMoveLimit and SubGoal.getCount choose between them from
 * MatchGameSolver.UseTileSwapInput, so both values need setting for a goal to work under either
 * input mode.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "Match Game Goal", menuName = "Tether/Match/New Goal")]
public class MatchGoalModel : ScriptableObject
{
	public enum Type
	{
		CollectRandomTile	= 0,	// any tile
		CollectSpecificTile	= 1,	// specific tile

		PowerupClass		= 2,	// specific powerup type
		Powerup				= 3,	// any powerup type (maybe just bombs)

		BreakAny			= 4,	// any overlay
		BreakOverlay		= 5,	// specific overlay

		AccumulateRandomTile	= 6,	// any tile
		AccumulateSpecificTile	= 7,	// specific tile
		
		SpawnTile				= 8		// spawn a tile shape
	}
	public enum ScoreType {
		ObjectiveSmall = 0,
		ObjectiveMedium = 1,
		ObjectiveLarge = 2,
		Ladder1 = 3,
		Ladder2 = 4,
		Ladder3 = 5,
		Ladder4 = 6,
		Ladder5 = 7,
		Ladder6 = 8,
	}

	[Serializable]
	public struct SubGoal
	{
		public Type type;

		/// <summary>
		/// The ShowIf attributes look up these methods by name string, so renaming shouldShowTile
		/// or shouldShowPowerup silently changes which fields the inspector shows.
		/// </summary>
		[ShowIf("shouldShowTile")]
		public MatchShapeModel.Type tileType;
		[ShowIf("shouldShowPowerup")]
		public MatchShapeModel.PowerupType powerupType;

		public int countSwap;
		public int countTap;
		[Tooltip("Scoring values awarded per objective completed - use small for high-count objectives (30 of X), Large for low-count objectives (2 of X)")]
		public ScoreType scoreType;

		public bool blockedByOtherGoal;
		[ShowIf("blockedByOtherGoal")]
		public int blockingGoal;

		bool shouldShowTile()
		{
			return (type == Type.CollectSpecificTile || type == Type.AccumulateSpecificTile || type == Type.SpawnTile);
		}
		bool shouldShowPowerup()
		{
			return (type == Type.Powerup || type == Type.PowerupClass);
		}

		/// <summary>
		/// Returns countSwap under swap input and countTap otherwise; e.g. countSwap 30 and
		/// countTap 20 give 20 in tap mode.
		/// </summary>
		public int getCount()
		{
			if( MatchGameSolver.UseTileSwapInput() ) return countSwap;
			return countTap;
		}
	}

	public float timeLimit;				// seconds, or zero
	public int moveLimitSwap = 50;		// number of swaps, or zero
	public int moveLimitTap = 50;       // number of taps, or zero
	public int adjustSwapTiles;
	public int adjustTapTiles;
	public bool allowMultiEntry = true;
	public bool allowEasyMode = true;

	public SubGoal[] subgoals;

	public int getMoveLimit()
	{
		if( MatchGameSolver.UseTileSwapInput() ) return moveLimitSwap;
		return moveLimitTap;
	}
}
