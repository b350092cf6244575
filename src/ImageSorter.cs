/*
 * Orders the children of a parent by depth so that nearer images draw on top: UI draws later
 * siblings over earlier ones, so children further from the camera (larger world z) go first.
 * Children at the same depth keep their order. The parent is this object unless one is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImageSorter : MonoBehaviour
{
    public Transform sortParent;

    public void sortChildren()
    {
        Transform parent = sortParent != null ? sortParent : transform;

        List<Transform> children = new List<Transform>(parent.childCount);
        for (int i = 0; i < parent.childCount; i++)
        {
            children.Add(parent.GetChild(i));
        }

        // Stable sort: far (large z) first, ties keep their sibling order.
        List<KeyValuePair<int, Transform>> order = new List<KeyValuePair<int, Transform>>(children.Count);
        for (int i = 0; i < children.Count; i++)
        {
            order.Add(new KeyValuePair<int, Transform>(i, children[i]));
        }
        order.Sort((a, b) =>
        {
            int byDepth = b.Value.position.z.CompareTo(a.Value.position.z);
            return byDepth != 0 ? byDepth : a.Key.CompareTo(b.Key);
        });

        foreach (KeyValuePair<int, Transform> entry in order)
        {
            entry.Value.SetAsLastSibling();
        }
    }
}
