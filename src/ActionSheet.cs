/*
 * Presents a sheet of actions that slides up while fading in, and reports the chosen option or a
 * cancel to its delegate. show and hide check the shown flag, so repeated calls neither replay nor
 * double-run an animation. When hide finishes, it puts the dialog back at its resting position.
 * show measures its slide from the current position, so the next show starts from the same place.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionSheet : MonoBehaviour
{
  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------
  public IActionSheetDelegate del;
  public float animSpeedIn = 0.6f;
  public float animSpeedOut = 0.3f;

  // components
  public CanvasGroup canvasGroup;
  public Transform dialogTransform;
  public GameObject buttonPrefab;
  public Text header;

  // void vars
  bool shown;
  Coroutine hideRoutine;
  Vector3 hideStart;
  
  // ---------------------------------------------------------------------------
  // LIFECYCLE
  // ---------------------------------------------------------------------------
  void Awake()
  {
    // Replaces any inspector value with the component on this object; when there is none, the
    // fades below skip the alpha and only move the dialog.
    canvasGroup = gameObject.GetComponent<CanvasGroup>();
  }

  public void setup(string[] options)
  {
    // remove old actions
    foreach (Transform child in transform)
    {
      // Every child except the header is destroyed, so the header must be a direct child of this
      // transform to survive.
      if (child.gameObject != header.gameObject)
      {
        Object.Destroy(child.gameObject);
      }
    }
  }

  public void optionSelected(int index)
  {
    if (del != null)
    {
      del.actionSheetSelected(index);
    }
  }

  public void cancel()
  {
    if (del != null)
    {
      del.actionSheetCanceled();
    }
  }

  public void show(bool animated, IActionSheetDelegate delIn=null)
  {
    // The delegate is replaced on every call, even when the sheet is already shown and the
    // animation is skipped.
    del = delIn;

    gameObject.SetActive(true);
    if (shown) return;
    shown = true;

    if (hideRoutine != null)
    {
      StopCoroutine(hideRoutine);
      hideRoutine = null;
      dialogTransform.position = hideStart;
    }

    if (animated)
    {
      Vector3 start = dialogTransform.position + new Vector3(0, -100, 0);
      Vector3 end = dialogTransform.position;
      StartCoroutine(Anims.interp(animSpeedIn, 0, Anims.Modes.EaseOut, delegate(float pct) {
        if (canvasGroup != null)
        {
          canvasGroup.alpha = pct;
        }
        dialogTransform.position = Vector3.Lerp(start, end, pct);
      }));
    }
  }

  public void hide(bool animated)
  {
    if (!shown) return;
    shown = false;

    if (animated)
    {
      Vector3 start = dialogTransform.position;
      Vector3 end = dialogTransform.position + new Vector3(0, -100, 0);
      hideStart = start;
      hideRoutine = StartCoroutine(Anims.interp(animSpeedOut, 0, Anims.Modes.EaseIn, delegate(float pct) {
        if (canvasGroup != null)
        {
          canvasGroup.alpha = 1-pct;
        }
        dialogTransform.position = Vector3.Lerp(start, end, pct);
      },
      null,
      // finished
      delegate {
        hideRoutine = null;
        dialogTransform.position = start;
        gameObject.SetActive(false);
      }));
    } else {
      gameObject.SetActive(false);
    }
  }
}
