/*
 * Runs a tap-to-fill board: a tap floods outward over orthogonally connected tiles of the tapped
 * type, and the marked group is then either triggered or collapsed into a new powerup tile,
 * depending on its size. Tapping a powerup instead merges it with the powerups next to it.
 * markClearsFromTile must run before triggerMarkedClears, because it fills markedTiles and records
 * cellTapped, which the coroutine reads. checkBoardLocked looks for any adjacent same-type pair
 * and keeps it as the hint, and markTilePowerupFills walks the whole board, tagging each group
 * with the powerup it would earn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MatchGameFillSolver : MatchGameSolver
{
	/// <summary>
	/// Tiles found by the last flood fill; the base tile is appended last, and callers clear the
	/// list before each fill.
	/// </summary>
	List<MatchTile> markedTiles = new List<MatchTile>();
	Queue<Vector2Int> visits = new Queue<Vector2Int>(64);
	HashSet<Vector2Int> nodeSeen = new HashSet<Vector2Int>();
	HashSet<Vector2Int> allSeen = new HashSet<Vector2Int>();

	/// <summary>
	/// Group sizes that earn a rocket, bomb or spinner; the if-chains test the atom threshold
	/// first, so they rely on atom &gt;= bomb &gt;= bolt. They are static and shared by every
	/// solver.
	/// </summary>
	public static int fillsToPowerupBolt = 5;
	public static int fillsToPowerupBomb = 7;
	public static int fillsToPowerupAtom = 9;

	int clearsThisFrame;
	Vector2Int cellTapped;

	Vector2Int hintTile;
	/// <summary>
	/// A fill needs only one cell, so the second hint cell is always (-1, -1); tileA is (-1, -1)
	/// when checkBoardLocked found nothing.
	/// </summary>
	public override void getHintCells(out Vector2Int tileA, out Vector2Int tileB)
	{
		tileA = hintTile;
		tileB = new Vector2Int(-1, -1);
	}

	/// <summary>
	/// Returns false at the first horizontal, then vertical, pair of adjacent tiles with the same
	/// type whose second tile can merge, and stores that second tile as the hint; returns true only
	/// when no such pair exists.
	/// </summary>
	public override bool checkBoardLocked()
	{
		hintTile = new Vector2Int(-1, -1);
		MatchTile prevTile = null;
		for (int r = 0; r < grid.rows; ++r)
		{
			// grid.tiles is indexed [column, row]; prevTile restarts at the first cell of each row
			// so pairs never wrap between rows.
			prevTile = grid.tiles[0, r];
			for (int c = 1; c < grid.cols; ++c)
			{
				MatchTile curTile = grid.tiles[c, r];
				if (curTile != null && prevTile != null && curTile.model.canMerge && curTile.model.type == prevTile.model.type)
				{
						hintTile = curTile.gridPos;
						return false;
				}
				prevTile = curTile;
			}
		}
		for (int c = 0; c < grid.cols; ++c)
		{
			prevTile = grid.tiles[c, 0];
			for (int r = 1; r < grid.rows; ++r)
			{
				MatchTile curTile = grid.tiles[c, r];
				if (curTile != null && prevTile != null && curTile.model.canMerge && curTile.model.type == prevTile.model.type)
				{
						hintTile = curTile.gridPos;
						return false;
				}
				prevTile = curTile;
			}
		}
		return true;
	}

	/// <summary>
	/// Breadth-first flood from basePos that appends to markedTiles; neighbours are compared by
	/// type only, with no state or canMerge check on them.
	/// </summary>
	void markFills(Vector2Int basePos)
	{
		var baseTile = grid.getTile(basePos);
		if(baseTile == null)
		{
			return;
		}

		// Powerups are excluded from fill combos
		MatchShapeModel.PowerupType powerup = baseTile.model.powerup;
		// A powerup marks only itself, giving a count of 1, which triggerMarkedClears routes to
		// the powerup combine path.
		if (powerup != MatchShapeModel.PowerupType.None)
		{
			markedTiles.Add(baseTile);
			return;
		}

		var baseState = grid.getState(basePos);
		MatchShapeModel.Type searchType = baseTile.model.type;
		// Solid and OpenPassthru cells and non-mergeable tiles start no fill and mark nothing.
		if (baseState == MatchGameGrid.GridState.Solid
				|| baseState == MatchGameGrid.GridState.OpenPassthru
				|| !baseTile.model.canMerge)
		{
			return;
		}
		visits.Clear();
		nodeSeen.Clear();
		// Seeding nodeSeen with the base and its four neighbours, including off-board or
		// mismatched ones, guarantees each position is queued at most once and the base is never
		// re-added inside the loop.
		nodeSeen.Add(basePos);
		visits.Enqueue(basePos + Vector2Int.down);
		visits.Enqueue(basePos + Vector2Int.right);
		visits.Enqueue(basePos + Vector2Int.up);
		visits.Enqueue(basePos + Vector2Int.left);
		nodeSeen.Add(basePos + Vector2Int.down);
		nodeSeen.Add(basePos + Vector2Int.right);
		nodeSeen.Add(basePos + Vector2Int.up);
		nodeSeen.Add(basePos + Vector2Int.left);

		do
		{
			Vector2Int search = visits.Dequeue();
			if(search.x < 0 || search.y < 0 || search.x >= grid.cols || search.y >= grid.rows)
			{
				continue;
			}
			var tile = grid.tiles[search.x, search.y];
			if (tile == null || tile.model.type != searchType)
			{
				continue;
			}

			markedTiles.Add(tile);

			Vector2Int down = search + Vector2Int.down;
			Vector2Int right = search + Vector2Int.right;
			Vector2Int up = search + Vector2Int.up;
			Vector2Int left = search + Vector2Int.left;
			if(!nodeSeen.Contains(down))
			{
				nodeSeen.Add(down);
				visits.Enqueue(down);
			}
			if(!nodeSeen.Contains(right))
			{
				nodeSeen.Add(right);
				visits.Enqueue(right);
			}
			if(!nodeSeen.Contains(up))
			{
				nodeSeen.Add(up);
				visits.Enqueue(up);
			}
			if(!nodeSeen.Contains(left))
			{
				nodeSeen.Add(left);
				visits.Enqueue(left);
			}
		}
		while (visits.Count > 0);

		// The base is added only when at least one neighbour matched, so a lone tile yields zero;
		// for example, a base with two matching neighbours yields three marks, the base last.
		if (markedTiles.Count > 0)
		{
			markedTiles.Add(baseTile);
		}
	}

	public override int markClearsFromTile(Vector2Int fromGridPos)
	{
		cellTapped = fromGridPos;
		markedTiles.Clear();
		markFills(fromGridPos);
		clearsThisFrame = markedTiles.Count;
		return clearsThisFrame;
	}

	/// <summary>
	/// Nothing clears on its own in this mode, so it always reports zero.
	/// </summary>
	public override int markClearsAuto()
	{
		markedTiles.Clear();
		clearsThisFrame = 0;
		return 0;
	}

	/// <summary>
	/// Scans row by row, skipping cells already in a found group; note that each call to
	/// markClearsFromTile overwrites cellTapped and clearsThisFrame.
	/// </summary>
	public void markTilePowerupFills()
	{
		allSeen.Clear();
		for(int r = 0; r < grid.rows; ++r)
		{
			for(int c = 0; c < grid.cols; ++c)
			{
				Vector2Int basePos = new Vector2Int(c, r);
				if (allSeen.Contains(basePos))
				{
					continue;
				}
				markClearsFromTile(basePos);
				// Empty groups include lone tiles and blocked cells; a powerup cell marks itself,
				// so it goes to the decal branch with a count of 1 and powerup None.
				if (markedTiles.Count <= 0)
				{
					// Not interesting
					grid.clearCellForPowerup(basePos);
				}
				else
				{
					applyMarkedTileDecals();
					foreach (MatchTile tile in markedTiles)
					{
						allSeen.Add(tile.gridPos);
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the largest threshold reached (default 9+ Spinner, 7–8 Bomb, 5–6 RocketX, else None)
	/// and marks every tile in the group, including with None.
	/// </summary>
	void applyMarkedTileDecals()
	{
		var powerup = MatchShapeModel.PowerupType.None;
		int fills = markedTiles.Count;
		if (fills >= fillsToPowerupAtom)
		{
			powerup = MatchShapeModel.PowerupType.Spinner;
		}
		else if (fills >= fillsToPowerupBomb)
		{
			powerup = MatchShapeModel.PowerupType.Bomb;
		}
		else if (fills >= fillsToPowerupBolt)
		{
			powerup = MatchShapeModel.PowerupType.RocketX;
		}

		for (int i = 0; i < fills; ++i)
		{
			var tile = markedTiles[i];
			grid.markCellForPowerup(tile, powerup);
		}
	}


	public override int getClearCount()
	{
		return clearsThisFrame;
	}

	/// <summary>
	/// Room for the tapped tile plus its four orthogonal neighbours.
	/// </summary>
	MatchTile[] nearTiles = new MatchTile[5];

	/// <summary>
	/// Slot 0 holds the tapped tile; neighbouring powerups are collapsed into the cell, and the
	/// result is chosen by counting kinds. The rocket and bomb buckets depend on the enum order
	/// RocketX..RocketTriple and Bomb..DoubleBomb; any other powerup, including the tapped one,
	/// counts as a fill.
	/// </summary>
	MatchShapeModel.PowerupType combinePowerups(Vector2Int cell)
	{
		int nearCount = 0;
		var powerupTile = grid.getTile(cell);
		nearTiles[nearCount++] = powerupTile; // index 0
		var left = grid.getTile(new Vector2Int(cell.x - 1, cell.y));
		var right = grid.getTile(new Vector2Int(cell.x + 1, cell.y));
		var up = grid.getTile(new Vector2Int(cell.x, cell.y + 1));
		var down = grid.getTile(new Vector2Int(cell.x, cell.y - 1));
		if (left != null && left.model.powerup != MatchShapeModel.PowerupType.None)
		{
			nearTiles[nearCount++] = left;
		}
		if (right != null && right.model.powerup != MatchShapeModel.PowerupType.None)
		{
			nearTiles[nearCount++] = right;
		}
		if (up != null && up.model.powerup != MatchShapeModel.PowerupType.None)
		{
			nearTiles[nearCount++] = up;
		}
		if (down != null && down.model.powerup != MatchShapeModel.PowerupType.None)
		{
			nearTiles[nearCount++] = down;
		}

		int fillPowerCount = 0;
		int bombPowerCount = 0;
		int rocketPowerCount = 0;
		for (int i = 0; i < nearCount; ++i)
		{
			var p = nearTiles[i].model.powerup;
			if (p >= MatchShapeModel.PowerupType.RocketX && p <= MatchShapeModel.PowerupType.RocketTriple)
			{
				rocketPowerCount += 1;
			}
			else if (p >= MatchShapeModel.PowerupType.Bomb && p <= MatchShapeModel.PowerupType.DoubleBomb)
			{
				bombPowerCount += 1;
			}
			else
			{
				fillPowerCount += 1;
			}
		}
		for (int i = 1; i < nearCount; ++i)
		{
			grid.collapseCells(nearTiles[i].gridPos, cell, MatchGameGrid.RefillLength.Medium, true);
		}
		// Priority runs: any fill kind first, then two or more bombs, then bomb with rocket, then
		// two rockets. For example, a tapped RocketX next to a Bomb gives bomb=1 and rocket=1, so
		// RocketTriple; a lone powerup keeps its own type.
		if (fillPowerCount > 0)
		{
			if (fillPowerCount > 1)
			{
				return MatchShapeModel.PowerupType.DoubleSpinner;
			}
			else if (bombPowerCount > 0)
			{
				return MatchShapeModel.PowerupType.SpinnerBomb;
			}
			else if (rocketPowerCount > 0)
			{
				return MatchShapeModel.PowerupType.SpinnerRocket;
			}
			return MatchShapeModel.PowerupType.Spinner;
		}
		else if (bombPowerCount > 1)
		{
			return MatchShapeModel.PowerupType.DoubleBomb;
		}
		else if (bombPowerCount > 0)
		{
			if (rocketPowerCount > 0)
			{
				return MatchShapeModel.PowerupType.RocketTriple;
			}
			else
			{
				return MatchShapeModel.PowerupType.Bomb;
			}
		}
		else if (rocketPowerCount > 1)
		{
			return MatchShapeModel.PowerupType.RocketDouble;
		}
		return powerupTile.model.powerup;
	}

	public override IEnumerator triggerMarkedClears()
	{
		var tile = grid.getTile(cellTapped);
		if (tile == null)
		{
			yield break;
		}

		var refill = MatchGameGrid.RefillLength.Short;
		int count = markedTiles.Count;
		// For a powerup tap, markedTiles holds only the tapped tile, so defusing it and clearing
		// the cell removes the original before the combined powerup object spawns in its place.
		if (tile.model.powerup != MatchShapeModel.PowerupType.None)
		{
			var combine = combinePowerups(cellTapped);
			refill = grid.getRefillForPowerup(combine);
			for (int i = 0; i < count; ++i)
			{
				grid.defuseCell(markedTiles[i].gridPos);
			}
			grid.clearCell(cellTapped, refill, applySplashDamage: true);
			var shape = MatchTileSpawner.instance.spawnPowerup(combine);
			if (shape != null)
			{
				var powerup = shape.GetComponentInChildren<MatchPowerup>();
				var position = grid.worldPosition(cellTapped.x, cellTapped.y);
				powerup.spawn(grid, scoreDelegate, position, cellTapped, tile.model.type, combine, tile);
			}
			yield break;
		}

		// Scoring happens even for a count of zero, the lone-tile case, where neither loop below
		// does anything.
		scoreDelegate.scoreFill(count, tile.model.type, tile.getPosition());

		// The three tests reduce to count >= the smallest threshold; markedTiles includes the
		// tapped tile itself, so it is collapsed onto its own cell too.
		if (count >= fillsToPowerupAtom || count >= fillsToPowerupBomb || count >= fillsToPowerupBolt)
		{
			for (int i = 0; i < count; ++i)
			{
				grid.collapseCells(markedTiles[i].gridPos, cellTapped, refill, true);
			}
			if (count >= fillsToPowerupAtom)
			{
				yield return grid.spawnPowerupTile(cellTapped, tile.model.type, MatchShapeModel.PowerupType.Spinner);
				yield break;
			}
			else if (count >= fillsToPowerupBomb)
			{
				yield return grid.spawnPowerupTile(cellTapped, tile.model.type, MatchShapeModel.PowerupType.Bomb);
				yield break;
			}
			else if (count >= fillsToPowerupBolt)
			{
				// With defaults, six tiles land here and a coin flip picks a horizontal or
				// vertical rocket, whereas applyMarkedTileDecals always tags RocketX.
				if (MultiplayerModel.Random.Bool())
				{
					yield return grid.spawnPowerupTile(cellTapped, tile.model.type, MatchShapeModel.PowerupType.RocketX);
					yield break;
				}
				yield return grid.spawnPowerupTile(cellTapped, tile.model.type, MatchShapeModel.PowerupType.RocketY);
				yield break;
			}
		}
		else
		{
			for (int i = 0; i < count; ++i)
			{
				grid.triggerCell(markedTiles[i].gridPos, refill, applySplashDamage: true);
			}
		}
	}
}
