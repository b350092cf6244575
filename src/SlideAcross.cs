/*
 * Slides this object from off one side to the parent centre and out the other side, scaling and
 * fading its child Text in on entry and out before it leaves, then deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlideAcross : UIEffectBase
{
    public float scaleMin=  1;
    public float scaleMax=  1;
    public float animTimeIn=0.5f;
    public float animTimeOut=0.5f;
    public float offsetY;
    public float animDist=1;

    public override void play(float delay)
    {
        Transform xform = transform;
        Text txt = gameObject.GetComponentInChildren<Text>();

        Rect rtParent = xform.parent.worldRect();
        Rect rtChild = xform.screenRect(Camera.main);
        Vector3 start = new Vector3(-animDist * (rtParent.width + rtChild.width), rtParent.height * offsetY, 0);
        Vector3 mid = new Vector3(0, start.y, 0);
        Vector3 end = new Vector3(-start.x, start.y, 0);

        // Without a Text child only the scale and move run.
        if (txt!=null)
        {
            StartCoroutine(Anims.fadeIn(txt, 0.25f, delay, Anims.Modes.EaseInOut));
        }

        StartCoroutine(Anims.scale(xform, scaleMin, scaleMax, 0.25f, delay, Anims.Modes.EaseOut));
        StartCoroutine(Anims.localMove(xform, start, mid, animTimeIn, delay, Anims.Modes.SpringTight, ()=>{
            DeviceMonitor.highFPS();

            // delay2 makes the fade and shrink finish with the exit: with animDelay 1 and
            // animTimeOut 0.5 the move runs from 1 to 1.5 s after arrival and the fade from 1.25
            // to 1.5 s.
            float delay2 = animDelay + animTimeOut * 0.5f;

            if (txt!=null)
            {
                StartCoroutine(Anims.fadeOut(txt, animTimeOut*0.5f, delay2, Anims.Modes.EaseIn));
            }


            StartCoroutine(Anims.scale(xform, scaleMax, scaleMin, animTimeOut*0.5f, delay2, Anims.Modes.EaseIn));
            StartCoroutine(Anims.localMove(xform, mid, end, animTimeOut, animDelay, Anims.Modes.EaseIn, ()=>{
                gameObject.Deactivate(); 
            }));

        }));
    }
}
