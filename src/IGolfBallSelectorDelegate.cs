/*
 * Reports the index of the golf ball chosen in the selector.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleSignals;

public interface IGolfBallSelectorDelegate
{
    void ballSelected(int index);
}
