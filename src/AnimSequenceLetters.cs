/*
 * Plays a letter-by-letter intro and outro each time the object is enabled, then deactivates the
 * object. Awake records each Text's resting local position. animate makes every letter
 * transparent, then starts each one fading in and sliding from moveOffset to the left, spaced
 * moveDelay apart. After moveOutDelay it slides each letter moveOffset to the right while it fades
 * out, and finally hides the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// splash screen for levels (LEVEL #)
public class AnimSequenceLetters : MonoBehaviour {
  public Text [] elems;
  public float fadeTime = 0.3f;
  public float fadeOutDelay = 0.3f;
  public float moveOffset = 200f;
  public float moveTime = 1f;
  public float moveDelay = 0.025f;
  public Anims.Modes moveMode = Anims.Modes.Spring;
  
  public float moveOutDelay = 1f;
  public float moveOutTime = 0.6f;
  public Anims.Modes moveOutMode = Anims.Modes.EaseIn;
  public float outroDelay = 2f;
  
  /// <summary>
  /// The positions are captured once in Awake, which runs before OnEnable, because the outro leaves
  /// the letters offset. Reading the live positions on a later enable would shift the resting spot.
  /// </summary>
  private Vector3 [] positions;
  void Awake () {
    positions = new Vector3 [elems.Length];
    for (int index = 0; index < elems.Length; index++) {
      positions [index] = elems [index].transform.localPosition;
    }
  }
  
  private void OnEnable () {
    StartCoroutine (animate ());
  }
  
  private IEnumerator animate () {
    int len = elems.Length;
    for (int i = 0; i < len; i++) {
      Tools.setAlpha (elems [i], 0f);
    }
    // The argument is the length of the coming phase in seconds: the last letter starts after len
    // * moveDelay and then moves for moveTime. For example, 5 letters with moveDelay 0.025 and
    // moveTime 1 give 1.125.
    DeviceMonitor.highFPS (len * moveDelay + moveTime);
    int index = 0;
    while (index < len) {
      Vector3 final = positions [index];
      StartCoroutine (Anims.fadeIn (elems [index]));
      StartCoroutine (Anims.localMove (elems [index].transform, final + new Vector3 (-moveOffset, 0f, 0f), final, moveTime, 0f, moveMode));
      yield return new WaitForSeconds (moveDelay);
      index++;
    }
    yield return new WaitForSeconds (moveOutDelay);
    
    DeviceMonitor.highFPS (len * moveDelay + moveOutTime);
    
    index = 0;
    while (index < len) {
      Vector3 final = positions [index];
      StartCoroutine (Anims.fadeOut (elems [index], fadeTime, fadeOutDelay));
      StartCoroutine (Anims.localMove (elems [index].transform, final, final + new Vector3 (moveOffset, 0f, 0f), moveOutTime, 0f, moveOutMode));
      yield return new WaitForSeconds (moveDelay);
      index++;
    }
    yield return new WaitForSeconds (outroDelay);
    hide ();
  }
  
  private void hide () {
    gameObject.Deactivate ();
  }
}
