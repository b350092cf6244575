/*
 * Names marble colors and pairs a serializable Color with one of those names.
 */
using System;
using UnityEngine;

[Serializable]
public enum MarbleColor{ yellow, red, green, blue, white };

[Serializable]
public struct NamedColor
{
    public Color color;
    public MarbleColor name;
}
