/*
 * Declares SDK enums: match and round outcomes, whose explicit values 0 to 3 line up between the
 * two, plus environment and orientation settings.
 */
using System;
using UnityEngine;

namespace SkillzSDK
{
    /// <summary>
    /// Match Results for Turn Based Matches.
    /// </summary>
    public enum TurnBasedMatchOutcome
    {
        Loss = 0,
        Win = 1,
        Draw = 2,
        NoOutcome = 3
    }

    /// <summary>
    /// Match Results for Turn Based Rounds.
    /// </summary>
    public enum TurnBasedRoundOutcome
    {
        Loss = 0,
        Win = 1,
        Draw = 2,
        NoOutcome = 3
    }

    /// <summary>
    /// Skillz SDK Environment Setting.
    /// </summary>
    public enum Environment
    {
        /// <summary>
        /// Sandbox is the first member, so it is the default value of an unset Environment.
        /// </summary>
        Sandbox,
        Production,
    }

    /// <summary>
    /// Skillz SDK Orientation.
    /// </summary>
    public enum Orientation
    {
        Landscape,
        Portrait,
    }
}
