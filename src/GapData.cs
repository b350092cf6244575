/*
 * Declares path gap data.
 */
using UnityEngine;

public struct GapData
{
    public Vector2 intersection;
    public float pathPercent;
    public float gapLength;
}
