/*
 * Callbacks for an action sheet: a chosen option index, or cancel.
 */
using UnityEngine;

public interface IActionSheetDelegate
{
    void actionSheetSelected(int index);
    void actionSheetCanceled();
}
