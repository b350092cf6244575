/*
 * Lets a component take a difficulty setting as a single float.
 */
using UnityEngine;

namespace Tether
{
    public interface ISpeedControl
    {
        void setDifficulty(float diffPct);
    }
}
