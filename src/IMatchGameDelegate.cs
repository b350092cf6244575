/*
 * Hooks for a match board: whether to update or take input, tile select and tap, swap start,
 * finish and reversal, and hints.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IMatchGameDelegate
{
    bool shouldBoardUpdate();
    bool isMatchInputActive();
    bool useTileSwapInput();
    void selectTile(Vector2Int cell);
    void tapTile(Vector2Int cell);
    void swapStarted();
    bool swapFinished(Vector2Int cellA, Vector2Int cellB);
    void swapReverseFinished();
    void showHintTiles();
}
