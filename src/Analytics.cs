/*
 * Sends named usage events with small property maps to both Amplitude and Unity Analytics through
 * static overloads that share one pattern: return when tracking is off, initialize lazily, build
 * the properties, then log the same map to both services. User properties go to Amplitude only.
 */
using System.Collections.Generic;
using UnityEngine;

public class Analytics {
    /// <summary>
    /// Set only after Amplitude has been initialized with an id; until then every track call
    /// retries Init.
    /// </summary>
    private static bool trackingInitiated = false;
    private static bool trackingEnabled = true;
    private static string trackingPlatform = "debug";

#pragma warning disable 162
    /// <summary>
    /// While false, no platform entry is added to event properties.
    /// </summary>
    private static bool trackPlatform = false;

    private static Analytics instance;
    public static Analytics Instance {
        get {
            return instance ?? (instance = new Analytics());
        }
    }

    /// <summary>
    /// Returns early once initialized; otherwise turns tracking on, records the platform as
    /// Android, and initializes Amplitude only when AppModel.AmplitudeId is non-empty. With an
    /// empty id trackingInitiated stays false, yet each event is still logged to both services.
    /// </summary>
    public static void Init() {
        if (trackingInitiated) {
            return;
        }

        Amplitude amp = Amplitude.Instance;
        // Amplitude's own console logging is turned off.
        amp.logging = false;

        trackingEnabled = true;
        trackingPlatform = "Android";

        if (trackingEnabled && AppModel.AmplitudeId != string.Empty) {
            amp.init(AppModel.AmplitudeId);
            trackingInitiated = true;
        }
    }

    public static void track(string evt) {
        if (!trackingEnabled) {
            return;
        }

        if (!trackingInitiated) {
            Init();
        }

        Dictionary<string, object> props = new Dictionary<string, object>();

        // auto add platform
        if (trackPlatform) {
            props.Add("platform", trackingPlatform);
        }

        Amplitude.Instance.logEvent(evt, props);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, props);
    }

    /// <summary>
    /// The caller's dictionary is sent as is, and the platform entry, when enabled, is added into
    /// it; Dictionary.Add throws if it already holds that key.
    /// </summary>
    public static void track(string evt, Dictionary<string, object> props) {
        if (!trackingEnabled) {
            return;
        }

        if (!trackingInitiated) {
            Init();
        }

        // auto add platform
        if (trackPlatform) {
            props.Add("platform", trackingPlatform);
        }

        Amplitude.Instance.logEvent(evt, props);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, props);
    }

    public static void track(string evt, string label, object val) {
        if (!trackingEnabled) {
            return;
        }

        if (!trackingInitiated) {
            Init();
        }

        Dictionary<string, object> props = new Dictionary<string, object>();

        // auto add platform
        if (trackPlatform) {
            props.Add("platform", trackingPlatform);
        }

        props.Add(label, val);

        Amplitude.Instance.logEvent(evt, props);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, props);
    }

    /// <summary>
    /// The two labels must differ, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    public static void track(string evt, string label1, object val1, string label2, object val2) {
        if (!trackingEnabled) {
            return;
        }

        if (!trackingInitiated) {
            Init();
        }

        Dictionary<string, object> props = new Dictionary<string, object>();

        // auto add platform
        if (trackPlatform) {
            props.Add("platform", trackingPlatform);
        }

        props.Add(label1, val1);
        props.Add(label2, val2);

        Amplitude.Instance.logEvent(evt, props);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, props);
    }

    /// <summary>
    /// Same as the two-pair overload with a third pair, so all three labels must be distinct.
    /// </summary>
    public static void track(string evt, string label1, object val1, string label2, object val2, string label3, object val3) {
        if (!trackingEnabled) {
            return;
        }

        if (!trackingInitiated) {
            Init();
        }

        Dictionary<string, object> props = new Dictionary<string, object>();

        // auto add platform
        if (trackPlatform) {
            props.Add("platform", trackingPlatform);
        }

        props.Add(label1, val1);
        props.Add(label2, val2);
        props.Add(label3, val3);

        Amplitude.Instance.logEvent(evt, props);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, props);
    }

    /// <summary>
    /// User properties skip the enabled check and Init, going straight to the Amplitude instance.
    /// </summary>
    public static void setUserProperty(string label, bool value) {
        Amplitude.Instance.setUserProperty(label, value);
    }

    public static void setUserProperty(string label, int value) {
        Amplitude.Instance.setUserProperty(label, value);
    }

    public static void setUserProperty(string label, float value) {
        Amplitude.Instance.setUserProperty(label, value);
    }

    public static void setUserProperty(string label, string value) {
        Amplitude.Instance.setUserProperty(label, value);
    }
}
