/*
 * Lets the round intro overlay ask its delegate to begin the round.
 */
using UnityEngine;

public interface IPipeRoundIntroDelegate
{
    void beginRound();
}
