/*
 * Declares the three ad callbacks, shown, hidden and failed, each taking no arguments.
 */
using UnityEngine;

// implement if you want to get callbacks for showing/hiding ads from our
// ad handling code - you can do that if you have additional code you want
// to run when ads open/close, like pausing, muting audio, etc.

public interface IAdDisplayDelegate
{
    void adShown();
    void adHidden();
    void adFailed();
}
