/*
 * Picks which child promo units show in the lobby. Pinned units always show, and the unit for the
 * running game never shows unless it is pinned. A shuffled pick of the rest fills the remaining
 * slots. Awake hides the object, so Start, and with it the pick, runs only when other code first
 * activates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;

public class PromoSelector : MonoBehaviour
{
    public int itemsToShow = 3;
    public GameObject[] itemsToPin;

    void Awake()
    {
        gameObject.Deactivate();
    }

    /// Pick which promos will show up
    void Start()
    {
        // Deal with pinned items first.
        int pinCount = this.itemsToPin.Length;
        string currentApp = AppModel.AppTitle(AppModel.ActiveConfig);

        // Gather list of promo units
        PromoUnit[] units = GetComponentsInChildren<PromoUnit>(true);
        List<PromoUnit> shuffledUnits = new List<PromoUnit>(units.Length + 1);

        for (int i = 0; i < units.Length; i++)
        {
            PromoUnit unit = units[i];

            // First deactivate all
            unit.gameObject.Deactivate();

            // Units whose appTitle matches the running game stay hidden. Pinned units are skipped
            // here and turned on below, so none is counted twice.
            if (!unit.appTitle.Equals(currentApp))
            {
                // If it's not pinned, add to our list of promo
                if (!(pinCount > 0 && this.itemsToPin.Contains(unit.gameObject)))
                {
                    shuffledUnits.Add(unit);
                }
            }
        }

        // Activate the pinned items
        for (int i = 0; i < pinCount; i++)
        {
            this.itemsToPin[i].Activate();
        }

        // Shuffle the others
        Tools.ShuffleList(shuffledUnits);

        // Slots left after the pins: with itemsToShow 3 and one pin, two shuffled units show. A
        // negative value shows none.
        int remainingItemsCanShow = itemsToShow - pinCount;
        for (int i = 0; i < remainingItemsCanShow && i < shuffledUnits.Count; i++)
        {
            shuffledUnits[i].gameObject.Activate();
            // Moving each picked unit to the end of the sibling order lays the picked units out in
            // shuffled order behind the other children.
            shuffledUnits[i].transform.SetAsLastSibling();
        }
    }

}
