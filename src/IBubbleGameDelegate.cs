/*
 * Callbacks through which a bubble board defers to its game: firing, collisions and bounces,
 * dropping and killing shapes, combination scoring, a filled grid, and input checks.
 * getValidGridPos hands back a grid cell through an out parameter.
 */
using SimpleSignals;
using System.Collections.Generic;
using UnityEngine;

public interface IBubbleGameDelegate
{
    void processCombinations(Dictionary<BubbleShape, Vector3> shapes);
    bool fireBubble(BubbleShape shape, Vector3 dir);
    void bubbleCollided(BubbleShape shape, BubbleShape otherShape, Vector3 moveDelta);
    void bubbleBounced(BubbleShape shape, bool wall = true);
    void dropShape(BubbleShape shape, int row, int col);
    void killShape(BubbleShape shape);
    void gridFilled();
    bool isInputActive();
    bool allowInputResume();
    bool getValidGridPos(BubbleShape shape, out Vector2 gridPos);
}
