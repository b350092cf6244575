/*
 * Declares path gap data and an animation sequence that runs as a coroutine and reports its
 * duration.
 */
using UnityEngine;

using System.Collections;

public struct GapData
{
    public Vector2 intersection;
    public float pathPercnt;
    public float gapLength;
}

public interface IAnimSeq
{
    IEnumerator show();
    float duration();
}
