/*
 * Plays a round banner: a setup method activates the object and sets the text, then play starts
 * playLocal, which slides the foreground in, holds, and slides it out while the background and a
 * sweeping highlight fade. The object deactivates itself when the slide-out ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RoundIntroEffect : UIEffectBase
{
    public float scaleMin=  1;
    public float scaleMax=  1;
    public float fadeInTime=0.3f;
    public float animTimeIn=0.5f;
    public float animTimeOut=0.5f;
    public Anims.Modes animModeIn=Anims.Modes.SpringTight;
    public Anims.Modes animModeOut=Anims.Modes.EaseIn;
    public float offsetY;
    public float animDist=1;
    public float highlightSpeed=0.5f;
    public float highlightStart=-200f;
    public float highlightEnd=200f;
    public float highlightSpin=10f;
    public float highlightScale=1;

    public Text roundText;
    public GameObject foreground;
    public GameObject background;
    public Image highlight;

    /// <summary>
    /// A round equal to or past max shows Final Round: with max 5, round 3 gives Round 3 and round
    /// 5 gives Final Round.
    /// </summary>
    public void setupRound(int round, int max)
    {
        gameObject.Activate();
        reset();
        if (round >= max)
            roundText.text = "Final Round";
        else
            roundText.text = "Round " + round;
    }

    public void setupMessage(string msg)
    {
        gameObject.Activate();
        reset();
        roundText.text = msg;
    }

    public override void reset()
    {
        background.Hide();
        highlight.Hide();
    }

    public override void play(float delay)
    {
        StartCoroutine(playLocal(delay));
    }

    /// <summary>
    /// Positions come from the parent width plus the foreground width: parent 1000, foreground 300
    /// and animDist 1 put start at x -1300, mid at 0 and end at 1300, entering from the left and
    /// leaving to the right.
    /// </summary>
    IEnumerator playLocal(float delay)
    {
        Transform xform = foreground.transform;

        Rect rtParent = transform.parent.worldRect();
        Rect rtChild = xform.screenRect(Camera.main);
        transform.localPosition = Vector3.up * rtParent.height * offsetY;
        Vector3 start = new Vector3(-animDist * (rtParent.width + rtChild.width), xform.localPosition.y, 0);
        Vector3 mid = new Vector3(0, start.y, 0);
        Vector3 end = new Vector3(-start.x, start.y, 0);

        if (delay > 0)
            yield return new WaitForSeconds(delay);
        DeviceMonitor.highFPS(animTimeIn);

        // The highlight starts only after the background fades in; it fades in and out over half
        // of highlightSpeed each while sweeping from highlightStart to highlightEnd, spinning to
        // highlightSpin degrees and growing from zero to highlightScale.
        StartCoroutine(Anims.fadeIn(background, fadeInTime, 0,Anims.Modes.EaseOut, ()=>{
            Transform xformHL = highlight.transform;
            Vector3 startHL = new Vector3(highlightStart, xformHL.localPosition.y,0);
            Vector3 endHL = new Vector3(highlightEnd, xformHL.localPosition.y,0);
            StartCoroutine(Anims.fadeIn(highlight, highlightSpeed*0.5f, 0, Anims.Modes.EaseOut, ()=>{
                StartCoroutine(Anims.fadeOut(highlight, highlightSpeed*0.5f, 0, Anims.Modes.EaseOut));
            }));
            StartCoroutine(Anims.interp(highlightSpeed, 0,Anims.Modes.EaseInOut, (float pct) =>{
                xformHL.localPosition = Vector3.LerpUnclamped(startHL, endHL, pct);
                xformHL.localEulerAngles = Vector3.LerpUnclamped(Vector3.zero, new Vector3(0,0,highlightSpin), pct);
                xformHL.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one * highlightScale, pct);
            }));

        }));


        StartCoroutine(Anims.localMove(xform, start, mid, animTimeIn, 0, animModeIn));
        // The slide-in runs alongside the background fade, and the exit waits animTimeIn plus
        // animDelay, so animDelay is the hold time.
        yield return new WaitForSeconds(animTimeIn + animDelay);
        DeviceMonitor.highFPS(animTimeOut);
        StartCoroutine(Anims.fadeOut(background, animTimeOut, 0,Anims.Modes.EaseIn));
        StartCoroutine(Anims.localMove(xform, mid, end, animTimeOut, 0, animModeOut, ()=>{
            gameObject.Deactivate(); 
        }));
    }

}
