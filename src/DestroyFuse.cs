using UnityEngine;

/// <summary>
/// A Destroy Fuse deactivates its object, handing it back to its pool, timeMax seconds after it
/// wakes or restarts. While blocked (its effect still running) the fuse waits.
/// </summary>
public class DestroyFuse : MonoBehaviour
{
    public float timeMax = 2;
    public float time;
    public bool  blocked;

    private void OnEnable()
    {
        restart();
    }

    public void restart()
    {
        time = timeMax;
    }

    public void setBlock(bool block)
    {
        blocked = block;
    }

    private void Update()
    {
        if (blocked)
        {
            return;
        }
        time -= Time.deltaTime;
        if (time <= 0)
        {
            gameObject.Deactivate();
        }
    }
}
