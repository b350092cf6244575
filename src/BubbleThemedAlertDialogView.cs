/*
 * Shows and hides a dialog by fading its CanvasGroup and scaling it between 0.9 and full size.
 * setTheme tints the dialog with panel sprites and separator colours taken from the game
 * controller. Showing it starts every ButtonFuse under it, and each fuse clicks its own button
 * when it runs out. Hiding it stops the fuses first. The shown flag turns repeated show or hide
 * calls into no-ops apart from reactivation.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleThemedAlertDialogView : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public Transform dialogTransform;
    public UnityEngine.UI.Image[] panelImages;
    public UnityEngine.UI.Image separatorImage;

    public float animSpeed = 0.25f;
    private bool shown;
    /// <summary>
    /// Size the dialog grows from on show and shrinks to on hide.
    /// </summary>
    private float scale = 0.9f;

    private void Awake()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    public void setTheme(int powerupIndex)
    {
        foreach (UnityEngine.UI.Image img in panelImages)
        {
            // powerupIndex must be a valid index into both windowPanelSprites and separatorColors.
            img.sprite = BubbleCubeGameController.instance.windowPanelSprites[powerupIndex];
        }

        separatorImage.color = BubbleCubeGameController.instance.separatorColors[powerupIndex];
    }

    void startFuses(float delay = 0f)
    {
        ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        // Fuses on children without a Button are skipped. Each callback captures its own btn, so
        // every fuse presses only its own button.
        if (fuses.Length > 0)
        {
            foreach (ButtonFuse fuse in fuses)
            {
                UnityEngine.UI.Button btn = fuse.gameObject.GetComponent<UnityEngine.UI.Button>();
                if (btn != null)
                {
                    fuse.startFuse(delay, () =>
                    {
                        btn.onClick.Invoke();
                    });
                }
            }
        }
    }

    void stopFuses()
    {
        ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
        if (fuses.Length > 0)
        {
            foreach (ButtonFuse fuse in fuses)
            {
                fuse.stopFuse();
            }
        }
    }

    public void show(bool animated)
    {
        // Activated before the shown check, so a repeated show still makes the object visible even
        // though nothing else happens.
        gameObject.SetActive(true);
        if (shown == true)
        {
            return;
        }
        this.shown = true;

        if (animated)
        {
            StopAllCoroutines();
            StartCoroutine(Anims.interp(this.animSpeed, 0f, Anims.Modes.EaseOut, delegate (float pct)
            {
                if (this.canvasGroup != null)
                {
                    this.canvasGroup.alpha = pct;
                }
                this.dialogTransform.localScale = Vector3.Lerp(Vector3.one * this.scale, Vector3.one, pct);
            }, null, null, null));
        }
        else
        {
            // Cancels any fade still running, such as an unfinished hide, before alpha is snapped
            // to 1.
            StopAllCoroutines();
            canvasGroup.alpha = 1f;
            dialogTransform.localScale = Vector3.one;
        }

        startFuses();
    }

    public void hide(bool animated)
    {
        if (shown == false)
        {
            return;
        }
        this.shown = false;

        // Stopped before the fade starts, so no button can auto-press while the dialog closes.
        stopFuses();
        if (animated)
        {
            StartCoroutine(Anims.interp(this.animSpeed, 0f, Anims.Modes.EaseIn, delegate (float pct)
            {
                if (this.canvasGroup != null)
                {
                    this.canvasGroup.alpha = (1f - pct);
                }
                this.dialogTransform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * scale, pct);
            }, null, delegate ()
            {
                // Scale goes back to 1 once hidden, so the next non-animated show appears at full
                // size.
                dialogTransform.localScale = Vector3.one;
                gameObject.SetActive(false);
            }, null));
        }
        else
        {
            gameObject.SetActive(false);
        }
     }
}
