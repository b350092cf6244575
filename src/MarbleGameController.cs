/*
 * Runs one marble-shooter round: it sets up the shared session, starts the move paths, and then
 * reacts to callbacks from paths, blocks and the cannon. OnMarbleInserted and OnBlocksMerged call
 * TryToRemoveSet, which starts the RemoveSet coroutine; that coroutine scores the set, splits the
 * block around it and recycles the marbles. The round ends in one of three ways: timeout, an
 * element reaching the end of a path, or a fully cleared board, which first plays a path bonus.
 * Each way funnels into ConfirmEndGame, which ends the game only once and records high scores.
 * Pausing and resuming always stop or restart every path together with the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;

public class MarbleGameController : TimedGameController, IPointerClickHandler, IGameControllerDelegate, ITimerViewDelegate
{
    /// <summary>
    /// Singleton handle; Awake destroys any later copy of this component's object, so the first
    /// instance wins.
    /// </summary>
    public static  MarbleGameController instance;

    public Color transitionColor;
    
    [FoldoutGroup( "Refs")]
    public InstructionsView  helpView;
    [FoldoutGroup( "Refs")]
    public MarbleGameSession session;
    [FoldoutGroup( "Refs")]
    public Cannon            cannon;
    [FoldoutGroup( "Refs")]
    public MarbleScoreSummaryView scoreSummaryView;
    [FoldoutGroup( "Refs")]
    public PauseAlertDialog  endGameDialog;
    [FoldoutGroup( "Refs")]
    public PauseAlertDialog  pauseGameDialog;
    [FoldoutGroup( "Refs")]
    public BackgammonAudioModel audioModel;
    
    [FoldoutGroup("Settings")]
    public float             gameEndDelay        = 2f;
    [FoldoutGroup("Settings")]
    public float             pathBonusSegmentSize = 60f;
    /// <summary>
    /// Smallest run of matching marbles that is removed; it is also the threshold for a magnetized
    /// block's combo length in CheckForChainStreak.
    /// </summary>
    public int               MINIMUM_SET_SIZE    = 3;
    
    [FoldoutGroup("Status")]
    public bool              gameBegun;
    [FoldoutGroup("Status")]
    public bool              gameEnded;
    
    public RectTransform     mTransform          { get; private set; }
    public MovePath[]        movePaths;
    
    private MarbleSpawner    spawner;
    /// <summary>
    /// Reused by every GetColorSetInfo call, so the returned dictionary is overwritten each time;
    /// callers must copy what they need. Start creates it, so GetColorSetInfo needs Start to have
    /// run.
    /// </summary>
    private Dictionary<MarbleColor, SetInfo>           
                            colorSetInfo;
    /// <summary>
    /// Filled by RecordHiScore and read afterwards in ConfirmEndGame.
    /// </summary>
    private int              topScoreToday;


    private void Awake() {
        if ( instance !=null) {
            DestroyImmediate( gameObject);
            return;
        }

        instance   = this;
        spawner    = MarbleSpawner.instance;
        mTransform = (RectTransform) transform;
        allowTimePause = true;

        // The session outlives this scene through the static ActiveGame; a new one is created only
        // when none exists yet.
        if ( MarbleGameSession.ActiveGame == null) {
            MarbleGameSession.ActiveGame = new MarbleGameSession();
        }
        session = MarbleGameSession.ActiveGame;
    }

    private IEnumerator Start() {
        // Polls once per frame until the spawner singleton exists. spawner is then set again, so
        // ResetAndBegin never runs with a spawner still missing from Awake.
        while ( MarbleSpawner.instance == null) {
            yield return 0;
        }
        spawner      = MarbleSpawner.instance;
        colorSetInfo = new Dictionary<MarbleColor, SetInfo>( MarbleSpawner.instance.namedColors.Length);
        
        ResetAndBegin();
        timerView.warmup();
        timerView.setDelegate( this);
    }

    private void Update() {
        if (timeFlowing) {
            updateTimer();
        }
    }

    public Dictionary<MarbleColor, SetInfo> GetColorSetInfo() {
        // Rebuilds the colour summary from scratch by letting every block on every path add its
        // elements to the shared dictionary.
        colorSetInfo.Clear();
        for (int i = 0; i < movePaths.Length; i++) {
            MovePath m = movePaths[i];
            for ( int j=0; j<m.marbleBlocks.Count; j++) {
                m.marbleBlocks[j].GetColorSetInfo( colorSetInfo);
            }
        }
        return colorSetInfo;
    }

    [Button] private void ResetAndBegin() {
        // Order matters: seeds, cannon and paths are reset before the timer and score, and the
        // game is only restarted after all of that, one second later.
        spawner.ResetRandomSeeds();
        cannon.Reset();
        foreach (MovePath m in movePaths) {
            m.Reset();
        }
        timerReset();
        session.resetScore();
        timerView.setScore( 0f, false, GameTimerView.ScoreDeltaStyle.Default);
        StartCoroutine( BeginGame( 1f));
    }

    [Button] private void ClearFirstSet() {
        MovePath path      = movePaths[0];
        // Sorting reorders the path's own block list by start distance, so the first non-empty
        // block found is the one nearest the path start.
        path.marbleBlocks.Sort( ( MarbleBlock e1, MarbleBlock e2) => e1.startDistance.CompareTo( e2.startDistance));
        
        foreach( MarbleBlock block in path.marbleBlocks) {
            if ( block.blockElements.Count > 0) {
                PathElement ele       = block.blockElements.First();
                // Spawns a marble with the colour of that block's first element and inserts it at
                // path position 0.
                MarbleElement marble  = MarbleSpawner.instance.SpawnMarble( path);
                marble.namedColor     = ele.namedColor;
                AddElementToPath( block, 0f, marble);
                break;
            }
        }
    }
    
    private IEnumerator BeginGame( float delay) {
        gameBegun = true;
        gameEnded = false;
        foreach( MovePath p in movePaths) {
            // Paths are primed at a fast target speed but held still until the delay has passed.
            p.targetSpeed = 1500f;
            p.isRunning   = false;
        }
            
        if (delay > 0f) {
            yield return new WaitForSeconds( delay);
        }
        foreach( MovePath p in movePaths) {
            p.isRunning           = true;
        }
        
        MovePath path  = movePaths.First();
        // Waits until the last element of the first block reaches 35% of the path; Last() throws
        // if that block is empty. Only then do the paths slow to 100 and the cannon, input and
        // timer start.
        while ( path.marbleBlocks[0].blockElements.Last().pathPosition < 0.35f) {
            yield return 0;
        }
        foreach( MovePath p in movePaths) {
            p.targetSpeed  = 100f;
        }
        
        cannon.LoadMarbles();
        inputStart();
        timerStart();
        
        yield return 0;
    }

    public void RequestEndGame()
    {
        inputPause( true);
        // The conditional pause may leave the clock running when allowTimePause is false, but the
        // paths always stop.
        conditionalTimerPause();
        endGameDialog.gameObject.SetActive( true);
        endGameDialog.show( true);
    }

    public void CancelEndGame()
    {
        inputStart();
        timerStart();
        endGameDialog.hide( true);
    }
    
    private IEnumerator DelayedEndGame( int reasonCode, float minDelay)
    {
        inputPause(true);
        timerPause();
        if ( minDelay > 0)
        {
            // The delay lets the end of the round be seen before the summary appears; input and
            // the timer are already frozen.
            yield return new WaitForSeconds( minDelay);
        }
        ConfirmEndGame( reasonCode);
    }
    
    public void ConfirmEndGame( int reasonCode = -1)
    {
        // Guards against ending twice; the timeout, end-of-path and path-bonus routes can overlap.
        if (gameEnded)
        {
            return;
        }
        gameEnded = true;
        
        inputPause(true);
        timerPause();

        if (endGameDialog.gameObject.activeInHierarchy) {
            endGameDialog.hide(true);
        }

        GameSession.EndGameReason endGameReason = GameSession.EndGameReason.Complete;
        scoreSummaryView.gameObject.SetActive( true);
        // Arguments are evaluated left to right, so RecordHiScore runs and updates topScoreToday
        // before that field is read as the last argument.
        scoreSummaryView.showAnimated( this, endGameReason, session, Mathf.RoundToInt( session.score), RecordHiScore(), topScoreToday);
    }

    private int RecordHiScore()
    {
        //reload in case other gameModes set it
        int hiScore = PlayerPrefs.GetInt( "HIGHSCORE_marble", 0);
        int roundScore = Mathf.RoundToInt( session.score);

        // The all-time high only rises; a lower round score leaves the stored value untouched.
        if ( hiScore < roundScore)
        {
            hiScore = roundScore;
            PlayerPrefs.SetInt( "HIGHSCORE_marble", roundScore);
        }

        DateTime now = DateTime.Now;
        int dayOfYear = PlayerPrefs.GetInt( "Marble_TopScoreTodayDay", -1);
        int year = PlayerPrefs.GetInt( "Marble_TopScoreTodayYear", -1);

        // Today's top is kept only while the stored day of year and year match now. For example,
        // stored day 45 and current day 46 give a today's top of 0, so a round score of 120 is
        // saved as the new top for day 46.
        if ( now.DayOfYear != dayOfYear || now.Year != year)
        {
            topScoreToday = 0;
        }
        else
        {
            topScoreToday = PlayerPrefs.GetInt( "Marble_TopScoreToday");
        }
        
        if ( topScoreToday < roundScore)
        {
            topScoreToday = roundScore;
            PlayerPrefs.SetInt( "Marble_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt( "Marble_TopScoreTodayDay", now.DayOfYear);
            PlayerPrefs.SetInt( "Marble_TopScoreTodayYear", now.Year);
        }

        return hiScore;
    }

    protected override void  conditionalTimerPause() {
        // allowTimePause is set true in Awake, so the clock stops as well unless something clears
        // the flag later.
        if (allowTimePause) {
            timeFlowing   = false;
        }
        foreach (MovePath m in movePaths) {
            m.isRunning           = false;
        }
    }

    protected override void  timerPause() {
        timeFlowing               = false;
        foreach (MovePath m in movePaths) {
            m.isRunning           = false;
        }
    }

    protected override void  timerStart() {
        timeFlowing               = true;
        foreach (MovePath m in movePaths) {
            m.isRunning           = true;
        }
    }

    protected override void timeout()
    {
        inputPause( true);
        timerPause();
        // The times-up effect plays while input and paths are frozen; the summary follows after
        // gameEndDelay, 2 seconds by default.
        timerView.spawnTimesUp( null);
        endGameDialog.hide( true);
        StartCoroutine( Anims.delay( gameEndDelay, () => ConfirmEndGame( GameSession.REASON_COMPLETE)));
    }

    protected override void appPaused()
    {
        // While the help or summary screen is up, no pause dialog is shown over it.
        if ((helpView != null && helpView.gameObject.activeInHierarchy) ||
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy ))
        {
            return;
        }

        base.appPaused();
        
        pauseGameDialog.gameObject.SetActive( true);
        pauseGameDialog.show( false);
    }
    
    protected override void appResumed()
    {
        if ((helpView != null && helpView.gameObject.activeInHierarchy) ||
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy ))
        {
            return;
        }

        // Both resume flags are cleared before the base call sees them, so returning to the
        // foreground does not itself restart play; RequestUnpauseGame does that from the pause
        // dialog.
        timeResumeOnForeground    = false;
        inputResumeOnForeground   = false;
        base.appResumed();
    }
    
    public void RequestPauseGame()
    {
        // Ignored while input is already paused, for example during the intro, an open dialog or
        // the end of the game.
        if (!isInputActive())
        {
            return;
        }
        
        inputPause( true);
        conditionalTimerPause();
        pauseGameDialog.gameObject.SetActive( true);
        pauseGameDialog.show( true);
    }
    
    public void RequestUnpauseGame()
    {
        inputStart();
        timerStart();
        if (endGameDialog.gameObject.activeInHierarchy) {
            endGameDialog.hide( false);
        }
        pauseGameDialog.hide( true);
    }
    
    public bool AddElementToPath( MarbleBlock marbleBlock, float pathPosition, PathElement element)
    {
        // Positions are fractions of the path, so anything past its end is rejected and nothing is
        // spawned.
        if ( pathPosition > 1f)
        {
            return false;
        }
        
        audioModel.Play( audioModel.cpuCheckPlaced);
        // A spacer is inserted at the hit position and grows to the element's diameter over 0.15,
        // carrying the element, which opens a gap in the block for the new marble.
        SpacerElement spacer = MarbleSpawner.instance.SpawnSpacer( marbleBlock.movePath);
        spacer.pathPosition  = pathPosition;
        spacer.UpdateTransform();
        marbleBlock.InsertElement( spacer);
    
        spacer.Expand( element.radius * 2f, 0.15f, element);
        spacer.namedColor     = element.namedColor;
        // Moved to the last sibling so the inserted element draws above its neighbours in the UI
        // hierarchy.
        element.mTransform.SetAsLastSibling();
        return true;
    }

    public void OnBlocksMerged( MarbleBlock resultingBlock, MarbleBlock mergedBlock)
    {
        // Index math for the seam between the two joined parts: p1 sits just before the last
        // mergedCount elements and p2 right after it. For example, 7 elements after the merge with
        // 3 merged gives resultAt 3, so elements 3 and 4 are compared.
        int resultAt = resultingBlock.blockElements.Count - mergedBlock.blockElements.Count - 1;
        if ( resultAt >= 0)
        {
            PathElement p1 = resultingBlock.blockElements[ resultAt];
            PathElement p2 = resultingBlock.blockElements[ resultAt + 1];
            
            // A spacer on either side of the seam means no colour match is possible yet.
            if ( !(p1 is MarbleElement) || !(p2 is MarbleElement))
            {
                return;
            }

            if ( p1.namedColor.name == p2.namedColor.name)
            {
                //if set already magnetized, pull magnets closer
                if ( mergedBlock.isMagnetized)
                {
                    resultingBlock.speed        = -600f;
                    // Knock-back time grows with the combo streak: 0.1 s at streak 0, 0.2 s at 1,
                    // and it is capped at 0.3 s from streak 2 on.
                    resultingBlock.backSpeedSeconds = Mathf.Clamp( 0.1f + 0.1f * session.comboStreak, 0.1f, 0.3f);
                }
                
                // Thanks to short-circuiting, removal is only tried when both seam marbles are
                // still collidable; removed marbles have isCollider cleared in RemoveSet.
                if ( p1.isCollider && p2.isCollider &&
                     TryToRemoveSet( resultingBlock, (MarbleElement)p1))
                {
                    session.ScoreCombo();
                    audioModel.Play( audioModel.captureStreak, session.comboStreak, 0f);
                    ((MarbleTimerView) timerView).SetScoreWithComboBonus( session.score, p1.mTransform.position, session.comboStreak-1, false);
                }
                else
                {
                    resultingBlock.backSpeedSeconds = 0.1f;
                    audioModel.Play( audioModel.cpuCheckPlaced);
                }
            }
        }
    }

    public void OnMarbleMissed( MarbleElement marble)
    {
        // lost a chain streak, show effect
        if ( session.chainStreak > 0)
        {
            // The effect appears 175 units below the cannon, mirroring the +175 offset used for
            // streak rewards.
            Vector3 streakPos = cannon.transform.position + new Vector3( 0f, -175f,0f);
            ((MarbleTimerView) timerView).SpawnStreakBokenEffect( streakPos);
        }
        session.resetChainStreak();
    }
    
    public void OnMagnetizeBlocks( MarbleBlock previousBlock, MarbleBlock nextBlock)
    {
        if ( !nextBlock.isMagnetized)
        {
            nextBlock.speed            = 0f;
            // Stronger pull for higher combos: streak 0 gives -700, streak 2 gives -900. It is set
            // only on the first magnetization, so repeated calls do not stack.
            nextBlock.magnetSpeed      = -700 - ( session.comboStreak * 100);
            nextBlock.isMagnetized     = true;
        }
    }

    public void OnMarbleInserted( MovePath movePath, MarbleElement marble)
    {
        MarbleBlock marbleBlock = movePath.GetMarbleBlockFor( marble);
        // Each new shot restarts the combo count; only cascades caused by this shot build it up
        // again.
        session.resetComboStreak();
        if ( TryToRemoveSet( marbleBlock, marble))
        {
            if ( session.TryScoreChainStreak())
            {
                Vector3 streakPos = cannon.transform.position + new Vector3( 0f, 175f,0f);
                ((MarbleTimerView) timerView).SetScoreWithStreakBonus( session.score, streakPos, session.chainStreak - 1);
            }
            
            audioModel.Play( audioModel.captureStreak, session.comboStreak, 0f);
            
            // Assumes every inserted marble carries a ShootBehavior with gap data from its flight.
            ShootBehavior shootBehavior = marble.GetComponent<ShootBehavior>();
            if ( session.TryScoreGapBonus( shootBehavior.numGapsInShot, shootBehavior.shortestGapLength))
            {
                Vector3 shootStartCenter = shootBehavior.firstGapPos;
                MarbleFx.instance.spawnGapShotFx( shootStartCenter);
                audioModel.Play( audioModel.goalOpen, 0f);
                // The bonus label is placed 150 units from the first gap, toward the cannon.
                Vector3 posToShow = shootStartCenter + ( ( cannon.transform.position - shootStartCenter).normalized * 150f);
                
                ((MarbleTimerView) timerView).SetScoreWithGapShot( session.score, posToShow);
            }
        }
        else
        {
            // A miss in direct removal may still close a gap and trigger a magnetized cascade,
            // which only shows after the blocks update.
            StartCoroutine( CheckForChainStreak( marble));
        }
    }

    private IEnumerator CheckForChainStreak( MarbleElement marble)
    {
        // Waits two frames before inspecting, so block state reflects any updates made during
        // those frames.
        yield return 0;
        yield return 0;
        
        //check for wrap-around streaks
        MovePath path       = marble.movePath;
        MarbleBlock block1  = path.GetMarbleBlockFor( marble);
        int id1             = path.marbleBlocks.IndexOf( block1);
        MarbleBlock block2  = null;
        // The block after the marble's block is checked too, since the insertion may have started
        // a pull on the following block.
        if ( id1 + 1 < path.marbleBlocks.Count) {
            block2          = path.marbleBlocks[ id1+1];
        }
        
        bool foundStreak    = false;
        if ( block1.isMagnetized && block1.comboSetLength >= MINIMUM_SET_SIZE)
        {
            Debug.Log( "Combined setLength =" + block1.comboSetLength);
            foundStreak = true;
        }
        else if ( block2 != null && block2.isMagnetized && block2.comboSetLength >= MINIMUM_SET_SIZE)
        {
            foundStreak = true;            
            Debug.Log( "Combined next setLength =" + block2.comboSetLength);
        }
        
        if ( foundStreak)
        {
            if ( session.TryScoreChainStreak())
            {
                Vector3 streakPos = cannon.transform.position + new Vector3( 0f, 175f,0f);
                ((MarbleTimerView) timerView).SetScoreWithStreakBonus( session.score, streakPos, session.chainStreak - 1);
                yield return null;
            }
        }
        else
        {
            // lost a chain streak, show effect
            if ( session.chainStreak > 0)
            {
                Vector3 streakPos = cannon.transform.position + new Vector3( 0f, -175f,0f);
                ((MarbleTimerView) timerView).SpawnStreakBokenEffect( streakPos);
            }
            // No qualifying magnetized set was found, so the chain of successful shots breaks, as
            // it does in OnMarbleMissed.
            session.resetChainStreak();
        }
    }

    private bool TryToRemoveSet( MarbleBlock marbleBlock, MarbleElement marble, bool isMagnetized = false)
    {
        int startSetAt      = 0;
        bool sameColorFound = false;
        // GetSetLength reports the run length around the marble, where the run starts (startSetAt)
        // and whether it found another same-coloured element (sameColorFound).
        int setLength       = marbleBlock.GetSetLength( marble, ref startSetAt, ref sameColorFound);
        MovePath path       = marbleBlock.movePath;

        if ( setLength >= MINIMUM_SET_SIZE)
        {
            if ( sameColorFound) {
                // A qualifying run is still not removed when sameColorFound is set.
                return  false;
            }
        
            List<PathElement> setElements = new List<PathElement>( setLength);
            // The set elements are copied now because the block's list changes while RemoveSet
            // waits.
            for (int i = startSetAt; i < startSetAt + setLength; i++)
            {
                PathElement ele = marbleBlock.blockElements[i];
                setElements.Add( ele);
            }

            int numAdditionalMarbles = 0;
            // A set at the very front of its block may also drain matching marbles still queued on
            // the path; the count is only logged here and then passed on.
            if ( startSetAt == 0) {
                for ( int i=0; i<path.marbleBlocks.Count; i++) {
                    MarbleBlock testBlock = path.marbleBlocks[i];
                    if ( testBlock.GetFirstElement() != null && testBlock == marbleBlock) {
                        path.TryClearSetFromMarbleQueue( marble.namedColor.name, out numAdditionalMarbles);
                        Debug.Log( "Addtl: " + numAdditionalMarbles);
                        break;
                    }                    
                }
            }
        
            // Removal runs asynchronously; true means a removal was started, not that the marbles
            // are already gone.
            StartCoroutine( RemoveSet( setElements, numAdditionalMarbles, isMagnetized));
            return true;
        }
        return false;
    }
    
    private IEnumerator RemoveSet( List<PathElement> setElements, int numAdditionalMarbles, bool isMagnetized)
    {
        for ( int i=0; i<setElements.Count; i++)
        {
            PathElement ele = setElements[ i];
            if ( ele is MarbleElement)
            {
                ((MarbleElement) ele).PlayRemove();
            }
            // Scoring and disabling collision happen at once, so OnBlocksMerged cannot match these
            // marbles again during the animation.
            session.ScoreSetElement();
            ele.isCollider = false;
        }
        
        // Score text appears at the middle element; a set of 5 uses index 2.
        PathElement targetElement     = setElements[ setElements.Count / 2];
        timerView.setScore( session.score, true, targetElement.mTransform.position, GameTimerView.ScoreDeltaStyle.Static);
        // After sorting by distance, index 0 is the rearmost set element and startElement is the
        // one farthest along the path.
        setElements.Sort( ( ele1, ele2) => ele1.distanceAlongPath.CompareTo( ele2.distanceAlongPath));
        PathElement startElement      = setElements.Last();
        List<MarbleColor> candidatesForOverride = GetColorSetInfo().Keys.ToList();
        // When the first path's queue is empty and fewer colours remain on the paths than the
        // spawner offers, the cannon is limited to the colours still present.
        if ( !movePaths[0].HasMarblesInQueue() && candidatesForOverride.Count < MarbleSpawner.instance.namedColors.Length) {
            cannon.OverrideColor( candidatesForOverride);
        }
        
        MovePath movePath = setElements[0].movePath;
        if ( movePath == null) {
            Debug.LogError( "SetElement 0 has no movePath", setElements[ 0].gameObject);
        }
        MarbleBlock marbleBlock = movePath.GetMarbleBlockFor( setElements[0]);
        int setAt               = marbleBlock.blockElements.IndexOf( setElements[0]);

        // A front set in a forward-moving, non-fixed block stops that block and knocks it back for
        // 0.5 s.
        if ( !marbleBlock.isFixedSpeed && marbleBlock.speed > 0f && setAt == 0)
        {
            marbleBlock.speed = 0f;
            marbleBlock.backSpeedSeconds = 0.5f;
        }
        
        yield return new WaitForSeconds( 0.3f);
        // The block is looked up again after the wait because merges during those 0.3 s can move
        // the elements into another block.
        marbleBlock             = movePath.GetMarbleBlockFor( setElements[0]);
        int blockId             = movePath.marbleBlocks.IndexOf( marbleBlock);
        int startBlockCount     = marbleBlock.blockElements.Count;
        setAt                   = marbleBlock.blockElements.IndexOf( setElements[0]);
        int removeSetCount      = setElements.Count;
        int endSetAt            = setAt + removeSetCount;
        MarbleBlock newBlock    = null;
        // Splits off what follows the set. Example: 8 elements with the set at 2 and 3 long gives
        // endSetAt 5; elements 5 to 7 form a new block inserted after this one, and this block
        // keeps 0 to 4 before the set is removed.
        if ( removeSetCount < startBlockCount && endSetAt < startBlockCount) {
            newBlock            = new MarbleBlock( movePath, marbleBlock.blockElements[ endSetAt]);
            int nextBlockId     = blockId + 1;
            movePath.marbleBlocks.Insert( nextBlockId, newBlock);
            for ( int i=endSetAt+1; i<startBlockCount; i++)
            {
                newBlock.InsertElement( marbleBlock.blockElements[ i]);
            }
            for ( int i=0; i<newBlock.blockElements.Count; i++) {
                PathElement ele = newBlock.blockElements[ i];
                marbleBlock.blockElements.Remove( ele);
            }

            if ( isMagnetized) {
                newBlock.backSpeedSeconds = marbleBlock.backSpeedSeconds;
                newBlock.speed            = marbleBlock.speed;
            } else {
                // Outside a magnetized removal the split-off tail is pinned in place with zero
                // speed.
                newBlock.isFixedSpeed     = true;
                newBlock.speed            = 0f;
            }
        }
        
        for ( int i=0; i<setElements.Count; i++)
        {
            PathElement ele = setElements[ i];
            // Scale is reset before recycling, since the removal animation may have changed it.
            ele.mTransform.localScale = Vector3.one;
            ele.Recycle();
            marbleBlock.blockElements.Remove( ele);
            marbleBlock.SettleBlockElements();
        }

        // Empty blocks are dropped, except the first block of a path, which is kept.
        if ( marbleBlock.blockElements.Count == 0 && blockId != 0) {
            marbleBlock.movePath.marbleBlocks.Remove( marbleBlock);
        }
        
        bool marblesLost     = ( marbleBlock.blockElements.Count == 0);
        if ( marblesLost) {
            if ( blockId == 0) {
                // An emptied first block is shrunk to one marble size at the path start instead of
                // being removed.
                marbleBlock.startDistance = MarbleSpawner.instance.marbleSize;
                marbleBlock.endDistance   = marbleBlock.startDistance;
            }
            
            if ( !movePath.HasMarblesInQueue()) {
                marbleBlock.ImpartMotion( newBlock);
            }
        } 
        
        // True means marbles remain: either the queue still has marbles or some path holds more
        // than its single empty block.
        bool isPathClear = movePath.HasMarblesInQueue();
        for ( int i=0; i<movePaths.Length; i++)
        {
            MovePath testPath = movePaths[ i];
            if ( testPath.marbleBlocks.Count > 1 || testPath.marbleBlocks[ 0].blockElements.Count > 0)
            {
                isPathClear = true;
                break;
            }
        }

        
        if ( !isPathClear) {
            // Bonus covers the unused path beyond the farthest removed marble. Example: length
            // 3000, element at 2100 and marble size 40 leave 860, which gives 14 segments of 60; a
            // negative remainder gives no segments.
            float pathRemaining = movePath.spline.getSampledLength() - startElement.distanceAlongPath;
            pathRemaining -= MarbleSpawner.instance.marbleSize;
            int numSegments = (int) ( pathRemaining / pathBonusSegmentSize);
            Debug.Log( "PathRemaining:" + pathRemaining + " numSegments:" + numSegments);
            StartCoroutine( ShowPathBonus( movePath, numSegments));
        }
    }
    

    private IEnumerator ShowPathBonus( MovePath movePath, int numBonusSegments)
    {
        yield return new WaitForSeconds( 1f);
        float fullLength = movePath.spline.getSampledLength();
        // Segments are laid out back from the path end: 14 segments of 60 on a 3000 path start at
        // (3000 - 840) / 3000 = 0.72.
        float startPct   = ( fullLength - (numBonusSegments * pathBonusSegmentSize)) / fullLength;
        float segmentPct = movePath.GetDistanceAsPercent( pathBonusSegmentSize);
        for ( int i=0; i<numBonusSegments; i++) {
            yield return new WaitForSeconds( 0.08f);
            Vector3 pos  = movePath.spline.GetPoint( startPct + (segmentPct * i), true, false);
            MarbleFx.instance.spawnPathBonus( pos);
            session.ScorePathBonus();
            timerView.setScore( session.score, true, pos, GameTimerView.ScoreDeltaStyle.StaticSpring);
        }
        
        yield return new WaitForSeconds( 1.5f);
        
        // Clearing the board ends the round after the bonus display, through the same guarded
        // ConfirmEndGame.
        ConfirmEndGame();
    }

    public void OnElementReachedEndOfPath( MovePath movePath, PathElement element)
    {
        timerPause();
        // ConfirmEndGame's guard keeps repeated end-of-path events from ending the game more than
        // once.
        StartCoroutine( DelayedEndGame(-1, 1f));
    }
    
    public void OnPointerClick( PointerEventData eventData)
    {
        Vector3 worldPos;
        // The screen point is projected onto the plane of this controller's RectTransform, so the
        // cannon receives world-space aim.
        RectTransformUtility.ScreenPointToWorldPointInRectangle( mTransform, eventData.position, eventData.pressEventCamera, out worldPos);
        cannon.TryShootMarble( worldPos, 0.2f);
    }

    // ... IGameControllerDelegate
    public void saveGame()
    {
        // The marble session is published as the general active game before the scene is left.
        GameSession.ActiveGame  = session;
        
        if ( MultiplayerModel.IsMatchInProgress())
        {
            // In a match the rounded score is reported by the action handed to the transition
            // blocker; otherwise the home scene is loaded.
            System.Action action = () =>
            {
                MultiplayerModel.ReportScore( Mathf.RoundToInt( session.score));
            };
            TransitionView.ShowBlocker( transitionColor, action);
        }
        else
        {
            TransitionView.LoadScene( true, AppModel.HomeScene, transitionColor);
        }
    }
    
    public void startNewGame()
    {
        ResetAndBegin();
    }
    
    public void exitGame()
    {
        TransitionView.LoadScene( true, AppModel.HomeScene, transitionColor);
    }

    // ... ITimerViewDelegate
    public void warnTime( int mins, int secs) {
        // Time warnings are only logged here.
        Debug.Log( "WarnTime: " + mins + " mins, " + secs + " secs");
    }
}
