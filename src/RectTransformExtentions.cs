// UnityEngine
using UnityEngine;

// Other

public static class RectTransformExtentions
{
        // Trans
    public static void MoveTo ( this RectTransform self, RectTransform other )
    {
        // Copies anchors, anchored position and size only; pivot, rotation and scale stay as they
        // were.
        self.anchorMin = other.anchorMin;
        self.anchorMax = other.anchorMax;
        self.anchoredPosition = other.anchoredPosition;
        self.sizeDelta = other.sizeDelta;
    }

    public static void SwapWith( this RectTransform self, RectTransform other )
     {
        // Self's values are cached first because MoveTo overwrites them before they are written to
        // other.
        Vector2 selfMin = self.anchorMin;
        Vector2 selfMax = self.anchorMax;
        Vector2 selfPos = self.anchoredPosition;
        Vector2 selfSize = self.sizeDelta;

        MoveTo(self, other);

        other.anchorMin = selfMin;
        other.anchorMax = selfMax;
        other.anchoredPosition = selfPos;
        other.sizeDelta = selfSize;
    }
}
