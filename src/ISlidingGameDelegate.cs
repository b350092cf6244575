/*
 * Grid drag callbacks plus scoring hooks for spawned, merged and high-value tiles, each given a
 * value and a position.
 */
using SimpleSignals;
using UnityEngine;
using UnityEngine.UI;

public interface ISlidingGameDelegate
{
    bool beginDrag(SlidingGameGrid grid);
    void dragGrid(SlidingGameGrid grid);
    void dropGrid(SlidingGameGrid grid);
    void scoreSpawn(int value, Vector3 pos);
    void scoreMerge(int value, Vector3 pos);
    void scoreHighValue(int value, Vector3 pos);
}
