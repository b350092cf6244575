// Stand-in for the Amplitude analytics SDK (analytics service, not rebuilt): a plain client that sends
// nothing over the network. It keeps every event and user property it is given once init has run, and
// writes one "Amplitude ..." line per call to the Unity log; before init an event is dropped (no key to
// send it with).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class Amplitude
{
    /// <summary>
    /// One event as logged: its name and a copy of its properties.
    /// </summary>
    public class Event
    {
        public string Name;
        public Dictionary<string, object> Properties;
    }

    private static Amplitude instance;

    public static Amplitude Instance
    {
        get { return instance ?? (instance = new Amplitude()); }
    }

    /// <summary>
    /// The SDK's own diagnostic logging (init and user-property lines); events are always logged.
    /// </summary>
    public bool logging = true;

    public string ApiKey { get; private set; }
    public readonly List<Event> Events = new List<Event>();
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();

    public void init(string apiKey)
    {
        ApiKey = apiKey;
        if (logging)
        {
            Debug.Log("Amplitude init");
        }
    }

    public void logEvent(string evt, IDictionary<string, object> eventProperties)
    {
        if (ApiKey == null)
        {
            Debug.Log("Amplitude " + evt + " dropped: not initialized");
            return;
        }
        var properties = eventProperties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventProperties);
        Events.Add(new Event { Name = evt, Properties = properties });
        Debug.Log("Amplitude " + evt + " {" + string.Join(", ", properties.Select(p => p.Key + "=" + Format(p.Value))) + "}");
    }

    public void setUserProperty(string property, bool value)
    {
        SetProperty(property, value);
    }

    public void setUserProperty(string property, float value)
    {
        SetProperty(property, value);
    }

    public void setUserProperty(string property, int value)
    {
        SetProperty(property, value);
    }

    public void setUserProperty(string property, string value)
    {
        SetProperty(property, value);
    }

    private void SetProperty(string property, object value)
    {
        UserProperties[property] = value;
        if (logging)
        {
            Debug.Log("Amplitude setUserProperty " + property + "=" + Format(value));
        }
    }

    private static string Format(object value)
    {
        return value == null ? "null" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
