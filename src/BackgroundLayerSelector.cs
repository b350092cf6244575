/*
 * Shows exactly one of several groups of background objects: every item in every set is
 * deactivated first, then one set is picked with the shared seeded generator and its items are
 * activated.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class BackgroundLayerSelector : MonoBehaviour {
    public static BackgroundLayerSelector instance;

    [Serializable]
    public class GameObjectSet {
        public GameObject[] items;
    }

    public GameObjectSet[] activeSets;

    // ------------------------------------
    void Awake() {
        instance = this;
    }

    public void selectLayers(float seed) {
        // Disable all sets
        for (int setIdx = 0; setIdx < activeSets.Length; setIdx++ ) {
            foreach (GameObject gameObject in activeSets[setIdx].items) {
                if (gameObject != null)
                    gameObject.Deactivate();
            }
        }

        // Lerp clamps the seed to 0..1 before scaling to the int range, so 0.5 gives about half of
        // int.MaxValue and values above 1 act like 1. The generator is left reseeded afterwards,
        // not restored.
        MultiplayerModel.Random.SetSeed((int)Mathf.Lerp(0, int.MaxValue, seed));
        int pickIndex = MultiplayerModel.Random.SeededRange(0, activeSets.Length);

        if (activeSets[pickIndex] != null) {
            foreach (GameObject gameObject in activeSets[pickIndex].items) {
                if (gameObject != null)
                    gameObject.Activate();
            }
        }
    }
}
