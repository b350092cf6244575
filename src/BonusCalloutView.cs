/*
 * Writes the same value text into every label in ValueLables; the property can only be set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BonusCalloutView : MonoBehaviour {
    public TMP_Text[] ValueLables;

    public string ValueText {
        set {
            foreach (var label in ValueLables) {
                label.text = value;
            }
        }
    }
}
