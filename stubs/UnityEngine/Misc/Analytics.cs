// Stand-in for UnityEngine.Analytics (the Unity Analytics service, not rebuilt): events are kept in
// Analytics.Events and logged, nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7
    }

    public static class Analytics
    {
        /// <summary>Every custom event so far, in order (stand-in only).</summary>
        public static List<KeyValuePair<string, IDictionary<string, object>>> Events =
            new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            Debug.Log("Analytics " + customEventName);
            return AnalyticsResult.Ok;
        }
    }
}
