/*
 * Game-level commands a delegate handles: save, start new, exit.
 */
using UnityEngine;

public interface IGameControllerDelegate
{
    void saveGame();
    void startNewGame();
    void exitGame();
}
