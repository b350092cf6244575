/*
 * Stores one match board as an editable asset: board size, two tile-adjustment counts, an
 * easy-mode flag, goals, and four groups of spawn, remove, overlay and block data. Each group
 * pairs a Vector2Int cell array with two int arrays, laid out side by side in the Odin inspector.
 * copyTo duplicates everything onto another layout, and randomGoal and firstGoal prefer the
 * assigned goal set over the inline goals array.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "Match Game Board", menuName = "Tether/Match/New Board")]
public class MatchGameBoardLayout : ScriptableObject
{
	/// <summary>
	/// Pairs a shape model with its own cell, row and column arrays; because it is a struct that
	/// holds array references, copying it copies the references, not the arrays.
	/// </summary>
	[Serializable]
	public struct SpawnBlocks
	{
		[InlineEditor(InlineEditorModes.GUIAndPreview)]
		public MatchShapeModel model;

		[HorizontalGroup("Spawns", 0.5f)]
		public Vector2Int[] cells;

		[HorizontalGroup("Spawns", 0.25f)]
		public int[] rows;

		[HorizontalGroup("Spawns", 0.25f)]
		public int[] cols;
	}

	[Title("Board Size", null, TitleAlignments.Left, true, true)]
	public int width = 8;

	public int height = 10;

	public int adjustTilesSwap;

	public int adjustTilesTap;

	public bool allowEasyMode = true;

	[InlineEditor(InlineEditorModes.GUIAndPreview)]
	public MatchGoalModelSet goalSet;

	public MatchGoalModel[] goals;

	public SpawnBlocks[] spawnBlocks;

	[HorizontalGroup("Removes", 0.5f)]
	public Vector2Int[] removeCells;

	[HorizontalGroup("Removes", 0.25f)]
	public int[] removeRows;

	[HorizontalGroup("Removes", 0.25f)]
	public int[] removeCols;

	[HorizontalGroup("Overlays", 0.5f)]
	public Vector2Int[] overlayCells;

	[HorizontalGroup("Overlays", 0.25f)]
	public int[] overlayRows;

	[HorizontalGroup("Overlays", 0.25f)]
	public int[] overlayCols;

	[HorizontalGroup("Block Spawns", 0.5f)]
	public Vector2Int[] blockCells;

	[HorizontalGroup("Block Spawns", 0.25f)]
	public int[] blockRows;

	[HorizontalGroup("Block Spawns", 0.25f)]
	public int[] blockCols;

	/// <summary>
	/// Orders layouts by asset name, ignoring case, under the invariant culture; its signature fits
	/// a Comparison of layouts for sorting arrays.
	/// </summary>
	public static int CompareByName(MatchGameBoardLayout a, MatchGameBoardLayout b)
	{
		return string.Compare(a.name, b.name, StringComparison.InvariantCultureIgnoreCase);
	}

	/// <summary>
	/// Gives the target fresh top-level arrays, so resizing its lists leaves this asset untouched,
	/// while goalSet and the goal and shape models stay shared references; every array field must
	/// be non-null, since each Length is read.
	/// </summary>
	public void copyTo(MatchGameBoardLayout other)
	{
		other.width = width;
		other.height = height;
		other.adjustTilesSwap = adjustTilesSwap;
		other.adjustTilesTap = adjustTilesTap;
		other.allowEasyMode = allowEasyMode;
		other.goals = new MatchGoalModel[goals.Length];
		goals.CopyTo(other.goals, 0);
		other.goalSet = goalSet;
		// Each SpawnBlocks is copied by value, so both assets still point at the same cells, rows
		// and cols arrays.
		other.spawnBlocks = new SpawnBlocks[spawnBlocks.Length];
		spawnBlocks.CopyTo(other.spawnBlocks, 0);
		other.removeCells = new Vector2Int[removeCells.Length];
		other.removeRows = new int[removeRows.Length];
		other.removeCols = new int[removeCols.Length];
		removeCells.CopyTo(other.removeCells, 0);
		removeRows.CopyTo(other.removeRows, 0);
		removeCols.CopyTo(other.removeCols, 0);
		other.overlayCells = new Vector2Int[overlayCells.Length];
		other.overlayRows = new int[overlayRows.Length];
		other.overlayCols = new int[overlayCols.Length];
		overlayCells.CopyTo(other.overlayCells, 0);
		overlayRows.CopyTo(other.overlayRows, 0);
		overlayCols.CopyTo(other.overlayCols, 0);
		other.blockCells = new Vector2Int[blockCells.Length];
		other.blockRows = new int[blockRows.Length];
		other.blockCols = new int[blockCols.Length];
		blockCells.CopyTo(other.blockCells, 0);
		blockRows.CopyTo(other.blockRows, 0);
		blockCols.CopyTo(other.blockCols, 0);
	}

	/// <summary>
	/// An assigned goal set decides the goal and receives both flags; otherwise the flags are
	/// ignored and one inline goal is drawn from MultiplayerModel.Random, or null when goals is
	/// empty.
	/// </summary>
	public MatchGoalModel randomGoal(bool isMultiEntry, bool isEasyMode)
	{
		if (goalSet != null)
		{
			return goalSet.randomGoal(isMultiEntry, isEasyMode);
		}
		int maxExclusive = goals.Length;
		if (maxExclusive == 0)
		{
			return null;
		}
		int goalIndex = MultiplayerModel.Random.Range(0, maxExclusive);
		return goals[goalIndex];
	}

	/// <summary>
	/// Same precedence as randomGoal: the goal set's first goal, else goals[0], else null.
	/// </summary>
	public MatchGoalModel firstGoal()
	{
		if (goalSet != null)
		{
			return goalSet.firstGoal();
		}
		if (goals.Length != 0)
		{
			return goals[0];
		}
		return null;
	}
}
