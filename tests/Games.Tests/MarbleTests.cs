// Marble, played as the player plays it: a round from the practice button to its summary, the
// cannon's swap, pause, end, new game and exit; then the path's set and chain rules and the
// session's bonuses.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MarbleTests : EngineTest
{
    /// <summary>
    /// Boots Marble, runs the start command and waits three seconds so the chain and cannon are set
    /// up before the singleton controller is returned.
    /// </summary>
    static MarbleGameController StartRound(string start = "play")
    {
        Program.Boot(AppModel.GameConfig.Marble);
        Commands.Run(start);
        Engine.RunSeconds(3f);
        return MarbleGameController.instance;
    }

    static NamedColor Named(MarbleColor name)
    {
        // Colours are looked up from the spawner's table, so a painted marble carries both the
        // name and the colour the game itself uses.
        return MarbleSpawner.instance.GetNamedColor(name);
    }

    // The marble the cannon meets first straight above it: the lowest one near its column.
    static MarbleElement MarbleAboveCannon(MarbleGameController game)
    {
        List<PathElement> elements = new List<PathElement>();
        // Elements are read from the first path only. That path is the one the other helpers in
        // this class read, and it is indexed the same way.
        game.movePaths[0].GetPathElements(elements);
        float x = game.cannon.transform.position.x;
        // Only marbles within 40 units of the cannon's x are kept, and spacers are left out. First
        // throws if no marble is in that column.
        return elements.OfType<MarbleElement>().Where(m => Mathf.Abs(m.transform.position.x - x) < 40f)
            .OrderBy(m => m.transform.position.y).First();
    }

    [Fact]
    public void ARoundShootsInsertsRemovesSetsScoresAComboAndEndsWithTheSummary()
    {
        MarbleGameController game = StartRound("multiplayer");
        Assert.True(game.isInputActive());
        Assert.NotNull(game.cannon.activeMarble);

        // Seven red marbles around the column above the cannon, two green on either side of them.
        MarbleElement target = ShootIntoRun(game, MarbleColor.green, MarbleColor.green);
        // One second lets the shot marble insert and the eight reds clear.
        Engine.RunSeconds(1f);

        MarbleGameSession session = game.session;
        // Seven painted reds plus the shot red are eight marbles at 10 points each, which gives
        // 80. The 10 points per marble matches the path-clear check in this class.
        Assert.Equal(80f, session.score);
        Assert.False(target.gameObject.activeSelf);

        // The front part is pulled back onto the rear one; the four greens meet and go as a combo.
        Engine.RunSeconds(3f);
        Assert.Equal(1, session.comboStreak);
        Assert.Equal(100f, session.playerComboBonus);
        // Four greens at 10 each plus the 100 combo bonus add 140, so the score is 80 + 140 = 220.
        Assert.Equal(220f, session.score);
        // Inactive children are included, so the combo view is found even after it has faded out.
        BackgammonStreakView combo = game.timerView.fxParent.GetComponentsInChildren<BackgammonStreakView>(true)
            .First(v => v.subtextLabel.text == "COMBO");
        Assert.Equal("NICE", combo.streakLabel.text);

        // The chain rolls on to the end of the path: the round ends with its summary.
        for (int i = 0; i < 120 && !game.gameEnded; i++)
        {
            Engine.RunSeconds(1f);
        }
        Assert.True(game.gameEnded);
        Engine.RunSeconds(5f);
        MarbleScoreSummaryView summary = game.scoreSummaryView;
        Assert.True(summary.gameObject.activeSelf);
        int score = Mathf.RoundToInt(session.score);
        // The final value shows the rounded score with comma separators.
        Assert.Equal(Formatter.commaSep(score), summary.finalValue.text);
        Assert.Equal("100", summary.comboScoreLabel.text);
        // Both local high-score keys hold the same rounded score.
        Assert.Equal(score, PlayerPrefs.GetInt("HIGHSCORE_marble"));
        Assert.Equal(score, PlayerPrefs.GetInt("Marble_TopScoreToday"));

        Commands.Run("press Canvas/ScoreSummary/Window/Submit");
        Engine.RunSeconds(1f);
        // Submitting ends the tournament match and reports the rounded score as the final one.
        Assert.False(MultiplayerModel.IsMatchInProgress());
        Assert.Equal(score, SkillzCrossPlatform.FinalScore);
    }

    [Fact]
    public void AClickOnTheCannonSwapsItsTwoMarblesWithoutShooting()
    {
        MarbleGameController game = StartRound();
        Cannon cannon = game.cannon;
        cannon.activeMarble.namedColor = Named(MarbleColor.red);
        cannon.nextMarble.namedColor = Named(MarbleColor.blue);

        // A click at the cannon's own position swaps its marbles instead of firing.
        Commands.Run("click Canvas/Game/Cannon 540 260");
        Assert.Equal(MarbleColor.blue, cannon.activeMarble.namedColor.name);
        // The swap recolours the marble image as well as changing the named colour.
        Assert.Equal(Colors.blue(), cannon.activeMarble.marbleImage.color);
        Assert.Equal(MarbleColor.red, cannon.nextMarble.namedColor.name);
        Assert.False(cannon.activeMarble.shootBehavior.isShooting);
    }

    [Fact]
    public void PauseAndEndDialogsStopTheRoundAndTheSummaryStartsANewOneOrLeaves()
    {
        MarbleGameController game = StartRound();
        MovePath path = game.movePaths[0];
        Commands.Run("press Canvas/Pause");
        Assert.True(game.pauseGameDialog.gameObject.activeSelf);
        // The last block's end distance is the front of the chain. It must not advance while the
        // game is paused.
        float front = path.marbleBlocks.Last().endDistance;
        string clock = game.timerView.timer.text;
        Engine.RunSeconds(3f);
        Assert.Equal(front, path.marbleBlocks.Last().endDistance);
        Assert.Equal(clock, game.timerView.timer.text);

        Commands.Run("press Canvas/PauseDialog/Window/Resume");
        Engine.RunSeconds(3f);
        Assert.True(path.marbleBlocks.Last().endDistance > front);
        Assert.NotEqual(clock, game.timerView.timer.text);

        // Backgrounding and returning the app opens the pause dialog and stops the path, even
        // though no pause button was pressed.
        Engine.SetApplicationPaused(true);
        Engine.SetApplicationPaused(false);
        Assert.True(game.pauseGameDialog.gameObject.activeSelf);
        Assert.False(path.isRunning);
        Commands.Run("press Canvas/PauseDialog/Window/Resume");
        Assert.True(path.isRunning);

        Commands.Run("press Canvas/End");
        // The End dialog blocks input until it is cancelled or confirmed.
        Assert.False(game.isInputActive());
        Commands.Run("press Canvas/EndDialog/Window/Cancel");
        Assert.True(game.isInputActive());
        Commands.Run("press Canvas/End");
        Commands.Run("press Canvas/EndDialog/Window/Confirm");
        Engine.RunSeconds(3f);
        Assert.True(game.gameEnded);
        Assert.True(game.scoreSummaryView.gameObject.activeSelf);
        // This round was started with "play", so the summary hides the submit button.
        Assert.False(game.scoreSummaryView.submitBtn.gameObject.activeSelf);

        Commands.Run("press Canvas/ScoreSummary/Window/NewGame");
        Engine.RunSeconds(3f);
        Assert.False(game.gameEnded);
        Assert.False(game.scoreSummaryView.gameObject.activeSelf);
        Assert.True(game.isInputActive());
        // A new game resets the clock to its full five minutes.
        Assert.Equal("5:00", game.timerView.timer.text);

        Commands.Run("press Canvas/End");
        Commands.Run("press Canvas/EndDialog/Window/Confirm");
        Engine.RunSeconds(3f);
        Commands.Run("press Canvas/ScoreSummary/Window/Exit");
        Engine.RunSeconds(1f);
        // Exit leaves for the home scene.
        Assert.Equal(AppModel.HomeScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RunningOutOfTimeCallsTimesUpAndEndsTheRound()
    {
        MarbleGameController game = StartRound();
        // The private timeNow field on the base timed controller is set through reflection to
        // leave one second on the clock. If the field is renamed, GetField returns null and the
        // SetValue call throws.
        typeof(TimedGameController).GetField("timeNow", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, 1f);
        Engine.RunSeconds(3f);
        Assert.False(game.isInputActive());
        Assert.False(game.movePaths[0].isRunning);
        // The "Time's Up" text is searched for among the inactive effect children too.
        Assert.Contains(game.timerView.fxParent.GetComponentsInChildren<Text>(true), t => t.text == "Time's Up");
        Engine.RunSeconds(3f);
        Assert.True(game.gameEnded);
        Assert.True(game.scoreSummaryView.gameObject.activeSelf);
    }

    // Recolours the run around the marble above the cannon: red within three of it, then the given
    // colours before and after; the cannon is loaded red and shoots at it.
    static MarbleElement ShootIntoRun(MarbleGameController game, MarbleColor before, MarbleColor after)
    {
        // The target must have at least five marbles on each side in its block, or the index loop
        // below throws.
        MarbleElement target = MarbleAboveCannon(game);
        MarbleBlock block = game.movePaths[0].GetMarbleBlockFor(target);
        int at = block.blockElements.IndexOf(target);
        for (int i = -5; i <= 5; i++)
        {
            // Indices -5 and -4 get the before colour, -3 to 3 get red (seven marbles), and 4 and
            // 5 get the after colour. Two marbles of each outer colour therefore meet once the
            // reds are gone.
            block.blockElements[at + i].namedColor = Named(Mathf.Abs(i) <= 3 ? MarbleColor.red : (i < 0 ? before : after));
        }
        game.cannon.activeMarble.namedColor = Named(MarbleColor.red);
        // Clicking at the cannon's x and the target's y aims straight up the column at the target.
        Commands.Run("click Canvas/Game " + game.cannon.transform.position.x + " " + target.transform.position.y);
        return target;
    }

    static MarbleElement Marble(MovePath path, MarbleColor color)
    {
        // The marble is spawned on the path but not added to any block. The caller decides where
        // it goes.
        MarbleElement marble = MarbleSpawner.instance.SpawnMarble(path);
        marble.namedColor = Named(color);
        return marble;
    }

    [Fact]
    public void SetsRunOverLiveMarblesOfOneColourWaitForSpacersAndTakeMatchingQueuedMarbles()
    {
        MovePath path = StartRound().movePaths[0];
        // The block is laid out as red at index 0, green at 1 to 3, blue at 4 and green at 5.
        MarbleBlock block = new MarbleBlock(path, Marble(path, MarbleColor.red));
        foreach (MarbleColor color in new[] { MarbleColor.green, MarbleColor.green, MarbleColor.green, MarbleColor.blue, MarbleColor.green })
        {
            block.blockElements.Add(Marble(path, color));
        }
        int start = 0;
        bool waiting = true;
        // Asking from index 2 finds the green run at indices 1 to 3: length 3, starting at 1, with
        // nothing to wait for.
        Assert.Equal(3, block.GetSetLength(block.blockElements[2], ref start, ref waiting));
        Assert.Equal(1, start);
        Assert.False(waiting);

        // A marble that is not a collider splits the run. Asking from index 3 then finds only
        // itself, starting at 3.
        block.blockElements[2].isCollider = false;
        Assert.Equal(1, block.GetSetLength(block.blockElements[3], ref start, ref waiting));
        Assert.Equal(3, start);
        block.blockElements[2].isCollider = true;

        SpacerElement spacer = MarbleSpawner.instance.SpawnSpacer(path);
        spacer.namedColor = Named(MarbleColor.green);
        // With a green spacer at index 4 the layout is r, g, g, g, spacer, b, g. The run from
        // index 1 now counts the spacer (length 4) and reports that it must wait.
        block.blockElements.Insert(4, spacer);
        Assert.Equal(4, block.GetSetLength(block.blockElements[1], ref start, ref waiting));
        Assert.True(waiting);

        Dictionary<MarbleColor, SetInfo> info = new Dictionary<MarbleColor, SetInfo>();
        block.GetColorSetInfo(info);
        // Green has two sets (indices 1 to 4 and index 6), the longest four long. Red's longest is
        // its single marble.
        Assert.Equal(2, info[MarbleColor.green].numSets);
        Assert.Equal(4, info[MarbleColor.green].maxSetLength);
        Assert.Equal(1, info[MarbleColor.red].maxSetLength);

        path.pathColorQueue = new List<NamedColor> { Named(MarbleColor.blue), Named(MarbleColor.green), Named(MarbleColor.green) };
        // With no red queued nothing is taken and the count is 0.
        Assert.False(path.TryClearSetFromMarbleQueue(MarbleColor.red, out int none));
        Assert.Equal(0, none);
        Assert.True(path.TryClearSetFromMarbleQueue(MarbleColor.green, out int taken));
        Assert.Equal(2, taken);
        // Both queued greens are taken and the blue stays.
        Assert.Equal(MarbleColor.blue, path.pathColorQueue.Single().name);
    }

    [Fact]
    public void AChainSplitBetweenTwoColoursHoldsItsFrontUntilTheRearCatchesUpWithoutACombo()
    {
        MarbleGameController game = StartRound();
        MovePath path = game.movePaths[0];
        // Green before and blue after means the two sides never match once the reds have cleared,
        // so no combo can follow.
        ShootIntoRun(game, MarbleColor.green, MarbleColor.blue);
        Engine.RunSeconds(1f);
        Assert.Equal(2, path.marbleBlocks.Count);
        MarbleBlock front = path.marbleBlocks[1];
        // The front part is held at a fixed speed and is not pulled back. Its start distance
        // therefore stays put while the rear catches up.
        Assert.True(front.isFixedSpeed);
        Assert.False(front.isMagnetized);
        float held = front.startDistance;
        Engine.RunSeconds(1f);
        Assert.Equal(held, front.startDistance);

        Engine.RunSeconds(5f);
        // Five seconds later the rear has reached the front and the chain is one block again.
        Assert.Single(path.marbleBlocks);
        Assert.Equal(0, game.session.comboStreak);
        Assert.Equal(80f, game.session.score);
    }

    [Fact]
    public void ClearingThePathScoresItsRemainingLengthAndEndsTheRound()
    {
        MarbleGameController game = StartRound();
        MovePath path = game.movePaths[0];
        // Emptying the queue stops new marbles from feeding in, so clearing every element empties
        // the path.
        path.pathColorQueue.Clear();
        List<PathElement> elements = new List<PathElement>();
        path.GetPathElements(elements);
        foreach (PathElement element in elements)
        {
            element.namedColor = Named(MarbleColor.red);
        }
        // With every marble red, the shot clears the whole chain as one set.
        ShootIntoRun(game, MarbleColor.red, MarbleColor.red);
        for (int i = 0; i < 20 && !game.gameEnded; i++)
        {
            Engine.RunSeconds(1f);
        }
        Assert.True(game.gameEnded);
        // The block list keeps one empty block after the clear.
        Assert.Empty(path.marbleBlocks.Single().blockElements);
        MarbleGameSession session = game.session;
        Assert.True(session.pathBonus >= 1000f);
        // Each path element plus the shot marble scores 10, and the path bonus for the remaining
        // length is added on top.
        Assert.Equal((elements.Count + 1) * 10f + session.pathBonus, session.score);
        Engine.RunSeconds(5f);
        Assert.Equal(Formatter.commaSep(Mathf.RoundToInt(session.pathBonus)), game.scoreSummaryView.pathScoreLabel.text);
    }

    [Fact]
    public void GapShotsPayMoreForTighterGapsAndChainsPayFromTheFifthSetOn()
    {
        StartRound();
        MarbleGameSession session = new MarbleGameSession();
        // A gap of 0 does not count as a gap shot.
        Assert.False(session.TryScoreGapBonus(0, 10f));
        Assert.True(session.TryScoreGapBonus(2, 60f));
        // A gap of 2 at 60 pays 1000. At gap 1, 300 pays 250 and 2000 pays only 10, so tighter or
        // shorter shots pay more.
        Assert.Equal(1000f, session.playerGapShotBonus);
        session.resetScore();
        session.TryScoreGapBonus(1, 300f);
        Assert.Equal(250f, session.score);
        session.resetScore();
        session.TryScoreGapBonus(1, 2000f);
        Assert.Equal(10f, session.score);

        session.resetScore();
        for (int i = 0; i < 4; i++)
        {
            Assert.False(session.TryScoreChainStreak());
        }
        // The first four chain sets pay nothing. The fifth and sixth pay a total of 210, and the
        // streak counts from 2 at that point.
        Assert.True(session.TryScoreChainStreak());
        Assert.True(session.TryScoreChainStreak());
        Assert.Equal(210f, session.playerChainBonus);
        Assert.Equal(2, session.chainStreak);
        session.resetChainStreak();
        // After a reset the count starts over, so the next set pays nothing again. The earlier 210
        // stays in the score.
        Assert.False(session.TryScoreChainStreak());
        Assert.Equal(210f, session.score);
    }
}
