/*
 * Base for UI effects: subclasses override play and reset, and playOnStart makes Start call play
 * with no delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEffectBase : MonoBehaviour
{
    public bool playOnStart;
    public float animDelay;

    void Start()
    {
        if (playOnStart)
            play();
    }

    public virtual void reset()
    {
    }

    public virtual void play(float delay=0)
    {
    }
}
