/*
 * Marks a collider of the bubble board's frame by its part: a Base side that the aim line is
 * reflected off, a Wall that dropping bubbles bounce off, or a Kill zone where a dropping bubble is
 * gone.
 */
using UnityEngine;

public class BubbleBoundary : MonoBehaviour {
    public enum Type { Base, Wall, Kill }

    public Type type;
}
