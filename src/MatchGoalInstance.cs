/*
 * Tracks progress toward each subgoal of the current goal model using parallel arrays indexed by
 * subgoal. setModel stores the delegate and grid, registers this object as the static Instance,
 * and calls reset, which sizes the arrays and draws random tile types. setupTileCounts then
 * resolves each subgoal's tile model, active flag and target count from the board's objective
 * counts. During play the track methods advance progress and report each step and each finished
 * subgoal to the scoring delegate. isComplete, isSubgoalComplete and the time and move checks read
 * that state.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchGoalInstance {

    public static MatchGoalInstance Instance;
    public MatchGameGrid gameGrid;

    public MatchGoalModel model;
    public MatchShapeModel.Type[] randomTypes;

    public MatchAudioModel audioModel;

    /// <summary>
    /// Number of tiles for each objective model on the board, in the same order as objectiveModels.
    /// trackCreeperSpawn rewrites entries as creepers spread.
    /// </summary>
    List<int> objectiveCounts = new List<int>();

    // track subgoal progress

    private int subgoalActiveSum;

    public int [] subgoalProgress;
    public bool [] subgoalActive;

    public MatchShapeModel[] subgoalTypes;

    public int[] subgoalCounts;

    // count trackers
    private IMatchScoringDelegate scoreDelegate;

    public List<MatchShapeModel> objectiveModels;
    public MatchShapeModel spawnModel;

    private int objectiveCountTotal;
    private int overlayCount;
    
    public void setModel(IMatchScoringDelegate newScoreDel, MatchGoalModel newModel,
        MatchGameGrid newGameGrid) {

        scoreDelegate = newScoreDel;
        gameGrid = newGameGrid;

        // Registered here so the static TrackCollect can reach this object.
        Instance = this;

        model = newModel;
        // reset reads model.subgoals, so the model is assigned first.
        reset();
    }

    public void setupTileCounts(List<int> newObjs, int newOverlays,
        List<MatchShapeModel> newObjectiveModels, MatchShapeModel newSpawnModel) {

        // pass the delegates to grab objective status
        objectiveCounts.Clear();
        // Example: objective counts [4, 6] give objectiveCountTotal 10.
        objectiveCountTotal = 0;
        int objectiveCount = newObjs.Count;
        for (var i=0; i < objectiveCount; i++) {
            objectiveCounts.Add(newObjs[i]);
            objectiveCountTotal += newObjs[i];
        }

        // objIndex walks through the objective models in order. It is consumed by each BreakAny
        // subgoal and by each Specific subgoal whose tile type is ObjectiveBlock. Example: with
        // two models and subgoals [BreakAny, CollectSpecific ObjectiveBlock, CollectSpecific
        // ObjectiveBlock], the first two get models 0 and 1, and the third is made inactive.
        int objIndex = 0;
        int subgoalMax = model.subgoals.Length; 
        for (int i = 0; i < subgoalMax; i++) {
            subgoalTypes[i] = null;
            switch (model.subgoals[i].type) {
                case (MatchGoalModel.Type.CollectRandomTile):
                case (MatchGoalModel.Type.AccumulateRandomTile): {
                        // Random-tile subgoals keep the active flag reset gave them and use the
                        // tile model for the type drawn there.
                        subgoalTypes[i] = MatchTileSpawner.instance.getModel(randomTypes[i]);
                    } break;
                case (MatchGoalModel.Type.BreakAny): {
                        subgoalActive[i] = objIndex < objectiveCount;
                        subgoalTypes[i] = subgoalActive[i] ? newObjectiveModels[objIndex] : null;
                        objIndex++;
                    } break;
                case (MatchGoalModel.Type.CollectSpecificTile):
                case (MatchGoalModel.Type.AccumulateSpecificTile): {
                        if (model.subgoals[i].tileType == MatchShapeModel.Type.ObjectiveBlock) {
                            if (objIndex < objectiveCount) {
                                subgoalTypes[i] = newObjectiveModels[objIndex];
                                subgoalActive[i] = true;
                            } else {
                                subgoalTypes[i] = null;
                                subgoalActive[i] = false;
                            }
                            objIndex++;
                        } else {
                            subgoalTypes[i] = MatchTileSpawner.instance.getModel(model.subgoals[i].tileType);
                            subgoalActive[i] = true;
                        }
                    } break;
                default:
                    subgoalActive[i] = true;
                    break;
            }
        }

        overlayCount = newOverlays;
        objectiveModels = newObjectiveModels;
        spawnModel = newSpawnModel;

        // Runs last because counts depend on the active flags and the objective counts set above.
        updateSubgoalCounts();
    }

    /// <summary>
    /// Fills subgoalCounts for active subgoals. A non-negative getCount is used as is; a negative
    /// one means the target is taken from the board. Example: with counts [4, 6] and subgoals
    /// [BreakAny, CollectSpecific], both with negative counts, BreakAny moves objIndex to 1 and
    /// gets the total 10. The CollectSpecific subgoal then reads objectiveCounts[1], which is 6.
    /// </summary>
    void updateSubgoalCounts() {

        subgoalActiveSum = 0;

        // total counts are based on types
        int objIndex = 0;
        int subgoalMax = model.subgoals.Length;
        for (int i = 0; i < subgoalMax; i++) {
            if (subgoalActive[i]) {
                subgoalActiveSum++;
                MatchGoalModel.SubGoal subgoal = model.subgoals[i];
                int countLimit = subgoal.getCount();
                if (subgoal.type == MatchGoalModel.Type.BreakAny) {
                    objIndex++;
                }
                if (countLimit >= 0) {
                    subgoalCounts[i] = countLimit;
                } else {
                    switch (subgoal.type) {
                        case MatchGoalModel.Type.BreakAny: {
                                subgoalCounts[i] = objectiveCountTotal;
                            }
                            break;
                        case MatchGoalModel.Type.BreakOverlay: {
                                subgoalCounts[i] = overlayCount;
                            }
                            break;
                        case MatchGoalModel.Type.CollectSpecificTile: {
                                subgoalCounts[i] = objectiveCounts[objIndex++];
                            }
                            break;
                        default: {
                                subgoalCounts[i] = 0;
                            }
                            break;
                    }
                }
            }
        }

    }

    public void reset() {

        int subgoalMax = model.subgoals.Length;
        // Arrays are rebuilt only when the subgoal count changes; otherwise they are reused and
        // cleared in the loop below.
        if (subgoalProgress == null || subgoalMax != subgoalProgress.Length) {
            subgoalProgress = new int[subgoalMax];
            subgoalActive = new bool[subgoalMax];
            subgoalTypes = new MatchShapeModel[subgoalMax];
            subgoalCounts = new int[subgoalMax];
            randomTypes = new MatchShapeModel.Type[subgoalMax];
        }

        // build a list of shuffled types
        List<MatchShapeModel.Type> typeList = new List<MatchShapeModel.Type>();

        // Candidate types are the first activeShapeCount enum values. Taking them in order from
        // the shuffled list gives each subgoal a different random type. Fewer shapes than subgoals
        // would make typeList run out.
        int typeCount = MatchTileSpawner.instance.activeShapeCount;
        for (int i = 0; i < typeCount; i++) {
            typeList.Add((MatchShapeModel.Type) i);
        }
        Tools.ShuffleList<MatchShapeModel.Type>(typeList);

        int typeIndex = 0;
        for (int i = 0; i < subgoalMax; i++) {
            subgoalProgress[i] = 0;
            subgoalActive[i] = true;
            subgoalTypes[i] = null;
            subgoalCounts[i] = 0;
            randomTypes[i] = typeList[typeIndex++];
        }

    }

    /// <summary>
    /// pupType is the type the subgoal asks for, and classType is the one that fired. Strict mode
    /// treats RocketX and RocketY as the same and otherwise needs an exact match. Loose mode
    /// accepts any member of the same family, and a bomb subgoal also accepts RocketTriple.
    /// Example: a Bomb class subgoal counts a RocketTriple, but a Rocket subgoal does not count a
    /// Bomb.
    /// </summary>
    bool matchesPowerupClass (
        MatchShapeModel.PowerupType pupType, 
        MatchShapeModel.PowerupType classType,
        bool strict = false) {

        if (strict) {
            switch (pupType) {
                case (MatchShapeModel.PowerupType.RocketX):
                case (MatchShapeModel.PowerupType.RocketY): {
                        return classType == MatchShapeModel.PowerupType.RocketX 
                        || classType == MatchShapeModel.PowerupType.RocketY;
                    }
                default: {
                        return pupType == classType;
                    }
            }
        } else {
            switch (pupType) {
                case (MatchShapeModel.PowerupType.RocketX):
                case (MatchShapeModel.PowerupType.RocketY):
                case (MatchShapeModel.PowerupType.RocketDouble):
                case (MatchShapeModel.PowerupType.RocketTriple): {
                        return classType == MatchShapeModel.PowerupType.RocketX
                            || classType == MatchShapeModel.PowerupType.RocketY
                            || classType == MatchShapeModel.PowerupType.RocketDouble
                            || classType == MatchShapeModel.PowerupType.RocketTriple;
                    }
                case (MatchShapeModel.PowerupType.Bomb):
                case (MatchShapeModel.PowerupType.DoubleBomb): {
                        return classType == MatchShapeModel.PowerupType.RocketTriple
                            || classType == MatchShapeModel.PowerupType.Bomb
                            || classType == MatchShapeModel.PowerupType.DoubleBomb;
                    }
                case (MatchShapeModel.PowerupType.Spinner):
                case (MatchShapeModel.PowerupType.SpinnerBomb):
                case (MatchShapeModel.PowerupType.SpinnerRocket):
                case (MatchShapeModel.PowerupType.DoubleSpinner): {
                        return classType == MatchShapeModel.PowerupType.Spinner
                            || classType == MatchShapeModel.PowerupType.SpinnerBomb
                            || classType == MatchShapeModel.PowerupType.SpinnerRocket
                            || classType == MatchShapeModel.PowerupType.DoubleSpinner;
                    }
                default: {
                        return false;
                    }
            }
        }
    }

    /// <summary>
    /// Counts powerups for Powerup subgoals, matched strictly, and for PowerupClass subgoals,
    /// matched loosely. A subgoal blocked by another goal counts only once that goal is complete.
    /// The cap is read from getCount directly, and subgoalActive is not consulted here.
    /// </summary>
    public void trackPowerup(MatchShapeModel.PowerupType powerupType, Vector3 pos) {
        int goalMax = model.subgoals.Length;
        for (int i = 0; i < goalMax; i++) {
            bool tracker = !model.subgoals[i].blockedByOtherGoal
                || isSubgoalComplete(model.subgoals[i].blockingGoal);
            if (tracker) {
                bool eqPowerUp = model.subgoals[i].type == 
                    MatchGoalModel.Type.Powerup;
                bool eqPowerClass = model.subgoals[i].type == 
                    MatchGoalModel.Type.PowerupClass;
                if ((eqPowerUp || eqPowerClass) && matchesPowerupClass(
                    model.subgoals[i].powerupType, powerupType, eqPowerUp)) {
                    int countLimit = model.subgoals[i].getCount();
                    if (subgoalProgress[i] < countLimit) {
                        subgoalProgress[i]++;
                        scoreDelegate.scoreObjective(i, 1, pos,
                            model.subgoals[i].scoreType);
                        // The guard above stops progress at the cap, so completion is reported
                        // only once.
                        if (subgoalProgress[i] >= countLimit) {
                            scoreDelegate.scoreSubgoalComplete(i, subgoalActiveSum, pos);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each overlay break counts once toward every unblocked BreakOverlay subgoal until its target
    /// is met. The pop sound plays only when a break is counted.
    /// </summary>
    public void trackBroken (Vector3 pos, MatchGridOverlay overlay) {
        int goalMax = model.subgoals.Length;
        for (int i = 0; i < goalMax; i++) {
            bool tracker = !model.subgoals[i].blockedByOtherGoal
                || isSubgoalComplete(model.subgoals[i].blockingGoal);
            if (tracker) {
                MatchGoalModel.Type type = model.subgoals[i].type;
                if (type == MatchGoalModel.Type.BreakOverlay) {
                    int countLimit = getSubgoalCount(i);
                    if (subgoalProgress[i] < countLimit) {
                        subgoalProgress[i]++;
                        scoreDelegate.scoreObjective(i, 1, pos,
                            model.subgoals[i].scoreType);
                        if (subgoalProgress[i] >= countLimit) {
                            scoreDelegate.scoreSubgoalComplete(i, subgoalActiveSum, pos);
                        }
                        audioModel.PlayButNotTooMuch(audioModel.objectiveOverlayPop, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Any call counts toward each active, unblocked BreakAny subgoal. The tile is not compared and
    /// is only passed on to the delegate.
    /// </summary>
    public void trackBroken(Vector3 pos, MatchShapeModel tile) {
        int goalMax = model.subgoals.Length;
        for (int i = 0; i < goalMax; i++) {
            if (subgoalActive[i]) {
                bool tracker = !model.subgoals[i].blockedByOtherGoal || isSubgoalComplete(model.subgoals[i].blockingGoal);
                if (tracker) {
                    MatchGoalModel.Type type = model.subgoals[i].type;
                    if (type == MatchGoalModel.Type.BreakAny) {
                        int countLimit = getSubgoalCount(i);
                        if (subgoalProgress[i] < countLimit) {
                            subgoalProgress[i]++;
                            scoreDelegate.scoreObjective(i, 1, pos,
                                model.subgoals[i].scoreType, tile);
                            if (subgoalProgress[i] >= countLimit) {
                                scoreDelegate.scoreSubgoalComplete(i, subgoalActiveSum, pos);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when no instance has been registered through setModel.
    /// </summary>
    public static void TrackCollect (Vector3 pos, MatchShapeModel tile) {
        if (Instance == null) {
            return;
        }
        Instance.trackCollect(pos, tile);
    }

    /// <summary>
    /// The tile's sound plays before any goal checks, whether or not the tile counts. Collect
    /// subgoals stop at their target and report completion once. Accumulate subgoals have no cap
    /// and never report completion.
    /// </summary>
    public void trackCollect (Vector3 pos, MatchShapeModel tile) {

        AudioSource sample = audioModel.getSampleForTile(tile);
        if (sample != null) {
            audioModel.PlayButNotTooMuch(sample, true);
        }

        int goalMax = model.subgoals.Length;
        for (int i = 0; i < goalMax; i++) {
            if (subgoalActive[i]) {
                bool tracker = !model.subgoals[i].blockedByOtherGoal
                    || isSubgoalComplete(model.subgoals[i].blockingGoal);
                if (tracker) { 
                    MatchShapeModel trackTile = subgoalTypes[i];
                    // Compared against the damaged form of the goal tile, because collected tiles
                    // are matched in that form.
                    if (trackTile != null && trackTile.swapOnDamage != null) {
                        trackTile = trackTile.swapOnDamage;
                    }
                    switch (model.subgoals[i].type) {
                        case (MatchGoalModel.Type.CollectSpecificTile): {
                                // Specific subgoals match by model reference, while random ones
                                // match by tile type.
                                if (tile == trackTile) {
                                    int countLimit = getSubgoalCount(i);
                                    if (subgoalProgress[i] < countLimit) {
                                        subgoalProgress[i]++;
                                        scoreDelegate.scoreObjective(i, 1, pos,
                                            model.subgoals[i].scoreType, tile);
                                        if (subgoalProgress[i] >= countLimit) {
                                            scoreDelegate.scoreSubgoalComplete(i, subgoalActiveSum, pos);
                                        }
                                    }
                                }
                            } break;
                        case (MatchGoalModel.Type.AccumulateSpecificTile): {
                                if (tile == trackTile) {
                                    subgoalProgress[i]++;
                                    scoreDelegate.scoreObjective(i, 1, pos,
                                        model.subgoals[i].scoreType, tile);
                                }
                            } break;
                        case (MatchGoalModel.Type.CollectRandomTile): {
                                if (tile.type == randomTypes[i]) {
                                    int countLimit = model.subgoals[i].getCount();
                                    if (subgoalProgress[i] < countLimit) {
                                        subgoalProgress[i]++;
                                        scoreDelegate.scoreObjective(i, 1, pos,
                                            model.subgoals[i].scoreType, tile);
                                        if (subgoalProgress[i] >= countLimit) {
                                            scoreDelegate.scoreSubgoalComplete(i, subgoalActiveSum, pos);
                                        }
                                    }
                                }
                            } break;
                        case (MatchGoalModel.Type.AccumulateRandomTile): {
                                if (tile.type == randomTypes[i]) {
                                    subgoalProgress[i]++;
                                    scoreDelegate.scoreObjective(i, 1, pos,
                                        model.subgoals[i].scoreType, tile);
                                }
                            } break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same matching as trackCollect. It returns true when the tile would still advance a
    /// Collect subgoal below its target or any Accumulate subgoal.
    /// </summary>
    public bool isActiveGoalTile(MatchShapeModel tile) {
        int goalMax = model.subgoals.Length;
        for (int i = 0; i < goalMax; i++) {
            if (subgoalActive[i]) {
                bool tracker = !model.subgoals[i].blockedByOtherGoal || isSubgoalComplete(model.subgoals[i].blockingGoal);
                if (tracker) {
                    MatchShapeModel trackTile = subgoalTypes[i];
                    if (trackTile != null && trackTile.swapOnDamage != null) {
                        trackTile = trackTile.swapOnDamage;
                    }
                    switch (model.subgoals[i].type) {
                        case (MatchGoalModel.Type.CollectSpecificTile): {
                                if (tile == trackTile && subgoalProgress[i] < getSubgoalCount(i)) {
                                    return true;
                                }
                            }
                            break;
                        case (MatchGoalModel.Type.AccumulateSpecificTile): {
                                if (tile == trackTile) {
                                    return true;
                                }
                            }
                            break;
                        case (MatchGoalModel.Type.CollectRandomTile): {
                                if (tile.type == randomTypes[i]) {
                                    int countLimit = model.subgoals[i].getCount();
                                    if (subgoalProgress[i] < countLimit) {
                                        return true;
                                    }
                                }
                            }
                            break;
                        case (MatchGoalModel.Type.AccumulateRandomTile): {
                                if (tile.type == randomTypes[i]) {
                                    return true;
                                }
                            }
                            break;
                    }
                }
            }
        }
        return false;
    }


    // if false, intercept and create a new tile
    public bool trackSpawnedTile(Vector3 pos, MatchShapeModel tile) {
        // The method returns at the first unblocked SpawnTile subgoal whose tile type matches. It
        // returns true if the spawn was counted and false once that subgoal's target is already
        // met. A tile that no SpawnTile subgoal matches returns true.
        int goalMax = model.subgoals.Length;
        for (int i = 0; i < goalMax; i++) {
            bool tracker = !model.subgoals[i].blockedByOtherGoal || isSubgoalComplete(model.subgoals[i].blockingGoal);
            if (tracker) { 
                MatchGoalModel.Type type = model.subgoals[i].type;
                if (type == MatchGoalModel.Type.SpawnTile && tile.type == model.subgoals[i].tileType) {
                    int countLimit = getSubgoalCount(i); 
                    if (subgoalProgress[i] < countLimit) {
                        subgoalProgress[i]++;
                        scoreDelegate.scoreObjective(i, 1, pos,
                            model.subgoals[i].scoreType, tile);
                        if (subgoalProgress[i] >= countLimit) {
                            scoreDelegate.scoreSubgoalComplete(i, subgoalActiveSum, pos);
                            // Reaching the target switches off the grid's tile spawners, so no
                            // further goal tiles appear.
                            gameGrid.deactivateTileSpawers();
                        }
                        audioModel.PlayButNotTooMuch(audioModel.objectiveTileSpawned, true);
                        return true;
                    } else {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// For each Specific or BreakAny subgoal whose tile creeps, progress returns to 0. The target
    /// is recounted from the grid and written back to objectiveCounts, and the delegate is told of
    /// a step of -1. typIndx advances exactly as objIndex does in setupTileCounts, so each subgoal
    /// reads its own objective's entry.
    /// </summary>
    public void trackCreeperSpawn(MatchGameGrid grid) {
        int typIndx = 0;
        int max = model.subgoals.Length;
        for (int i = 0; i < max; i++) {
            switch (model.subgoals[i].type) {
                case (MatchGoalModel.Type.CollectSpecificTile): 
                case (MatchGoalModel.Type.BreakAny): 
                case (MatchGoalModel.Type.AccumulateSpecificTile): {
                        if (subgoalTypes[i] != null && subgoalTypes[i].willCreep) {
                            subgoalProgress[i] = Mathf.Max(0, subgoalProgress[i] - 1);
                            subgoalProgress[i] = 0;
                            subgoalCounts[i] = grid.countAllCreepers(objectiveCounts[typIndx]);
                            objectiveCounts[typIndx] = subgoalCounts[i];
                            audioModel.PlayButNotTooMuch(audioModel.objectiveCreeperCreep, true);
                            scoreDelegate.scoreObjective(i, -1, Vector3.zero,
                                model.subgoals[i].scoreType);
                        }
                        if (model.subgoals[i].type == MatchGoalModel.Type.BreakAny
                            || model.subgoals[i].tileType == MatchShapeModel.Type.ObjectiveBlock) {
                            typIndx++;
                        }
                    }
                    break;
                default: {

                    }
                    break;
            }
        }
    }

    /// <summary>
    /// A limit of zero or less means no time limit. Example: a limit of 60 is reached at exactly 60
    /// elapsed.
    /// </summary>
    public bool timeElapsed (float elapsedTime) {
        return model.timeLimit > 0f && elapsedTime >= model.timeLimit;
    }

    /// <summary>
    /// A move limit of zero or less means moves never run out. Example: a limit of 20 is reached at
    /// 20 moves.
    /// </summary>
    public bool isOutOfMoves (int moves) {
        int maxMoves = model.getMoveLimit();
        return maxMoves > 0 && moves >= maxMoves;
    }

    /// <summary>
    /// Subgoals are checked in order. An Accumulate subgoal ends the goal when moves are out, but
    /// only if every subgoal before it is complete. Example: [Collect unfinished, Accumulate] with
    /// moves out returns false at the first subgoal. Accumulate subgoals are never complete on
    /// their own, so without a move limit a goal containing one does not finish here.
    /// </summary>
    public bool isComplete(int moves) {
        int max = model.subgoals.Length;
        for (int i = 0; i < max; i++) {
            if (model.subgoals[i].type == MatchGoalModel.Type.AccumulateRandomTile ||
                model.subgoals[i].type == MatchGoalModel.Type.AccumulateSpecificTile) {
                if (isOutOfMoves(moves)) {
                    return true;
                }
            }
            if (!isSubgoalComplete(i)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Inactive subgoals count as complete. A target of 0 counts as complete before any progress is
    /// made.
    /// </summary>
    public bool isSubgoalComplete (int which) {
        if (!subgoalActive[which]) {
            return true;
        }
        if (model.subgoals[which].type == MatchGoalModel.Type.AccumulateRandomTile || 
            model.subgoals[which].type == MatchGoalModel.Type.AccumulateSpecificTile) {
            return false;
        }
        int toProgress = getSubgoalCount(which);
        return toProgress <= subgoalProgress[which];
    }

    /// <summary>
    /// Accumulate subgoals have no fixed target, so their current progress is returned as the
    /// count.
    /// </summary>
    public int getSubgoalCount(int which) {
        if (model.subgoals[which].type == MatchGoalModel.Type.AccumulateRandomTile ||
            model.subgoals[which].type == MatchGoalModel.Type.AccumulateSpecificTile) {
            return subgoalProgress[which];
        } else {
            return subgoalCounts[which];
        }
    }

}
