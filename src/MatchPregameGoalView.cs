/*
 * Builds and plays the pregame goal panel of a match. hideAll resets the card slots and the
 * shouldShow flag. show or showCombo each fill one slot: they choose a title, description and type
 * label from the goal type or the tile model's flags, register the goal with the explainer, and
 * activate the slot. beginAnimation then sizes the active cards and starts a coroutine that waits,
 * plays the explainer tips, fades the panel in, shows the cards, holds them for a time that
 * depends on how many are active, sends them to the main goal view and fades out. showTips runs
 * only the tips step, and skip shortens the waits through a shared countdown and flag.
 */
using UnityEngine;
using System.Collections;

using TMPro;

using Sirenix.OdinInspector;

/// <summary>
/// Slot index i pairs cardParents[i], which decides whether the slot is in use, with cardViews[i],
/// which draws it. The loops index both arrays with one counter, so the two arrays must be the same
/// length.
/// </summary>
public class MatchPregameGoalView : MonoBehaviour
{
    /// <summary>
    /// Passed to each active card's hide call at the end of animate.
    /// </summary>
    [FoldoutGroup("Refs")] public MatchGoalView mainGoalView;
    [FoldoutGroup("Refs")] public MatchPregameMechanicExplainerView explainerView;
    [FoldoutGroup("Refs")] public MatchSubgoalView[] subgoalViews;
    [FoldoutGroup("Refs")] public MatchSubgoalView subgoalView1Basic;
    [FoldoutGroup("Refs")] public MatchSubgoalView subgoalView1Swap;
    [FoldoutGroup("Refs")] public MatchSubgoalView subgoalView1Combo;
    /// <summary>
    /// A slot counts as in use when its object is active. rescaleCards checks activeSelf, while
    /// animate checks activeInHierarchy.
    /// </summary>
    [FoldoutGroup("Refs")] public GameObject[] cardParents;
    [FoldoutGroup("Prefabs")] public MatchSubgoalCardView[] cardViews;
    [FoldoutGroup("Animation")] public Transform animParent;
    /// <summary>
    /// Percentage of the panel width shared by the active cards. rescaleCards clamps it to 0..100,
    /// so 90 gives 90% and 150 gives 100%.
    /// </summary>
    [FoldoutGroup("Animation")] public float cardFitWidth = 90f;
    [FoldoutGroup("Animation")] public float fadeInTime = 0.333f;
    /// <summary>
    /// fadeOutTime and fadeOutDelay apply to the spin style. The ScaleStyle pair applies otherwise,
    /// and that is the case the current isSpinStyle result selects.
    /// </summary>
    [FoldoutGroup("Animation")] public float fadeOutTime = 0.2f;
    [FoldoutGroup("Animation")] public float fadeOutDelay = 1.0f;
    [FoldoutGroup("Animation")] public float fadeOutTimeScaleStyle = 0.2f;
    [FoldoutGroup("Animation")] public float fadeOutDelayScaleStyle = 1.0f;
    [FoldoutGroup("Animation")] public Vector3 moveStart = new Vector3(0f, 50f, 0f);
    [FoldoutGroup("Animation")] public Vector3 moveEnd = new Vector3(0f, 0f, 0f);
    [FoldoutGroup("Animation")] public float moveTime = 1f;
    [FoldoutGroup("Animation")] public Anims.Modes moveMode = Anims.Modes.EaseOut;
    [FoldoutGroup("Animation")] public float scaleStart = 0.5f;
    [FoldoutGroup("Animation")] public float scaleEnd = 1f;
    [FoldoutGroup("Animation")] public float scaleTime = 1f;
    [FoldoutGroup("Animation")] public Anims.Modes scaleMode = Anims.Modes.EaseOut;
    /// <summary>
    /// Hold times in seconds for the spin style, picked by active card count: y for two cards, z
    /// for three, and x for any other count.
    /// </summary>
    [FoldoutGroup("Animation")] public Vector3 showDelays;
    /// <summary>
    /// Same layout as showDelays, used when the cards play the scale style.
    /// </summary>
    [FoldoutGroup("Animation")] public Vector3 showDelayScaleStyle;
    [FoldoutGroup("Animation")] public float showDelay = 1f;
    /// <summary>
    /// Wait at the start of animate, before the tips; skip cuts it short.
    /// </summary>
    [FoldoutGroup("Animation")] public float startDelay = 0.5f;
    /// <summary>
    /// Countdown shared by the wait loops in animate and by skip, which zeroes it so the running
    /// loop ends on its next check.
    /// </summary>
    private float showDelayRemain = 1f;
    /// <summary>
    /// Set by skip and cleared at the start of each animate or animateTips run, so a skip made
    /// before a run starts is lost. Once it is set during a run, the card hold is bypassed.
    /// </summary>
    private bool skipRequested = false;
    /// <summary>
    /// Cleared by hideAll and set by show or showCombo once a goal kind was matched; readyToShow
    /// reports it.
    /// </summary>
    private bool shouldShow = true;
    public bool readyToShow() { return shouldShow; }

    /// <summary>
    /// Each goal kind has a title, description and type label set in the inspector; show and
    /// showCombo copy one set of them onto a card.
    /// </summary>
    [LabelText("Title: Default")] [LabelWidth(150f)]
    [HorizontalGroup("Default", 0.3f)] public string titleDefault;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Default"      )] public string msgDefault;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Default"      )] public string typeNameDefault;

    [LabelText("Title: Creeper")] [LabelWidth(150f)]
    [HorizontalGroup("Creeper", 0.3f)] public string titleCreeper;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Creeper"      )] public string msgCreeper;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Creeper"      )] public string typeNameCreeper;

    [LabelText("Title: Digger")] [LabelWidth(150f)]
    [HorizontalGroup("Digger", 0.3f)] public string titleDigger;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Digger"      )] public string msgDigger;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Digger"      )] public string typeNameDigger;

    /// <summary>
    /// The Spawner strings serve both SpawnTile goals and tiles that have spawnOnDamage.
    /// </summary>
    [LabelText("Title: Spawner")] [LabelWidth(150f)]
    [HorizontalGroup("Spawner", 0.3f)] public string titleSpawner;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Spawner"      )] public string msgSpawner;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Spawner"      )] public string typeNameSpawner;

    [LabelText("Title: PupD")] [LabelWidth(150f)]
    [HorizontalGroup("Pupd", 0.3f)] public string titlePowerupDamage;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Pupd"      )] public string msgPowerupDamage;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Pupd"      )] public string typeNamePowerupDamage;

    /// <summary>
    /// Used for powerupDamageOnly tiles that also have swapOnDamage; plain powerupDamageOnly tiles
    /// use the PupD strings.
    /// </summary>
    [LabelText("Title: Pupop")] [LabelWidth(150f)]
    [HorizontalGroup("Pupop", 0.3f)] public string titlePowerupDamageFirst;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Pupop"      )] public string msgPowerupDamageFirst;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Pupop"      )] public string typeNamePowerupDamageFirst;

    [LabelText("Title: Crate")] [LabelWidth(150f)]
    [HorizontalGroup("Crate", 0.3f)] public string titleCrate;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Crate"      )] public string msgCrate;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Crate"      )] public string typeNameCrate;

    /// <summary>
    /// Pop2 serves damageable, unmergeable tiles with hitsToBreak of 1. Crate serves those needing
    /// more hits that cannot move, and Pop1 the remaining movable ones.
    /// </summary>
    [LabelText("Title: Pop2")] [LabelWidth(150f)]
    [HorizontalGroup("Pop2", 0.3f)] public string titlePop2;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Pop2"      )] public string msgPop2;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Pop2"      )] public string typeNamePop2;

    [LabelText("Title: Pop1")] [LabelWidth(150f)]
    [HorizontalGroup("Pop1", 0.3f)] public string titlePop1;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Pop1"      )] public string msgPop1;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Pop1"      )] public string typeNamePop1;

    [LabelText("Title: Bubble")] [LabelWidth(150f)]
    [HorizontalGroup("Bubble", 0.3f)] public string titleBreakOverlay;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Bubble"      )] public string msgBreakOverlay;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Bubble"      )] public string typeNameBreakOverlay;

    [LabelText("Title: RocketX")] [LabelWidth(150f)]
    [HorizontalGroup("RocketX", 0.3f)] public string titlePowerupRocketX;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("RocketX"      )] public string msgPowerupRocketX;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("RocketX"      )] public string typeNamePowerupRocketX;

    [LabelText("Title: RocketY")] [LabelWidth(150f)]
    [HorizontalGroup("RocketY", 0.3f)] public string titlePowerupRocketY;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("RocketY"      )] public string msgPowerupRocketY;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("RocketY"      )] public string typeNamePowerupRocketY;

    [LabelText("Title: Bomb")] [LabelWidth(150f)]
    [HorizontalGroup("Bomb", 0.3f)] public string titlePowerupBomb;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Bomb"      )] public string msgPowerupBomb;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Bomb"      )] public string typeNamePowerupBomb;

    [LabelText("Title: Spinner")] [LabelWidth(150f)]
    [HorizontalGroup("Spinner", 0.3f)] public string titlePowerupSpinner;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("Spinner"      )] public string msgPowerupSpinner;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("Spinner"      )] public string typeNamePowerupSpinner;

    [LabelText("Title: DoubleRocket")] [LabelWidth(150f)]
    [HorizontalGroup("DblRocket", 0.3f)] public string titlePowerupDoubleRocket;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("DblRocket"      )] public string msgPowerupDoubleRocket;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("DblRocket"      )] public string typeNamePowerupDoubleRocket;

    [LabelText("Title: TripleRocket")] [LabelWidth(150f)]
    [HorizontalGroup("TplRocket", 0.3f)] public string titlePowerupTripleRocket;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("TplRocket"      )] public string msgPowerupTripleRocket;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("TplRocket"      )] public string typeNamePowerupTripleRocket;

    [LabelText("Title: DoubleBomb")] [LabelWidth(150f)]
    [HorizontalGroup("DblBomb", 0.3f)] public string titlePowerupDoubleBomb;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("DblBomb"      )] public string msgPowerupDoubleBomb;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("DblBomb"      )] public string typeNamePowerupDoubleBomb;

    [LabelText("Title: SpinRocket")] [LabelWidth(150f)]
    [HorizontalGroup("SpinRocket", 0.3f)] public string titlePowerupSpinRocket;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("SpinRocket"      )] public string msgPowerupSpinRocket;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("SpinRocket"      )] public string typeNamePowerupSpinRocket;

    [LabelText("Title: SpinBomb")] [LabelWidth(150f)]
    [HorizontalGroup("SpinBomb", 0.3f)] public string titlePowerupSpinBomb;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("SpinBomb"      )] public string msgPowerupSpinBomb;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("SpinBomb"      )] public string typeNamePowerupSpinBomb;

    [LabelText("Title: SpinSpin")] [LabelWidth(150f)]
    [HorizontalGroup("SpinSpin", 0.3f)] public string titlePowerupSpinSpin;
    [LabelText("Desc")] [LabelWidth(50f)]
    [HorizontalGroup("SpinSpin"      )] public string msgPowerupSpinSpin;
    [LabelText("Type")] [LabelWidth(50f)]
    [HorizontalGroup("SpinSpin"      )] public string typeNamePowerupSpinSpin;

    /// <summary>
    /// Fetched in Awake from this object; beginAnimation, showTips and the coroutines use it
    /// without a null check.
    /// </summary>
    private CanvasGroup canvasGroup;
    private MatchGoalInstance inst;

    void Awake()
    {
        // GetComponent returns null when no CanvasGroup is attached, and the later alpha and
        // raycast changes would then throw.
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Fills slot 0 with a combined-powerup goal, drawing sprite3 and the strings for the combo
    /// type. Powerup types outside the six combo cases leave the strings empty and do not set
    /// shouldShow.
    /// </summary>
    public void showCombo(MatchShapeModel.PowerupType type, Sprite sprite1, Sprite sprite2, Sprite sprite3, int goalCount)
    {
        // The goal is registered with the explainer before the strings are chosen; for combos no
        // tile model is passed.
        explainerView.registerGoal(MatchGoalModel.Type.Powerup, type, null);

        string title = string.Empty;
        string message = string.Empty;
        string typeName = string.Empty;
        string showSuffix = string.Empty;
        switch(type)
        {
        case MatchShapeModel.PowerupType.RocketDouble:
            title = titlePowerupDoubleRocket;
            message = msgPowerupDoubleRocket;
            typeName = typeNamePowerupDoubleRocket;
            showSuffix = "PupBolt2";
            break;
        case MatchShapeModel.PowerupType.RocketTriple:
            title = titlePowerupTripleRocket;
            message = msgPowerupTripleRocket;
            typeName = typeNamePowerupTripleRocket;
            showSuffix = "PupBolt3";
            break;
        case MatchShapeModel.PowerupType.DoubleBomb:
            title = titlePowerupDoubleBomb;
            message = msgPowerupDoubleBomb;
            typeName = typeNamePowerupDoubleBomb;
            showSuffix = "PupBomb2";
            break;
        case MatchShapeModel.PowerupType.SpinnerRocket:
            title = titlePowerupSpinRocket;
            message = msgPowerupSpinRocket;
            typeName = typeNamePowerupSpinRocket;
            showSuffix = "PupAtomBolt";
            break;
        case MatchShapeModel.PowerupType.SpinnerBomb:
            title = titlePowerupSpinBomb;
            message = msgPowerupSpinBomb;
            typeName = typeNamePowerupSpinBomb;
            showSuffix = "PupAtomBomb";
            break;
        case MatchShapeModel.PowerupType.DoubleSpinner:
            title = titlePowerupSpinSpin;
            message = msgPowerupSpinSpin;
            typeName = typeNamePowerupSpinSpin;
            showSuffix = "PupAtom2";
            break;
        }

        // An empty suffix means the type matched no case, and shouldShow then keeps its previous
        // value.
        if (showSuffix != string.Empty)
        {
            if (shouldShowTimes(showSuffix))
            {
                shouldShow = true;
            }
        }

        // Here the slot is activated before setup, while show sets the card up first and activates
        // it afterwards.
        cardParents[0].Activate();
        cardViews[0].setup(sprite3, title, message, goalCount, typeName);
    }

    /// <summary>
    /// Fills slot which. It picks strings from the goal type, or for tile goals from the tile
    /// model's flags, then sets up cardViews[which] and activates cardParents[which]. tileModel may
    /// be null only for BreakOverlay, PowerupClass, Powerup and SpawnTile goals, since the default
    /// branch reads its fields.
    /// </summary>
    public void show(int which, MatchGoalModel.Type type, MatchShapeModel.PowerupType powerupType, MatchShapeModel tileModel, int count, Sprite sprite, Sprite spriteSwap)
    {
        explainerView.registerGoal(type, powerupType, tileModel);

        string title = string.Empty;
        string message = string.Empty;
        string typeName = string.Empty;
        string showSuffix = string.Empty;
        switch (type)
        {
            case MatchGoalModel.Type.BreakOverlay:
            {
                title = titleBreakOverlay;
                message = msgBreakOverlay;
                typeName = typeNameBreakOverlay;
                showSuffix = "Bubble";
                break;
            }

            case MatchGoalModel.Type.PowerupClass:
            {
                // The powerup type is mapped to a class number. Classes 1, 2 and 3 reuse the
                // RocketX, Bomb and Spinner strings, each with its own suffix.
                switch (MatchShapeModel.PowerupClass(powerupType))
                {
                    case 1:
                        title = titlePowerupRocketX;
                        message = msgPowerupRocketX;
                        typeName = typeNamePowerupRocketX;
                        showSuffix = "PupClass1";
                        break;

                    case 2:
                        title = titlePowerupBomb;
                        message = msgPowerupBomb;
                        typeName = typeNamePowerupBomb;
                        showSuffix = "PupClass2";
                        break;

                    case 3:
                        title = titlePowerupSpinner;
                        message = msgPowerupSpinner;
                        typeName = typeNamePowerupSpinner;
                        showSuffix = "PupClass3";
                        break;

                    default:
                    {
                        // An unknown class clears sprite and leaves the strings empty, so the card
                        // gets a null sprite unless spriteSwap is given.
                        sprite = null;
                        break;
                    }
                }
                break;
            }

            case MatchGoalModel.Type.Powerup:
            {
                // Types other than these four leave the strings and suffix empty, so the card
                // shows empty text and shouldShow is unchanged.
                switch (powerupType)
                {
                    case MatchShapeModel.PowerupType.RocketX:
                        title = titlePowerupRocketX;
                        message = msgPowerupRocketX;
                        typeName = typeNamePowerupRocketX;
                        showSuffix = "PupBolt";
                        break;

                    // RocketX and RocketY share a suffix but keep their own strings.
                    case MatchShapeModel.PowerupType.RocketY:
                        title = titlePowerupRocketY;
                        message = msgPowerupRocketY;
                        typeName = typeNamePowerupRocketY;
                        showSuffix = "PupBolt";
                        break;

                    case MatchShapeModel.PowerupType.Bomb:
                        title = titlePowerupBomb;
                        message = msgPowerupBomb;
                        typeName = typeNamePowerupBomb;
                        showSuffix = "PupBomb";
                        break;

                    case MatchShapeModel.PowerupType.Spinner:
                        title = titlePowerupSpinner;
                        message = msgPowerupSpinner;
                        typeName = typeNamePowerupSpinner;
                        showSuffix = "PupAtom";
                        break;
                }
                break;
            }

            case MatchGoalModel.Type.SpawnTile:
            {
                title = titleSpawner;
                message = msgSpawner;
                typeName = typeNameSpawner;
                showSuffix = "PupSpawn";
                break;
            }

            default:
            {
                // Flags are tested in priority order and the first match wins. For example, a tile
                // with both popAtBottom and willCreep gets the Digger strings.
                if (tileModel.popAtBottom)
                {
                    title = titleDigger;
                    message = msgDigger;
                    typeName = typeNameDigger;
                    showSuffix = "Mic";
                }
                else if ((tileModel.willCreep))
                {
                    title = titleCreeper;
                    message = msgCreeper;
                    typeName = typeNameCreeper;
                    showSuffix = "Fire";
                }
                else if ((tileModel.powerupDamageOnly))
                {
                    if (tileModel.swapOnDamage != null)
                    {
                        title = titlePowerupDamageFirst;
                        message = msgPowerupDamageFirst;
                        typeName = typeNamePowerupDamageFirst;
                        showSuffix = "Tools";
                    }
                    else
                    {
                        title = titlePowerupDamage;
                        message = msgPowerupDamage;
                        typeName = typeNamePowerupDamage;
                        showSuffix = "Core";
                    }
                }
                else if (tileModel.spawnOnDamage != null)
                {
                    title = titleSpawner;
                    message = msgSpawner;
                    typeName = typeNameSpawner;
                    showSuffix = "Spawn";
                }
                else if ((tileModel.canDamage && (!tileModel.canMerge)))
                {
                    if ((tileModel.hitsToBreak == 1))
                    {
                        title = titlePop2;
                        message = msgPop2;
                        typeName = typeNamePop2;
                        showSuffix = "Ice";
                    }
                    else if ((!tileModel.canMove))
                    {
                        title = titleCrate;
                        message = msgCrate;
                        typeName = typeNameCrate;
                        showSuffix = "Ghost";
                    }
                    else
                    {
                        title = titlePop1;
                        message = msgPop1;
                        typeName = typeNamePop1;
                        showSuffix = "Box";
                    }
                }
                else
                {
                    // Tiles matching none of the flags fall back to the Default strings, so the
                    // default branch always yields a suffix.
                    title = titleDefault;
                    message = msgDefault;
                    typeName = typeNameDefault;
                    showSuffix = "Tiles";
                }
                break;
            }
        }

        if (showSuffix != string.Empty)
        {
            if (shouldShowTimes(showSuffix))
            {
                shouldShow = true;
            }
        }

        // When spriteSwap is given, it replaces sprite on the card.
        if (spriteSwap != null)
        {
            cardViews[which].setup(spriteSwap, title, message, count, typeName);
        }
        else
        {
            cardViews[which].setup(sprite, title, message, count, typeName);
        }
        cardParents[which].Activate();
    }

    /// <summary>
    /// Returns true for any suffix, so the suffix only decides whether a goal kind was matched.
    /// </summary>
    private bool shouldShowTimes(string suffix)
    {
        return true;
    }

    /// <summary>
    /// Returns false, so setupCardStyle picks Scale and animate uses showDelayScaleStyle and the
    /// ScaleStyle fade-out values.
    /// </summary>
    private bool isSpinStyle()
    {
        return false;
    }

    private void setupCardStyle()
    {
        MatchSubgoalCardView.AnimStyle animStyle = isSpinStyle() ? MatchSubgoalCardView.AnimStyle.Spin : MatchSubgoalCardView.AnimStyle.Scale;
        // The loop length comes from cardParents while cardViews is indexed, which relies on the
        // arrays being parallel.
        int cardLen = cardParents.Length;
        for (int i = 0; i < cardLen; i++)
        {
            cardViews[i].setAnimStyle(animStyle);
        }
    }

    public void hide(int which)
    {
        cardParents[which].Deactivate();
    }

    /// <summary>
    /// Resets the panel for a new set of goals. It deactivates each slot, clears the explainer's
    /// views, clears shouldShow and reapplies the card animation style.
    /// </summary>
    public void hideAll()
    {
        int cardLen = cardViews.Length;

        for (int i = 0; i < cardLen; i++)
        {
            cardParents[i].Deactivate();
        }
        explainerView.clearViews();
        shouldShow = false;
        setupCardStyle();
    }

    /// <summary>
    /// Starts the full sequence. Slots must already be filled, because card widths are computed
    /// here from the active slots.
    /// </summary>
    public void beginAnimation()
    {
        rescaleCards();

        // Alpha starts at 0 so nothing shows before the fade-in in animate. Interaction and
        // raycast blocking are enabled so the panel catches pointer input while it plays.
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        StartCoroutine(animate());
    }

    /// <summary>
    /// Splits the clamped fraction of the panel width equally among the active slots and passes
    /// that width to every card view, active or not. Example: width 1000, cardFitWidth 90 and 3
    /// active cards give 0.9 * 1000 / 3 = 300 per card.
    /// </summary>
    private void rescaleCards()
    {
        int cardLen = cardParents.Length;
        int activeCards = 0;
        for (int i = 0; i < cardLen; i++)
        {
            if (cardParents[i].activeSelf)
            {
                activeCards++;
            }
        }

        Rect rect = ((RectTransform)transform).rect;
        float eachW = (Mathf.Clamp01(cardFitWidth / 100f) * rect.width) / activeCards;
        for (int i = 0; i < cardLen; i++)
        {
            cardViews[i].fitToSize(eachW);
        }
    }

    /// <summary>
    /// Runs the pregame sequence frame by frame: start delay, tips, fade-in and card show, hold,
    /// card hide, fade-out, and finally deactivation of the panel.
    /// </summary>
    IEnumerator animate()
    {
        // Counted once at the start; the hold time below depends on this count.
        int cardLen = cardParents.Length;
        int activeCards = 0;
        for (int i = 0; i < cardLen; i++)
        {
            if (cardParents[i].activeInHierarchy)
            {
                activeCards++;
            }
        }

        // --------------------------------------------
        // Setup
        // --------------------------------------------
        GameObject go = gameObject;
        // Reset here so a new run starts unskipped; skip calls made from now on cut the waits.
        skipRequested = false;

        explainerView.resetViews();
        Tools.Hide(go);

        // skipRequested was just cleared, so the start delay is always entered; skip ends it
        // through showDelayRemain instead.
        if (!skipRequested)
        {
            showDelayRemain = startDelay;
            while (showDelayRemain > 0f)
            {
                showDelayRemain -= Time.deltaTime;
                yield return null;
            }
        }

        // --------------------------------------------
        // Tips
        // --------------------------------------------
        if (explainerView.shouldShow(true))
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.PregameTipsShow);
            explainerView.gameObject.Activate();
            // Each showNext(true) step is yielded and awaited, and the loop ends when the
            // explainer reports nothing more to show.
            while (explainerView.shouldShow(true))
            {
                yield return explainerView.showNext(true);
            }
            explainerView.gameObject.Deactivate();
        }

        // Sent whether or not tips were shown, so listeners always see the hide event before the
        // cards appear.
        MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.PregameTipsHide);
#pragma warning disable 0252
        // --------------------------------------------
        // Anims
        // --------------------------------------------
        StartCoroutine(Anims.fadeIn(go, fadeInTime));

        // The fade-in runs as its own coroutine and is not awaited, so the cards start their show
        // while the panel fades in. Each card is given its slot index.
        for (int i = 0; i < cardLen; i++)
        {
            if (cardParents[i].activeInHierarchy)
            {
                cardViews[i].show(i);
            }
        }

        // isSpinStyle returns false, so the scale-style delays are used.
        Vector3 delays = isSpinStyle() ? showDelays : showDelayScaleStyle;

        // A skip made during the start delay or the tips bypasses the hold entirely.
        if (!skipRequested)
        {
            // Example: with delays of (1, 1.5, 2), two active cards hold 1.5 s, three hold 2 s,
            // and one or four hold 1 s.
            switch (activeCards)
            {
                case 2:
                    showDelayRemain = delays.y;
                    break;

                case 3:
                    showDelayRemain = delays.z;
                    break;

                default:
                {
                    showDelayRemain = delays.x;
                    break;
                }
            }

            while (showDelayRemain > 0f && !skipRequested)
            {
                showDelayRemain -= Time.deltaTime;
                yield return null;
            }
        }

        // Each active card is sent to mainGoalView along with its slot index.
        for (int i = 0; i < cardLen; i++)
        {
            if (cardParents[i].activeInHierarchy)
            {
                cardViews[i].hide(mainGoalView, i);
            }
        }

        // Input is turned off before the fade-out, so the fading panel no longer catches pointer
        // input.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        if (isSpinStyle())
        {
            // The fade-out is yielded, so the panel is deactivated only after it finishes.
            yield return Anims.fadeOut(go, fadeOutTime, fadeOutDelay);
        }
        else
        {
            yield return Anims.fadeOut(go, fadeOutTimeScaleStyle, fadeOutDelayScaleStyle);
        }
        go.Deactivate();
#pragma warning restore 0252
    }

    /// <summary>
    /// Plays only the explainer tips, with every goal slot hidden; unlike beginAnimation there is
    /// no card sizing, card show or hold.
    /// </summary>
    public void showTips()
    {
        int cardLen = cardViews.Length;
        for (int i = 0; i < cardLen; i++)
        {
            // Uses cardViews.Length to index cardParents, as hideAll does.
            cardParents[i].Deactivate();
        }

        canvasGroup.alpha = 0f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        StartCoroutine(animateTips());
    }

    IEnumerator animateTips()
    {
        // --------------------------------------------
        // Setup
        // --------------------------------------------
        GameObject go = gameObject;
        skipRequested = false;

        explainerView.resetViews();
        // --------------------------------------------
        // Tips
        // --------------------------------------------
        if (explainerView.shouldShow(false))
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.PregameTipsShow);
            explainerView.gameObject.Activate();
            while (explainerView.shouldShow(false))
            {
                yield return explainerView.showNext(false);
            }
            explainerView.gameObject.Deactivate();
        }
        MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.PregameTipsHide);

        // There is no fade-out here: interaction is turned off and the panel is deactivated at
        // once.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        go.Deactivate();
    }

    /// <summary>
    /// Can be called at any time during a run. It ends the current wait on the next frame, and
    /// because it sets skipRequested the card hold is skipped too. A call made before a run starts
    /// is cleared by that run.
    /// </summary>
    public void skip()
    {
        showDelayRemain = 0f;
        skipRequested = true;
    }

}
