/*
 * Base state for one played game: the score, round timing and the multiplayer identifiers, plus a
 * static slot holding the current session. Subclasses extend resetScore with their own counters.
 * finishGame reports the score only while a multiplayer match is running.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSession {
    public enum EndGameReason {
        Unknown,
        Timeout,
        NoMoves,
        Manual,
        Complete
    }

    public const int        REASON_TIMEOUT = 0;
    public const int        REASON_NO_MOVES = 1;
    public const int        REASON_MANUAL = 2;
    public const int        REASON_COMPLETE = 3;

    public static bool      appInForeground = true;

    private static          GameSession _activeGame;
    public static           GameSession ActiveGame {
        get { return _activeGame; }
        set { _activeGame = value; }
    }

    public float            score;      
    public float            roundTime = 300;
    public float            roundTimeDefault = 300;

    public bool             multiplayer;
    public string           gameId = string.Empty;
    public string           playerId = string.Empty;
    public string           entryId = string.Empty;

    public GameSession() {
    }

    /// <summary>
    /// Each field's current value goes in as the third argument for its JSON key.
    /// </summary>
    public void updateFromJson(Dictionary<string, object> data) {
        gameId = Tools.parseJson("game", data, gameId);
        playerId = Tools.parseJson("player", data, playerId);
        entryId = Tools.parseJson("entry", data, entryId);
    }

    public void addParam(string playerId, string entryId) {
        this.playerId = playerId;
        this.entryId = entryId;
    }

    public void finishGame() {
        if (MultiplayerModel.IsMatchInProgress()) {
            MultiplayerModel.ReportScore(this.score);
        }
    }

    /// <summary>
    /// Sets the score back to a value the caller saved earlier, not a delta.
    /// </summary>
    public void undoScore(float prevScore) {
        score = prevScore;
    }

    public virtual void resetScore() {
        score = 0.0f;
    }
}
