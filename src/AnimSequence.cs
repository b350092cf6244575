/*
 * Plays a list of per-object animation steps in order, starting each step as its own coroutine on
 * this component and waiting between starts. reset puts the objects into their pre-animation
 * state. show walks the list and starts each step. duration adds up the same waits that show uses,
 * so a caller can tell how long the starts will take. Each step uses the shared animSpeed unless
 * it sets its own non-negative speed or delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// mainly to describe button animations
public class AnimSequence : MonoBehaviour, IAnimSeq {
  [System.Serializable]
  public class AnimSequenceElem {
    public GameObject obj;
    public enum AnimAction { FadeIn, FadeOut, FadeInOut, SlideIn, SlideOut, Scale };
    public AnimAction action;
    /// <summary>
    /// A negative value means "use the default". In show, the default delay is animSpeed itself. A
    /// value of 0 starts the next step in the same frame.
    /// </summary>
    public float customDelay = -1f;
    public float customSpeed = -1f;
    public Anims.Modes mode = Anims.Modes.EaseInOut;
    public Anims.SlideDir dir = Anims.SlideDir.Down;
    
    /// <summary>
    /// Only fade and scale actions are reset. Slide actions need no reset because slideIn and
    /// slideOut read the object's current local position as their resting point.
    /// </summary>
    public void reset () {
      switch (action) {
        case AnimAction.FadeIn : Tools.setAlpha (obj, 0f); break;
        case AnimAction.FadeOut: Tools.setAlpha (obj, 1f); break;
        case AnimAction.Scale: obj.transform.localScale = Vector3.zero; break;
      }
    }
    
    public IEnumerator show (float defaultSpeed) {
      float animTime = customSpeed < 0f ? defaultSpeed : customSpeed;
      switch (action) {
        case AnimAction.FadeIn  : yield return Anims.fadeIn (obj, animTime); break;
        case AnimAction.FadeOut : yield return Anims.fadeOut (obj, animTime); break;
        case AnimAction.SlideIn : yield return Anims.slideIn (obj.transform, dir, animTime); break;
        case AnimAction.SlideOut: yield return Anims.slideOut (obj.transform, dir, animTime); break;
        // Scale always grows from 0 to 1, whatever the object's scale was before.
        case AnimAction.Scale: yield return Anims.scale (obj.transform, 0f, 1f, animTime, 0f, mode); break;
          
      }
    }
    public float duration (float defaultDelay = 0.0f) {
      return customDelay < 0f ? defaultDelay : customDelay;
    }
  }
  
  public float animSpeed = 0.3f;
  
  public AnimSequenceElem [] elements;
  public void reset () {
    for (int i = 0; i < elements.Length; i++) {
      elements [i].reset ();
    }
  }
  
  public IEnumerator show () {
    for (int i = 0; i < elements.Length; i++) {
      StartCoroutine (elements [i].show (animSpeed));
      // There is also a wait after the last step. For example, three steps with no custom values
      // and animSpeed 0.3 wait 0.3 s each, so show runs 0.9 s, which matches duration.
      float delayTime = elements [i].duration (animSpeed);
      if (delayTime > 0f) {
        yield return new WaitForSeconds (delayTime);
      }
    }
  }
  
  public float duration () {
    float dur = 0.0f;
    for (int i = 0; i < elements.Length; i++) {
      dur += elements [i].duration (animSpeed);
    }
    return dur;
  }
}
