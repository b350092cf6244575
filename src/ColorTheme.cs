/*
 * One colour theme: the scene background, the primary text colour, the key colours that mark
 * pieces (Bubble uses one per bubble colour) and the audio panel's slider colours. Plain data,
 * set in the scene or in a game controller's theme list.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorTheme
{
    public Color background1 = new Color(0.12f, 0.14f, 0.2f, 1f);
    public Color textPrimary = Color.white;
    public Color[] keyColors =
    {
        Colors.red(),
        Colors.orange(),
        Colors.yellowLt(),
        Colors.green(),
        Colors.blue(),
        Colors.purple()
    };
    public Color colorSliderEnabled = Colors.green();
    public Color colorSliderDisabled = Colors.gray();
}
