/*
 * Extension methods shared by every game: switching objects on and off, hiding and fading UI
 * (through Tools and the Anims coroutines, so a GameObject is shown through its CanvasGroup or
 * Graphic), the world and screen rectangles of a RectTransform, and an array index check.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
    #region Active

    public static void Activate(this GameObject obj)
    {
        obj.SetActive(true);
    }

    public static void Deactivate(this GameObject obj)
    {
        obj.SetActive(false);
    }

    /// <summary>
    /// Deactivates every direct child; the parent itself stays active.
    /// </summary>
    public static void DeactivateChildren(this Transform xform)
    {
        for (int i = 0; i < xform.childCount; i++)
        {
            xform.GetChild(i).gameObject.SetActive(false);
        }
    }

    #endregion

    #region Alpha

    /// <summary>
    /// Makes the object invisible but keeps it active, so it can fade in again: alpha 0 on its
    /// CanvasGroup, or else on its Graphic.
    /// </summary>
    public static void Hide(this GameObject obj)
    {
        Tools.Hide(obj);
    }

    public static void Hide(this Graphic item)
    {
        Tools.Hide(item);
    }

    public static void setAlpha(this GameObject obj, float alpha)
    {
        Tools.setAlpha(obj, alpha);
    }

    public static void setAlpha(this Graphic item, float alpha)
    {
        Tools.setAlpha(item, alpha);
    }

    public static IEnumerator fadeIn(this GameObject obj, float animTime, float animDelay, Anims.Modes mode = Anims.Modes.EaseInOut, Action onDone = null)
    {
        return Anims.fadeIn(obj, animTime, animDelay, mode, onDone);
    }

    public static IEnumerator fadeOut(this GameObject obj, float animTime, float animDelay, Anims.Modes mode = Anims.Modes.EaseInOut, Action onDone = null)
    {
        return Anims.fadeOut(obj, animTime, animDelay, mode, onDone);
    }

    public static IEnumerator fadeIn(this Graphic item, float animTime, float animDelay)
    {
        return Anims.fadeIn(item, animTime, animDelay);
    }

    public static IEnumerator fadeOut(this Graphic item, float animTime, float animDelay)
    {
        return Anims.fadeOut(item, animTime, animDelay);
    }

    #endregion

    #region Rects

    /// <summary>
    /// The world-space rectangle spanned by a RectTransform's corners (x and y only). A plain
    /// Transform gives an empty rectangle at its position.
    /// </summary>
    public static Rect worldRect(this Transform xform)
    {
        RectTransform rt = xform as RectTransform;
        if (rt == null)
        {
            return new Rect(xform.position.x, xform.position.y, 0f, 0f);
        }

        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return boundsOf(corners);
    }

    /// <summary>
    /// The screen-space rectangle (pixels) covered by a RectTransform's corners, as seen by cam.
    /// On a screen-space overlay canvas world and screen coincide, so cam is not used there.
    /// </summary>
    public static Rect screenRect(this Transform xform, Camera cam)
    {
        Canvas canvas = xform.GetComponentInParent<Canvas>();
        if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            cam = null;
        }
        RectTransform rt = xform as RectTransform;
        Vector3[] corners = new Vector3[4];
        if (rt != null)
        {
            rt.GetWorldCorners(corners);
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                corners[i] = xform.position;
            }
        }

        for (int i = 0; i < 4; i++)
        {
            Vector2 p = RectTransformUtility.WorldToScreenPoint(cam, corners[i]);
            corners[i] = new Vector3(p.x, p.y, 0f);
        }
        return boundsOf(corners);
    }

    private static Rect boundsOf(Vector3[] points)
    {
        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        foreach (Vector3 p in points)
        {
            minX = Mathf.Min(minX, p.x);
            maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y);
            maxY = Mathf.Max(maxY, p.y);
        }
        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    #endregion

    public static bool isValidIndex<T>(this T[] array, int index)
    {
        return array != null && index >= 0 && index < array.Length;
    }
}
