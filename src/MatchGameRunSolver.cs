using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatchGameRunSolver : MatchGameSolver {

	private int clearsThisFrame = 0;

	Vector2Int swapCellA = new Vector2Int(0, 0); //pos where tile was selected, or other tile in pair to trigger clears if any.
	Vector2Int swapCellB = new Vector2Int(0, 0); //pos of the other tile in pair to trigger clears

	private Vector2Int hintTileA;
	private Vector2Int hintTileB;

	private struct SolvedRun {
		public int x, y;
		public int len;
		public MatchShapeModel.Type type;
		public Vector3 pos;

		public SolvedRun(int col, int row, int newLen, MatchShapeModel.Type newType, Vector3 newPos) {
			x = col;
			y = row;
			len = newLen;
			type = newType;
			pos = newPos;
		}
	}

	//don't overwrite swapped tiles, use new positions instead
	private struct PowerupSpawnRecord {
		public Vector2Int pos;
		public MatchShapeModel.Type type;
		public MatchShapeModel.PowerupType powerupType;

		public PowerupSpawnRecord(Vector2Int newPos, MatchShapeModel.Type newType, MatchShapeModel.PowerupType newPT) {
			pos = newPos;
			type = newType;
			powerupType = newPT;
		}
	}

	//list of runs found in each direction
	private List<SolvedRun> solvedRows = new List<SolvedRun>();
	private List<SolvedRun> solvedCols = new List<SolvedRun>();
	private List<SolvedRun> solvedCrosses = new List<SolvedRun>();

	private List<Vector2Int> powerupPair = new List<Vector2Int>(); //positions of powerups to trigger when tapped/swapped

	private bool powerupsMatchAny = true; //should powerups swap if they don't trigger tile/powerup combo?

	private bool checkTileMerge(MatchTile tile1) {
		//does tile1 exist & is set to merge
		return tile1 != null && tile1.model.canMerge;
	}

	private bool checkTileSwap(int col, int row) {
		MatchTile tile1 = grid.tiles[col, row];

		//does tile1 exist & is selectable?
		return tile1 != null && tile1.model.canSelect;
	}

	private bool checkTiles(MatchTile tile1, MatchTile tile2) {
		//does tile 2 exist?
		if (tile2 == null) {
			return false;
		}

		//tiles match?
		if (tile1.model.type != tile2.model.type) {
			return false;
		}

		return true;
	}

	private bool checkTiles(MatchTile tile1, MatchTile tile2, MatchTile tile3) {
		//does tile 2 exist?
		if (tile2 == null) {
			return false;
		}

		//does tile 3 exist?
		if (tile3 == null) {
			return false;
		}

		//tiles match?
		if (tile1.model.type != tile2.model.type) {
			return false;
		}

		//tiles match?
		if (tile1.model.type != tile3.model.type) {
			return false;
		}

		return true;
	}

	private bool checkCol(MatchTile tile, int col, int row) {


		//look right
		if (col < grid.cols - 1 && checkTiles(tile, grid.tiles[col + 1, row])) {

			//check further along to right
			if (col < grid.cols - 2 && checkTiles(tile, grid.tiles[col + 2, row])) {
				hintTileA = tile.gridPos;
				hintTileB = new Vector2Int(col, row);
				return true;
			}
			//check further along to left
			else if (col > 0 && checkTiles(tile, grid.tiles[col - 1, row])) {
				hintTileA = tile.gridPos;
				hintTileB = new Vector2Int(col, row);
				return true;
			}
		}
		//no tiles on the right, try looking left instead
		else if (col > 1 && checkTiles(tile, grid.tiles[col - 1, row]) && checkTiles(tile, grid.tiles[col - 2, row])) {
			hintTileA = tile.gridPos;
			hintTileB = new Vector2Int(col, row);
			return true;
		}

		return false;
	}

	private bool checkRight(MatchTile tile, int col, int row) {
		if (col < grid.cols - 2 && checkTiles(tile, grid.tiles[col + 1, row], grid.tiles[col + 2, row])) {
			hintTileA = tile.gridPos;
			hintTileB = new Vector2Int(col, row);
			return true;
		}

		return false;
	}

	private bool checkLeft(MatchTile tile, int col, int row) {
		if (col > 1 && checkTiles(tile, grid.tiles[col - 1, row], grid.tiles[col - 2, row])) {
			hintTileA = tile.gridPos;
			hintTileB = new Vector2Int(col, row);
			return true;
		}

		return false;
	}

	// handles both column orientation checks
	private bool checkRow(MatchTile tile, int col, int row) {
		//above two in a row ♥
		if (row < grid.rows - 1 && checkTiles(tile, grid.tiles[col, row + 1])) {
			//check further up
			if (row < grid.rows - 2 && checkTiles(tile, grid.tiles[col, row + 2])) {
				hintTileA = tile.gridPos;
				hintTileB = new Vector2Int(col, row);
				return true;
			}
			else if (row > 0 && checkTiles(tile, grid.tiles[col, row - 1])) {
				hintTileA = tile.gridPos;
				hintTileB = new Vector2Int(col, row);
				return true;
			}
		}
		else if (row > 1 && checkTiles(tile, grid.tiles[col, row - 1]) && checkTiles(tile, grid.tiles[col, row - 2])) {
			hintTileA = tile.gridPos;
			hintTileB = new Vector2Int(col, row);
			return true;
		}
		return false;
	}

	private bool checkUp(MatchTile tile, int col, int row) {
		//below two in a row
		if (row < grid.rows - 2 && checkTiles(tile, grid.tiles[col, row + 1], grid.tiles[col, row + 2])) {
			hintTileA = tile.gridPos;
			hintTileB = new Vector2Int(col, row);
			return true;
		}
		return false;
	}

	private bool checkDown(MatchTile tile, int col, int row) {
		if (row > 1 && checkTiles(tile, grid.tiles[col, row - 1], grid.tiles[col, row - 2])) {
			hintTileA = tile.gridPos;
			hintTileB = new Vector2Int(col, row);
			return true;
		}
		return false;
	}

	public override void getHintCells(out Vector2Int tileA, out Vector2Int tileB) {
		int randStartCol = Random.Range(0, grid.cols);
		int randStartRow = Random.Range(0, grid.rows);
		bool randDir = Random.value > 0.5f;

		findFirstMatch(randStartCol, randStartRow, randDir);

		tileA = hintTileA;
		tileB = hintTileB;
	}

	private bool findFirstMatch(int offsetCol = 0, int offsetRow = 0, bool findDirNormal = true) {
		//search until a match is found, checking left->right->above->below of each tile.
		for (int c = 0; c < grid.cols; c++) {
			int col;

			if (findDirNormal) {
				col = (offsetCol + c) % grid.cols;
			}
			else {
				col = (offsetCol - c) % grid.cols;
				if (col < 0) {
					col += grid.cols;
				}
			}

			for (int row = 0; row < grid.rows; row++) {
				int row2;

				if (findDirNormal) {
					row2 = (offsetRow + row) % grid.rows;
				}
				else {
					row2 = (offsetRow - row) % grid.rows;
					if (row2 < 0) {
						row2 += grid.rows;
					}
				}


				//cache center tile.
				MatchTile firstTile = grid.tiles[col, row2];
				if (checkTileMerge(firstTile)) {

					//check if there's something to our left
					if (col > 0) {
						int col2 = col - 1;

						if (checkTileSwap(col2, row2)) {
							//check to see if there's a left pattern.
							if (checkLeft(firstTile, col2, row2)) {
								return true;
							}

							if (checkRow(firstTile, col2, row2)) {
								return true;
							}
						}
					}

					//check if there's something to our right
					if (col < grid.cols - 1) {
						int col2 = col + 1;

						if (checkTileSwap(col2, row2)) {
							if (checkRight(firstTile, col2, row2)) {
								return true;
							}

							if (checkRow(firstTile, col2, row2)) {
								return true;
							}
						}
					}

					// check above 
					if (row2 > 0) {
						int row3 = row2 - 1;

						if (checkTileSwap(col, row3)) {
							if (checkDown(firstTile, col, row3)) {
								return true;
							}

							if (checkCol(firstTile, col, row3)) {
								return true;
							}
						}
					}

					//now check below
					if (row2 < grid.rows - 1) {
						int row3 = row2 + 1;

						if (checkTileSwap(col, row3)) {
							if (checkUp(firstTile, col, row3)) {
								return true;
							}

							if (checkCol(firstTile, col, row3)) {
								return true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	public override bool checkBoardLocked() {
		hintTileA = new Vector2Int(-1, -1);
		hintTileB = new Vector2Int(-1, -1);

		return !findFirstMatch();
	}

	private void checkPowerupTap(Vector2Int cellA) {
		powerupPair.Clear();

		//grab tiles
		MatchTile tileA = grid.getTile(cellA);

		//make sure we didn't grab empty tiles
		if (tileA == null) {
			return;
		}

		//check if tap is powerup
		if (tileA.model.powerup != MatchShapeModel.PowerupType.None) {
			powerupPair.Add(cellA);
		}
	}

	private Vector3 getRowPos(Vector3 tilePos, int x, int y, int len) {
		//check if row contains either swapped tile
		if (swapCellA.x >= 0 && swapCellA.y >= 0) {
			if (rowContains(swapCellA, x, y, len)) {
				return grid.worldPosition(swapCellA.x, swapCellA.y);
			}
			else if (rowContains(swapCellB, x, y, len)) {
				return grid.worldPosition(swapCellB.x, swapCellB.y);
			}
		}

		return tilePos;
	}

	private Vector3 getColPos(Vector3 tilePos, int x, int y, int len) {
		//check if row contains either swapped tile
		if (swapCellA.x >= 0 && swapCellA.y >= 0) {
			if (colContains(swapCellA, x, y, len)) {
				return grid.worldPosition(swapCellA.x, swapCellA.y);
			}
			else if (colContains(swapCellB, x, y, len)) {
				return grid.worldPosition(swapCellB.x, swapCellB.y);
			}
		}

		return tilePos;
	}


	//grid position of powerup1 and powerup2 from swap
	private void checkPowerupClears(Vector2Int cellA, Vector2Int cellB) {
		powerupPair.Clear();

		//grab tiles
		MatchTile tileA = grid.getTile(cellA);
		MatchTile tileB = grid.getTile(cellB);

		//make sure we didn't grab empty tiles
		if (tileA == null) {
			return;
		}
		if (tileB == null) {
			return;
		}

		//don't bother if neither tile is powerup
		MatchShapeModel.PowerupType ptA = tileA.model.powerup;
		MatchShapeModel.PowerupType ptB = tileB.model.powerup;
		if (ptA == MatchShapeModel.PowerupType.None && ptB == MatchShapeModel.PowerupType.None) {
			return;
		}

		// with match any, we always add the pup, spinner just forms with itself
		if (powerupsMatchAny) {
			//don't add null
			if (ptA != MatchShapeModel.PowerupType.None) {
				powerupPair.Add(cellA);
			}

			//don't add null
			if (ptB != MatchShapeModel.PowerupType.None) {
				powerupPair.Add(cellB);
			}
		}
		else {
			//both powerups! clear it all baby
			if (ptA != MatchShapeModel.PowerupType.None && ptB != MatchShapeModel.PowerupType.None) {
				powerupPair.Add(cellA);
				powerupPair.Add(cellB);
			}
			else {
				//one tile powerup! clear only if spinner involved
				if (ptA == MatchShapeModel.PowerupType.Spinner ||
					 ptA == MatchShapeModel.PowerupType.SpinnerBomb ||
					 ptA == MatchShapeModel.PowerupType.SpinnerRocket ||
					 ptA == MatchShapeModel.PowerupType.DoubleSpinner ||
					 ptB == MatchShapeModel.PowerupType.Spinner ||
					 ptB == MatchShapeModel.PowerupType.SpinnerBomb ||
					 ptB == MatchShapeModel.PowerupType.SpinnerRocket ||
					 ptB == MatchShapeModel.PowerupType.DoubleSpinner
				    )
				{
					powerupPair.Add(cellA);
					powerupPair.Add(cellB);
				}
			}
		}

	}

	private void checkRowRuns() {
		solvedRows.Clear();
		for (int r = 0; r < grid.rows; r++) { //iterate along row
			MatchTile firsttile = null;
			MatchShapeModel.Type fireeTileType = MatchShapeModel.Type.Unknown;
			int startCol = 0;
			int len = 0;
			bool canSolveRow = true;

			for (int c = 0; c < grid.cols; c++) { //iterate along column of row
				if (grid.states[c, r] == MatchGameGrid.GridState.Filled) {
					MatchTile tile = grid.tiles[c, r];
					if (len <= 0) {
						len = 1;
						startCol = c;
						firsttile = tile;
						fireeTileType = tile.model.type;
						canSolveRow = tile.model.canMerge;
					}
					else {
						if (fireeTileType == tile.model.type) {
							len++;
						}
						else {
							if (canSolveRow && len >= 3 && firsttile != null) {
								Vector3 pos = getRowPos(firsttile.getPosition(), startCol, r, len);
								solvedRows.Add(new SolvedRun(startCol, r, len, fireeTileType, pos));
							}

							len = 1;
							startCol = c;
							firsttile = tile;
							fireeTileType = tile.model.type;
							canSolveRow = tile.model.canMerge;
						}
					}
				}
				else {
					if (canSolveRow && len >= 3 && firsttile != null) {
						Vector3 pos = getRowPos(firsttile.getPosition(), startCol, r, len);
						solvedRows.Add(new SolvedRun(startCol, r, len, fireeTileType, pos));
					}
					len = 0;
				}
			}

			if (canSolveRow && len >= 3 && firsttile != null) {
				Vector3 pos = getRowPos(firsttile.getPosition(), startCol, r, len);
				solvedRows.Add(new SolvedRun(startCol, r, len, fireeTileType, pos));
			}
		}
	}

	private void checkColRuns() {
		solvedCols.Clear();
		for (int c = 0; c < grid.cols; c++) { //iterate along row
			MatchTile firstTile = null;
			MatchShapeModel.Type fireeTileType = MatchShapeModel.Type.Unknown;
			int startRow = 0;
			int len = 0;
			bool canSolveCol = true;

			for (int r = 0; r < grid.rows; r++) { //iterate along column of row
				if (grid.states[c, r] == MatchGameGrid.GridState.Filled) {
					MatchTile tile = grid.tiles[c, r];
					if (len <= 0) {
						len = 1;
						startRow = r;
						firstTile = tile;
						fireeTileType = tile.model.type;
						canSolveCol = tile.model.canMerge;
					}
					else {
						if (fireeTileType == tile.model.type) {
							len++;
						}
						else {
							if (canSolveCol && len >= 3 && firstTile != null) {
								Vector3 pos = getColPos(firstTile.getPosition(), c, startRow, len);
								solvedCols.Add(new SolvedRun(c, startRow, len, fireeTileType, pos));
							}

							len = 1;
							startRow = r;
							firstTile = tile;
							fireeTileType = tile.model.type;
							canSolveCol = tile.model.canMerge;
						}
					}
				}
				else {
					if (canSolveCol && len >= 3 && firstTile != null) {
						Vector3 pos = getColPos(firstTile.getPosition(), c, startRow, len);
						solvedCols.Add(new SolvedRun(c, startRow, len, fireeTileType, pos));
					}
					len = 0;
				}
			}

			if (canSolveCol && len >= 3 && firstTile != null) {
				Vector3 pos = getColPos(firstTile.getPosition(), c, startRow, len);
				solvedCols.Add(new SolvedRun(c, startRow, len, fireeTileType, pos));
			}
		}
	}

	private bool doRunsIntersect(SolvedRun col, SolvedRun row) {
		//check that x is within row
		if (row.x > col.x) {
			return false;
		}
		if ((row.x + row.len) <= col.x) {
			return false;
		}

		//check that y is within column
		if (col.y > row.y) {
			return false;
		}
		if ((col.y + col.len) <= row.y) {
			return false;
		}

		Vector2Int posA = new Vector2Int(col.x, col.y);
		MatchTile tileA = grid.getTile(posA);
		Vector2Int posB = new Vector2Int(row.x, row.y);
		MatchTile tileB = grid.getTile(posB);

		if (tileA != null && tileB != null) {
			if (tileA.model.type == tileB.model.type) {
				return true;
			}
		}

		return false;
	}

	private void checkCrossRuns() {
		//note: intersection happens at Y col and X row. also only checks for same type of colors
		//go backwards so we can remove as we check
		solvedCrosses.Clear();
		for (int r = solvedRows.Count - 1; r >= 0; r--) {
			for (int c = solvedCols.Count - 1; c >= 0; c--) {
				bool intersects = doRunsIntersect(solvedCols[c], solvedRows[r]);

				if (intersects) {
					solvedCrosses.Add(solvedCols[c]);
					solvedCrosses.Add(solvedRows[r]);
					solvedCols.RemoveAt(c);
					solvedRows.RemoveAt(r);
					break;
				}
			}
		}
	}

	public override int markClearsFromTile(Vector2Int tileA, Vector2Int tileB) {
		swapCellA = tileA;
		swapCellB = tileB;
		checkPowerupClears(tileA, tileB);
		return markClearsAuto();
	}

	public override int markClearsFromTile(Vector2Int tileA) {
		swapCellA = tileA;
		swapCellB = new Vector2Int(-1, -1);

		checkPowerupTap(tileA);

		return markClearsAuto();
	}

	public override int markClearsAuto() {
		checkRowRuns();
		checkColRuns();
		checkCrossRuns();
		clearsThisFrame = solvedCrosses.Count + solvedCols.Count + solvedRows.Count + powerupPair.Count;
		return clearsThisFrame;
	}

	public override int getClearCount() {
		return clearsThisFrame;
	}

	private MatchShapeModel.PowerupType combinePowerups(Vector2Int cellA, Vector2Int cellB) {
		//grab tiles
		MatchTile tileA = grid.getTile(cellA);
		MatchTile tileB = grid.getTile(cellB);

		//order pair by type for easier type checks
		MatchShapeModel.PowerupType first;
		MatchShapeModel.PowerupType second;

		if (tileA.model.powerup < tileB.model.powerup) {
			first = tileA.model.powerup;
			second = tileB.model.powerup;
		}
		else {
			first = tileB.model.powerup;
			second = tileA.model.powerup;
		}

		//check each powerup type starting from highest to lowest (spinner is highest priority)
		if (second == MatchShapeModel.PowerupType.Spinner) {
			if (first == MatchShapeModel.PowerupType.Spinner) {
				return MatchShapeModel.PowerupType.DoubleSpinner;
			}
			else if (first == MatchShapeModel.PowerupType.Bomb) {
				return MatchShapeModel.PowerupType.SpinnerBomb;
			}
			else if (first == MatchShapeModel.PowerupType.RocketX || first == MatchShapeModel.PowerupType.RocketY) {
				return MatchShapeModel.PowerupType.SpinnerRocket;
			}
			else {
				return MatchShapeModel.PowerupType.Spinner;
			}
		}

		if (second == MatchShapeModel.PowerupType.Bomb) {
			if (first == MatchShapeModel.PowerupType.Bomb) {
				return MatchShapeModel.PowerupType.DoubleBomb;
			}
			else {
				return MatchShapeModel.PowerupType.RocketTriple;
			}
		}

		//only rockets remain
		if (first == MatchShapeModel.PowerupType.None) {
			return second;
		}

		return MatchShapeModel.PowerupType.RocketDouble;
	}

	private static int CompareByHeight(PowerupSpawnRecord a, PowerupSpawnRecord b)
	{
		if (a.pos.y < b.pos.y)
		{
			return -1;
		}
		else if (a.pos.y > b.pos.y)
		{
			return 1;
		}
		return 0;
	}

	public override IEnumerator triggerMarkedClears() {
		pupSpawnRecords.Clear();

		int lenPup = powerupPair.Count;

		if (lenPup == 1) {
			//get "next" position of swapped tile. only powerup in pair
			Vector2Int powPos = powerupPair[0];
			MatchTile tilePow = grid.getTile(powPos);
			MatchShapeModel.PowerupType ppType = tilePow.model.powerup;
			MatchShapeModel.Type autoType = tilePow.model.type;

			//check which tile is the powerup being tapped, and pick the concrete colored one
			MatchTile otherTile;
			if (powPos == swapCellA) {
				otherTile = grid.getTile(swapCellB);
				if (otherTile != null) {
					autoType = otherTile.model.type;
				}
			}
			else {
				otherTile = grid.getTile(swapCellA);
				if (otherTile != null) {
					autoType = otherTile.model.type;
				}
			}

			grid.clearCell(powerupPair[0], MatchGameGrid.RefillLength.Long, true, false);

			GameObject go = MatchTileSpawner.instance.spawnPowerup(ppType);
			if (go != null) {
				MatchPowerup pwr = go.GetComponentInChildren<MatchPowerup>();
				Vector3 pos = grid.worldPosition(powPos.x, powPos.y);
				pwr.spawn(grid, scoreDelegate, pos, powPos, autoType, ppType, tilePow, null);
			}
			powerupPair.Clear();
		}
		else if (lenPup >= 2) {
			//powerup 1 and 2 explode, remove from grid
			//grab tile before clearing grid states, and find which tile is powerup (given to spinner swaps)
			MatchShapeModel.PowerupType powType = combinePowerups(powerupPair[0], powerupPair[1]);
			Vector2Int spawnPos = powerupPair[1];
			MatchTile tile = grid.getTile(spawnPos);
			MatchTile otherTile = grid.getTile(powerupPair[0]);
			MatchShapeModel.Type autoType;
			if (tile.model.powerup == MatchShapeModel.PowerupType.None) {
				autoType = tile.model.type;
				spawnPos = powerupPair[0];
				tile = grid.getTile(spawnPos);
				otherTile = grid.getTile(powerupPair[1]);
			}
			else {
				autoType = otherTile.model.type;
			}

			grid.defuseCell(powerupPair[1]);
			grid.defuseCell(powerupPair[0]);

			//merge the tiles, then spawn the combined powerup when done
			yield return otherTile.mergeTo(grid.worldPosition(spawnPos.x, spawnPos.y));
			tile.setMergedOnto();

			GameObject go = MatchTileSpawner.instance.spawnPowerup(powType);
			if (go != null) {
				MatchPowerup pwr = go.GetComponentInChildren<MatchPowerup>();
				Vector3 pos = grid.worldPosition(spawnPos.x, spawnPos.y);
				pwr.spawn(grid, scoreDelegate, pos, spawnPos, autoType, powType, tile, otherTile);
			}
			powerupPair.Clear();
		}

		int lenCross = solvedCrosses.Count;
		for (int i = 0; i < lenCross; i += 2) {
			SolvedRun v = solvedCrosses[i];
			SolvedRun h = solvedCrosses[i + 1];

			int maxLen = Mathf.Max(v.len, h.len);
			Vector3 pos = grid.worldPosition(v.x, h.y);

			scoreDelegate.scoreCross(maxLen, v.type, pos);

			//clear cell by cell, triggering explosions.

			MatchGameGrid.RefillLength refillLen = MatchGameGrid.RefillLength.Short;
			for (int tiles = 0; tiles < v.len; tiles++) {
				grid.triggerCell(new Vector2Int(v.x, v.y + tiles), refillLen, true, false);
			}

			for (int tiles = 0; tiles < h.len; tiles++) {
				grid.triggerCell(new Vector2Int(h.x + tiles, h.y), refillLen, true, false);
			}

			//set spawner for center tile of the cross
			Vector2Int spawnPos = new Vector2Int(v.x, h.y);
			if (v.len >= 5 || h.len >= 5) {
				//spinner
				pupSpawnRecords.Add(new PowerupSpawnRecord(spawnPos, v.type, MatchShapeModel.PowerupType.Spinner));
			}
			else {
				//bomb
				pupSpawnRecords.Add(new PowerupSpawnRecord(spawnPos, v.type, MatchShapeModel.PowerupType.Bomb));
			}
		}

		int lenCol = solvedCols.Count;
		for (int i = 0; i < lenCol; i++) {
			SolvedRun col = solvedCols[i];
			scoreDelegate.scoreRun(col.len, col.type, col.pos);

			MatchGameGrid.RefillLength refillLen = MatchGameGrid.RefillLength.Short;
			for (int tiles = 0; tiles < col.len; tiles++) {
				grid.triggerCell(new Vector2Int(col.x, col.y + tiles), refillLen, true, false);
			}

			if (col.len >= 4) {
				//check for swapping pos
				Vector2Int newPos;
				if (colContains(swapCellA, col)) {
					newPos = swapCellA;
				}
				else if (colContains(swapCellB, col)) {
					newPos = swapCellB;
				}
				else {
					newPos = new Vector2Int(col.x, col.y + 2);
				}

				//clear 5 spinner
				if (col.len >= 5) {
					pupSpawnRecords.Add(new PowerupSpawnRecord(newPos, col.type, MatchShapeModel.PowerupType.Spinner));
				}
				//clear 4 rocket
				else {
					pupSpawnRecords.Add(new PowerupSpawnRecord(newPos, col.type, MatchShapeModel.PowerupType.RocketX));
				}
			}
		}

		//clear row
		int lenRow = solvedRows.Count;
		for (int i = 0; i < lenRow; i++) {
			SolvedRun row = solvedRows[i];
			scoreDelegate.scoreRun(row.len, row.type, row.pos);

			MatchGameGrid.RefillLength refillLen = MatchGameGrid.RefillLength.Short;
			for (int tiles = 0; tiles < row.len; tiles++) {
				grid.triggerCell(new Vector2Int(row.x + tiles, row.y), refillLen, true, false);
			}

			if (row.len >= 4) {
				//check for swapping pos
				Vector2Int newPos;
				if (rowContains(swapCellA, row)) {
					newPos = swapCellA;
				}
				else if (rowContains(swapCellB, row)) {
					newPos = swapCellB;
				}
				else {
					newPos = new Vector2Int(row.x + 2, row.y);
				}

				//clear 5 spinner
				if (row.len >= 5) {
					pupSpawnRecords.Add(new PowerupSpawnRecord(newPos, row.type, MatchShapeModel.PowerupType.Spinner));
				}
				//clear 4 rocket
				else {
					pupSpawnRecords.Add(new PowerupSpawnRecord(newPos, row.type, MatchShapeModel.PowerupType.RocketY));
				}
			}
		}

		//sort pupSpawnRecords by height, needed for the rare 2 bombs at same swap pos
		int lenSpawn = pupSpawnRecords.Count;
		if (lenSpawn > 1) {
			pupSpawnRecords.Sort(CompareByHeight);

			for (int i = 0; i < lenSpawn; i++) {
				for (int j = i + 1; j < lenSpawn; j++) {
					if (pupSpawnRecords[i].pos == pupSpawnRecords[j].pos) {
						Debug.LogFormat("Spawning 2 at same??? {0}", pupSpawnRecords[i].pos);
					}
				}
			}
		}

		//spawn powerups
		for (int i = 0; i < lenSpawn; i++) {
			yield return grid.spawnPowerupTile(pupSpawnRecords[i].pos, pupSpawnRecords[i].type, pupSpawnRecords[i].powerupType);
		}

		//clear swap tiles from memory. clearinghouse is ready for more action!
		swapCellA = new Vector2Int(-1, -1);
		swapCellB = swapCellA;
	}

	private bool colContains(Vector2Int pos, SolvedRun col) {
		//every y value has same x value in an col run.
		if (pos.x != col.x) {
			return false;
		}

		//all y values must be within the start tile & length of the run
		if (pos.y < col.y || pos.y >= (col.y + col.len)) {
			return false;
		}

		return true;
	}

	private bool colContains(Vector2Int pos, int x, int y, int len) {
		//every y value has same x value in an col run.
		if (pos.x != x) {
			return false;
		}

		//all y values must be within the start tile & length of the run
		if (pos.y < y || pos.y >= (y + len)) {
			return false;
		}

		return true;
	}

	private bool rowContains(Vector2Int pos, SolvedRun row) {
		//every y value has same x value in an row run.
		if (pos.y != row.y) {
			return false;
		}

		//all x values must be within the start tile & length of the run
		if (pos.x < row.x || pos.x >= (row.x + row.len)) {
			return false;
		}

		return true;
	}

	private bool rowContains(Vector2Int pos, int x, int y, int len) {
		//every y value has same x value in an row run.
		if (pos.y != y) {
			return false;
		}

		//all x values must be within the start tile & length of the run
		if (pos.x < x || pos.x >= (x + len)) {
			return false;
		}

		return true;
	}

	private MatchGameGrid.RefillLength getRowRefill(SolvedRun run) {
		int maxRefill = 0;
		for (int tiles = 0; tiles < run.len; tiles++) {
			var tile = grid.getTile(new Vector2Int(run.x + tiles, run.y));
			if (tile != null) {
				//get max refill
				maxRefill = Mathf.Max((int)grid.getRefillForPowerup(tile.model.powerup), maxRefill);
			}
		}

		return (MatchGameGrid.RefillLength)maxRefill;
	}

	private MatchGameGrid.RefillLength getColRefill(SolvedRun run) {
		int maxRefill = 0;
		for (int tiles = 0; tiles < run.len; tiles++) {
			var tile = grid.getTile(new Vector2Int(run.x, run.y + tiles));
			if (tile != null) {
				//get max refill
				maxRefill = Mathf.Max((int)grid.getRefillForPowerup(tile.model.powerup), maxRefill);
			}
		}

		return (MatchGameGrid.RefillLength)maxRefill;
	}

	private List<PowerupSpawnRecord> pupSpawnRecords = new List<PowerupSpawnRecord>(8);

}
