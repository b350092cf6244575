/*
 * Holds a GridLayoutGroup reference; its dimension-change callback has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridResize : MonoBehaviour
{
    public GridLayoutGroup grid;

    public void OnRectTransformDimensionsChange()
    {
    }
}
