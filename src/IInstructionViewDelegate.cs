/*
 * Tells the delegate the instructions view is done.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IInstructionViewDelegate
{
    void instructionsDone();
}
