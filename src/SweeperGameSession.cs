/*
 * Holds the score state of one sweeper round on top of GameSession, exposing the shared ActiveGame
 * cast to this type. resetScore clears the counters, ScoreTileRevealed adds points by reveal kind,
 * and ScoreTimeBonus reads board size and bomb count from SweeperGameGrid.Instance, so the grid
 * must be set up first.
 */
using System;
using UnityEngine;

[Serializable]
public class SweeperGameSession : GameSession
{
    public static new SweeperGameSession ActiveGame
    {
        get { return GameSession.ActiveGame as SweeperGameSession; }
        set { GameSession.ActiveGame = value; }
    }

    private float scorePtsPerSecondRemaining = 4;

    public int tilesRevealed;
    public int tilesRevealedByBombs;
    public float timeBonus;
    public bool isFirstAction;
    public int revealActions;
    public int tilesRevealedByFirstMove;

    public override void resetScore()
    {
        base.resetScore();

        tilesRevealed = 0;
        tilesRevealedByBombs = 0;
        timeBonus = 0;
        tilesRevealedByFirstMove = 0;
        // Starts at 1 rather than 0, and only Player reveals after the first action raise it.
        revealActions = 1;
        isFirstAction = true;
    }

    public void ScoreTimeBonus(float timeRemaining)
    {
        var totalGameTiles = SweeperGameGrid.Instance.rows * SweeperGameGrid.Instance.cols;
        var totalBombTiles = SweeperGameGrid.Instance.BombsPlaced;
        var gameTiles = totalGameTiles - totalBombTiles;
        var percentTilesRevealed = (float)tilesRevealed / gameTiles;

        // The bonus fraction is 1 - (1 - p)³. With 40 of 64 safe tiles revealed and 30 s left,
        // this gives about 0.947 × 120, or about 113.7.
        var x = 1 - percentTilesRevealed;
        var c = x * x * x;
        var b = 1 - c;

        var secondsLeftBonus = timeRemaining * scorePtsPerSecondRemaining;

        timeBonus = (b) * secondsLeftBonus;

        score += timeBonus;
    }

    public void ScoreTileRevealed(EnumRevealedBy revealedBy)
    {
        tilesRevealed++;

        // Tiles opened while isFirstAction is set are counted but earn no points.
        if (isFirstAction)
        {
            tilesRevealedByFirstMove++;
            return;
        }

        switch (revealedBy)
        {
            case EnumRevealedBy.Player:
                revealActions++;
                score += 100;
                break;
            case EnumRevealedBy.Game:
                score += 100;
                break;
            // Tiles opened by a bomb are tallied but add no score.
            case EnumRevealedBy.Bomb:
                tilesRevealedByBombs++;
                break;
        }

        Debug.Log("Revealed: " + tilesRevealed);
    }
}
