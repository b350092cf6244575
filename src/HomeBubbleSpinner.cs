/*
 * Plays a one-shot intro reveal on the first Update, because animReady starts true and startAnim
 * clears it; setting animReady true again replays it. Awake hides both images so nothing shows
 * beforehand. The background image grows from zero to its original scale while unwinding its spin,
 * and the foreground slides in from an offset to its authored position, each with its own delay,
 * sound and easing.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeBubbleSpinner : MonoBehaviour
{
    public float animTimeBG = 3f;
    public float animDelayBG = .333f;

    public float animTimeFG = 3f;
    public float animDelayFG = .667f;

    /// <summary>
    /// Total rotation the background unwinds; the default 1080 degrees is three full turns.
    /// </summary>
    public float animSpin = 360f * 3f;
    public float animMove = 500f;
    public Anims.SlideDir moveDir = Anims.SlideDir.Up;

    public Anims.Modes animModeBG = Anims.Modes.EaseInOut;
    public Anims.Modes animModeFG = Anims.Modes.EaseInOut;

    public float imageOffset = 1f;
    public bool animReady = true;

    public Transform imageBG;
    public Transform imageFG;
    public Image[] images;

    public Transform[] gameButtons;

    void Awake()
    {
        if (imageBG != null)
        {
            imageBG.gameObject.Deactivate();
        }
        if (imageFG != null)
        {
            imageFG.gameObject.Deactivate();
        }
    }

    public HomeAudioModel audioModel;

    // Update is called once per frame
    void Update()
    {
        if (animReady)
        {
            startAnim();
        }
    }

    void startAnim()
    {
        // Requests high frame rate for the foreground delay plus duration, 0.667 + 3 = about 3.67
        // s by default.
        DeviceMonitor.highFPS(animDelayFG + animTimeFG);
        animReady = false;

        if (imageBG != null)
        {
            imageBG.gameObject.Activate();
            // Only the x scale is read, so the background grows uniformly to that value.
            float startScale = imageBG.localScale.x;
            audioModel.Play(audioModel.cubeSpin, animDelayBG);
            StartCoroutine(Anims.interp(animTimeBG, animDelayBG, animModeBG, (pct) =>
            {
                // At pct 0 the background is invisible and turned animSpin degrees; at pct 1 it is
                // at full size with zero rotation.
                imageBG.localScale = Vector3.one * startScale * pct;
                imageBG.eulerAngles = Vector3.forward * (1f - pct) * animSpin;
            }, (pct) =>
            {
                imageBG.localScale = Vector3.zero;
            }, () =>
            {
                audioModel.Play(audioModel.cubeSpinDone, 0);
            }));
        }
        
        if (imageFG != null)
        {
            imageFG.gameObject.Activate();


            Vector3 pos = imageFG.localPosition;
            Vector3 posStart = pos;

            // The start point is offset by animMove toward moveDir and the image moves back to its
            // authored spot; Up and any unlisted value share the default branch, e.g. Up with 500
            // starts 500 units above.
            switch (moveDir)
            {
                case Anims.SlideDir.Left:
                posStart = pos + Vector3.left * animMove;
                break;
                case Anims.SlideDir.Right:
                posStart = pos + Vector3.right * animMove;
                break;
                case Anims.SlideDir.Down:
                posStart = pos + Vector3.down * animMove;
                break;
                default:
                posStart = pos + Vector3.up * animMove;
                break;
            }

            audioModel.Play(audioModel.bubbleReveal, animDelayFG);
            StartCoroutine(Anims.localMove(imageFG, posStart, pos, animTimeFG, animDelayFG, animModeFG));
        }
    }
}
