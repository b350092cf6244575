/*
 * Gathers haptic feedback in static calls, so callers can trigger impacts, notifications and
 * selection feedback without holding an instance or calling a setup step first.
 */
using UnityEngine;

public class HapticManager
{
    public static void SetupHapticGenerators()
    {
    }

    public static void PrepareHapticEngine()
    {

    }

    public static void TriggerImpactLight()
    {
    }

    public static void TriggerImpactMedium()
    {

    }

    public static void TriggerImpactHeavy()
    {
    }

    public static void TriggerNotificationSuccess()
    {
    }

    public static void TriggerNotificationWarning()
    {
    }

    public static void TriggerNotificationError()
    {
    }

    public static void TriggerSelectionChange()
    {
    }

    public static void ReleaseHapticGenerators()
    {
    }
}
