/*
 * Rearranges promo units by their RectTransform anchors rather than by sibling order. One method
 * shuffles the anchor boxes among the units, and the other swaps the running game's unit into the
 * first unit's box. Awake logs a message and deactivates the object, and Start does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PromoSorter : MonoBehaviour
{
    public int minLoads = 2;

    void Awake()
    {
        Debug.Log("No Promo on Android Yet");
        gameObject.Deactivate();
    }

    void Start()
    {    
    }

    void randomize()
    {
        PromoUnit[] units = gameObject.GetComponentsInChildren<PromoUnit>();

        if(units != null && units.Length > 1)
        {
            // Each Rect only holds a pair of values: position keeps anchorMin and size keeps
            // anchorMax, and both are read back the same way below.
            List<Rect> pos = new List<Rect>(units.Length);

            for(int i=0; i<units.Length; i++)
            {
                RectTransform item = (RectTransform)units[i].transform;
                pos.Add(new Rect(item.anchorMin, item.anchorMax));
            }

            Tools.ShuffleList(pos);

            for (int i = 0; i < units.Length; i++)
            {
                RectTransform item = (RectTransform)units[i].transform;
                // After the shuffle each unit takes another unit's anchor box, so the set of
                // screen slots stays the same while the units filling them change.
                item.anchorMin = pos[i].position;
                item.anchorMax = pos[i].size;
            }
        }
    }

    void placeCurrentFirst()
    {
        string currentApp = AppModel.AppTitle(AppModel.ActiveConfig);
        PromoUnit[] units = gameObject.GetComponentsInChildren<PromoUnit>();
        if(units != null && units.Length > 1)
        {
            for(int i=0; i<units.Length; i++)
            {
                // Swapping anchors with units[0] moves the running game's unit into the first
                // unit's slot. A match at index 0 needs no move and is skipped.
                if(units[i].appTitle.Equals(currentApp) && i != 0)
                {
                    RectTransform first = (RectTransform)units[0].transform;
                    RectTransform matched = (RectTransform)units[i].transform;

                    Vector2 min = first.anchorMin;
                    Vector2 max = first.anchorMax;

                    first.anchorMin = matched.anchorMin;
                    first.anchorMax = matched.anchorMax;

                    matched.anchorMin = min;
                    matched.anchorMax = max;
                }
            }
        }
    }
}
