/*
 * Bubble's signals: the common menu signals plus the start countdown, whose int payload is the
 * number of seconds left (CountDownView shows 5 down to 1).
 */
using SimpleSignals;

public class TimerCountdownSignal : Signal<int> { }

public class BubbleSignalContext : SignalContextCommon
{
    public override void OnRegister()
    {
        base.OnRegister();

        RegisterSignal(typeof(TimerCountdownSignal));
    }
}
