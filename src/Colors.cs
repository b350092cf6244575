/*
 * The shared colour palette. Each getter takes an alpha from 0 to 1 (fully opaque by default).
 * The helpers change one property of a colour and keep the rest: alpha, hue (set, keeping
 * saturation, value and alpha), lighter (steps toward white) and next (steps the hue around the
 * wheel).
 */
using UnityEngine;

public static class Colors
{
    #region Palette

    public static Color black(float a = 1f)         { return new Color(0f, 0f, 0f, a); }
    public static Color white(float a = 1f)         { return new Color(1f, 1f, 1f, a); }
    public static Color gray(float a = 1f)          { return new Color(0.5f, 0.5f, 0.5f, a); }
    public static Color grayDark(float a = 1f)      { return new Color(0.25f, 0.25f, 0.25f, a); }
    public static Color grayVeryLight(float a = 1f) { return new Color(0.9f, 0.9f, 0.9f, a); }
    public static Color blue(float a = 1f)          { return new Color(0.2f, 0.5f, 0.95f, a); }
    public static Color green(float a = 1f)         { return new Color(0.3f, 0.8f, 0.35f, a); }
    public static Color orange(float a = 1f)        { return new Color(1f, 0.55f, 0.1f, a); }
    public static Color orangeLt(float a = 1f)      { return new Color(1f, 0.75f, 0.45f, a); }
    public static Color purple(float a = 1f)        { return new Color(0.6f, 0.3f, 0.85f, a); }
    public static Color red(float a = 1f)           { return new Color(0.9f, 0.2f, 0.2f, a); }
    public static Color redLt(float a = 1f)         { return new Color(1f, 0.5f, 0.5f, a); }
    public static Color yellowLt(float a = 1f)      { return new Color(1f, 0.95f, 0.6f, a); }

    /// <summary>
    /// A bright colour of random hue (UnityEngine.Random).
    /// </summary>
    public static Color random(float a = 1f)
    {
        return Color.HSVToRGB(Random.value, 0.75f, 0.95f).alpha(a);
    }

    #endregion

    #region Helpers

    public static Color alpha(this Color c, float a)
    {
        return new Color(c.r, c.g, c.b, a);
    }

    /// <summary>
    /// The same colour with its hue set to h (0 to 1); saturation, value and alpha are kept.
    /// </summary>
    public static Color hue(this Color c, float h)
    {
        float oldH, s, v;
        Color.RGBToHSV(c, out oldH, out s, out v);
        return Color.HSVToRGB(wrap(h), s, v).alpha(c.a);
    }

    /// <summary>
    /// Each step moves the colour a fifth of the remaining way to white; alpha is kept.
    /// </summary>
    public static Color lighter(this Color c, int steps = 1)
    {
        float pct = 1f - Mathf.Pow(0.8f, Mathf.Max(0, steps));
        Color result = Color.Lerp(c, Color.white, pct);
        return result.alpha(c.a);
    }

    /// <summary>
    /// The colour with its hue moved on by step (a fraction of the colour wheel), so n calls with
    /// step 1/n go once around the wheel.
    /// </summary>
    public static Color next(Color c, float step)
    {
        float h, s, v;
        Color.RGBToHSV(c, out h, out s, out v);
        return Color.HSVToRGB(wrap(h + step), s, v).alpha(c.a);
    }

    private static float wrap(float h)
    {
        return h - Mathf.Floor(h);
    }

    #endregion
}
