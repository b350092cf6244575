/*
 * Shows a modal alert that scales from 90% to full size while fading in, and shrinks and fades out
 * on hide. Opening it starts every ButtonFuse under it, and each fuse clicks its own button when
 * it runs out. hide stops the fuses first, so nothing is clicked while the dialog closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertDialog : MonoBehaviour
{
  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------
  public float animSpeed = 0.25f;
  /// <summary>
  /// Relative size the dialog grows from on show and shrinks to on hide.
  /// </summary>
  float scale = 0.9f;

  // components
  public CanvasGroup canvasGroup;
  public Transform dialogTransform;

  // void vars
  bool shown;
  
  // ---------------------------------------------------------------------------
  // LIFECYCLE
  // ---------------------------------------------------------------------------
  void Awake()
  {
    canvasGroup = gameObject.GetComponent<CanvasGroup>();
  }

  void startFuses(float delay=0)
  {
    var fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
    if (fuses.Length == 0)
    {
      return;
    }

    foreach (var fuse in fuses)
    {
      // Fuses without a Button on the same object are skipped, since there is nothing for them to
      // click.
      var btn = fuse.gameObject.GetComponent<Button>();
      if (btn == null)
      {
        continue;
      }

      fuse.startFuse(delay, delegate {
        btn.onClick.Invoke();
      });
    }
  }

  void stopFuses()
  {
    var fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
    if (fuses.Length == 0)
    {
      return;
    }

    foreach (var fuse in fuses)
    {
      fuse.stopFuse();
    }
  }

  // ---------------------------------------------------------------------------
  // PUBLIC
  // ---------------------------------------------------------------------------
  public void show(bool animated = true)
  {
    gameObject.SetActive(true);
    if (shown) return;
    shown = true;

    if (animated)
    {
      StopAllCoroutines();
      StartCoroutine(Anims.interp(animSpeed, 0, Anims.Modes.EaseOut, delegate(float pct) {
        if (canvasGroup != null)
        {
          canvasGroup.alpha = pct;
        }
        dialogTransform.localScale = Vector3.Lerp(Vector3.one*scale, Vector3.one, pct);
      }));
    } 
    else
    {
      // Stops any fade still running, so a closing animation cannot dim or deactivate the dialog
      // after this immediate show.
      StopAllCoroutines();
      if (canvasGroup != null)
      {
        canvasGroup.alpha = 1;
      }
      dialogTransform.localScale = Vector3.one;
    }

    // buttons
    startFuses(0);
  }

  public void hide(bool animated = true)
  {
    if (!shown) return;
    shown = false;

    // kill buttons
    stopFuses();

    if (animated)
    {
      StartCoroutine(Anims.interp(animSpeed, 0, Anims.Modes.EaseIn, delegate(float pct) {
        if (canvasGroup != null)
        {
          canvasGroup.alpha = 1-pct;
        }
        dialogTransform.localScale = Vector3.Lerp(Vector3.one, Vector3.one*scale, pct);
      },
      null,
      // finished
      delegate {
        // Puts the scale back to full after the shrink.
        dialogTransform.localScale = Vector3.one;
        gameObject.SetActive(false);
      }));
    } else {
      gameObject.SetActive(false);
    }
  }
}
