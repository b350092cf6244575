/*
 * Plays a name intro over the scene: the background overlay starts opaque and the foreground
 * transparent. The foreground fades in, then fades out after fadeDelay, and only then does the
 * background fade out and get deactivated. Nothing runs unless both images are assigned, and a
 * fadeTime of zero or less skips the whole sequence.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeNameIntro : MonoBehaviour
{
    public float fadeDelayFG = 0.4f;
    public float fadeTime = 0.4f;
    public float fadeTimeBG = 0.3f;
    public float fadeDelay = 0.4f;
    public Image overlayBG;
    public Image overlayFG;

    public Color overlayColorBG;
    public Color overlayColorFG;

    // Start is called before the first frame update
    void Start()
    {
        if(overlayBG == null || overlayFG == null)
        {
            return;
        }
        
        // Alpha is forced here, so the alpha of the chosen colors has no effect at start.
        overlayBG.color = Colors.alpha(overlayColorBG, 1f);
        overlayFG.color = Colors.alpha(overlayColorFG, 0f);

        if(fadeTime > 0f && overlayBG != null)
        {
            overlayBG.gameObject.Activate();
            StartCoroutine(Anims.fadeIn(overlayFG, fadeTime, fadeDelayFG, Anims.Modes.EaseOut, ()=>
            {
                fadeOut();
            }));
        }
    }

    void fadeOut()
    {
        // The background fade starts only in the foreground fade's callback, so the two never
        // overlap.
        StartCoroutine(Anims.fadeOut(overlayFG, fadeTime, fadeDelay, Anims.Modes.EaseIn, () =>
        {
            StartCoroutine(Anims.fadeOut(overlayBG, fadeTimeBG, 0f, Anims.Modes.EaseIn, ()=>
            {
                overlayBG.gameObject.Deactivate();
            }));
        }));
    }
   
}
