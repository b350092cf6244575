/*
 * Watches the device: raises onResolutionChanged when the screen size changes and
 * onOrientationChanged when the screen turns. highFPS asks for the full frame rate for a while
 * (during animations); once that time has passed the monitor drops back to the low rate to save
 * battery. One DeviceMonitor in the scene does the checking; the statics work without it.
 */
using System;
using UnityEngine;

public class DeviceMonitor : MonoBehaviour
{
    public static event Action<Vector2> onResolutionChanged;
    public static event Action<DeviceOrientation> onOrientationChanged;

    public const int FrameRateHigh = 60;
    public const int FrameRateLow = 30;
    public const float HighFPSTimeDefault = 1f;

    private static float highFPSUntil;

    private Vector2 lastResolution;
    private DeviceOrientation lastOrientation;

    /// <summary>
    /// Runs at the high frame rate for the next seconds (real time), or longer if an earlier call
    /// asked for longer.
    /// </summary>
    public static void highFPS(float seconds = HighFPSTimeDefault)
    {
        highFPSUntil = Mathf.Max(highFPSUntil, Time.realtimeSinceStartup + seconds);
        Application.targetFrameRate = FrameRateHigh;
    }

    void Awake()
    {
        lastResolution = currentResolution();
        lastOrientation = currentOrientation();
        highFPS();
    }

    void Update()
    {
        if (Application.targetFrameRate != FrameRateLow && Time.realtimeSinceStartup > highFPSUntil)
        {
            Application.targetFrameRate = FrameRateLow;
        }

        Vector2 resolution = currentResolution();
        if (resolution != lastResolution)
        {
            lastResolution = resolution;
            if (onResolutionChanged != null)
            {
                onResolutionChanged(resolution);
            }
        }

        DeviceOrientation orientation = currentOrientation();
        if (orientation != lastOrientation)
        {
            lastOrientation = orientation;
            if (onOrientationChanged != null)
            {
                onOrientationChanged(orientation);
            }
        }
    }

    private static Vector2 currentResolution()
    {
        return new Vector2(Screen.width, Screen.height);
    }

    /// <summary>
    /// The way the screen is turned, from its size: taller than wide is portrait.
    /// </summary>
    private static DeviceOrientation currentOrientation()
    {
        return Screen.height >= Screen.width ? DeviceOrientation.Portrait : DeviceOrientation.LandscapeLeft;
    }
}
