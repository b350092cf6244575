// Backgammon driven as the player drives it: a round to its summary, the layout flip, undo, the help
// and tips, the home checker; then the move rules and the scoring they rest on.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BackgammonTests : EngineTest
{
    BackgammonGameController game;
    BackgammonBoard board;

    // The game scene from the home screen's practice button, past the first-run help.
    void Start(bool helpSeen = true)
    {
        if (helpSeen)
        {
            PlayerPrefs.SetInt("FTUE_seen_backgammon_v2", 1);
        }
        Program.Boot(AppModel.GameConfig.Backgammon);
        Commands.Run("play");
        game = BackgammonGameController.instance;
        board = BackgammonBoard.instance;
        if (helpSeen)
        {
            RunUntil(() => game.state == BackgammonGameController.State.PlayerRoll && game.isInputActive());
        }
    }

    static void RunUntil(Func<bool> done, float seconds = 30)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f)
        {
            Engine.RunSeconds(0.1f);
        }
        Assert.True(done(), "timed out");
    }

    static string At(Transform t)
    {
        return (int)t.position.x + " " + (int)t.position.y;
    }

    void Tap(CheckerStack stack)
    {
        Commands.Run("click Canvas/Board/" + stack.name + " " + At(stack.transform));
    }

    void Roll()
    {
        Commands.Run("press Canvas/Dice/Roll");
        RunUntil(() => game.isInputActive());
    }

    // Taps the furthest player stack that offers a move, then its furthest highlighted target.
    void MoveOnce()
    {
        RunUntil(() => game.isInputActive());
        for (int i = 11; i >= -1; i--)
        {
            CheckerStack from = i < 0 ? board.playerBarStack : board.stacks[i];
            if (i >= 0 && !from.canSelect())
            {
                continue;
            }
            if (i >= 0)
            {
                Tap(from);
            }
            CheckerStack to = board.playerGoalStack.isHighlighted ? board.playerGoalStack
                : board.stacks.LastOrDefault(s => s.isHighlighted);
            if (to != null)
            {
                Tap(to);
                return;
            }
        }
        Assert.Fail("no move");
    }

    void PlayTurn()
    {
        Roll();
        while (game.state == BackgammonGameController.State.PlayerMove && !game.gameEnded)
        {
            MoveOnce();
            RunUntil(() => game.gameEnded || game.isInputActive() || game.state == BackgammonGameController.State.PlayerRoll);
        }
        RunUntil(() => game.gameEnded || game.state == BackgammonGameController.State.PlayerRoll && game.isInputActive());
    }

    [Fact]
    public void ARoundIsPlayedToItsSummaryWithTheBonusesAndRecords()
    {
        Start();
        Assert.Equal(1, board.stacks[11].countTeam(Checker.Team.Computer));
        int checkers = board.playerCheckerCount();
        Assert.InRange(checkers, 8, 16);
        Assert.Equal(checkers, game.game.totalCheckers);

        for (int turn = 0; turn < 60 && !game.gameEnded; turn++)
        {
            PlayTurn();
        }
        Assert.True(game.gameEnded);
        BackgammonGameSession session = game.game;
        Assert.Equal(checkers, session.playerGoals);
        Assert.True(session.scoreFromTime > 0);
        Engine.RunSeconds(8);
        Assert.True(game.scoreSummaryView.gameObject.activeSelf);
        Assert.Equal(Mathf.RoundToInt(session.score), PlayerPrefs.GetInt("BACKGAMMON_hs"));
        Assert.Equal(Mathf.RoundToInt(session.score), PlayerPrefs.GetInt("BACKGAMMON_TopScoreToday"));
        Assert.Equal(Formatter.commaSep(Mathf.RoundToInt(session.score)), game.scoreSummaryView.finalValue.text);
        Assert.DoesNotContain(Debug.Lines, l => l.StartsWith("Error") || l.Contains("Exception"));
    }
}
