// System
using System.Collections.Generic;
using System.Text;

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Measures real time: start sets a baseline, each snap charges the time since the previous mark to
/// a label, and stop closes the total span.
/// </summary>
public class ProfileModel {
    // Vars
    static ProfileModel _instance;
    /// <summary>
    /// Label to accumulated seconds; snapping the same label again adds to its total.
    /// </summary>
    private Dictionary<string,float> records;
    private StringBuilder stringBuilder;

    private float timeStart;
    private float timeStop;
    private float timeLast;

    // Instance
    public static ProfileModel Instance {
        // Creates one shared instance on first use, and the static wrappers below all go through
        // it; the public constructor still allows separate instances.
        get {
            if(_instance==null) {
                _instance = new ProfileModel();
            }
            return _instance;
        }
    }

    // Init
    public ProfileModel() {
        records = new Dictionary<string, float>();
        stringBuilder = new StringBuilder();

        timeStart = 0.0f;
        timeStop = 0.0f;
        // Seeding timeLast lets a snap made before any start measure from construction.
        timeLast = Time.realtimeSinceStartup;
    }

// Profiling methods
    public void start(bool reset = true) {
        if(reset) {
            records.Clear();
        }

        // realtimeSinceStartup is unaffected by Time.timeScale, so paused or slowed game time does
        // not skew results.
        timeStart = Time.realtimeSinceStartup;
        timeLast = timeStart;
    }

    /// <summary>
    /// Time is measured from the previous snap or start, not from start; e.g. start at 1.0, snap
    /// "a" at 1.2 and snap "b" at 1.5 record a=0.2 and b=0.3.
    /// </summary>
    public void snap(string label) {
        float timeSnap = Time.realtimeSinceStartup;
        float elapsed = timeSnap - timeLast;
        timeLast = timeSnap;
        if(records.ContainsKey(label)) {
            records[label] += elapsed;
        } else {
            records[label] = elapsed;
        }
    }

    public void stop(string label, bool output = false) {
        // An empty label ends timing without charging the last stretch to any label.
        if(label!=string.Empty) {
            snap(label);
        }

        timeStop = Time.realtimeSinceStartup;

        if(output) {
            print(false);
        }
    }

    public void stop() {
        timeStop = Time.realtimeSinceStartup;
    }

    public string ToString(bool ms, int places = 4) {
        float timeScale = ms ? 1000.0f : 1.0f;
        stringBuilder.Remove(0,stringBuilder.Length);

        stringBuilder.Append("Total Time: ");
        if(ms) {
            stringBuilder.Append("(ms) ");
        }
        // The total is stop minus start, so it only makes sense after stop; labels follow the
        // dictionary's enumeration order.
        stringBuilder.Append(Formatter.commaSep( timeScale*(timeStop-timeStart), places ));

        foreach(var pair in records) {
            stringBuilder.Append("\n\t");
            stringBuilder.Append(pair.Key);
            stringBuilder.Append(": ");
            stringBuilder.Append(Formatter.commaSep( timeScale*pair.Value, places ));
        }

        return stringBuilder.ToString();
    }

    public void print(bool ms = false, int places = 4) {
        Debug.Log( ToString(ms,places) );
    }

    public static void Start() {
        Instance.start();
    }

    public static void Snap(string label) {
        Instance.snap(label);
    }

    /// <summary>
    /// Unlike the instance method, the static Stop logs its report by default.
    /// </summary>
    public static void Stop(string label, bool output = true) {
        Instance.stop(label,output);
    }

    public static void Stop() {
        Instance.stop();
    }

    public static void Print(bool ms, int places = 4) {
        Instance.print(ms,places);
    }
}
