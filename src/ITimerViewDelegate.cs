/*
 * Warns the delegate of the time left, in minutes and seconds.
 */
using UnityEngine;

public interface ITimerViewDelegate
{
    void warnTime(int mins, int secs);
}
