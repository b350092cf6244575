/*
 * Drives the in-match goal panel: show reads a MatchGoalInstance, picks a sprite and target count
 * for each active subgoal, and fills both the per-slot subgoal views and the pregame view, while
 * the moves label shows what is left of the move limit. After show has stored the instance,
 * updateMoves, updateGoal and updateGoalSprites refresh counts, done state and objective sprites
 * from it. animateTileToGoal flies a pooled tile image along a Bezier path from the board to a
 * goal slot in a coroutine, then plays a bump and an optional burst effect there. Slot 0 of
 * subgoalViews is switched between three alternative views depending on the first subgoal's kind.
 */
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;
using System;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class MatchGoalView : MonoBehaviour
{
    [FoldoutGroup("Refs")]
    public MatchPregameGoalView pregameView;

    [FoldoutGroup("Refs")]
    public MatchGoalTipView tipView;

    [FoldoutGroup("Refs")]
    public MatchSubgoalView[] subgoalViews;

    /// <summary>
    /// First-slot variants: Basic for a single sprite, Pupop when the subgoal has a before and an
    /// after sprite, Combo for combined powerup goals; show hides the ones not in use.
    /// </summary>
    [FoldoutGroup("Refs")]
    public MatchSubgoalView subgoalView1Basic;

    [FoldoutGroup("Refs")]
    public MatchSubgoalView subgoalView1Combo;


    [FoldoutGroup("Refs")]
    public MatchSubgoalView subgoalView1Pupop;


    [FoldoutGroup("Refs")]
    public Sprite[] shapeSprites;

    [FoldoutGroup("Refs")]
    public GameObject parentMoves;

    [FoldoutGroup("Refs")]
    public TMP_Text labelMoves;

    [FoldoutGroup("Refs")]
    public GameObject prefabTileCollected;

    [FoldoutGroup("Refs")]
    public GameObject prefabTileCollectFinishFX;

    [FoldoutGroup("Refs")]
    public Transform animParent;

#region  Animation Fields
    [FoldoutGroup("Animation")]
    public AnimationCurve unblockScaleCurve;
    [FoldoutGroup("Animation")]
    public float unblockScaleTime = 1.0f;
    [FoldoutGroup("Animation")]
    public Anims.Modes unblockScaleMode = Anims.Modes.Spring;


    /// <summary>
    /// Master switch for flying tiles; the overlay and spawner switches only turn off the flight
    /// for BreakOverlay and SpawnTile subgoals, which then get just the bump at the goal.
    /// </summary>
    [Title("Goal Collection")]
    [FoldoutGroup("Animation")]
    public bool performGoalTileAnimations = true;
    [FoldoutGroup("Animation")]
    public bool performGoalTileAnimationOverlay = true;
    [FoldoutGroup("Animation")]
    public bool performGoalTileAnimationSpawner = true;
    /// <summary>
    /// The bottom offset bends the path out of its start point and the top offset bends it into the
    /// goal; each is a vector at the given angle from straight up with the given length.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float goalTopSplineOffsetDist = 150.0f;
    [FoldoutGroup("Animation")]
    public float goalTopSplineOffsetAng = 45.0f;
    [FoldoutGroup("Animation")]
    public float goalBotSplineOffsetDist = 150.0f;
    [FoldoutGroup("Animation")]
    public float goalBotSplineOffsetAng = 45.0f;
    /// <summary>
    /// Flight time is interpolated from path length: with the defaults, a path of 400 units or less
    /// takes 0.55 s and one of 800 or more takes 0.85 s.
    /// </summary>
    [FoldoutGroup("Animation")]
    public Vector2 pathMoveTimeRange = new Vector2(0.55f, 0.85f);
    [FoldoutGroup("Animation")]
    public Vector2 pathMoveDistRange = new Vector2(400.0f, 800.0f);
    [FoldoutGroup("Animation")]
    public Anims.Modes pathMoveMode = Anims.Modes.EaseIn;
    /// <summary>
    /// Sampled on linear flight time, unlike the position, which follows pathMoveMode.
    /// </summary>
    [FoldoutGroup("Animation")]
    public AnimationCurve pathScaleCurve;

#endregion


    [FoldoutGroup("Powerups")]
    [HorizontalGroup("Powerups/Basics")]
    [BoxGroup("Powerups/Basics/Overlay")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite breakOverlaySprite;


    [BoxGroup("Powerups/Basics/Break Any")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite breakAnySprite;


    [HorizontalGroup("Powerups/Sprites0")]
    [BoxGroup("Powerups/Sprites0/Rocket X")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteRocketX;


    [BoxGroup("Powerups/Sprites0/Rocket Y")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteRocketY;



    [BoxGroup("Powerups/Sprites0/Bomb")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteBomb;


    [BoxGroup("Powerups/Sprites0/Spin")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteSpinner;


    [HorizontalGroup("Powerups/Sprites1")]
    [BoxGroup("Powerups/Sprites1/Double Rocket")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteDoubleRocket;


    [BoxGroup("Powerups/Sprites1/Triple Rocket")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteTripleRocket;


    [BoxGroup("Powerups/Sprites1/Double Bomb")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteDoubleBomb;



    [HorizontalGroup("Powerups/Sprites2")]
    [BoxGroup("Powerups/Sprites2/SpinRocket")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteSpinRocket;


    [BoxGroup("Powerups/Sprites2/SpinBomb")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteSpinBomb;


    [BoxGroup("Powerups/Sprites2/SpinSpin")]
    [PreviewField(height:60, Alignment = ObjectFieldAlignment.Center)]
    [HideLabel]
    public Sprite powerupSpriteSpinSpin;

    /// <summary>
    /// Set by show; updateMoves, updateGoal, updateGoalSprites, showTip and animateTileToGoal all
    /// read it, so show must run first.
    /// </summary>
    MatchGoalInstance inst;

    PrefabPool prefabPool;

    //-----------------------
    // MonoBehaviour Funcs
    //-----------------------
    void Awake ()
    {
        // Pooled objects live under animParent; four of each prefab are made up front so the first
        // collections do not have to instantiate.
        prefabPool = new PrefabPool(animParent);
        prefabPool.warmup(prefabTileCollected, 4);
        prefabPool.warmup(prefabTileCollectFinishFX, 4);
    }

    /// <summary>
    /// Fills the first-slot combo view and the pregame view with the two powerups that make up a
    /// combined powerup plus the result sprite; unlisted types pass nulls. The count always comes
    /// from subgoal 0, since the combo variant exists only for the first slot.
    /// </summary>
    void showCombo( MatchShapeModel.PowerupType type )
    {
        Sprite first,second,combined;

        switch (type)
        {
            case MatchShapeModel.PowerupType.RocketDouble:
                first = powerupSpriteRocketX;
                second = powerupSpriteRocketY;
                combined = powerupSpriteDoubleRocket;
            break;

            case MatchShapeModel.PowerupType.RocketTriple:
                first = powerupSpriteRocketX;
                second = powerupSpriteBomb;
                combined = powerupSpriteTripleRocket;
            break;

            case MatchShapeModel.PowerupType.DoubleBomb:
                first = powerupSpriteBomb;
                second = powerupSpriteBomb;
                combined = powerupSpriteDoubleBomb;
            break;


            case MatchShapeModel.PowerupType.SpinnerRocket:
                first = powerupSpriteRocketX;
                second = powerupSpriteSpinner;
                combined = powerupSpriteSpinRocket;
            break;

            case MatchShapeModel.PowerupType.SpinnerBomb:
                first = powerupSpriteBomb;
                second = powerupSpriteSpinner;
                combined = powerupSpriteSpinBomb;
            break;

            case MatchShapeModel.PowerupType.DoubleSpinner:
                first = powerupSpriteSpinner;
                second = powerupSpriteSpinner;
                combined = powerupSpriteSpinSpin;
            break;

            default:
                first=null;
                second=null;
                combined=null;
            break;
        }

        int cnt = inst.getSubgoalCount(0);
        subgoalView1Combo.showCombo(first, second, combined, cnt);
        pregameView.showCombo( type, first, second, combined, cnt );
    }

    //-----------------------
    // MatchGoalView Funcs
    //-----------------------
    public void show(MatchGoalInstance newInstance)
    {
        // Keeps the instance for the update methods and clears the pregame view before subgoals
        // are added to it one by one.
        inst = newInstance;
        MatchGoalModel mdl = inst.model;

        pregameView.hideAll();

        //-----------------------
        // Moves
        //-----------------------
        if (mdl.getMoveLimit() > 0)
        {
            // With a move limit the counter starts at the full limit, since updateMoves(0) shows
            // limit minus zero; without one the whole moves block is hidden.
            parentMoves.Activate();
            updateMoves(0);
        }
        else
        {
            parentMoves.Deactivate();
        }

        //-----------------------
        // Goals
        //-----------------------
        int numInactive = 0;
        // numInactive counts the subgoals that took an objective model in the overrides step and
        // serves as the running index into objectiveModels.
        int numGoals = mdl.subgoals.Length;
        for (int i = 0; i!=numGoals; ++i)
        {
            // Inactive subgoals keep their slot hidden and get no pregame entry.
            if ( !inst.subgoalActive[i] )
            {
                subgoalViews[i].hide();
                continue;
            }

            // Before is the main goal sprite, After a second sprite for the slot view, and Swap a
            // second sprite for the pregame view; combo goals leave all three null and go through
            // showCombo.
            Sprite pregameSpriteBefore = null;
            Sprite pregameSpriteAfter = null;
            Sprite pregameSpriteSwap = null;
            bool pregameCombo = false;
            MatchShapeModel pregameShapeModel = null;

            MatchGoalModel.Type type = mdl.subgoals[i].type;

            switch (type)
            {
                case MatchGoalModel.Type.CollectRandomTile:
                case MatchGoalModel.Type.AccumulateRandomTile:
                    // Random-tile goals use the tile type rolled for this instance rather than one
                    // from the model.
                    int randType = (int)inst.randomTypes[i];
                    pregameShapeModel = MatchTileSpawner.instance.getModel(randType);
                    if ( pregameShapeModel != null )
                        pregameSpriteBefore = pregameShapeModel.goalSprite;
                break;

                case MatchGoalModel.Type.CollectSpecificTile:
                case MatchGoalModel.Type.AccumulateSpecificTile:
                    MatchShapeModel.Type specific = mdl.subgoals[i].tileType;
                    pregameShapeModel = MatchTileSpawner.instance.getModel( specific );
                    if ( pregameShapeModel != null )
                    {
                        if ( pregameShapeModel.swapOnDamage != null )
                        pregameSpriteBefore = pregameShapeModel.swapOnDamage.goalSprite;
                        else
                            pregameSpriteBefore = pregameShapeModel.goalSprite;

                        pregameSpriteBefore = pregameShapeModel.goalSprite;
                    }
                break;

                case MatchGoalModel.Type.SpawnTile:
                    // A SpawnerBlock model, when present, gives the spawner as the goal sprite and
                    // the tile it spawns as the pregame swap sprite; otherwise the subgoal's own
                    // tile type supplies the sprite.
                    MatchShapeModel modelSpawner = MatchTileSpawner.instance.getModel( MatchShapeModel.Type.SpawnerBlock );
                    if ( modelSpawner != null )
                    {
                        pregameSpriteBefore = modelSpawner.goalSprite;
                        pregameSpriteSwap = modelSpawner.spawnOnDamage.goalSprite;
                    }
                    else
                    {
                        MatchShapeModel.Type specifiSpawn = mdl.subgoals[i].tileType;
                        pregameShapeModel = MatchTileSpawner.instance.getModel( specifiSpawn );
                        if ( pregameShapeModel != null )
                            pregameSpriteBefore = pregameShapeModel.goalSprite;
                    }
                    
                break;

                case MatchGoalModel.Type.PowerupClass:
                    // PowerupClass groups powerup types into families, with 1, 2 and 3 mapped to
                    // the single rocket, bomb and spinner sprites; any other result shows no
                    // sprite.
                    switch ( MatchShapeModel.PowerupClass( mdl.subgoals[i].powerupType, false ) )
                    {
                        case 1: //rocket
                            pregameSpriteBefore = powerupSpriteRocketX;
                        break;

                        case 2: //bomb
                            pregameSpriteBefore = powerupSpriteBomb;
                        break;

                        case 3: //spinner
                            pregameSpriteBefore = powerupSpriteSpinner;
                        break;

                        default:
                            pregameSpriteBefore = null;
                        break;
                    }
                break;

                case MatchGoalModel.Type.Powerup:
                    switch ( mdl.subgoals[i].powerupType )
                    {
                        case MatchShapeModel.PowerupType.RocketX:
                            pregameSpriteBefore = powerupSpriteRocketX;
                        break;

                        case MatchShapeModel.PowerupType.RocketY:
                            pregameSpriteBefore = powerupSpriteRocketY;
                        break;

                        case MatchShapeModel.PowerupType.Bomb:
                            pregameSpriteBefore = powerupSpriteBomb;
                        break;

                        case MatchShapeModel.PowerupType.Spinner:
                            pregameSpriteBefore = powerupSpriteSpinner;
                        break;

                        case MatchShapeModel.PowerupType.RocketDouble:
                        case MatchShapeModel.PowerupType.RocketTriple:
                        case MatchShapeModel.PowerupType.DoubleBomb:
                        case MatchShapeModel.PowerupType.SpinnerBomb:
                        case MatchShapeModel.PowerupType.SpinnerRocket:
                        case MatchShapeModel.PowerupType.DoubleSpinner:
                            // Combined powerups get no single sprite here; the flag routes them to
                            // showCombo below.
                            pregameCombo = true;
                        break;


                        default:
                            pregameSpriteBefore = null;
                        break;
                    }
                break;

                case MatchGoalModel.Type.BreakAny:
                    pregameSpriteBefore = breakAnySprite;
                break;

                case MatchGoalModel.Type.BreakOverlay:
                    pregameSpriteBefore = breakOverlaySprite;
                break;
            }

//-----------------------
// Overrides
//-----------------------
            if ( inst.objectiveModels != null )
            {
                // When the instance carries objective models, BreakAny goals and objective-block
                // collect or accumulate goals take their sprites from them in order of appearance:
                // for subgoals CollectRandomTile, BreakAny, CollectSpecificTile on ObjectiveBlock,
                // the second uses objectiveModels[0] and the third objectiveModels[1].
                if ( mdl.subgoals[i].type == MatchGoalModel.Type.BreakAny ||
                    ( ( mdl.subgoals[i].type == MatchGoalModel.Type.CollectSpecificTile ||
                        mdl.subgoals[i].type == MatchGoalModel.Type.AccumulateSpecificTile )
                        && mdl.subgoals[i].tileType == MatchShapeModel.Type.ObjectiveBlock ))
                {
                    MatchShapeModel specificModel = inst.objectiveModels[numInactive];
                    pregameSpriteBefore = specificModel.goalSprite;
                    // After and Swap become the damaged-state sprite when the model swaps on
                    // damage, otherwise null, and a null After later selects the Basic first-slot
                    // view over Pupop.
                    pregameSpriteAfter = (specificModel.swapOnDamage != null) ? specificModel.swapOnDamage.goalSprite : null;
                    pregameSpriteSwap = pregameSpriteAfter;
                    
                    numInactive++;
                }
            }

//-----------------------
// Show
//-----------------------

            if ( pregameCombo )
            {
                // The combo view takes slot 0 and the other two first-slot variants are hidden.
                subgoalView1Basic.hide();
                subgoalView1Pupop.hide();

                subgoalViews[0] = subgoalView1Combo;
                showCombo( mdl.subgoals[i].powerupType );
            }
            else
            {
                // For the first subgoal an After sprite selects the Pupop variant, otherwise
                // Basic; the combo variant and the unused one are hidden.
                if ( i == 0 )
                {
                    subgoalView1Combo.hide();
                    subgoalViews[0] = subgoalView1Basic;

                    if ( pregameSpriteAfter != null )
                    {
                        subgoalViews[0] = subgoalView1Pupop;
                        subgoalView1Basic.hide();
                    }
                    else
                    {
                        subgoalViews[0] = subgoalView1Basic;
                        subgoalView1Pupop.hide();
                    }

                }
                
                // The slot view and the pregame view get the same target count; the pregame view
                // also gets the subgoal's type, powerup type, model and the swap sprite.
                int cnt = inst.getSubgoalCount(i);
                subgoalViews[i].show(pregameSpriteBefore, pregameSpriteAfter, cnt);
                pregameView.show( i, mdl.subgoals[i].type, mdl.subgoals[i].powerupType, inst.subgoalTypes[i], cnt, pregameSpriteBefore, pregameSpriteSwap );
            }
            
        }

        //-----------------------
        // Disable other sprites
        //-----------------------
        int numOther = subgoalViews.Length;

        // Slots past the subgoal count are hidden; with four slot views and two subgoals, slots 2
        // and 3 are hidden.
        for ( int i = numGoals; i<numOther; ++i )
        {
            subgoalViews[i].hide();
        }
    }

    public void updateMoves(int moves)
    {
        // The label shows the moves left, so a limit of 25 with 3 moves used gives 22,
        // comma-grouped for large values; without a limit the label is left as is because show hid
        // its block.
        int limit = inst.model.getMoveLimit();
        if (limit > 0)
        {
            labelMoves.text = Formatter.commaSep(limit-moves);
        }
    }

    /// <summary>
    /// Refreshes counts and objective sprites for the active subgoals without rebuilding the views.
    /// </summary>
    public void updateGoalSprites()
    {
        int numGoals = inst.model.subgoals.Length;
        for ( int i = 0; i!=numGoals; ++i )
        {
            if ( !inst.subgoalActive[i] )
            {
                continue;
            }
            // Powerup and PowerupClass slots keep the count set by show or showCombo and are not
            // refreshed here.
            MatchGoalModel.Type goalType = inst.model.subgoals[i].type;

            //update the count
            if(!(goalType == MatchGoalModel.Type.Powerup ||
                        goalType == MatchGoalModel.Type.PowerupClass))
            {
                subgoalViews[i].updateCount( inst.getSubgoalCount( i ) );
            }

            //update the sprite
            if ( inst.objectiveModels != null )
            {
                if ( inst.model.subgoals[i].type == MatchGoalModel.Type.BreakAny ||
                    ( inst.model.subgoals[i].type == MatchGoalModel.Type.CollectSpecificTile ||
                        inst.model.subgoals[i].type == MatchGoalModel.Type.AccumulateSpecificTile )
                        && inst.model.subgoals[i].tileType == MatchShapeModel.Type.ObjectiveBlock )
                {
                    // Here the sprite comes from the instance's per-subgoal model rather than from
                    // objectiveModels by running index as in show; the second sprite is the
                    // damaged state or null.
                    MatchShapeModel modelI = inst.subgoalTypes[i];
                    Sprite spriteI = (modelI.swapOnDamage != null) ? modelI.swapOnDamage.goalSprite : null;
                    
                    subgoalViews[i].updateSprite( modelI.goalSprite, spriteI );
                }
            }
        }
    }

    /// <summary>
    /// Turns progress into display: most goals count down to zero and then switch to done, while
    /// AccumulateRandomTile shows the raw progress counting up.
    /// </summary>
    public void updateGoal()
    {
        int numGoals = inst.model.subgoals.Length;
        for ( int i = 0; i!=numGoals; ++i )
        {
            if ( !inst.subgoalActive[i] )
            {
                continue;
            }

            if ( inst.model.subgoals[i].type == MatchGoalModel.Type.AccumulateRandomTile )
            {
                subgoalViews[i].updateCount( inst.subgoalProgress[i] );
                continue;
            }

            int max = inst.getSubgoalCount(i);
            
            if (inst.subgoalProgress[i] >= max)
            {
                subgoalViews[i].setDone(true);
            }
            else
            {
                subgoalViews[i].setDone(false);
                // With a target of 10 and progress of 7, the slot shows 3.
                int remainder = max - inst.subgoalProgress[i];
                subgoalViews[i].updateCount(remainder);
            }
        }
    }

    public Vector3 getMovePosition()
    {
        return labelMoves.transform.position;
    }

    /// <summary>
    /// Index -1 stands for the panel itself; any other index outside subgoalViews yields zero and
    /// false.
    /// </summary>
    public bool getGoalPosition(int which, out Vector3 pos)
    {
        if (subgoalViews.isValidIndex(which))
        {
            pos = subgoalViews[which].getGoalPosition();
            return true;
        }
        else if (which == -1)
        {
            pos = this.transform.position;
            return true;
        }

        pos = Vector3.zero;
        return false;
    }

    public void showTip()
    {
        // Plays the tap sound, then activates the pregame view before showing tips in it.
        inst.audioModel.Play(inst.audioModel.buttonTapped);
        pregameView.gameObject.Activate();
        pregameView.showTips();
    }

    /// <summary>
    /// Sends a collected tile's image from its world position to goal slot which. Invalid slots do
    /// nothing; tiles flagged blockGoalAnimation, and overlay or spawner goals whose flight switch
    /// is off, skip the flight and bump the slot right away.
    /// </summary>
    public void animateTileToGoal( int which, MatchShapeModel tileModel, Vector3 worldPos )
    {
        if ( performGoalTileAnimations == false )
        {
            return;
        }

        if (!subgoalViews.isValidIndex(which))
            return;

        if ( tileModel != null && tileModel.blockGoalAnimation == true )
        {
            spawnTileCollectFX(subgoalViews[which].transform.position, which);
            return;
        }

        MatchGoalModel.SubGoal goal = inst.model.subgoals[which];
        if ( goal.type == MatchGoalModel.Type.BreakOverlay && performGoalTileAnimationOverlay == false )
        {
            spawnTileCollectFX(subgoalViews[which].transform.position, which);
            return;
        }

        if ( goal.type == MatchGoalModel.Type.SpawnTile && performGoalTileAnimationSpawner == false )
        {
            spawnTileCollectFX(subgoalViews[which].transform.position, which);
            return;
        }

        // The flying tile copies the slot's current sprite, so it matches the goal icon rather
        // than the board tile.
        Sprite sprite = subgoalViews[which].getSprite();

        GameObject goTile = prefabPool.getInstance(prefabTileCollected);
        goTile.transform.position = worldPos;
        Image imgTile = goTile.GetComponentInChildren<Image>();
        imgTile.sprite = sprite;

        StartCoroutine(animateToGoal(goTile, which));
    }

    /// <summary>
    /// The burst prefab is spawned only when one is assigned and the slot accepts it through
    /// tryToShowBumpFX; the bump animation runs in every case.
    /// </summary>
    void spawnTileCollectFX( Vector3 pos, int which)
    {
        if ((prefabTileCollectFinishFX != null) && subgoalViews[which].tryToShowBumpFX())
        {
            GameObject goFX = prefabPool.getInstance(prefabTileCollectFinishFX);
            goFX.transform.position = pos;
        }

        subgoalViews[which].animateBump();
    }

    IEnumerator animateToGoal(GameObject go, int which)
    {
        Transform tf = go.transform;
        Vector3 startPos = tf.position;
        Vector3 endPos = subgoalViews[which].transform.position;

        BezierSpline movePath = go.GetComponentInChildren<BezierSpline>();
        // The spline is taken off the tile so that moving the tile along the path does not drag
        // the path's points with it.
        movePath.transform.SetParent(animParent);
        movePath.transform.position = Vector3.zero;

        Vector3 ctrlPos = startPos;
        Vector3 ctrlPos2 = endPos;

        float angRadTop = Mathf.Deg2Rad * goalTopSplineOffsetAng;
        float angRadBot = Mathf.Deg2Rad * goalBotSplineOffsetAng;

        Vector3 topOffset = new Vector3(Mathf.Sin(angRadTop), Mathf.Cos(angRadTop), 0.0f) * goalTopSplineOffsetDist;
        Vector3 botOffset = new Vector3(Mathf.Sin(angRadBot), Mathf.Cos(angRadBot), 0.0f) * goalBotSplineOffsetDist;

        // Offsets point up and to the right by default, and for tiles starting right of x = 0 the
        // x part is turned left; with 45 degrees and 150 units the offset is about (106, 106), or
        // (-106, 106) when flipped.
        if (startPos.x > 0)
        {
            topOffset.x = -Mathf.Abs(topOffset.x);
            botOffset.x = -Mathf.Abs(botOffset.x);
        }

        ctrlPos = startPos + botOffset;
        ctrlPos2 = endPos + topOffset;


        // Resampling waits until all four points are set, so the curve is rebuilt once and
        // getLength reads the finished shape.
        movePath.pauseResampling();
        movePath.SetControlPoint(0, startPos);
        movePath.SetControlPoint(1, ctrlPos);
        movePath.SetControlPoint(2, ctrlPos2);
        movePath.SetControlPoint(3, endPos);
        movePath.resampleCurve();

        float len = movePath.getLength();
        float pathMoveTime = 0.0f;
        // With the default ranges a 600 unit path gives pct01dist 0.5 and a flight of 0.7 s;
        // lengths outside the range clamp to its ends.
        float pct01dist = Mathf.InverseLerp(pathMoveDistRange.x, pathMoveDistRange.y, len);
        float pathMoveTimeMax = Mathf.Lerp(pathMoveTimeRange.x, pathMoveTimeRange.y, pct01dist);
        // The loop runs for at least one frame and ends on the first frame at or past the flight
        // time.
        do
        {
            pathMoveTime += Time.deltaTime;
            float pct01 = Anims.getPct(pathMoveTime, pathMoveTimeMax, pathMoveMode);
            Vector3 pos = movePath.GetPoint(pct01);
            tf.position = pos;

            if ( pathScaleCurve != null )
            {
                float pctTime = Anims.getPct(pathMoveTime, pathMoveTimeMax, Anims.Modes.Linear);
                float pctScale = pathScaleCurve.Evaluate( pctTime );
                tf.localScale = (Vector3.one * pctScale );
            }

            yield return null;
        }
        while (pathMoveTime < pathMoveTimeMax);

        spawnTileCollectFX(tf.position, which);

        // Puts the spline back under the tile before deactivating it, so a later
        // GetComponentInChildren on this pooled object finds it again.
        movePath.transform.SetParent(tf);

        go.Deactivate();
    }

}
