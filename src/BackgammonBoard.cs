/*
 * Keeps the on-screen backgammon board, made of an array of point stacks plus a bar and a goal
 * stack per team, and turns taps, drags and dice state into highlighted targets and move requests
 * for the game controller. The player moves from lower toward higher stack indices: a negative
 * index means the player's bar and any index at or past the array length means the goal, a
 * convention shared by getStack, tapStack and the move checks. Selecting a stack rebuilds two
 * parallel lists of reachable distances and dice-use keys from the controller's dice and moveTaken
 * flags, and canMoveToStack, the highlight helpers and getNearestStack all read those lists.
 * Horizontal and vertical mirroring reorder the stacks array and swap the side stacks' transforms.
 * The layout enum, saved PlayerPrefs and the toggle icon are kept in step with the two applied
 * flip flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

// Represent a backgammon board using a list of CheckerStacks
public class BackgammonBoard : MonoBehaviour {
    /// <summary>
    /// Set through setDelegate. It supplies the dice, moveTaken and dicePaired state that the move
    /// checks read, and it receives the move requests. updateGoalOpen treats a null delegate as a
    /// closed goal, but most other paths dereference it directly, so it has to be set before play.
    /// </summary>
    private BackgammonGameController gameCtrl;

    /// <summary>
    /// Assigned in Awake to the board that last woke.
    /// </summary>
    public static BackgammonBoard instance = null;

    public enum BoardLayout { TopRight, TopLeft, BottomLeft, BottomRight }
    [FoldoutGroup("Settings")]
    public Vector2Int checkersToStart = new Vector2Int(8, 16);
    [FoldoutGroup("Settings")]
    public Vector2Int stacksToStart = new Vector2Int(2, 4);
    [FoldoutGroup("Settings")]
    public float delayComputerSpawn = 0.667f;
    [FoldoutGroup("Settings")]
    public float delayPlayerSpawn = 0.1f;
    [FoldoutGroup("Settings")]
    public float doubleTapTime = 0.2f;

    /// <summary>
    /// Indexed by the BoardLayout value in updateLayoutToggle, so the entries must stay in enum
    /// order and number at least four.
    /// </summary>
    public string[] boardLayoutLabels = new string[] {
        "Layout: Classic", "Layout: Player2", "Layout: Reversed", "Layout: Goofy"
    };

    /// <summary>
    /// True when the player goal's anchored x is negative. flipX reads it right after swapping the
    /// goal and bar transforms to set the particle scale.
    /// </summary>
    public bool IsGoalOnRight
    {
        get
        {
            var playerGoalRT = playerGoalStack.transform as RectTransform;
            return playerGoalRT.anchoredPosition.x < 0;
        }
    }

    [FoldoutGroup("Refs")]
    public Transform animationPanel;
    [FoldoutGroup("Refs")]
    public BackgammonAudioModel audioModel;
    [FoldoutGroup("Refs")]
    public RectTransform noCapsFxPosition;

    [FoldoutGroup("Stacks")]
    public CheckerStack[] stacks;
    [FoldoutGroup("Stacks")]
    public CheckerStack playerBarStack;
    [FoldoutGroup("Stacks")]
    public CheckerStack playerGoalStack;
    [FoldoutGroup("Stacks")]
    public CheckerStack computerBarStack;
    [FoldoutGroup("Stacks")]
    public CheckerStack computerGoalStack;
    [FoldoutGroup("Stacks")]
    public BackgammonGoalView goalView;
    [FoldoutGroup("Stacks")]
    public CheckerGoalHighlight goalHighlight;
    [FoldoutGroup("Stacks")]
    public GameObject goalClosedParent;
    [FoldoutGroup("Stacks")]
    public GameObject[] goalOpenParents;
    /// <summary>
    /// Starts at -1, then holds 0 for closed and 1 for open. Starting outside both values forces
    /// the first updateGoalOpen call to apply the visuals, and later calls act only on a change.
    /// </summary>
    private int goalOpenState = -1;

    [FoldoutGroup("Stack Backgrounds")]
    public RectTransform playerBarStackBG;
    [FoldoutGroup("Stack Backgrounds")]
    public RectTransform playerGoalStackBG;
    [FoldoutGroup("Stack Backgrounds")]
    public RectTransform computerBarStackBG;
    [FoldoutGroup("Stack Backgrounds")]
    public RectTransform computerGoalStackBG;

    [FoldoutGroup("Settings")]
    public bool isFlippedHoriz = false;
    [FoldoutGroup("Settings")]
    public bool isFlippedVert = false;

    [FoldoutGroup("Settings")]
    public GameObject layoutIcon;
    [FoldoutGroup("Settings")]
    public TMP_Text layoutLabel;
    [FoldoutGroup("Settings")]
    public Button layoutToggleButton;
    /// <summary>
    /// Recomputed from the applied flip flags through getBoardLayout after the flip paths;
    /// toggleBoardLayout steps forward from it.
    /// </summary>
    public BoardLayout currentBoardLayout;
    
    [HideInInspector]
    public List<Checker> playerCheckers = new List<Checker>();

    private bool isFlippedX = false;
    private bool isFlippedY = false;

    private Checker activeChecker = null;
    /// <summary>
    /// The selected stack, or null. It may be a bar stack, which getStackIndex reports as -1, so
    /// distances from the bar count from one step before index 0.
    /// </summary>
    private CheckerStack activeStack = null;

    /// <summary>
    /// Filled in parallel by computePossibleMoves. Each reachable distance here sits beside a key
    /// in possibleMoveDice: 1 and 2 name a single die, 3 both dice or two uses of a double, and 7
    /// and 15 three and four uses of a double.
    /// </summary>
    private List<int> possibleMoveList = new List<int>();
    private List<int> possibleMoveDice = new List<int>();

    /// <summary>
    /// Holds the Time.timeSinceLevelLoad of the last selecting tap. Setting it to 0 stops the next
    /// tap from counting as a double tap, except within doubleTapTime of level load.
    /// </summary>
    private float stackSelectTime;

    [HideInInspector]
    public Checker computerChecker;

    /// <summary>
    /// Publishes this board as instance and hands the animation panel to Checker's static field,
    /// where checkers reparent while animating.
    /// </summary>
    private void Awake() {
        activeStack = null;
        instance = this;
        Checker.AnimationPanel = animationPanel;
    }

    private void Start() {
        StartCoroutine(resizeBoard());
    }
    
    public void setDelegate(BackgammonGameController newDel) {
        gameCtrl = newDel;
    }

    private IEnumerator resizeBoard() {
        // Waits one frame so the UI layout has given stacks[0] a real rect before its width is
        // handed to the spawner as the checker size.
        yield return null;
        var rect = (transform as RectTransform).rect;
        BackgammonCheckerSpawner.setSize((stacks[0].transform as RectTransform).rect.width);
    }

    /// <summary>
    /// Returns the board to an empty state: every stack, side stack and checker is reset, the
    /// selection and computer checker are cleared, and the goal visuals close without sound. Only a
    /// missing horizontal flip is re-applied here; vertical orientation and an unwanted horizontal
    /// flip are left as they are.
    /// </summary>
    public void reset() {
        int length = stacks.Length;
        for (int i = 0; i < length; i++) {
            stacks[i].reset();
        }
        if (isFlippedHoriz && !isFlippedX) {
            flipX();
        }
        playerBarStack.reset();
        playerGoalStack.reset();
        computerBarStack.reset();
        computerGoalStack.reset();
        activeStack = null;
        updateGoalOpen(false);

        int playerLength = playerCheckers.Count;
        for (int i = 0; i < playerLength; i++) {
            playerCheckers[i].reset();
        }
        // Cleared after each checker is reset, so spawnCheckers starts from an empty list.
        playerCheckers.Clear();

        if (computerChecker != null) {
            computerChecker.reset();
            computerChecker = null;
        }

        // Recomputed from the applied flags because the flip above may have changed them.
        currentBoardLayout = getBoardLayout();
        goalHighlight.applyBoardLayout(currentBoardLayout);
        updateLayoutToggle();
    }

    [Sirenix.OdinInspector.Button]
    private void FlipBoardHorizontal() {
        flipX();
        isFlippedHoriz = !isFlippedHoriz;
        currentBoardLayout = getBoardLayout();
    }

    [Sirenix.OdinInspector.Button]
    private void FlipBoardVertical() {
        flipY();
        isFlippedVert = !isFlippedVert;
        currentBoardLayout = getBoardLayout();
    }

    /// <summary>
    /// Reads the saved flips, where 0 or a missing key means unflipped, and flips only when the
    /// stored value differs from the applied state. Calling it repeatedly therefore never toggles
    /// the board back and forth.
    /// </summary>
    public void loadSettings() {
        int flipXSetting = PlayerPrefs.GetInt("Setting-flipX", 0);
        isFlippedHoriz = flipXSetting == 1;
        if (isFlippedHoriz != isFlippedX) {
            flipX();
        }
        int flipYSetting = PlayerPrefs.GetInt("Setting-flipY", 0);
        isFlippedVert = flipYSetting == 1;
        if (isFlippedVert != isFlippedY) {
            flipY();
        }
        currentBoardLayout = getBoardLayout();
        updateLayoutToggle();
    }

    /// <summary>
    /// Flips and saves only on an actual change; asking for the current state just refreshes the
    /// icon. updateLayoutToggle reads currentBoardLayout, which this method does not recompute.
    /// </summary>
    public void applyFlipX(bool value) {
        if (isFlippedX != value) {
            flipX();
            PlayerPrefs.SetInt("Setting-flipX", value ? 1 : 0);
        }
        updateLayoutToggle();
    }

    public void applyFlipY(bool value) {
        if (isFlippedY != value) {
            flipY();
            PlayerPrefs.SetInt("Setting-flipY", value ? 1 : 0);
        }
        updateLayoutToggle();
    }

    /// <summary>
    /// Cycles TopRight, TopLeft, BottomLeft, BottomRight and back. For example, BottomRight (3)
    /// becomes 4, which wraps to 0, TopRight. Afterwards the wanted-orientation flags are copied
    /// from the applied ones, and a running tip sequence is dismissed and restarted.
    /// </summary>
    public void toggleBoardLayout() {
        int index = (int)currentBoardLayout;
        index += 1;
        index = index > 3 ? 0 : index;
        applyBoardLayout((BoardLayout)index);
        currentBoardLayout = getBoardLayout();
        updateLayoutToggle();

        isFlippedHoriz = isFlippedX;
        isFlippedVert = isFlippedY;

        if (gameCtrl.backgammonTipView.isShowingTips) {
            gameCtrl.backgammonTipView.Dismiss();
            gameCtrl.backgammonTipView.StartTips();
        }
    }

    /// <summary>
    /// Maps each layout to a pair of flip states: Top layouts are unflipped vertically and Left
    /// layouts are flipped horizontally, the inverse of getBoardLayout. Each applyFlip call saves
    /// its setting only when it changes.
    /// </summary>
    public void applyBoardLayout(BoardLayout layout) {
        goalHighlight.applyBoardLayout(layout);
        switch (layout) {
            case BoardLayout.TopRight:
                applyFlipY(false);
                applyFlipX(false);
                break;
            case BoardLayout.TopLeft:
                applyFlipY(false);
                applyFlipX(true);
                break;
            case BoardLayout.BottomLeft:
                applyFlipY(true);
                applyFlipX(true);
                break;
            case BoardLayout.BottomRight:
                applyFlipY(true);
                applyFlipX(false);
                break;
        }
    }

    private BoardLayout getBoardLayout() {
        if (isFlippedX) {
            if (!isFlippedY) {
                return BoardLayout.TopLeft;
            } else {
                return BoardLayout.BottomLeft;
            }
        } else {
            if (!isFlippedY) {
                return BoardLayout.TopRight;
            } else {
                return BoardLayout.BottomRight;
            }
        }
    }

    /// <summary>
    /// Mirrors the icon with a negative scale on each applied flip axis and shows the label for
    /// currentBoardLayout.
    /// </summary>
    private void updateLayoutToggle() {
        var scale = layoutIcon.transform.localScale;
        scale.x = isFlippedX ? -1 : 1;
        scale.y = isFlippedY ? -1 : 1;
        layoutIcon.transform.localScale = scale;

        var index = (int)currentBoardLayout;
        layoutLabel.text = boardLayoutLabels[index];
    }

    private void flipY() {
        // The selection is remembered by its top checker rather than by its stack, because the
        // stack entries change places below. It is reselected through that checker's parent once
        // the swaps are done, and valid moves are hidden and shown again around the swap.
        Checker queuedTouch = null;
        if (activeStack != null) {
            queuedTouch = activeStack.getTop();
            selectStack(null);
        }
        hideValidMoves();
        // Exchanges entries i and 11-i (0 with 11 through 5 with 6), so the array must hold at
        // least twelve stacks. swapCheckers and reverseDirection run on each exchanged pair.
        for (int i = 0; i < 6; i++) {
            CheckerStack tmp = stacks[i];
            stacks[i] = stacks[(11 - i)];
            stacks[(11 - i)] = tmp;
            stacks[i].swapCheckers(stacks[(11 - i)]);
            stacks[i].reverseDirection();
            stacks[(11 - i)].reverseDirection();
        }
        if (queuedTouch != null) {
            selectStack(queuedTouch.parent);
        }
        showValidMoves();

        // Vertical mirroring trades each side stack with the other team's stack of the same kind:
        // player goal with computer goal and player bar with computer bar, along with their
        // backgrounds.
        var playerGoalRT = playerGoalStack.transform as RectTransform;
        var computerBarRT = computerBarStack.transform as RectTransform;
        var computerGoalRT = computerGoalStack.transform as RectTransform;
        var playerBarRT = playerBarStack.transform as RectTransform;

        // Swap everything 
        playerGoalRT.SwapWith(computerGoalRT);
        computerBarRT.SwapWith(playerBarRT);
        playerGoalStackBG.SwapWith(computerGoalStackBG);
        computerBarStackBG.SwapWith(playerBarStackBG);

        isFlippedY = !isFlippedY;
    }

    private void flipX() {
        Checker queuedTouch = null;
        if (activeStack != null) {
            queuedTouch = activeStack.getTop();
            selectStack(null);
        }
        hideValidMoves();
        // Mirrors left to right within each half: entries j and 5-j, and j+6 and 11-j, are
        // exchanged for j from 0 to 2, with the same checker swap and direction reversal as flipY.
        for (int j = 0; j < 3; j++) {
            CheckerStack tmp = stacks[j];
            stacks[j] = stacks[(5 - j)];
            stacks[(5 - j)] = tmp;
            stacks[j].swapCheckers(stacks[(5 - j)]);
            stacks[j].reverseDirection();
            stacks[(5 - j)].reverseDirection();

            tmp = stacks[j + 6];
            stacks[j + 6] = stacks[(11 - j)];
            stacks[(11 - j)] = tmp;
            stacks[j + 6].swapCheckers(stacks[(11 - j)]);
            stacks[j + 6].reverseDirection();
            stacks[(11 - j)].reverseDirection();
        }
        if (queuedTouch != null) {
            selectStack(queuedTouch.parent);
        }
        showValidMoves();

        // Horizontal mirroring trades across kinds instead: player goal with computer bar and
        // computer goal with player bar, with the backgrounds to match.
        var playerGoalRT = playerGoalStack.transform as RectTransform;
        var computerBarRT = computerBarStack.transform as RectTransform;
        var computerGoalRT = computerGoalStack.transform as RectTransform;
        var playerBarRT = playerBarStack.transform as RectTransform;

        // Swap everything 
        playerGoalRT.SwapWith(computerBarRT);
        computerGoalRT.SwapWith(playerBarRT);
        playerGoalStackBG.SwapWith(computerBarStackBG);
        computerGoalStackBG.SwapWith(playerBarStackBG);

        // Particle effects under the open-goal parents get a negative x scale when IsGoalOnRight
        // holds, read after the transform swap above.
        for (int i = 0; i < goalOpenParents.Length; i++) {
            var tmp = goalOpenParents[i];
            if (tmp.GetComponent<ParticleSystem>() != null) {
                tmp.transform.localScale = new Vector3(IsGoalOnRight ? -1 : 1, 1, 1);
            }
        }

        isFlippedX = !isFlippedX;
    }

    /// <summary>
    /// Returns true while the goal is open, which needs a delegate, a begun and unfinished game,
    /// and isGoalOpen. Visuals and the open or close sound change only on a transition of
    /// goalOpenState, so repeated calls stay silent; reset passes false to close the goal quietly.
    /// </summary>
    public bool updateGoalOpen(bool withAudio = true) {
        if (gameCtrl != null && gameCtrl.gameBegun && !gameCtrl.gameEnded && isGoalOpen()) {
            if (goalOpenState != 1) {
                goalOpenState = 1;
                goalClosedParent.Deactivate();
                if (withAudio) {
                    audioModel.Play(audioModel.goalOpen);
                }
                int count = goalOpenParents.Length;
                for (int i = 0; i < count; i++) {
                    goalOpenParents[i].Activate();
                }
            }
            return true;
        } else {
            if (goalOpenState != 0) {
                goalOpenState = 0;
                if (withAudio) {
                    audioModel.Play(audioModel.goalClose);
                }
                goalClosedParent.Activate();
                int count = goalOpenParents.Length;
                for (int i = 0; i < count; i++) {
                    goalOpenParents[i].Deactivate();
                }
            }
        }
        return false;
    }

    public void showValidMoves() {
        // Goal openness is computed once for the whole pass, then each point stack is marked when
        // canMove allows a move from it.
        bool goalIsOpen = isGoalOpen();
        int length = stacks.Length;
        for (int i = 0; i < length; i++) {
            stacks[i].setValidMoveOn(canMove(i, goalIsOpen));
        }
    }

    public void hideValidMoves() {
        int length = stacks.Length;
        for (int i = 0; i < length; i++) {
            stacks[i].setValidMoveOn(false);
        }
    }

    /// <summary>
    /// Maps a move index to a stack. An index at or past the array length gives the team's goal. A
    /// negative index gives the player bar for the player, but a stack counted from the end for the
    /// computer; for example, -1 with twelve stacks gives stacks[11].
    /// </summary>
    public CheckerStack getStack(int index, Checker.Team team = Checker.Team.Player) {
        if (index >= stacks.Length) {
            return team == Checker.Team.Player ? playerGoalStack : computerGoalStack;
        }
        if (index < 0) {
            return team == Checker.Team.Player ? playerBarStack : stacks[stacks.Length + index];
        }
        return stacks[index];
    }

    /// <summary>
    /// Returns -1 for any stack not in the array, which includes both bars and goals.
    /// </summary>
    public int getStackIndex(CheckerStack stack) {
        int length = stacks.Length;
        for (int i = 0; i < length; i++) {
            if (stack == stacks[i]) return i;
        }
        return -1;
    }

    public int playerCheckerCount() {
        return playerCheckers.Count;
    }

    /// <summary>
    /// Coroutine that deals the opening position: one computer checker on stacks[11], a pause of
    /// delayComputerSpawn, then a random number of player checkers spread over randomly chosen
    /// stacks among indices 0 to 5, each followed by delayPlayerSpawn.
    /// </summary>
    public IEnumerator spawnCheckers() {
        var checkerObj = BackgammonCheckerSpawner.Spawn(Checker.Team.Computer);
        computerChecker = checkerObj.GetComponentInChildren<Checker>();
        // Reparented with its world position kept and moved to the last sibling, so it draws above
        // the other children of the animation panel.
        computerChecker.transform.SetParent(animationPanel, true);
        computerChecker.transform.SetAsLastSibling();
        audioModel.Play(audioModel.checkMoved);
        audioModel.PlayDelayed(audioModel.cpuCheckPlaced, 0.2f);
        audioModel.triggerImpact(AudioModel.Impact.Light);
        stacks[11].add(computerChecker, true);
        activeStack = null;

        yield return new WaitForSeconds(delayComputerSpawn);

        List<int> whichStacks = new List<int>();
        for (int i = 0; i < 6; i++) {
            whichStacks.Add(i);
        }
        // After the shuffle, the first numStacks entries are the stacks allowed this round. Each
        // checker picks one of them at random, so a chosen stack may stay empty. The list has six
        // entries, so the stack count drawn must stay within it.
        Tools.ShuffleList(whichStacks);
        int numStacks = MultiplayerModel.Random.Range(stacksToStart.x, stacksToStart.y + 1);
        int numSpawn = MultiplayerModel.Random.Range(checkersToStart.x, checkersToStart.y + 1);
        for (int i = 0; i < numSpawn; i++) {
            int stackIndex = MultiplayerModel.Random.Range(0, numStacks);
            int whichStack = whichStacks[stackIndex];
            checkerObj = BackgammonCheckerSpawner.Spawn(Checker.Team.Player);
            var newChecker = checkerObj.GetComponentInChildren<Checker>();
            // Each player checker starts at the computer goal's top position before being added to
            // its stack.
            newChecker.transform.position = computerGoalStack.topPosition(true);
            playerCheckers.Add(newChecker);
            stacks[whichStack].add(newChecker, true);
            audioModel.Play(audioModel.checkMoved);
            audioModel.PlayDelayed(audioModel.playerCheckPlaced, 0.2f);
            audioModel.triggerImpact(AudioModel.Impact.Light);
            yield return new WaitForSeconds(delayPlayerSpawn);
        }
    }

    /// <summary>
    /// Counts as a double tap when the second tap falls within doubleTapTime of stackSelectTime. It
    /// then asks checkSingleMoveDist for one unambiguous distance and requests that move, or
    /// shudders the stack when there is none. Both outcomes return true, so tapStack skips
    /// deselection.
    /// </summary>
    bool doubleTapStack(CheckerStack stack) {
        if (Time.timeSinceLevelLoad - stackSelectTime < doubleTapTime) {
            var index = getStackIndex(stack);
            int dist = checkSingleMoveDist(index);
            if (dist > 0) {
                gameCtrl.movePlayerChecker(index, dist);
                return true;
            } else {
                StartCoroutine(gameCtrl.shudderChecker(index));
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Handles four cases. A null tap clears the selection. With nothing selected, a selectable
    /// stack is selected only if canMove allows a move from it. Tapping the selected stack again is
    /// a double tap or a deselect. Tapping another stack tries a move and otherwise reselects or
    /// clears. Returns false only when a first selection is refused.
    /// </summary>
    public bool tapStack(CheckerStack stack) {
        if (stack == null) {
            stackSelectTime = 0;
            selectStack(null);
        } else if (activeStack == null) {
            if (stack.canSelect()) {
                var index = getStackIndex(stack);
                if (!canMove(index, isGoalOpen())) {
                    return false;
                }
                stackSelectTime = Time.timeSinceLevelLoad;
                selectStack(stack);
                audioModel.Play(audioModel.stackSelect);
            }
        } else if (stack == activeStack) {
            if (!doubleTapStack(stack)) {
                var firstChecker = stack.getTop();
                // The selection is kept when the top checker is mid-drag or the stack is the
                // player bar.
                if (firstChecker != null && !firstChecker.isDragging && stack != playerBarStack) {
                    selectStack(null);
                    stackSelectTime = 0;
                }
            }
        } else {
            // fromStackIndex is -1 while the bar is selected, so a move onto stacks[k] covers k+1
            // points; for example, a 3 enters at stacks[2].
            int fromStackIndex = getStackIndex(activeStack);
            // Tapping a bar while another stack is selected does nothing.
            if (stack.isBar) {
            } else if (stack.isGoal && canMoveToGoal(fromStackIndex)) {
                // Goal moves are requested with the exact remaining distance, stacks.Length -
                // fromStackIndex, even when the die that allows them is larger.
                gameCtrl.movePlayerChecker(fromStackIndex, stacks.Length - fromStackIndex);
                // Zeroing the select time after each move request keeps the next tap from being
                // taken as a double tap.
                stackSelectTime = 0;
            } else {
                var toStackIndex = getStackIndex(stack);
                // A lower index lies behind the selection, so the tap is read as choosing a new
                // source rather than as a move.
                if (toStackIndex < fromStackIndex) { // Trying to make wrong move
                    if (stack.canSelect()) {
                        stackSelectTime = Time.timeSinceLevelLoad;
                        selectStack(stack);
                        audioModel.Play(audioModel.stackSelect);
                    } else {
                        stackSelectTime = 0;
                        selectStack(null);
                    }
                }
                // Trying to move to a valid destination
                else if (canMoveToStack(toStackIndex, fromStackIndex)) {
                    // Move the checker by telling gameCtrl
                    gameCtrl.movePlayerChecker(fromStackIndex, toStackIndex - fromStackIndex);
                    stackSelectTime = 0;
                } else if (!activeStack.isBar) {
                    // Not a valid move... 
                    if (canSelectStack(stack)) {
                        // Reached only when a point stack is selected; with the bar selected, an
                        // unreachable tap leaves the selection alone. canSelectStack accepts a
                        // non-empty, non-bar stack whose first checker is not the computer's.
                        stackSelectTime = Time.timeSinceLevelLoad;
                        selectStack(stack);
                        audioModel.Play(audioModel.stackSelect);
                    } else {
                        stackSelectTime = 0;
                        selectStack(null);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Decides whether a checker may be lifted. It refuses a checker from elsewhere while a bar
    /// stack is selected. From a point stack, canMove must allow a move. In every other case, such
    /// as the bar or no parent, a visual pickup is allowed.
    /// </summary>
    public bool pickupChecker(Checker checker) {
        var tmpParent = checker.parent;
        if (activeStack != null && activeStack.isBar && activeStack != tmpParent) {
            // Do not allow multiple checkers to be picked up off bar
            return false;
        }
        if (tmpParent != null) {
            var stackIndex = getStackIndex(tmpParent);
            if (stackIndex >= 0) {
                return canMove(stackIndex, isGoalOpen()); // prevent actual checker move as it is too early
            }
        }
        return true; // Allow visual pickup like bar
    }

    /// <summary>
    /// Board stacks lose both the highlight and the drag-target glow, while the four side stacks
    /// lose only their highlight.
    /// </summary>
    public void clearStackHighlights() {
        int length = stacks.Length;
        for (int i = 0; i < length; i++) {
            stacks[i].setHighlighted(false);
            stacks[i].setDragTargetGlow(false);
        }
        playerBarStack.setHighlighted(false);
        playerGoalStack.setHighlighted(false);
        computerBarStack.setHighlighted(false);
        computerGoalStack.setHighlighted(false);
    }

    public void clearStackSelection() {
        selectStack(null);
    }

    /// <summary>
    /// Looks only at the player bar stack for checkers of the given team, whichever team is asked
    /// about.
    /// </summary>
    public bool checkerOnBar(Checker.Team team) {
        return playerBarStack.hasTeam(team);
    }

    public void selectBar(Checker.Team team) {
        // Clearing first matters because selectStack returns early for the already active stack.
        // This way the bar's possible moves and highlights are always rebuilt.
        if (activeStack != null) {
            selectStack(null);
        }
        if (team == Checker.Team.Player) {
            selectStack(playerBarStack);
        } else {
            selectStack(computerBarStack);
        }
    }

    /// <summary>
    /// Replaces the selection and rebuilds the highlights. All highlights are cleared, the new
    /// stack is brought to the front and marked, and possible moves are computed. Then every later
    /// stack reachable by a listed distance, and the player goal if allowed, is highlighted with
    /// its dice counts.
    /// </summary>
    void selectStack(CheckerStack newStack) {
        if (activeStack == newStack) {
            return;
        }
        var length = stacks.Length;
        clearStackHighlights();
        if (activeStack != null) {
            activeStack.setSelected(false);
        }
        activeStack = newStack;
        if (activeStack != null) {
            activeStack.transform.SetAsLastSibling();
            activeStack.setSelected(true);
            int fromIndex = -1;
            for (int i = 0; i < length; i++) {
                if (stacks[i] == activeStack) {
                    fromIndex = i;
                    break;
                }
            }
            // With more than one checker on the bar, only single-die distances are listed, so no
            // combined move is offered from it.
            if (newStack.isBar == true) {
                computePossibleMoves(newStack.checkers.Count > 1);
            } else {
                computePossibleMoves(false);
            }
            // fromIndex stays -1 for a bar, so this scan starts at stacks[0].
            for (int i = fromIndex + 1; i < length; i++) {
                if (canMoveToStack(i, fromIndex)) {
                    setHighlightWithMoveCount(i, fromIndex);
                }
            }
            if (canMoveToGoal(fromIndex)) {
                setHighlightWithMoveCountForGoal(fromIndex);
            }
        }
    }

    /// <summary>
    /// Shows how a highlighted target is reached. Keys 1 and 2 show the single distance, 3 shows
    /// the two dice, and 7 and 15 show three or four copies of dice[0]; keys 4 to 6 show no count.
    /// For example, with dice 2 and 5 both unused, a target 7 ahead matches key 3 and shows 2 and
    /// 5.
    /// </summary>
    void setHighlightWithMoveCount(int toStack, int fromStack) {
        stacks[toStack].setHighlighted(true);
        int moveCount = toStack - fromStack;
        int listCount = possibleMoveList.Count;
        for (int i = 0; i < listCount; i++) {
            if (possibleMoveList[i] == moveCount) {
                var usedDice = possibleMoveDice[i];
                switch(usedDice) {
                    case 4:
                    case 6:
                    case 5:
                        break;
                    case 1:
                    case 2:
                        stacks[toStack].setMoveCount(moveCount);
                        break;
                    case 3:
                        stacks[toStack].setMoveCount(gameCtrl.dice[0], gameCtrl.dice[1]);
                        break;
                    case 7:
                        stacks[toStack].setMoveCount(gameCtrl.dice[0], gameCtrl.dice[0], gameCtrl.dice[0]);
                        break;
                    case 15:
                        stacks[toStack].setMoveCount(gameCtrl.dice[0], gameCtrl.dice[0], gameCtrl.dice[0], gameCtrl.dice[0]);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// For the goal, any listed distance at least as large as the remaining one qualifies. With key
    /// 1 or 2, if both dice are unused and both reach, the smaller is shown; otherwise the first
    /// die is shown unless it is used or too short. For example, 3 from the goal with unused dice 5
    /// and 2 shows 5. Key 15 lets the loop continue; the other shown keys return.
    /// </summary>
    void setHighlightWithMoveCountForGoal(int fromStack) {
        playerGoalStack.setHighlighted(true);
        int moveCount = stacks.Length - fromStack;
        int listCount = possibleMoveList.Count;
        for (int i = 0; i < listCount; i++) {
            if (possibleMoveList[i] >= moveCount) {
                var usedDice = possibleMoveDice[i];
                switch (usedDice) {
                    case 4:
                    case 6:
                    case 5:
                        break;
                    case 1:
                    case 2:
                        if (!gameCtrl.moveTaken[0] && !gameCtrl.moveTaken[1] && gameCtrl.dice[0] >= moveCount && gameCtrl.dice[1] >= moveCount) {
                            playerGoalStack.setMoveCount(Mathf.Min(gameCtrl.dice[0], gameCtrl.dice[1]));
                        } else {
                            playerGoalStack.setMoveCount(gameCtrl.moveTaken[0] || gameCtrl.dice[0] < moveCount ? gameCtrl.dice[1] : gameCtrl.dice[0]);
                        }
                        return;
                    case 3:
                        playerGoalStack.setMoveCount(gameCtrl.dice[0], gameCtrl.dice[1]);
                        return;
                    case 7:
                        playerGoalStack.setMoveCount(gameCtrl.dice[0], gameCtrl.dice[0], gameCtrl.dice[0]);
                        return;
                    case 15:
                        playerGoalStack.setMoveCount(gameCtrl.dice[0], gameCtrl.dice[0], gameCtrl.dice[0], gameCtrl.dice[0]);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Picks the one distance a double tap should move, or 0 when no move exists or the choice is
    /// ambiguous. The first unused die sets the candidate, and with doubles the loop stops there.
    /// If a second unused die turns up, both dice are compared against the goal or the board end
    /// instead.
    /// </summary>
    int checkSingleMoveDist(int fromIndex) {
        int singleDist = 0;
        bool foundOne = false;
        bool isBackStack = this.isBackStack(fromIndex);
        for (int i = 0; i < 4; i++) {
            if (!gameCtrl.moveTaken[i]) {
                if (foundOne) {
                    int first = fromIndex + gameCtrl.dice[0];
                    int second = fromIndex + gameCtrl.dice[1];
                    bool firstInGoal = first == stacks.Length;
                    bool secondInGoal = second == stacks.Length;
                    // From the back stack, overshooting the goal counts as reaching it; from
                    // anywhere else only an exact landing does.
                    if (isBackStack) {
                        firstInGoal = first >= stacks.Length;
                        secondInGoal = second >= stacks.Length;
                    }
                    // When a goal move is allowed, a die that lands in the goal is used, the
                    // smaller if both do; otherwise dice[1] is returned.
                    if (canMoveToGoal(fromIndex)) {
                        if (firstInGoal && secondInGoal) {
                            return Mathf.Min(gameCtrl.dice[0], gameCtrl.dice[1]);
                        } else if (firstInGoal) {
                            return gameCtrl.dice[0];
                        } else {
                            return gameCtrl.dice[1];
                        }
                    } else {
                        // Without the goal, a die is chosen only when exactly one die stays on the
                        // board. With twelve stacks, from index 9 with dice 2 and 5, 11 stays and
                        // 14 does not, so 2 is returned. If both stay, 0 leaves the choice to the
                        // player.
                        if (first < stacks.Length && second >= stacks.Length) {
                            return gameCtrl.dice[0];
                        } else if (second < stacks.Length && first >= stacks.Length) {
                            return gameCtrl.dice[1];
                        }
                    }
                    return 0;
                }
                foundOne = true;
                singleDist = gameCtrl.dice[i];
                if (gameCtrl.dicePaired) {
                    break;
                }
            }
        }
        // A single candidate past the board end is valid only if canMoveToGoal allows it;
        // otherwise the landing stack must accept a player checker.
        if (foundOne) {
            int first = fromIndex + singleDist;
            if (first >= stacks.Length) {
                if (canMoveToGoal(fromIndex)) {
                    return singleDist;
                } else {
                    return 0;
                }
            } else if (canMoveToStack(first, fromIndex)) {
                return singleDist;
            }
        }
        return 0;
    }

    /// <summary>
    /// Valid when the exact distance appears in the list from computePossibleMoves and the target
    /// accepts a player checker. fromStack may be -1 for the bar.
    /// </summary>
    bool canMoveToStack(int stackIndex, int fromStack) {
        int moveCount = stackIndex - fromStack;
        int length = possibleMoveList.Count;
        for (int i = 0; i < length; i++) {
            if (possibleMoveList[i] == moveCount && stacks[stackIndex].canAdd(Checker.Team.Player)) {
                return true;
            }
        }
        return false;
    }

    bool canSelectStack(CheckerStack stack) {
        var firstChecker = stack.checkers.Count > 0 ? stack.checkers[0] : null;
        if (stack.isBar || firstChecker == null || firstChecker.team == Checker.Team.Computer) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The goal opens only when the player has no checker on the bar and none in stacks 0 to 5.
    /// </summary>
    bool isGoalOpen() {
        if (playerBarStack.countTeam(Checker.Team.Player) > 0) {
            return false;
        }
        for (int i = 0; i < 6; i++) {
            if (stacks[i].countTeam(Checker.Team.Player) > 0) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks the first two dice only: with doubles both are considered, otherwise only unused
    /// ones. With the goal closed, the die must land strictly inside the board; with it open, an
    /// exact landing in the goal or an overshoot from the back stack also counts. For example, with
    /// twelve stacks, index 9 and a 3, distLeft is 3, which is allowed only when the goal is open.
    /// </summary>
    bool canMove(int fromStack, bool goalIsOpen = false) {
        if (stacks[fromStack].countTeam(Checker.Team.Player) <= 0) {
            return false;
        }
        int length = stacks.Length;
        for (int i = 0; i < 2; i++) {
            if (gameCtrl.dicePaired || !gameCtrl.moveTaken[i]) {
                int moveCount = gameCtrl.dice[i];
                int distLeft = length - fromStack;
                if (goalIsOpen) {
                    if (distLeft >= moveCount) {
                        return true;
                    } else if (isBackStack(fromStack)) {
                        return true;
                    }
                } else if (distLeft > moveCount) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Requires an open goal. An exact landing is allowed; combined dice must land exactly, and
    /// overshooting is allowed only from the back stack.
    /// </summary>
    bool canMoveToGoal(int fromStack) {
        if (!isGoalOpen()) {
            return false;
        }
        int length = stacks.Length;
        bool isBackStack = this.isBackStack(fromStack);
        int distLeft = length - fromStack;
        if (gameCtrl.dicePaired) {
            // Doubles: one die's exact distance, checked without looking at moveTaken. Then, from
            // the back stack, either a running total of unused dice that matches exactly, or a
            // distance shorter than one die. For example, with 4s, 8 left and the last two dice
            // unused, the total reaches 4 and then 8, which matches.
            int moveCount = gameCtrl.dice[0];
            if (fromStack == length - moveCount) { // One move will get there
                return true;
            }
            if (!isBackStack) {
                return false;
            }
            int moveDist = 0;
            for (int i = 0; i < gameCtrl.dice.Length; i++) {
                if (!gameCtrl.moveTaken[i]) {
                    moveDist += moveCount;
                }
                if (moveDist == distLeft) { // Next possible move may get there
                    return true;
                }
            }
            if (distLeft < moveCount) { // pasts even the first move
                return true;
            }
        } else {
            // Different dice: either unused die exactly, both unused dice summed exactly, or an
            // overshoot by an unused die from the back stack.
            var moveCount1 = gameCtrl.dice[0];
            var moveCount2 = gameCtrl.dice[1];
            if (!gameCtrl.moveTaken[0] && fromStack == length - moveCount1) {
                return true;
            }
            if (!gameCtrl.moveTaken[1] && fromStack == length - moveCount2) {
                return true;
            }
            if (!gameCtrl.moveTaken[0] && !gameCtrl.moveTaken[1] && distLeft == moveCount1 + moveCount2) {
                return true;
            }
            if (!isBackStack) {
                return false;
            }
            if (!gameCtrl.moveTaken[0] && distLeft < moveCount1) {
                return true;
            }
            if (!gameCtrl.moveTaken[1] && distLeft < moveCount2) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Measures the drag point in each candidate's own local space and keeps the smallest offset
    /// from its pivot. Candidates are the checker's current stack and the highlighted stacks, then
    /// the player goal if a goal move is allowed. Returns null when no stack qualifies.
    /// </summary>
    public CheckerStack getNearestStack(Checker checker, Camera eventCamera) {
        Vector2 pos = checker.getDragScreenPos();
        int index = getStackIndex(checker.parent);
        float dist = float.MaxValue;
        CheckerStack bestStack = null;
        int count = stacks.Length;
        for (int i = 0; i < count; i++) {
            var stack = stacks[i];
            RectTransformUtility.ScreenPointToLocalPointInRectangle(stack.mTransform, pos, eventCamera, out Vector2 localPos);
            var stackDist = localPos.magnitude;
            if (stack == checker.parent || stack.isHighlighted) {
                if (stackDist < dist) {
                    bestStack = stack;
                    dist = stackDist;
                }
            }
        }
        if (isGoalOpen() && canMoveToGoal(index)) {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(playerGoalStack.mTransform, pos, eventCamera, out Vector2 localPos);
            var stackDist = localPos.magnitude;
            if (stackDist < dist) {
                bestStack = playerGoalStack;
            }
        }
        return bestStack;
    }

    /// <summary>
    /// Scans the last six stacks moving back from the end, and each occupied one overwrites
    /// rightMostIndex. It therefore ends on the occupied stack farthest from the goal, or on the
    /// last stack when none is occupied. Only that stack may bear off with a larger die.
    /// </summary>
    bool isBackStack(int fromStack) {
        int length = stacks.Length;
        int rightMostIndex = length - 1;
        for (int i = 1; i <= 6; i++) {
            if (stacks[length - i].countTeam(Checker.Team.Player) > 0) {
                rightMostIndex = length - i;
            }
        }
        return fromStack == rightMostIndex;
    }

    /// <summary>
    /// True when every spawned player checker is in the goal; it is also true when none have been
    /// spawned and the goal holds none.
    /// </summary>
    public bool isGameDone() {
        return playerCheckers.Count == playerGoalStack.countTeam(Checker.Team.Player);
    }

    /// <summary>
    /// Doubles list dice[0] times 1 up to the number of unused dice, keyed 1, 3, 7 and 15 by
    /// shifting in one bit per step. Different dice list each unused die and, when both are unused
    /// and combined moves are allowed, their sum keyed 3. For example, 3-3 with two dice used gives
    /// 3 (key 1) and 6 (key 3).
    /// </summary>
    void computePossibleMoves(bool singleStepOnly) {
        possibleMoveList.Clear();
        possibleMoveDice.Clear();
        if (gameCtrl.dicePaired) {
            int movesLeft = 0;
            for (int i = 0; i < 4; i++) {
                if (!gameCtrl.moveTaken[i]) {
                    movesLeft++;
                }
            }
            // singleStepOnly lists one use of the die, however many remain.
            if (singleStepOnly) {
                possibleMoveList.Add(gameCtrl.dice[0]);
                possibleMoveDice.Add(1);
            } else {
                int key = 1;
                for (int j = 1; j <= movesLeft; j++) {
                    possibleMoveList.Add(gameCtrl.dice[0] * j);
                    possibleMoveDice.Add(key);
                    key = (key << 1 | 1);
                }
            }
            return;
        }

        if (!gameCtrl.moveTaken[0] && !gameCtrl.moveTaken[1]) {
            possibleMoveList.Add(gameCtrl.dice[0]);
            possibleMoveDice.Add(1);
            possibleMoveList.Add(gameCtrl.dice[1]);
            possibleMoveDice.Add(2);
            if (singleStepOnly == false) {
                possibleMoveList.Add(gameCtrl.dice[0] + gameCtrl.dice[1]);
                possibleMoveDice.Add(3);
            }
        } else if (!gameCtrl.moveTaken[0]) {
            possibleMoveList.Add(gameCtrl.dice[0]);
            possibleMoveDice.Add(1);
        } else if (!gameCtrl.moveTaken[1]) {
            possibleMoveList.Add(gameCtrl.dice[1]);
            possibleMoveDice.Add(2);
        }
    }

    /// <summary>
    /// Whether a computer checker may land on a stack index. An index past the board is refused,
    /// and a negative index counts from the end as in getStack.
    /// </summary>
    public bool canComputerMove(int stackIndex) {
        if (stackIndex >= stacks.Length) {
            return false;
        }
        if (stackIndex < 0) {
            stackIndex = stacks.Length + stackIndex;
        }
        return stacks[stackIndex].canAdd(Checker.Team.Computer);
    }
}
