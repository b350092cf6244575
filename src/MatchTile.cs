/*
 * Drives one tile of a match grid as a small state machine: the grid places and moves it through
 * addToGrid, fallTo, animateTo and moveTo, while the collect, remove, collapse, merge, creep,
 * shake, spin and transition coroutines each set a State, fire Animator triggers or effects, and
 * most of them end back in Ready, deactivating the object when the tile leaves the board. Update
 * does per-frame work for only two things: the land squash animation and, while Falling, a gravity
 * step that snaps to targetPos and reports grid.tileLanded. Art and behaviour come from the
 * assigned MatchShapeModel, so setModel has to run before a pooled tile is reused. Damage,
 * collects and breaks are reported to MatchGoalInstance, and effects are spawned through
 * MatchTileSpawner.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// init dereferences image and highlight without checks, so both must be assigned in the inspector
/// before Awake runs.
/// </summary>
public class MatchTile : MonoBehaviour
{
    /// <summary>
    /// isReady accepts only Ready, canFall rejects Spinning, and Update acts only on Falling;
    /// beyond that, Removing and Spinning change how animateCollect behaves, and the remaining
    /// values just mark the tile as busy while a coroutine runs.
    /// </summary>
    public enum State
    {
        Ready,
        Swapping,
        Falling,
        Collecting,
        Shaking,
        Transitioning,
        Spinning,
        Removing,
        Creeping,
    }

    [FoldoutGroup("Refs")]
    public Image image;

    [FoldoutGroup("Refs")]
    public Image decal;

    [FoldoutGroup("Refs")]
    public Image highlight;

    /// <summary>
    /// Art size at scale 1. scaleToSize divides the requested size by it, so both components must
    /// be non-zero.
    /// </summary>
    [FoldoutGroup("Refs")]
    public Vector2 baseSize;

    [FoldoutGroup("Animator")]
    public Animator animator;

    [Title("Anim States")]
    [FoldoutGroup("Animator")]
    public string animStateIdle;
    [FoldoutGroup("Animator")]
    public string animStateCollect;
    [FoldoutGroup("Animator")]
    public string animTriggerCollect;
    [FoldoutGroup("Animator")]
    public string animTriggerReset;
    [FoldoutGroup("Animator")]
    public string animTriggerPowerupMerged;

    [Title("Spinners")]
    [FoldoutGroup("Animator")]
    public string animTriggerSpinning;
    [FoldoutGroup("Animator")]
    public string animTriggerSpinningGoal;
    [FoldoutGroup("Animator")]
    public string animTriggerPowerupSpinSpawn;

    [Title("Multi-state tiles")]
    [FoldoutGroup("Animator")]
    public string animTriggerStage2;
    [FoldoutGroup("Animator")]
    public string animTriggerStage3;

    [Title("Spawners")]
    [FoldoutGroup("Animator")]
    public string animTriggerSpawnerDone;

    [Title("Creepers")]
    [FoldoutGroup("Animator")]
    public string animTriggerCreepUp;
    [FoldoutGroup("Animator")]
    public string animTriggerCreepDown;
    [FoldoutGroup("Animator")]
    public string animTriggerCreepRight;
    [FoldoutGroup("Animator")]
    public string animTriggerCreepLeft;


    /// <summary>
    /// When true, collecting waits animCollectBlockTime for the Animator's collect clip instead of
    /// shrinking the tile to zero.
    /// </summary>
    [FoldoutGroup("Animation")]
    public bool animBlockScaleDown;

    [FoldoutGroup("Animation")]
    public float animCollectBlockTime = 0.3f;

    [FoldoutGroup("Animation")]
    public float animSpeedMerge = 0.25f;

    [FoldoutGroup("Animation")]
    public Anims.Modes animModeMerge = Anims.Modes.EaseIn;

    [FoldoutGroup("Animation")]
    public float animSpeedRemove = 0.25f;

    /// <summary>
    /// Mode, duration and curve passed to the scale-in that animateCreepSpawn runs when a creeper
    /// appears.
    /// </summary>
    [FoldoutGroup("Animation")]
    public Anims.Modes creeperSpawnAnimMode;

    [FoldoutGroup("Animation")]
    public float creeperSpawnAnimTime = 1.0f;

    [FoldoutGroup("Animation")]
    public AnimationCurve creeperSpawnAnimCurve;

    [FoldoutGroup("Debug")]
    [InlineEditor(Sirenix.OdinInspector.InlineEditorModes.FullEditor)]
    public MatchShapeModel model;

    /// <summary>
    /// Cleared by setModel, so a reused tile starts undefused.
    /// </summary>
    public bool powerupDefused;

    Vector2 targetSize;
    /// <summary>
    /// Set by scaleToSize. The scale animations here start from or return to it, and they use only
    /// its x component as the uniform value.
    /// </summary>
    Vector3 targetScale;

    MatchGameGrid grid;
    GameObject highlightObj;

    // refs
    [HideInInspector] public Transform mTransform;
    /// <summary>
    /// The image transform. The land squash scales it separately from mTransform, so the size from
    /// scaleToSize is not overwritten.
    /// </summary>
    Transform imageTransform;
    Transform scaleTransform;
    Transform animTransform;

    /// <summary>
    /// Grid cell this tile occupies; fallTo, animateTo, moveTo and addToGrid update it before any
    /// motion finishes.
    /// </summary>
    [HideInInspector] public Vector2Int gridPos;
    /// <summary>
    /// World position the falling step lands on.
    /// </summary>
    [HideInInspector] public Vector3 targetPos;
    bool isSelected;

    /// <summary>
    /// Remaining hits, copied from the model by setModel. applyDamage counts it down and treats any
    /// negative value as broken.
    /// </summary>
    [FoldoutGroup("Debug")]
    int hitsToBreak;

    [FoldoutGroup("Debug")]
    public State state;

    // falling vars
    Vector3 vel;
    /// <summary>
    /// Counts down during every falling frame and may go negative; while it is still positive,
    /// grid.getTileGravity is called with true.
    /// </summary>
    float fallDelay;

    /// <summary>
    /// Elapsed time and duration of the land squash. landAnimScale carries the squash's start scale
    /// in x and end scale in y, and it is not a per-axis scale.
    /// </summary>
    float landAnimTime = 1.0f;
    float landAnimTimeMax = 1.0f;
    bool landAnimActive;
    float landAnimPower;
    Vector3 landAnimScale = Vector3.one;

    /// <summary>
    /// Static, so the counter is shared by all tiles and every setName call gives a new suffix.
    /// </summary>
    static int NameIndex;


    void setName()
    {
        // Example: a plain tile takes "tile " + its type + counter, and when the counter is 5 a
        // powerup tile becomes "tile-pup " + its powerup + "5".
        name = model.powerup == MatchShapeModel.PowerupType.None
            ? "tile " + model.type.ToString() + NameIndex++
            : "tile-pup " + model.powerup.ToString() + NameIndex++;
    }

    // setup
    private void Awake()
    {
        // Shared with scaleToSize, which calls init itself if it runs before Awake has cached
        // mTransform.
        init();
    }

    void init()
    {
        mTransform = transform;
        imageTransform = image.transform;

        scaleTransform = imageTransform;
        // scaleTransform is always the image, while animTransform may be a wrapper; as a child of
        // mTransform its local scale multiplies with the size scale rather than replacing it.
        if (imageTransform.parent == mTransform)
        {
            // if we're a direct child, we arent nested anywhere
            animTransform = imageTransform;
        }
        else
        {
            // otherwise, the outer wrapper allows us to do our strike anim / inner bounce anim 
            animTransform = imageTransform.parent;
        }


        highlightObj = highlight.gameObject;
        // The highlight stays hidden until setSelected(true).
        highlightObj.Deactivate();

        vel = Vector3.zero;

        setState(State.Ready);

        // This reads model.randomIdleAnim, so a model must already be assigned at Awake whenever
        // an animator and idle state are set. The random normalized start time keeps idle loops on
        // neighbouring tiles out of step.
        if (animator != null && animStateIdle != string.Empty)
        {
            if (model.randomIdleAnim)
            {
                animator.Play(animStateIdle, -1, Random.value);
            }
            else
            {
                animator.Play(animStateIdle);
            }
        }
    }

    /// <summary>
    /// Returns the animator to idle: the reset trigger is used if there is one, otherwise the idle
    /// state is played directly with the same random-offset rule as init.
    /// </summary>
    public void restart()
    {
        if (animator != null)
        {
            if (animTriggerReset != string.Empty)
            {
                animator.SetTrigger(animTriggerReset);
            }
            else if (animStateIdle != string.Empty)
            {
                if (model.randomIdleAnim)
                {
                    animator.Play(animStateIdle, -1, Random.value);
                }
                else
                {
                    animator.Play(animStateIdle);
                }
            }
        }
    }

    public void setModel(MatchShapeModel newModel)
    {
        // Re-skins a pooled tile. Physics, damage count, art, name and animator state are all
        // reset, so nothing carries over from the tile's previous use.
        model = newModel;

        // Clears leftover fall velocity so the next fall starts from rest.
        vel = Vector3.zero;

        if (decal != null && model.decalSprite != null)
        {
            decal.sprite = model.decalSprite;
        }

        powerupDefused = false;
        hitsToBreak = model.hitsToBreak;

        // Multi-hit tiles start on their first break sprite; applyDamage moves along breakArt as
        // hits land.
        if (hitsToBreak > 0 && model.breakArt.Length > 0)
        {
            image.sprite = model.breakArt[0];
        }

        setName();

        if (animator != null)
        {
            // just trying to reset anims that are one-offs
            if (animTriggerCollect != string.Empty) animator.ResetTrigger(animTriggerCollect);
            // Clears one-off triggers that were set but never consumed, so a reused tile does not
            // replay a collect, spin or merge animation.
            if (animTriggerSpinning != string.Empty) animator.ResetTrigger(animTriggerSpinning);
            if (animTriggerSpinningGoal != string.Empty) animator.ResetTrigger(animTriggerSpinningGoal);
            if (animTriggerPowerupMerged != string.Empty) animator.ResetTrigger(animTriggerPowerupMerged);
            if (animTriggerPowerupSpinSpawn != string.Empty) animator.ResetTrigger(animTriggerPowerupSpinSpawn);
            if (animTriggerReset != string.Empty)
            {
                animator.SetTrigger(animTriggerReset);
            }
            else if (animStateIdle != string.Empty)
            {
                if (model.randomIdleAnim)
                {
                    animator.Play(animStateIdle, -1, Random.value);
                }
                else
                {
                    animator.Play(animStateIdle);
                }
            }
        }

        // hack for working around anim triggers holding us to scale / color, make the model responsible for clearing out
        image.color = Colors.white();
        // All three transforms are reset, but mTransform is not; its scale belongs to scaleToSize.
        imageTransform.localScale = Vector3.one;
        scaleTransform.localScale = Vector3.one;
        animTransform.localScale = Vector3.one;
    }

    public void overrideDecal(Sprite sprite)
    {
        // A null sprite restores the model's decal. If the model has none either, the current
        // decal stays as it is.
        if (decal == null) return;

        if (sprite != null)
        {
            decal.sprite = sprite;
        }
        else if (model.decalSprite != null)
        {
            decal.sprite = model.decalSprite;
        }
    }

    public void scaleToSize(Vector2 newTargetSize)
    {
        if (mTransform == null)
        {
            init();
        }
        // Example: baseSize (100, 100) with a target of (80, 120) gives a localScale of (0.8, 1.2,
        // 1).
        targetSize = newTargetSize;


        // not sure if this'll be a one axis thing or both axi?
        // Setting this to the direct rect seemed to resize the target to very small
        targetScale = new Vector3(targetSize.x / baseSize.x, targetSize.y / baseSize.y, 1f);
        mTransform.localScale = targetScale;
    }

    /// <summary>
    /// Entering Collecting also drops the selection highlight. Every call reports success, so
    /// callers that test the result always proceed.
    /// </summary>
    public bool setState(State newState, bool forced = false)
    {
        // tiles should always know how to change their own state
        // and the grid should just see if they tell it they succeeded
        if (newState == State.Collecting)
        {
            setSelected(false);
        }

        state = newState;

        return true;
    }

    public bool shouldRemoveOnLocked()
    {
        // Only plain tiles, with no powerup, no special block type and no damage or creep
        // behaviour, report true.
        if (model.powerup != MatchShapeModel.PowerupType.None
                        || model.type == MatchShapeModel.Type.BlockNoBreak
                        || model.type == MatchShapeModel.Type.ObjectiveBlock
                        || model.type == MatchShapeModel.Type.SpawnerBlock
                        || model.canDamage == true
                        || model.willCreep == true)
        {
            // basically if i have stuff to do after this, i wont get removed
            return false;
        }
        return true;
    }

    public bool canCreeperEat()
    {
        // Same exclusions as shouldRemoveOnLocked except canDamage, so a damaging tile can still
        // be eaten.
        if (model.type == MatchShapeModel.Type.BlockNoBreak
                        || model.type == MatchShapeModel.Type.ObjectiveBlock
                        || model.type == MatchShapeModel.Type.SpawnerBlock
                        || model.powerup != MatchShapeModel.PowerupType.None
                        || model.willCreep == true)
        {
            // if i'm special, I dont need to worry about poracessing stuff after this
            // and something else can always fill me back in
            return false;
        }
        return true;
    }

    // graphical positioning
    public void debugPosition()
    {
        // Tints the tile magenta only. setModel and addToGrid reset the colour to white.
        image.color = Color.magenta;
    }

    // grid positioning
    public void addToGrid(MatchGameGrid newGrid, Transform tf, Vector3 pos, Vector3 floorPos, Vector2Int newGridPos)
    {
        // Registers the tile at a spawn position that may sit above its floor cell.
        // SetAsLastSibling draws it on top of earlier siblings while it drops.
        grid = newGrid;
        mTransform.position = pos;
        gridPos = newGridPos;
        targetPos = floorPos;
        setSelected(false);
        mTransform.SetAsLastSibling();

        image.color = Colors.white();

        // Any offset between spawn and floor starts the falling step in Update; a tile spawned
        // exactly on its floor is Ready at once.
        if ((pos - floorPos).sqrMagnitude > Mathf.Epsilon)
        {
            setState(State.Falling);
        }
        else
        {
            setState(State.Ready);
        }
    }


    public Vector3 getPosition()
    {
        // Plain world-position accessors; the state is left as it is.
        return mTransform.position;
    }

    public void setPosition(Vector3 pos)
    {
        mTransform.position = pos;
    }

    public void moveTo(Vector3 pos, Vector2Int newGridPos)
    {
        // Teleports the tile. Unlike fallTo, it changes neither state nor targetPos.
        mTransform.position = pos;
        gridPos = newGridPos;
    }

    // grid falling checks
    public bool canFall()
    {
        // Spinning tiles are pinned in place even when the model allows movement.
        return model.canMove && state != State.Spinning;
    }

    public void setFallDelay(float newDelay)
    {
        // Read by updateFalling to choose which gravity value the grid returns.
        fallDelay = newDelay;
    }

    public void fallTo(Vector3 pos, Vector2Int newGridPos)
    {
        // Only logs. The tile still switches to Falling, which replaces the Spinning state.
        if (state == State.Spinning)
        {
            Debug.LogFormat("Falling when we're spinning? NO!");
        }

        gridPos = newGridPos;
        targetPos = pos;

        setState(State.Falling);
    }

    private void updateFalling()
    {
        // Semi-implicit Euler: velocity takes this frame's acceleration first, and the position
        // then moves by the updated velocity.
        float accel = grid.getTileGravity(fallDelay > 0);

        vel += Vector3.down * accel * Time.deltaTime;
        fallDelay -= Time.deltaTime;

        var dist = vel * Time.deltaTime;

        var fallPos = mTransform.position + dist;

        // The overshoot test is only on y, because velocity is only ever pushed downward here.
        // Passing the floor snaps to targetPos instead of tunnelling through it.
        if (fallPos.y < targetPos.y)
        {
            fallPos = targetPos;

            // use optimized bounce to land
            if (grid.tileLandBounce)
            {
                // Flips the velocity upward and scales it down. Example: vel.y -10 with a frac of
                // 0.5 becomes 5; with a const of 1 that leaves 4, so the tile rises again and
                // lands once more on a later frame.
                vel *= -grid.tileBounceDampFrac;

                if (vel.y > grid.tileBounceDampConst)
                {
                    vel.y -= grid.tileBounceDampConst;
                }
                else
                {
                    // Once the rebound is too weak, the tile stops, becomes Ready and tells the
                    // grid, which happens once per landing.
                    vel = Vector3.zero;
                    setState(State.Ready);

                    grid.tileLanded(this);
                }
            }
            else
            {
                // fall and land lol
                if (grid.tileLandAnim)
                {
                    // Must run before vel is zeroed, since beginLandAnimation reads the impact
                    // speed from vel.
                    beginLandAnimation();
                }
                setState(State.Ready);
                vel = Vector3.zero;

                grid.tileLanded(this);
            }
        }

        // Written every frame, including the landing frame, so a bounce restarts from exactly
        // targetPos.
        mTransform.position = fallPos;
    }

    /// <summary>
    /// Swap motion driven by a linear 0..1 pct. Position is eased through mode and curve, and the
    /// scale pops toward scaleTo and back. The tile is Swapping for the whole run and Ready
    /// afterwards.
    /// </summary>
    public IEnumerator animateTo(Vector3 pos, Vector2Int newGridPos, float time, Anims.Modes mode, AnimationCurve curve, float scaleTo)
    {
        // can set curve to null if not using that mode
        setState(State.Swapping);

        // Drawn above the tile it swaps with.
        mTransform.SetAsLastSibling();

        gridPos = newGridPos;
        var posStart = mTransform.position;
        // The coroutine is yielded, so the caller resumes only after the whole interpolation has
        // finished.
        yield return
            Anims.interp(time, 0f, Anims.Modes.Linear, (pct) =>
            {
                // outer overall scale - pct lacking the easing on the outside for now so i can validate what im seeing
                var adjPct = Anims.getPct(pct, 1f, mode, curve);
                mTransform.position = Vector3.LerpUnclamped(posStart, pos, adjPct);

                // looks fine, pop linear beneath that looks fine - use linear out and in tween for that (as a fraction of the total time)
                float adjScaleByPct;
                // The scale factor rises over the first half and falls over the second, with the
                // argument reaching 1 at pct 0.5. Example: pct 0.25 and pct 0.75 both evaluate an
                // ease at 0.5, one rising and one falling.
                if (pct < 0.5f)
                {
                    // ease out scale at first
                    adjScaleByPct = Anims.getPct(2f * pct, 1f, Anims.Modes.EaseOut);
                }
                else
                {
                    // ease in at the end
                    adjScaleByPct = Anims.getPct((1f - pct) * 2f, 1f, Anims.Modes.EaseIn);
                }
                // LerpUnclamped lets scaleTo or an overshooting ease go past the 1..scaleTo range.
                mTransform.localScale = targetScale * Mathf.LerpUnclamped(1f, scaleTo, adjScaleByPct);
            });

        // Snaps to the exact end values so interpolation rounding never leaves the tile off its
        // cell or off its size.
        mTransform.position = pos;
        mTransform.localScale = targetScale;

        setState(State.Ready);
    }

    /// <summary>
    /// Only toggles the highlight object. isSelected is not read elsewhere in this class.
    /// </summary>
    public void setSelected(bool newSel)
    {
        isSelected = newSel;

        if (isSelected)
        {
            highlightObj.Activate();
        }
        else
        {
            highlightObj.Deactivate();
        }
    }

    public bool applyDamage(int dmg = 1, bool isPowerupDamage = false)
    {
        // Tiles flagged powerupDamageOnly ignore ordinary hits entirely, and their count is not
        // decremented.
        if (isPowerupDamage == false && model.powerupDamageOnly == true)
        {
            // we basically dont get any damage and are immune to powerups
            return false;
        }

        // Decremented before any branch, so every path sees the post-hit count.
        hitsToBreak -= dmg;

        // only dtermines if we play an anim
        bool breaking = true;

        // Spawner tiles let MatchGoalInstance decide whether this hit counts as a visible break;
        // that result controls both the shake and the damage effect.
        if (model.spawnOnDamage != null)
        {
            // spawn a powerup, change into our broken art / state and then animate if we hadn't before

            // if we hadn't YET been flagged as just a spawner, trigger a "shake" animation of some kind
            breaking = MatchGoalInstance.Instance.trackSpawnedTile(mTransform.position, model.spawnOnDamage);

            if (breaking == true)
            {
                shake();
            }
        }
        else if (hitsToBreak >= 0)
        {
            // still getting hit
            int hitsTaken = model.hitsToBreak - hitsToBreak;

            string trigger = string.Empty;

            // Example: a model with hitsToBreak 2 hit once leaves 1, so hitsTaken is 1 and Stage2
            // plays; the second hit leaves 0, giving 2 and Stage3. Other counts fire no stage
            // trigger.
            switch (hitsTaken)
            {
                case 1:
                    trigger = animTriggerStage2;
                    break;
                case 2:
                    trigger = animTriggerStage3;
                    break;
            }

            if (animator != null && trigger != string.Empty)
            {
                animator.SetTrigger(trigger);
            }

            if (model.hitsToBreak > 0 && model.breakArt.Length > 0)
            {
                // Clamped to the last sprite, so extra hits on a short breakArt array reuse its
                // final image. Example: with a length of 2 and hitsTaken 3, index 1 is used.
                int useIx = Mathf.Min(hitsTaken, model.breakArt.Length - 1);
                image.sprite = model.breakArt[useIx];
                grid.tileDamaged(this);
            }
        }
        else
        {
            // report that we were broken, independent of collecting
            MatchGoalInstance.Instance.trackBroken(mTransform.position, model);
        }

        // breaking stays true except when a spawner reports false, so ordinary hits always spawn
        // the damage effect.
        if (breaking == true)
        {
            if (model.fxDamage != null)
            {
                MatchTileSpawner.instance.spawnEffect(model.fxDamage).transform.position = mTransform.position;
            }
        }

        if (model.swapOnDamage != null)
        {
            // this only continues damage if we didnt swap ourselves out, else we get damage exchanged for us
            return false;
        }
        // True only once the count goes negative. Example: a model hitsToBreak of 2 returns false,
        // false and then true on the third hit.
        return hitsToBreak < 0;
    }

    public void setSpawnComplete()
    {
        if (animator != null)
        {
            // Marks the spawner's work as finished on the animator; no state change.
            animator.SetTrigger(animTriggerSpawnerDone);
        }
    }

    // creeper movement (thlel swap or spawn with anim, then return to idle when done)
    public void creepTo(Vector2Int dir)
    {
        // Runs as a coroutine, but all of its work happens in the first frame.
        StartCoroutine(animateCreep(dir));
    }

    IEnumerator animateCreep(Vector2Int dir)
    {
        setState(State.Creeping);

        string trigger;
        // Horizontal direction wins over vertical, and a zero vector falls through to Up.
        if (dir.x < 0)
        {
            trigger = animTriggerCreepLeft;
        }
        else if (dir.x > 0)
        {
            trigger = animTriggerCreepRight;
        }
        else if (dir.y < 0)
        {
            trigger = animTriggerCreepDown;
        }
        else
        {
            trigger = animTriggerCreepUp;
        }

        if (animator != null && trigger != string.Empty)
        {
            animator.SetTrigger(trigger);
        }

        if (model.fxCreeping != null)
        {
            // Rotates the creep effect to face the move: left gives 90 degrees, right -90, down
            // 180, and up keeps 0.
            float eulerZ = 0f;
            if (dir.x < 0)
            {
                eulerZ = 90f;
            }
            else if (dir.x > 0)
            {
                eulerZ = -90f;
            }
            else if (dir.y < 0)
            {
                eulerZ = 180f;
            }
            var fx = MatchTileSpawner.instance.spawnEffect(model.fxCreeping);
            fx.transform.position = mTransform.position;
            fx.transform.eulerAngles = new Vector3(0, 0, eulerZ);
        }

        // logic state faster than anim-time
        setState(State.Ready);

        // The coroutine ends immediately, so the creep animation is left entirely to the Animator.
        yield break;
    }

    public void creeperSpawn()
    {
        StartCoroutine(animateCreepSpawn());
    }

    IEnumerator animateCreepSpawn()
    {
        // Shaking marks the tile busy until the scale-in finishes.
        setState(State.Shaking);

        if (model.fxCreeperSpawn != null)
        {
            MatchTileSpawner.instance.spawnEffect(model.fxCreeperSpawn).transform.position = mTransform.position;
        }

        // scale into the board when spawned
        yield return
            Anims.scale(mTransform, 0, targetScale.x, creeperSpawnAnimTime, 0, creeperSpawnAnimMode, null, creeperSpawnAnimCurve);

        // Ready only after the scale-in completes, so isReady stays false during the spawn.
        setState(State.Ready);
    }

    public void shake()
    {
        // A quick pulse: two short scale passes from full to half size and back. The tile is
        // Shaking until both are done.
        StartCoroutine(animateShake());
    }

    IEnumerator animateShake()
    {
        setState(State.Shaking);

        // out
        yield return
            Anims.scale(mTransform, targetScale.x, targetScale.x * 0.5f, 0.05f, 0f, Anims.Modes.EaseOut, null);
        // in
        yield return
            Anims.scale(mTransform, targetScale.x * 0.5f, targetScale.x, 0.05f, 0f, Anims.Modes.EaseIn, null);

        setState(State.Ready);
    }

    public void beginPowerupSpinAnimation()
    {
        // Visual only; the state is not changed.
        if (animator != null && animTriggerPowerupSpinSpawn != string.Empty)
        {
            animator.SetTrigger(animTriggerPowerupSpinSpawn);
        }
    }



    public void beginSpinAnimation()
    {
        // Does nothing for models without a spin state. Otherwise the tile stays Spinning, and so
        // cannot fall, until endSpinAnimation is called.
        StartCoroutine(animateSpinState());
    }

    public void endSpinAnimation()
    {
        // Clears pending spin triggers so a trigger that was set but never consumed does not
        // restart the loop.
        setState(State.Ready);

        if (animator != null)
        {
            // cancel any updateloop anims
            if (animTriggerSpinningGoal != string.Empty) animator.ResetTrigger(animTriggerSpinningGoal);
            if (animTriggerSpinning != string.Empty) animator.ResetTrigger(animTriggerSpinning);
        }
    }

    IEnumerator animateSpinState()
    {
        // do i even have a super state
        if (model.hasSpinState == false)
        {
            yield break;
        }

        setState(State.Spinning);

        if (model.fxSpinning != null)
        {
            MatchTileSpawner.instance.spawnEffect(model.fxSpinning).transform.position = mTransform.position;
        }

        if (animator != null)
        {
            // Tiles that count toward an active goal use the goal variant of the spin trigger.
            var trigger = MatchGoalInstance.Instance.isActiveGoalTile(model) ? animTriggerSpinningGoal : animTriggerSpinning;

            if (trigger != string.Empty)
            {
                animator.SetTrigger(trigger);
            }
        }
    }

    public void remove(bool animated)
    {
        // Animated removal waits animSpeedRemove in Removing; the instant path skips to Ready and
        // hides the tile at once. Both leave a pooled tile Ready for reuse.
        if (animated)
        {
            StartCoroutine(animateRemove());
        }
        else
        {
            setState(State.Ready);
            gameObject.Deactivate();
        }
    }

    IEnumerator animateRemove()
    {
        setState(State.Removing);
        yield return new WaitForSeconds(animSpeedRemove);
        setState(State.Ready);
        gameObject.Deactivate();
    }

    public void collect()
    {
        StartCoroutine(animateCollect());
    }

    /// <summary>
    /// The collect is reported to the goal tracker first, before any state check, so it counts even
    /// when no animation plays.
    /// </summary>
    IEnumerator animateCollect()
    {
        // can play nicely with several types of collect, we just want to listen for goals based on color we see
        MatchGoalInstance.TrackCollect(mTransform.position, model);

        // I might already be set to removeal state, because I didn't have a goal, but I still want to animate

        if (state != State.Removing)
        {
            // Spinners only spawn their effect and are deactivated in the same frame.
            if (state == State.Spinning)
            {
                if (model.fxCollectSpinner != null)
                {
                    MatchTileSpawner.instance.spawnEffect(model.fxCollectSpinner).transform.position = mTransform.position;
                }
                // spinner collect immediate
            }
            else
            {
                // visual only feedback
                if (model.fxCollect != null)
                {
                    MatchTileSpawner.instance.spawnEffect(model.fxCollect).transform.position = mTransform.position;
                }

                // state logic faster than anim-time
                setState(State.Collecting);

                if (animator != null && animTriggerCollect != string.Empty)
                {
                    animator.SetTrigger(animTriggerCollect);
                }

                // Either shrinks the tile to zero or holds it for animCollectBlockTime while the
                // Animator plays the collect clip.
                if (animBlockScaleDown == false)
                {
                    yield return Anims.scale(mTransform, targetScale.x, 0f, 0.3f, 0f, Anims.Modes.EaseIn);
                }
                else
                {
                    yield return new WaitForSeconds(animCollectBlockTime);
                }
            }
        }

        // Reached on every path, including an early Removing state, so the tile always ends Ready
        // and inactive.
        setState(State.Ready);
        gameObject.Deactivate();
    }

    public void collapse(Vector3 toPos, bool deactivateOnEnd = true)
    {
        // Used when several tiles fold into one spot. deactivateOnEnd false keeps the tile visible
        // at toPos after the move.
        StartCoroutine(animateCollapse(toPos, deactivateOnEnd));
    }

    IEnumerator animateCollapse(Vector3 toPos, bool deactivateOnEnd = true)
    {
        // Uses the instance trackCollect, whereas animateCollect calls the static TrackCollect.
        MatchGoalInstance.Instance.trackCollect(mTransform.position, model);


        // state logic faster than anim-time
        setState(State.Collecting);

        // Started in parallel and not awaited, so the shrink to half size runs alongside the
        // longer move.
        StartCoroutine(Anims.scale(mTransform, targetScale.x, targetScale.x * 0.5f, 0.3f, 0f, Anims.Modes.EaseIn));

        yield return
            Anims.move(mTransform, mTransform.position, toPos, 0.5f, 0f, Anims.Modes.EaseIn);

        setState(State.Ready);

        if (deactivateOnEnd)
        {
            gameObject.Deactivate();
        }
    }

    // powerup merge
    public void setMergedOnto()
    {
        // Plays the merged reaction on the tile that others merge onto; no state change.
        if (animator != null && animTriggerPowerupMerged != string.Empty)
        {
            animator.SetTrigger(animTriggerPowerupMerged);
        }
    }


    public IEnumerator mergeTo(Vector3 pos)
    {
        // Collecting keeps the tile busy while it flies to pos; the merged trigger fires on
        // arrival.
        setState(State.Collecting);

        mTransform.SetAsLastSibling();

        yield return
            Anims.move(mTransform, mTransform.position, pos, animSpeedMerge, 0, animModeMerge);

        if (animator != null && animTriggerPowerupMerged != string.Empty)
        {
            animator.SetTrigger(animTriggerPowerupMerged);
        }

        setState(State.Ready);
    }

    void beginLandAnimation()
    {
        // Impact speed picks the squash strength. Example: with a speed range of (2, 10) and a
        // speed of 6, power is 0.5, so duration and scale take the midpoints of their grid ranges.
        landAnimActive = true;
        landAnimTime = 0f;

        var landSpeed = vel.magnitude;

        // InverseLerp clamps to 0..1, so speeds outside the range give the weakest or strongest
        // squash.
        landAnimPower = Mathf.InverseLerp(grid.landAnimSpeedMinMax.x, grid.landAnimSpeedMinMax.y, landSpeed);

        landAnimTimeMax = Mathf.Lerp(grid.landAnimTimeMinMax.x, grid.landAnimTimeMinMax.y, landAnimPower);

        landAnimScale = Vector3.Lerp(grid.landAnimScaleMin, grid.landAnimScaleMax, landAnimPower);
    }

    void updateLandAnimation()
    {
        // Driven by Update whenever landAnimActive is set, independent of state.
        landAnimTime += Time.deltaTime;

        // At the end the image returns to scale 1, which leaves mTransform's size scale untouched.
        if (landAnimTime >= landAnimTimeMax)
        {
            landAnimActive = false;

            // reset scale
            scaleTransform.localScale = Vector3.one;
            return;
        }

        var pct = Anims.getPct(landAnimTime, landAnimTimeMax, Anims.Modes.Linear);

        // Width and height follow separate grid curves between the same start and end scale, which
        // produces the squash-and-stretch shape.
        var widthPct = Anims.getPct(pct, 1f, Anims.Modes.CustomCurve, grid.landAnimWidthCurve);
        var heightPct = Anims.getPct(pct, 1f, Anims.Modes.CustomCurve, grid.landAnimHeightCurve);

        // scale along pct, not as a start/end animation
        scaleTransform.localScale = new Vector3(
                    Mathf.Lerp(landAnimScale.x, landAnimScale.y, widthPct),
                    Mathf.Lerp(landAnimScale.x, landAnimScale.y, heightPct), 1f);
    }

    public void beginTransition(bool transIn)
    {
        StartCoroutine(animateTransition(transIn));
    }

    IEnumerator animateTransition(bool transIn)
    {
        // Board intro and outro. In runs from zero to targetScale and ends Ready; out runs from
        // targetScale to zero and then deactivates the tile.
        setState(State.Transitioning);

        if (transIn)
        {
            mTransform.localScale = Vector3.zero;

            // CustomCurve is eased through the grid curve inside a linear interp; other modes go
            // straight to Anims.scale.
            if (grid.lockedTransInMode == Anims.Modes.CustomCurve)
            {
                yield return
                    Anims.interp(grid.lockedTransAnimInTime, 0, Anims.Modes.Linear, (pct) =>
                    {
                        var adjPct = Anims.getPct(pct, 1f, grid.lockedTransInMode, grid.lockedTransInCurve);
                        mTransform.localScale = targetScale * adjPct;
                    });
            }
            else
            {
                yield return
                    Anims.scale(mTransform, 0, targetScale.x, grid.lockedTransAnimInTime, 0f, grid.lockedTransInMode);
            }

            // Final snap to the exact size after the interpolation.
            mTransform.localScale = targetScale;

            // back to useable state
            setState(State.Ready);
        }
        else
        {
            // Starts from full size in case an earlier animation left the scale elsewhere.
            mTransform.localScale = targetScale;

            if (grid.lockedTransOutMode == Anims.Modes.CustomCurve)
            {
                yield return
                    Anims.interp(grid.lockedTransAnimOutTime, 0, Anims.Modes.Linear, (pct) =>
                    {
                        var adjPct = Anims.getPct(pct, 1f, grid.lockedTransOutMode, grid.lockedTransOutCurve);
                        mTransform.localScale = targetScale * adjPct;
                    });
            }
            else
            {
                yield return
                    Anims.scale(mTransform, targetScale.x, 0f, grid.lockedTransAnimOutTime, 0f, grid.lockedTransOutMode);
            }

            // Forced to zero before the tile is hidden.
            mTransform.localScale = Vector3.zero;

            // back to useable state
            setState(State.Ready);

            gameObject.Deactivate();
        }
    }

    // update
    void Update()
    {
        // The land squash can keep running after the tile is Ready, because landing sets Ready in
        // the same frame the squash begins.
        if (landAnimActive == true)
        {
            updateLandAnimation();
        }

        // Falling is the only state stepped per frame; the other states are advanced by
        // coroutines.
        switch (state)
        {
            case State.Falling:
                {
                    updateFalling();
                }
                break;
            default:
                {

                }
                break;
        }
    }

    public bool isReady()
    {
        // The grid's test for whether the tile can be used again.
        return state == State.Ready;
    }

    public IEnumerator scaleUp(float newScale, float time)
    {
        // Scales up from targetScale without restoring it or changing state, so the caller must
        // put the size back.
        yield return
            Anims.scale(mTransform, targetScale.x, targetScale.x * newScale, time, 0f, Anims.Modes.EaseInOut);
    }
}
