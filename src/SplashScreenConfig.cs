// UnityEngine
using UnityEngine;

// Sirenix
using Sirenix.OdinInspector;

// System
using System;

/// <summary>
/// Serializable so it shows inline in the inspector, its three fields sharing one horizontal row.
/// </summary>
[Serializable]
public class SplashScreenConfig
{
    [HorizontalGroup("Content"), HideLabel] public Color color = Colors.white();
    [HorizontalGroup("Content"), LabelWidth(50), LabelText("Phone")] public string nameSplashPhone = "white";
    [HorizontalGroup("Content"), LabelWidth(50), LabelText("Tablet")] public string nameSplashTablet = "white";
}
