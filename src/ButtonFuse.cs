using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Button Fuse starts a fuse animation any number of seconds after a call to startFuse
/// The fuse can be terminated early with a call to stopFuse
/// </summary>
public class ButtonFuse : MonoBehaviour
{
    public float time;
    public bool  timeFlowing;
    public bool  timePaused;

    public Image fuseFG;
    public Image fuseBG;

    public float timeMax = 4;
    public float timeDelayDefault=2;

    System.Action onDone;
    public bool triggerOnBackground;

    public void startFuse(float delay=0, System.Action actionOnDone=null)
    {
        timeFlowing = true;

        if (delay>0)
            time = timeMax + delay;
        else
            time = timeMax + timeDelayDefault;

        onDone = actionOnDone;

        fuseFG.gameObject.SetActive(true);
        fuseBG.gameObject.SetActive(true);
        updateFuseGraphic(1);
    }

    public void stopFuse()
    {
        timeFlowing = false;
    }

    public void reset()
    {
        if (time < timeMax)
            time = timeMax;
    }

    public void pause()
    {
        timePaused = true;
    }
    public void resume()
    {
        timePaused = false;
    }

    void Awake()
    {
        fuseFG.gameObject.SetActive(false);
        fuseBG.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (timeFlowing && ! timePaused) 
            updateFuse();
    }

    void updateFuse()
    {
        time -= Time.deltaTime;
        if (time <= 0)
        {
            timeFlowing = false;
            if (onDone!=null)
                onDone.Invoke();
        }
        updateFuseGraphic(Mathf.Clamp01(time / timeMax));
    }

    void updateFuseGraphic(float pct)
    {
        RectTransform rt = fuseFG.rectTransform;
        rt.anchorMax = new Vector2(pct, rt.anchorMax.y);
        rt.offsetMax = Vector2.zero;

    }

}
