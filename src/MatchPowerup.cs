/*
 * Runs one powerup's effect on a MatchGameGrid, from the moment it is spawned until it deregisters
 * itself. spawn places the object, stores the grid cell and the one or two source tiles, registers
 * with the grid, scores the powerup and starts animatePowerup. animatePowerup waits mergeDelayTime
 * and then hands off to a bomb, rocket, spinner or double-spinner coroutine chosen by PowerupType.
 * Each of those coroutines clears or triggers cells through the grid, or spawns actors and tiles
 * through MatchTileSpawner.instance. They share state that spawn sets first: gridPos, tileA,
 * tileB, startPos and audioModel. The double spinner also sets the two skip cells before it starts
 * its per-column coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Component that plays a single powerup; its public fields are tuned in the inspector and grouped
/// by the Odin title and foldout attributes.
/// </summary>
public class MatchPowerup : MonoBehaviour
{
    /// <summary>
    /// Copied from the grid in spawn, so it stays null until spawn has run; every sound call in the
    /// coroutines depends on that order.
    /// </summary>
    private MatchAudioModel audioModel;
    
    private MatchGameGrid grid;
    private Vector2Int gridPos;
    private Transform mTransform;
    public Animator animator;
    public string animName;
    private DestroyFuse fuse;

    
    /// <summary>
    /// Caches the transform and the optional DestroyFuse. spawn writes through mTransform, so Awake
    /// must have run before spawn is called.
    /// </summary>
    private void Awake()
    {
        mTransform = transform;
        fuse = GetComponent<DestroyFuse>();
    }

    /// <summary>
    /// Entry point for a powerup. sourceTileB is optional, and the effect coroutines check each
    /// source tile for null before using it.
    /// </summary>
    public void spawn(MatchGameGrid newGrid, IMatchScoringDelegate newScoringDelegate, Vector3 newPos, Vector2Int newGridPos, MatchShapeModel.Type tileType, MatchShapeModel.PowerupType powerupType, MatchTile sourceTileA, MatchTile sourceTileB = null)
    {
        tileA = sourceTileA;
        tileB = sourceTileB;
        // With positionAtGridCenter the object sits on the grid's transform, but startPos below
        // still records newPos; the double-atom flight starts from there.
        if (positionAtGridCenter)
        {
            mTransform.position = newGrid.transform.position;
        }
        else
        {
            mTransform.position = newPos;
        }
        startPos = newPos;
        gridPos = newGridPos;
        grid = newGrid;
        audioModel = grid.audioModel;
        // Registration is paired with deregisterPowerup at the end of animatePowerup and of each
        // effect coroutine.
        grid.registerPowerup(this);
        if (fuse != null)
        {
            // The fuse stays blocked for as long as the effect runs, and animatePowerup unblocks
            // it afterwards.
            fuse.setBlock(true);
        }
        newScoringDelegate.scorePowerup(powerupType, newPos);
        StartCoroutine(animatePowerup(tileType, powerupType));
    }

    /// <summary>
    /// Wait, in seconds, before any effect starts; zero or less skips the wait entirely.
    /// </summary>
    [TitleAttribute("Merge Combos")]
    public float mergeDelayTime;
    
    /// <summary>
    /// Dispatches on powerupType. RocketX and RocketY fire one rocket set, RocketDouble two and
    /// RocketTriple three. SpinnerBomb and SpinnerRocket pass the bomb and rocket flags to
    /// animatePowerupSpin. Any type without a case goes straight to deregistration.
    /// </summary>
    private IEnumerator animatePowerup(MatchShapeModel.Type tileType, MatchShapeModel.PowerupType powerupType)
    {
        if (mergeDelayTime > 0f)
        {
            yield return new WaitForSeconds(mergeDelayTime);
        }
        switch (powerupType)
        {
            case MatchShapeModel.PowerupType.Bomb:
            {
                yield return animatePowerupBomb(grid.bombRadius, false);
                break;
            }
            case MatchShapeModel.PowerupType.DoubleBomb:
            {
                yield return animatePowerupBomb(grid.bombDoubleRadius, true);
                break;
            }
            case MatchShapeModel.PowerupType.RocketX:
            case MatchShapeModel.PowerupType.RocketY:
            {
                yield return animatePowerupRocket(powerupType, 1);
                break;
            }
            case MatchShapeModel.PowerupType.RocketDouble:
            {
                yield return animatePowerupRocket(powerupType, 2);
                break;
            }
            case MatchShapeModel.PowerupType.RocketTriple:
            {
                // The triple rocket starts with a small shake; animatePowerupRocket adds a big
                // shake when the rockets fire.
                ScreenShakeUI.startShake(false);
                yield return animatePowerupRocket(powerupType, 3);
                break;
            }
            case MatchShapeModel.PowerupType.Spinner:
            {
                yield return animatePowerupSpin(tileType);
                break;
            }
            case MatchShapeModel.PowerupType.SpinnerBomb:
            {
                yield return animatePowerupSpin(tileType, false, true);
                break;
            }
            case MatchShapeModel.PowerupType.SpinnerRocket:
            {
                yield return animatePowerupSpin(tileType, true);
                break;
            }
            case MatchShapeModel.PowerupType.DoubleSpinner:
            {
                ScreenShakeUI.startShake(true);
                yield return animatePowerupDoubleSpin();
                break;
            }
        }
        
        // Runs once the chosen effect coroutine has finished; the effect coroutines also call
        // deregisterPowerup themselves.
        grid.deregisterPowerup(this);
        if (fuse != null)
        {
            fuse.setBlock(false);
        }
    }

    [TitleAttribute("Bombs")]
    public float bombPopDelayTime;
    /// <summary>
    /// Refill length passed to every cell that a bomb clears or triggers.
    /// </summary>
    public MatchGameGrid.RefillLength bombRefillDelay = MatchGameGrid.RefillLength.Long;
    
    /// <summary>
    /// The sounds are chosen by comparing radius with grid.bombRadius, so any other radius gets the
    /// double-bomb sounds. After bombPopDelayTime the source tiles are cleared, then a square of 1
    /// + 2*radius cells on each side, centred on gridPos. For example, radius 1 at (4,4) covers
    /// columns 3..5 and rows 3..5, which is 9 cells.
    /// </summary>
    protected IEnumerator animatePowerupBomb(int radius, bool bigShake)
    {
        if (animator != null)
        {
            animator.Play(animName);
        }
        if (radius == grid.bombRadius)
        {
            audioModel.PlayButNotTooMuch(audioModel.powerupStartBomb);
        }
        else
        {
            audioModel.PlayButNotTooMuch(audioModel.powerupStartBombDouble);
        }
        
        AudioModel.TriggerImpact(AudioModel.Impact.Light, 0);
        
        if (bombPopDelayTime > 0f)
        {
            yield return new WaitForSeconds(bombPopDelayTime);
        }
        
        if (radius == grid.bombRadius)
        {
            audioModel.PlayButNotTooMuch(audioModel.powerupTriggerBomb);
        }
        else
        {
            audioModel.PlayButNotTooMuch(audioModel.powerupTriggerBombDouble);
        }
        AudioModel.TriggerImpact(AudioModel.Impact.Medium, 0);
        
        ScreenShakeUI.startShake(bigShake);
        MatchGameGrid.RefillLength bigRefillLength = bombRefillDelay;
        // Coordinates are not clipped to the grid here. At (0,0) with radius 1, positions such as
        // (-1,-1) are passed on to the grid.
        int colStart = gridPos.x - radius;
        int rowStart = gridPos.y - radius;
        int sizeTotal = 1 + 2 * radius;

        if (tileA != null)
        {
            grid.clearCell(tileA.gridPos, bigRefillLength);
        }

        if (tileB != null)
        {
            grid.clearCell(tileB.gridPos, bigRefillLength);
        }
        
        for (int colI = 0; colI < sizeTotal; ++colI)
        {
            int col = colStart + colI;
            for (int rowI = 0; rowI < sizeTotal; ++rowI)
            {
                int row = rowStart + rowI;
                Vector2Int pos = new Vector2Int(col, row);
                
                // The powerup's own cell is cleared; every other cell in the square is triggered,
                // with false as the third argument.
                if (pos == gridPos)
                {
                    grid.clearCell(pos, bigRefillLength);
                }
                else
                {
                    grid.triggerCell(pos, bigRefillLength, false);
                }
            }
        }
        
        grid.deregisterPowerup(this);
    }

    /// <summary>
    /// Wait between the triple-rocket start sound and the firing of the rockets.
    /// </summary>
    [TitleAttribute("Bolts")]
    public float tripleBoltDelayTime = 1f;

    /// <summary>
    /// Picks the actor prefab by type: RocketTriple gets the triple actor, None the blank actor,
    /// anything else the normal rocket. It then hands the grid, world position, start cell and
    /// slide direction to the actor's MatchGridActor.
    /// </summary>
    private void spawnRocketActor(MatchShapeModel.PowerupType type, Vector3 pos, Vector2Int cell, Anims.SlideDir dir)
    {
        if (animator != null)
        {
            animator.Play(animName);
        }
        GameObject actor;
        if (type == MatchShapeModel.PowerupType.RocketTriple)
        {
            actor = MatchTileSpawner.instance.spawnRocketTriple();
        }
        else if (type == MatchShapeModel.PowerupType.None)
        {
            actor = MatchTileSpawner.instance.spawnRocketBlank();
        }
        else
        {
            actor = MatchTileSpawner.instance.spawnRocket();
        }

        // Names run "Rocket 0", "Rocket 1" and so on. The counter belongs to this powerup instance
        // and is never reset.
        actor.gameObject.name = "Rocket " + totalRockets;
        totalRockets++;
        actor.GetComponentInChildren<MatchGridActor>().spawn(grid, pos, cell, dir);
    }
    
    /// <summary>
    /// rocketNum 3 fires 12 actors: for each of the four directions, a triple actor on the centre
    /// lane plus blank actors on the two neighbouring lanes. rocketNum 2 fires a four-way cross
    /// from pos. Otherwise RocketX fires left and right, and any other type fires up and down.
    /// </summary>
    protected IEnumerator animatePowerupRocket(MatchShapeModel.PowerupType powerupType, int rocketNum)
    {
        // The current position, which is the grid centre when positionAtGridCenter is set, rather
        // than newPos.
        Vector3 pos = mTransform.position;
        if (rocketNum == 3)
        {
            if (animator != null)
            {
                animator.Play(animName);
            }
            audioModel.PlayButNotTooMuch(audioModel.poweruStartRocketTriple);
            AudioModel.TriggerImpact(AudioModel.Impact.Light, 0);
            
            

            if (tripleBoltDelayTime > 0f)
            {
                yield return new WaitForSeconds(tripleBoltDelayTime);
            }
            
            // In the triple case the source tiles are removed only after the delay, using
            // removeCellViaMerge with the grid's refill length for RocketTriple.
            if (tileA != null)
            {
                grid.removeCellViaMerge(tileA, tileA.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketTriple));
            }
            if (tileB != null)
            {
                grid.removeCellViaMerge(tileB, tileB.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketTriple));
            }

            // World positions of the centre cell and its four neighbours. Horizontal rockets run
            // on the rows above and below, vertical ones on the columns left and right; neighbours
            // can lie outside the grid.
            Vector3 pos_C = grid.worldPosition(gridPos.x, gridPos.y);
            Vector3 pos_L = grid.worldPosition(gridPos.x - 1, gridPos.y);
            Vector3 pos_R = grid.worldPosition(gridPos.x + 1, gridPos.y);
            Vector3 pos_Up = grid.worldPosition(gridPos.x, gridPos.y + 1);
            Vector3 pos_Down = grid.worldPosition(gridPos.x, gridPos.y - 1);
            
            audioModel.PlayButNotTooMuch(audioModel.powerupTriggerRocketTriple);
            AudioModel.TriggerImpact(AudioModel.Impact.Medium, 0);
            
            
            ScreenShakeUI.startShake(true);
            
            //P1 RIGHT Wide
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_Up,
                gridPos + Vector2Int.up, Anims.SlideDir.Left);
            spawnRocketActor(MatchShapeModel.PowerupType.RocketTriple, pos_C,
                gridPos, Anims.SlideDir.Left);
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_Down,
                gridPos + Vector2Int.down, Anims.SlideDir.Left);
            
            //P2 LEFT Wide
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_Up,
                gridPos + Vector2Int.up, Anims.SlideDir.Right);
            spawnRocketActor(MatchShapeModel.PowerupType.RocketTriple, pos_C,
                gridPos, Anims.SlideDir.Right);
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_Down,
                gridPos + Vector2Int.down, Anims.SlideDir.Right);
            
            //P3 UP
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_L,
                gridPos + Vector2Int.left, Anims.SlideDir.Up);
            spawnRocketActor(MatchShapeModel.PowerupType.RocketTriple, pos_C,
                gridPos, Anims.SlideDir.Up);
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_R,
                gridPos + Vector2Int.right, Anims.SlideDir.Up);
            
            //P4 DOWN
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_L,
                gridPos + Vector2Int.left, Anims.SlideDir.Down);
            spawnRocketActor(MatchShapeModel.PowerupType.RocketTriple, pos_C,
                gridPos, Anims.SlideDir.Down);
            spawnRocketActor(MatchShapeModel.PowerupType.None, pos_R,
                gridPos + Vector2Int.right, Anims.SlideDir.Down);
        }
        else if (rocketNum == 2)
        {
            // The double case fires at once, with no start delay, and removes the source tiles
            // before spawning the cross.
            audioModel.Play(audioModel.powerupTriggerRocketDouble);
            if (tileA != null)
            {
                grid.removeCellViaMerge(tileA, tileA.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketDouble));
            }
            if (tileB != null)
            {
                grid.removeCellViaMerge(tileB, tileB.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketDouble));
            }

            AudioModel.TriggerImpact(AudioModel.Impact.Light, 0);
            
            //P1 X
            spawnRocketActor(MatchShapeModel.PowerupType.RocketX, pos,
                gridPos, Anims.SlideDir.Left);
            spawnRocketActor(MatchShapeModel.PowerupType.RocketX, pos,
                gridPos, Anims.SlideDir.Right);
            
            //P2 Y
            spawnRocketActor(MatchShapeModel.PowerupType.RocketY, pos,
                gridPos, Anims.SlideDir.Up);
            spawnRocketActor(MatchShapeModel.PowerupType.RocketY, pos,
                gridPos, Anims.SlideDir.Down);
        }
        else
        {
            // The single-rocket path uses clearCell for the source tiles, not removeCellViaMerge.
            if (powerupType == MatchShapeModel.PowerupType.RocketX)
            {
                if (tileA != null)
                {
                    grid.clearCell(tileA.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketX));
                }
                if (tileB != null)
                {
                    grid.clearCell(tileB.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketX));
                }
                
                //P1 X
                spawnRocketActor(MatchShapeModel.PowerupType.RocketX, pos,
                    gridPos, Anims.SlideDir.Left);
                spawnRocketActor(MatchShapeModel.PowerupType.RocketX, pos,
                    gridPos, Anims.SlideDir.Right);
            }
            else
            {
                // Covers RocketY and any other type reaching this path with rocketNum 1.
                if (tileA != null)
                {
                    grid.clearCell(tileA.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketY));
                }
                if (tileB != null)
                {
                    grid.clearCell(tileB.gridPos, grid.getRefillForPowerup(MatchShapeModel.PowerupType.RocketY));
                }
                
                //P2 Y
                spawnRocketActor(MatchShapeModel.PowerupType.RocketY, pos,
                    gridPos, Anims.SlideDir.Up);
                spawnRocketActor(MatchShapeModel.PowerupType.RocketY, pos,
                    gridPos, Anims.SlideDir.Down);
            }
        }
        
        grid.deregisterPowerup(this);
    }
    
    /// <summary>
    /// Source tiles from spawn; tileB is null when only one tile made the powerup.
    /// </summary>
    private MatchTile tileA;
    private MatchTile tileB;
    /// <summary>
    /// Only ever feeds the actor names in spawnRocketActor.
    /// </summary>
    private int totalRockets;

    /// <summary>
    /// Spin time before the plain spinner triggers its matched tiles.
    /// </summary>
    public float spinAnimDelay = 0.5f;
    /// <summary>
    /// Gap between pops of the bomb or rocket tiles that a spinner spawns.
    /// </summary>
    public float spinPopDelayTime = 0.2f;
    [TitleAttribute("Spinners")]
    public float minLifeTime;

    /// <summary>
    /// Scans every cell from the last column and row down to 0. It skips its own cell, empty cells,
    /// tiles of another type and tiles that already carry a powerup. An Unknown seekType is first
    /// replaced by a random type. Matching tiles are replaced with rocket or bomb tiles when a flag
    /// is set, and otherwise only start spinning.
    /// </summary>
    protected IEnumerator animatePowerupSpin(MatchShapeModel.Type seekType, 
        bool addRockets = false, bool addBombs = false)
    {
        if (animator != null)
        {
            animator.Play(animName);
        }
        float timeStart = Time.timeSinceLevelLoad;
        List<MatchTile> spawnedTiles = new List<MatchTile>(32);
        if (seekType == MatchShapeModel.Type.Unknown)
        {
            seekType = MatchTileSpawner.instance.getRandomType();
        }
        
        //for each cell, set it to spin if it's the right color
        bool spinFirstRocketX = true;
        for (int c = grid.cols-1; c >= 0; --c)
        {
            for (int r = grid.rows-1; r >= 0; --r)
            {
                Vector2Int pos = new Vector2Int(c, r);
                if (gridPos == pos)
                {
                    continue;
                }
                MatchTile tile = grid.getTile(pos);
                if (tile == null || tile.model.type != seekType
                    || tile.model.powerup != MatchShapeModel.PowerupType.None)
                {
                    continue;
                }
                MatchTile spawnedTile = null;
                
                // Rockets alternate in scan order: the first match becomes RocketX, the second
                // RocketY, the third RocketX again. addRockets wins if both flags are set.
                if (addRockets)
                {
                    // The old tile is removed before a powerup tile is spawned in the same cell.
                    grid.removeCell(pos, MatchGameGrid.RefillLength.Long, false);
                    if (spinFirstRocketX)
                    {
                        spawnedTile = grid.spawnPowerupTile(pos, seekType, MatchShapeModel.PowerupType.RocketX);
                        spawnedTiles.Add(spawnedTile);
                    }
                    else
                    {
                        spawnedTile = grid.spawnPowerupTile(pos, seekType, MatchShapeModel.PowerupType.RocketY);
                        spawnedTiles.Add(spawnedTile);
                    }

                    spinFirstRocketX = !spinFirstRocketX;
                }
                else if (addBombs)
                {
                    grid.removeCell(pos, MatchGameGrid.RefillLength.Long, false);
                    spawnedTile = grid.spawnPowerupTile(pos, seekType, MatchShapeModel.PowerupType.Bomb);
                    spawnedTiles.Add(spawnedTile);
                }
                else
                {
                    // Plain spinner only: tiles start spinning here and are triggered in the
                    // second pass after spinAnimDelay.
                    grid.beginCellSpinning(pos);
                }

                if (spawnedTile != null)
                {
                    spawnedTile.beginPowerupSpinAnimation();
                }
            }
        }

        // The second pass repeats the same filters, so a cell whose tile changed during the delay
        // is left alone.
        if (!addRockets && !addBombs)
        {
            yield return new WaitForSeconds(spinAnimDelay);
            
            for (int c = grid.cols-1; c >= 0; --c)
            {
                for (int r = grid.rows-1; r >= 0; --r)
                {
                    Vector2Int pos = new Vector2Int(c, r);
                    if (gridPos == pos)
                    {
                        continue;
                    }
                    MatchTile tile = grid.getTile(pos);
                    if (tile == null || tile.model.type != seekType
                        || tile.model.powerup != MatchShapeModel.PowerupType.None)
                    {
                        continue;
                    }
                    grid.triggerCell(pos, MatchGameGrid.RefillLength.Short);
                }
            }
        }

        
        //trigger all the spinning bombs
        
        WaitForSeconds popDelay = new WaitForSeconds(spinPopDelayTime);
        // Spawned tiles pop one at a time, with a wait after each. Tiles whose GameObject is
        // already inactive are skipped without a wait. The WaitForSeconds is created once and
        // reused.
        for (int i = 0, len = spawnedTiles.Count; i < len; ++i)
        {
            MatchTile tile = spawnedTiles[i];
            if (tile.gameObject.activeSelf)
            {
                grid.triggerCell(tile.gridPos, MatchGameGrid.RefillLength.Short, false);
                yield return popDelay;
            }
        }
        
        //remove the merged powerup tiles
        if (addRockets|| addBombs)
        {
            if (tileA != null)
            {
                grid.removeCellViaMerge(tileA, tileA.gridPos, MatchGameGrid.RefillLength.Short);
            }
            if (tileB != null)
            {
                grid.removeCellViaMerge(tileB, tileB.gridPos, MatchGameGrid.RefillLength.Short);
            }
        }
        // For example, with minLifeTime 2 and an effect that took 1.3 seconds, this waits another
        // 0.7 seconds.
        float timePassed = Time.timeSinceLevelLoad - timeStart;
        if (timePassed < minLifeTime)
        {
            yield return new WaitForSeconds(minLifeTime - timePassed);
        }
        MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.SpinComboCompleted);
        grid.deregisterPowerup(this);
        gameObject.Deactivate();
    }

    /// <summary>
    /// Requested spawn position; the start point of the double-atom flight.
    /// </summary>
    private Vector3 startPos;
    [FoldoutGroup("Double Atom")]
    public bool positionAtGridCenter;
    [FoldoutGroup("Double Atom")]
    public bool autoDisablePrefab;
    [FoldoutGroup("Double Atom")]
    public float spinSpinStartDelay = 0.05f;
    [FoldoutGroup("Double Atom")]
    public float spinSpinColPrepDelay = 0.05f;
    [FoldoutGroup("Double Atom")]
    public float spinSpinPopDelay = 0.7f;
    [FoldoutGroup("Double Atom")]
    public GameObject prefabAnimateAtomToMid;
    [FoldoutGroup("Double Atom")]
    public Vector2 pathMoveTimeRange = new Vector2(0.55f, 0.85f);
    [FoldoutGroup("Double Atom")]
    public Vector2 pathMoveDistRange = new Vector2(400, 800f);
    
    [FoldoutGroup("Double Atom")]
    public Anims.Modes pathMoveMode = Anims.Modes.EaseIn;
    [FoldoutGroup("Double Atom")]
    public AnimationCurve pathMoveCurve;
    [FoldoutGroup("Double Atom")]
    public AnimationCurve pathScaleCurve;

    [FoldoutGroup("Double Atom")]
    public float pathOffsetStart = 100f;
    [FoldoutGroup("Double Atom")]
    public float pathOffsetEnd = 100f;

    /// <summary>
    /// Cells of the source tiles for the double spinner. (-1,-1) means unset, because the column
    /// and row loops never reach negative indices.
    /// </summary>
    private Vector2Int removeOrTriggerSkipCellA = new Vector2Int(-1, -1);
    private Vector2Int removeOrTriggerSkipCellB = new Vector2Int(-1, -1);

    /// <summary>
    /// Starts a cell spinning unless it holds one of the source tiles.
    /// </summary>
    private void beginSpinSpinAnim(int col, int row)
    {
        Vector2Int targetCell = new Vector2Int(col, row);
        if (targetCell == removeOrTriggerSkipCellA || targetCell == removeOrTriggerSkipCellB)
        {
            return;
        }

        grid.beginCellSpinning(targetCell);

    }
    
    /// <summary>
    /// Source-tile cells are removed as merges with a null tile; every other cell is triggered with
    /// a long refill.
    /// </summary>
    private void removeOrTrigger(int col, int row)
    {
        Vector2Int targetCell = new Vector2Int(col, row);
        if (targetCell == removeOrTriggerSkipCellA || targetCell == removeOrTriggerSkipCellB)
        {
            grid.removeCellViaMerge(null, targetCell, MatchGameGrid.RefillLength.Long);
            return;
        }
        
        grid.triggerCell(targetCell, MatchGameGrid.RefillLength.Long, false);

    }
    
    /// <summary>
    /// Spins the whole column, waits spinSpinPopDelay, then removes or triggers each row. Each
    /// column runs as its own coroutine, so columns overlap in time.
    /// </summary>
    private IEnumerator spinAndClearColumn(int col)
    {
        for (int row = grid.rows-1; row >= 0; --row)
        {
            beginSpinSpinAnim(col, row);
        }

        if (spinSpinPopDelay > 0f)
        {
            yield return new WaitForSeconds(spinSpinPopDelay);
        }
        
        
        for (int row = grid.rows-1; row >= 0; --row)
        {
            removeOrTrigger(col, row);
        }
    }

    /// <summary>
    /// Flies an effect from startPos to this object's current position along a cubic Bezier, and
    /// does nothing when no prefab is set.
    /// </summary>
    private IEnumerator animateDoubleAtomToCenter()
    {
        if (prefabAnimateAtomToMid == null)
        {
            yield break;
        }
        GameObject go = MatchTileSpawner.instance.spawnEffect(prefabAnimateAtomToMid);
        // This local fuse belongs to the spawned effect, not to the powerup's own fuse field.
        DestroyFuse fuse = go.GetComponent<DestroyFuse>();
        if (fuse != null)
        {
            fuse.setBlock(true);
        }
        Transform tf = go.transform;
        tf.position = startPos;

        // Clears any trail points the effect carried, so the trail starts fresh at startPos.
        TrailRenderer[] trails = go.GetComponentsInChildren<TrailRenderer>();
        if (trails != null && trails.Length > 0)
        {
            for (int i = 0, count = trails.Length; i < count; ++i)
            {
                if (trails[i] != null)
                {
                    trails[i].Clear();
                }
            }
        }
        
        Vector3 dest = mTransform.position;
        BezierSpline movePath = go.GetComponentInChildren<BezierSpline>();
        // The spline is moved off the effect, so it stays in place while tf travels along it; it
        // is put back under tf after the flight.
        movePath.transform.SetParent(mTransform.parent);
        movePath.transform.position = Vector3.zero;
        Vector3 p1 = startPos;
        Vector3 p3 = dest;
        // Points from the destination towards the start; its dominant axis and signs choose the
        // handle angles below.
        Vector3 diff = p1 - p3;
        float offsetAngleStart;
        float offsetAngleEnd;
        // Start and end coincide, so fixed angles are used and the curve still bulges rather than
        // collapsing to a point.
        if (Mathf.Approximately(diff.sqrMagnitude, 0f))
        {
            offsetAngleStart = 45f;
            offsetAngleEnd = -45f;
        }
        else
        {
            Vector3 dir = diff.normalized;
            // With the Sin/Cos mapping below, 0 degrees gives an offset of (0,1), 90 gives (1,0),
            // 180 gives (0,-1) and -90 gives (-1,0). For example, a start right of and below dest
            // takes angles 0 and 45, so the start handle points straight up and the end handle
            // up-right at (0.707, 0.707) times pathOffsetEnd.
            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
            {
                
                if (dir.x > 0f)
                {
                    if (dir.y > 0f)
                    {
                        offsetAngleStart = 180f;
                        offsetAngleEnd = 135f;
                    }
                    else
                    {
                        offsetAngleStart = 0f;
                        offsetAngleEnd = 45f;
                    }
                }
                else
                {
                    if (dir.y > 0f)
                    {
                        offsetAngleStart = 180f;
                        offsetAngleEnd = -135;
                    }
                    else
                    {
                        offsetAngleStart = 0f;
                        offsetAngleEnd = -45f;
                    }
                }
                
            }
            else
            {
                
                if (dir.x > 0f)
                {
                    if (dir.y > 0f)
                    {
                        offsetAngleStart = -90f;
                        offsetAngleEnd = -45f;
                    }
                    else
                    {
                        offsetAngleStart = -90f;
                        offsetAngleEnd = -135f;
                    }
                }
                else
                {
                    if (dir.y > 0f)
                    {
                        offsetAngleStart = 90;
                        offsetAngleEnd = 45f;
                    }
                    else
                    {
                        offsetAngleStart = 90;
                        offsetAngleEnd = 135f;
                    }
                }
                
            }
        }

        // Mathf.Sin and Mathf.Cos take radians.
        offsetAngleStart *= Mathf.Deg2Rad;
        offsetAngleEnd *= Mathf.Deg2Rad;
        //clockwise from left
        // https://en.wikipedia.org/wiki/Trigonometric_functions#/media/File:Circle-trig6.svg
        Vector3 p1Offset = new Vector3(
            + Mathf.Sin(offsetAngleStart),
            + Mathf.Cos(offsetAngleStart)) * pathOffsetStart;
        Vector3 p3Offset = new Vector3(
            + Mathf.Sin(offsetAngleEnd),
            + Mathf.Cos(offsetAngleEnd)) * pathOffsetEnd;
        
        //setup the path until we're in the middle
        Vector3 p2 = p1Offset + startPos;
        // Control points 1 and 2 are the handles next to start point 0 and end point 3.
        Vector3 p4 = p3Offset + dest;
        // All four points are set between pauseResampling and resampleCurve, and getLength is read
        // only after resampleCurve.
        movePath.pauseResampling();
        movePath.SetControlPoint(0, startPos, false);
        movePath.SetControlPoint(3, dest, false);
        movePath.SetControlPoint(1, p2, false);
        movePath.SetControlPoint(2, p4, false);
        movePath.resampleCurve();
        float len = movePath.getLength();
        
        float pathMoveTime = 0f;
        // The flight time follows the path length. With the defaults, 400 or less gives 0.55 s,
        // 800 or more gives 0.85 s, and 600 gives 0.7 s, since InverseLerp clamps to 0..1.
        float len01 = Mathf.InverseLerp(pathMoveDistRange.x, pathMoveDistRange.y, len);
        float pathMoveTimeMax = Mathf.Lerp(pathMoveTimeRange.x, pathMoveTimeRange.y, len01);
        // The do-while places the effect on the path at least once, even when pathMoveTimeMax is
        // zero.
        do
        {
            pathMoveTime += Time.deltaTime;
            float timePct = Anims.getPct(pathMoveTime, pathMoveTimeMax, pathMoveMode, pathMoveCurve);
            Vector3 pt = movePath.GetPoint(timePct);
            tf.position = pt;
            if (pathScaleCurve != null)
            {
                // Scale follows linear progress whatever pathMoveMode is set.
                float linearTime = Anims.getPct(pathMoveTime, pathMoveTimeMax, Anims.Modes.Linear, null);
                float scale = pathScaleCurve.Evaluate(linearTime);
                tf.localScale = Vector3.one * scale;
            }
            yield return null;
        }
        while (pathMoveTime < pathMoveTimeMax);
        movePath.transform.SetParent(tf);
        
        // autoDisablePrefab deactivates the effect at once; otherwise its fuse is restarted and
        // unblocked.
        if (autoDisablePrefab)
        {
            go.Deactivate();
        }
        else if (fuse != null)
        {
            fuse.restart();
            fuse.setBlock(false);
        }
    }
    /// <summary>
    /// After the atom flight, the skip cells are set from the source tiles and the columns are spun
    /// and cleared in pairs spreading outward from the middle. Each pair starts spinAndClearColumn
    /// coroutines that then run on their own.
    /// </summary>
    protected IEnumerator animatePowerupDoubleSpin()
    {
        yield return animateDoubleAtomToCenter();
        
        if (animator != null)
        {
            animator.Play(animName);
        }
        
        float timeStart = Time.timeSinceLevelLoad;
        // Reset on every run; B takes A's (-1,-1) before either source tile is read.
        removeOrTriggerSkipCellA = new Vector2Int(-1, -1);
        removeOrTriggerSkipCellB = removeOrTriggerSkipCellA;
        if (tileA != null)
        {
            removeOrTriggerSkipCellA = tileA.gridPos;
        }
        if (tileB != null)
        {
            removeOrTriggerSkipCellB = tileB.gridPos;
        }
        
        if (spinSpinStartDelay > 0f)
        {
            yield return new WaitForSeconds(spinSpinStartDelay);
        }

        WaitForSeconds spinColDelay =new WaitForSeconds(spinSpinColPrepDelay);
        // Odd count, for example 7 columns: middle 3 starts at once, then, each after a
        // spinSpinColPrepDelay wait, columns 2 and 4, then 1 and 5, then 0 and 6.
        if ((grid.cols & 1) == 1)
        {
            //odd count (middle columns won't mirror)
            int middle = (grid.cols - 1) / 2;
            
            //center column
            StartCoroutine(spinAndClearColumn(middle));
            for (int i = 0; i < middle; ++i)
            {
                //wait a moment between each call
                if (spinSpinColPrepDelay > 0f)
                {
                    yield return spinColDelay;
                }
                StartCoroutine(spinAndClearColumn(middle - (i + 1)));
                StartCoroutine(spinAndClearColumn(middle + (i + 1)));
            }
        }
        else
        {
            //even count (no middle column, still mirror)
            int middle = grid.cols / 2;
            for (int i = 0; i < middle; ++i)
            {
                StartCoroutine(spinAndClearColumn(middle - (i + 1)));
                StartCoroutine(spinAndClearColumn(middle + (i)));
                //wait a moment between each call
                if (spinSpinColPrepDelay > 0f)
                {
                    yield return spinColDelay;
                }
            }
        }

        // timeStart was taken after the atom flight, so minLifeTime does not include the flight
        // time.
        float timePassed = Time.timeSinceLevelLoad - timeStart;
        if (timePassed < minLifeTime)
        {
            yield return new WaitForSeconds(minLifeTime - timePassed);
        }
        
        grid.deregisterPowerup(this);
        gameObject.Deactivate();
    }
}
