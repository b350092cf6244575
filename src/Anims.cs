/*
 * Static coroutine helpers that animate transforms, colours, canvas-group alpha and audio volume
 * over time. Every animation goes through interp. interp waits out an optional delay, then each
 * frame turns the elapsed time into a progress value through getPct's easing curve and passes it
 * to an update callback, with optional begin and done callbacks. The public helpers only build
 * those callbacks and capture their start and end values when they are called, not when the
 * coroutine starts. The returned enumerator does nothing until it is run by StartCoroutine or
 * yielded from another coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Anims : MonoBehaviour {
  public enum Modes {
    None,
    EaseIn,
    EaseOut,
    EaseInOut,
    Exp,
    Sqrt,
    Linear,
    Spring,
    SpringLoose,
    SpringTight,
    Clamp,
    Sine,
    ExpSCurve,
    CustomCurve
  }
  /// <summary>
  /// flip and toVector handle Left through Bottom; Center, Vertical and None come back unchanged or
  /// as a zero vector. The slide helpers offset only for Left, Right, Up and Down.
  /// </summary>
  public enum SlideDir {  None = -1, Left, Right, Up, Down, Top, Bottom, Center, Vertical };

  /// <summary>
  /// The color overloads use this value whenever they are given an animTime of zero or less.
  /// </summary>
  private static float defaultAnimTime = 0.3f;
  public static SlideDir flip (SlideDir dir) {
    switch (dir) {
      case SlideDir.Bottom    : return SlideDir.Top;
      case SlideDir.Top       : return SlideDir.Bottom;
      case SlideDir.Down      : return SlideDir.Up;
      case SlideDir.Up        : return SlideDir.Down;
      case SlideDir.Left      : return SlideDir.Right;
      case SlideDir.Right     : return SlideDir.Left;
      default                 : return dir;
    }
  }
  public static Vector3 toVector (SlideDir dir) {
    switch (dir) {
      case SlideDir.Bottom    : return Vector3.down;
      case SlideDir.Down      : return Vector3.down;
      case SlideDir.Top       : return Vector3.up;
      case SlideDir.Up        : return Vector3.up;
      case SlideDir.Left      : return Vector3.left;
      case SlideDir.Right     : return Vector3.right;
      default                 : return Vector3.zero;
    } 
  }

  /// <summary>
  /// Computes a one-dimensional cubic Bezier. With cp0 = 0 and cp3 = 1 the result runs from 0 to 1.
  /// At pct 0.5, EaseInOut (0,0,1,1) gives 0.375 + 0.125 = 0.5, EaseIn (0,0,0.2,1) gives 0.2, and
  /// EaseOut (0,0.8,1,1) gives 0.8.
  /// </summary>
  private static float computeCubicBezier(float pct, float cp0, float cp1, float cp2, float cp3) {
    float oneMinusPct = 1f - pct;
    float oneMinusPctSq = oneMinusPct * oneMinusPct;
    float oneMinusPctCube = oneMinusPct * oneMinusPct * oneMinusPct;

    float pctSq = pct * pct;
    float pctCube = pct * pct * pct;

    return cp0 * oneMinusPctCube 
         + 3f * cp1 * oneMinusPctSq * pct
         + 3f * cp2 * oneMinusPct * pctSq 
         + cp3 * pctCube;                        
  }

  /// <summary>
  /// A sine wave damped by 2^(-falloff*v), plus 1, so the value overshoots and settles near 1. The
  /// time shift s makes the sine start at -1, so v = 0 gives exactly 0. At v = 1 with falloff 12
  /// the envelope is 2^-12, which leaves a tiny remainder.
  /// </summary>
  private static float computeElastic (float pct, float falloff = 10f, int oscillations = 3, float preExponent = 1.0f) {
    // Avoid using Mathf.approximately as 0.99998 seems to give it a jolt at the end.
    float v;
    if (Mathf.Abs(preExponent - 1.0f) > Mathf.Epsilon) {
      v = Mathf.Pow(pct, preExponent);
    } else {
      v = pct;
    }
    // ts is one sine period. With oscillations = 2 it is 1 / 2.75, about 0.364, so about 2.75
    // periods fit in the animation.
    float ts = 1.0f / (oscillations + 0.75f); // Calculate inflection points.
    float s = ts / 4.0f; // Timeshift.
    return (Mathf.Pow (2, -falloff * v) * Mathf.Sin ((v - s) * Mathf.PI * 2 / ts)) + 1.0f;
  }

  // Another simple one.
  private static float computeExpSCurve (float pct) {
    if (pct <= 0.5f) {
      return pct * pct * 2.0f;
    } else {
      float OneMinusValue = 1f - pct;
      return 1f - OneMinusValue * OneMinusValue * 2f;
    }
  }

  /// <summary>
  /// Ping-pong timing. For maxTime 2 and time 3, loopTime is 1 and floor(1.5) = 1 is odd, so the
  /// pass runs backward and getPct gets 2 - 1 = 1, which is 0.5 progress on the way back. For time
  /// 5, floor(2.5) = 2 is even, so the pass runs forward.
  /// </summary>
  public static float getPctReflected (float time, float maxTime, Modes mode) {
    float loopTime = time % maxTime;                          // Loop animation
    bool isReflected = (Mathf.FloorToInt (time / maxTime) & 1) == 1; // Is this a forward or backward animation (for looping)?
    return getPct (isReflected ? (maxTime - loopTime) : loopTime, maxTime, mode);
  }

  public static float getPct (float time, float maxTime, Modes mode, AnimationCurve animationCurve = null) {
    // A zero or negative maxTime jumps straight to the end value. Otherwise progress is clamped to
    // 0..1 before easing, though some curves below leave that range.
    float pct = maxTime <= 0f ? 1f : Mathf.Clamp01 (time / maxTime);
    switch (mode) {
      case Modes.Linear:
      default:
        break;
      case Modes.EaseIn:
        pct = computeCubicBezier (pct, 0f, 0f, 0.2f, 1f);
        break;
      case Modes.EaseOut:
        pct = computeCubicBezier (pct, 0f, 0.8f, 1f, 1f);
        break;
      case Modes.EaseInOut:
        pct = computeCubicBezier (pct, 0f, 0f, 1f, 1f);
        break;
      case Modes.Exp:
        pct *= pct;
        break;
      case Modes.Sqrt:
        pct = Mathf.Sqrt (pct);
        break;
      case Modes.ExpSCurve:
        pct = computeExpSCurve (pct);
        break;
      case Modes.Sine:
        // Sine runs through a full cycle, 0 to 1 to 0 to -1 to 0, so an animation in this mode
        // ends back at its start value.
        pct = Mathf.Sin (pct * 2f * Mathf.PI);
        break;
      // The spring modes overshoot past 1. This is why the helpers interpolate with LerpUnclamped,
      // which lets the overshoot show.
      case Modes.Spring:
        pct = computeElastic (pct, 12f, 2);
        break;
      case Modes.SpringLoose:
        pct = computeElastic (pct, 8f, 2, 1.25f);
        break;
      case Modes.SpringTight:
        pct = computeElastic (pct, 15f, 2, 1.25f);
        break;
      case Modes.Clamp:
        // Clamp stays at 0 for the whole run and snaps to 1 only at the end.
        pct = pct >= 1f - Mathf.Epsilon ? 1f : 0f;
        break;
      case Modes.CustomCurve:
        if (animationCurve != null) {
          // Don't clamp pct to 0-1.  The animation curve can handle that itself.
          float time1 = pct * animationCurve.keys[animationCurve.keys.Length-1].time;
          pct = animationCurve.Evaluate (time1);
        }
        break;
    }
    return pct;
  }

  /// <summary>
  /// begin receives the progress for time 0 and is followed by one frame's wait before the delay is
  /// counted. The do-while calls update at least once, even for animTime 0, which then jumps to
  /// full progress. The last update has time at or past animTime, so the progress is clamped to 1.
  /// onDone runs one frame after that last update.
  /// </summary>
  public static IEnumerator interp (float animTime, float animDelay, Modes mode, Action<float> update
                                    , Action<float> begin = null, Action onDone = null, AnimationCurve curve = null) {
    if (begin != null) {
      float pct = getPct (0f, animTime, mode, curve);
      begin (pct);
      yield return null;
    }

    float time = 0f;
    if (animDelay > 0f) {
      float timeStart = Time.timeSinceLevelLoad;
      yield return new WaitForSeconds (animDelay);
      // WaitForSeconds resumes on a frame boundary, so time starts with the overshoot. For
      // example, a 0.5 s delay that resumes at 0.52 s starts with time = 0.02.
      time = Time.timeSinceLevelLoad - timeStart - animDelay;
    }

    // Wait the animation's duration, then return.
    do {
      time += Time.deltaTime;
      float pct = getPct (time, animTime, mode, curve);
      update (pct);
      yield return null;
    } while (time < animTime);

    if (onDone != null)
      onDone ();
  }
  
  /// <summary>
  /// The begin callback snaps the object to start, so it sits there during the delay. The null
  /// checks skip transforms that have been destroyed while the coroutine runs.
  /// </summary>
  public static IEnumerator move (Transform xform, Vector3 start, Vector3 end, float animTime, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    return interp (animTime, animDelay, mode, pct => {
      if (xform != null) {
        xform.position = Vector3.LerpUnclamped (start, end, pct);
      }
    }, pct => {
      if (xform != null) {
        xform.position = start;
      } 
    }, onDone);
  }
  
  public static IEnumerator localMove (Transform xform, Vector3 start, Vector3 end, float animTime, float animDelay, Modes mode, Action onDone = null) {
    return interp (animTime, animDelay, mode, pct => {
      if (xform != null) {
        xform.localPosition = Vector3.LerpUnclamped (start, end, pct);
      }
    }, pct => {
      if (xform != null) {
        xform.localPosition = start;
      } 
    }, onDone);
  }

  /// <summary>
  /// begin does nothing here, so the transform keeps its current angles until the delay ends.
  /// </summary>
  public static IEnumerator rotate (Transform xform, Vector3 start, Vector3 end, float animTime, float animDelay, Modes mode, Action onDone = null) {
    return interp (animTime, animDelay, mode, pct => {
      xform.eulerAngles = Vector3.LerpUnclamped (start, end, pct);
    }, pct => {}, onDone);
  }

  /// <summary>
  /// Only the z angle changes, from start to end in degrees. begin applies the time-0 progress,
  /// which is start for most modes.
  /// </summary>
  public static IEnumerator spin (Transform xform, float start, float end, float animTime, float animDelay, Modes mode, Action onDone = null) {
    return interp (animTime, animDelay, mode, pct => {
      if (xform != null) {
        Vector3 euler = xform.eulerAngles;
        euler.z = start + (pct * (end - start));
        xform.eulerAngles = euler;
      }
    }, pct => {
      if (xform != null) {
        Vector3 euler = xform.eulerAngles;
        euler.z = start + (pct * (end - start));
        xform.eulerAngles = euler;
      }
    }, onDone);
  }
  
  /// <summary>
  /// x and y share one factor and z is always set to 1. curve is used only when mode is
  /// CustomCurve.
  /// </summary>
  public static IEnumerator scale (Transform xform, float start, float end, float animTime, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null, AnimationCurve curve = null) {
    return interp (animTime, animDelay, mode, pct => {
      if (xform != null) {
        float scale = Mathf.LerpUnclamped (start, end, pct);
        xform.localScale = new Vector3 (scale, scale, 1f);
      } 
    }, pct => {
      if (xform != null) {
        xform.localScale = new Vector3 (start, start, 1f);
      }
    }, onDone, curve);
  }
  
  public static IEnumerator scale2 (Transform xform, Vector2 start, Vector2 end, float animTime, float animDelay, Modes mode, Action onDone = null) {
    return interp (animTime, animDelay, mode, pct => {
      if (xform != null) {
        Vector2 scale = Vector2.LerpUnclamped (start, end, pct);
        xform.localScale = new Vector3 (scale.x, scale.y, 1f);
      } 
    }, pct => {
      if (xform != null) {
        xform.localScale = new Vector3 (start.x, start.y, 1f);
      }
    }, onDone);
  }

  /*	sprites	*/
  public static IEnumerator color (SpriteRenderer item, Color start, Color end, float animTime = 0.0f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // A zero animTime means the default 0.3 s, so this overload cannot make an instant change.
    if (animTime <= 0f)
      animTime = defaultAnimTime;
    
    return interp (animTime, animDelay, mode, pct => {
      if (item != null)
        item.color = Color.LerpUnclamped (start, end, pct);
    }, pct => {
      if (item != null)
        item.color = start;
    }, onDone);
  }
  
  public static IEnumerator color (Graphic item, Color start, Color end, float animTime = 0.0f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    if (animTime <= 0f)
      animTime = defaultAnimTime;
    
    return interp (animTime, animDelay, mode, pct => {
      if (item != null) {
        item.color = Color.LerpUnclamped (start, end, pct);
      }
    }, pct => {
      if (item != null) {
        item.color = start;
      }
    }, onDone);
  }
  
  /// <summary>
  /// The start colour is the item's colour at call time, not at the moment the coroutine runs.
  /// </summary>
  public static IEnumerator color (Graphic item, Color end, float animTime = 0.0f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    return color (item, item.color, end, animTime, animDelay, mode, onDone);
  }
  
  /// <summary>
  /// The RGB of the current colour is kept and only alpha goes from 0 to 1, whatever alpha the item
  /// had.
  /// </summary>
  public static IEnumerator fadeIn (Graphic item, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Color start = item.color.alpha (0f);
    Color end = item.color.alpha (1f);
    
    return color (item, start, end, animTime, animDelay, mode, onDone);
  }
  
  public static IEnumerator fadeIn (SpriteRenderer item, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Color start = item.color.alpha (0f);
    Color end = item.color.alpha (1f);
    
    return color (item, start, end, animTime, animDelay, mode, onDone);
  }
  
  /// <summary>
  /// A shorthand with a fixed 0.3 s and EaseInOut.
  /// </summary>
  public static IEnumerator fadeOut (Graphic item, Action onDone) {
    // assume that the graphic is fully opaque when active.
    Color start = item.color;
    Color end = item.color.alpha (0f);

    return color (item, start, end, 0.3f, 0f, Modes.EaseInOut, onDone);
  }
  

  /// <summary>
  /// The fade starts from the current alpha, not from 1, so a half-faded item fades out from its
  /// present state.
  /// </summary>
  public static IEnumerator fadeOut (Graphic item, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Color start = item.color;
    Color end = item.color.alpha (0f);
    return color (item, start, end, animTime, animDelay, mode, onDone);
  }
  
  public static IEnumerator fadeOut (SpriteRenderer item, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Color start = item.color;
    Color end = item.color.alpha (0f);
    return color (item, start, end, animTime, animDelay, mode, onDone);
  }
  
  // sounds
  public static IEnumerator fadeOut (AudioSource src, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseIn, Action onDone = null) {
    // The starting volume is read at call time and scaled by 1 - pct. With no begin callback, the
    // volume is unchanged during the delay.
    float start = src.volume;
    return interp (animTime, animDelay, mode, pct => {
      src.volume = start * (1f - pct);
    }, null, onDone);
  }
  
  /// <summary>
  /// The target volume is recomputed every frame from volumeControl, so changes during the fade are
  /// followed. begin mutes the source first.
  /// </summary>
  public static IEnumerator fadeIn (AudioSource src, float volumeControl, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseIn, Action onDone = null) {
    return interp (animTime, animDelay, mode, pct => {
      src.volume = AudioModel.EffectiveVolume (volumeControl) * pct;
    }, pct => {
      src.volume = 0f;
    }, onDone);
  }

  /// <summary>
  /// The components are checked in order: CanvasGroup, then Graphic, then SpriteRenderer. The first
  /// one found decides the path. A CanvasGroup always fades from 0 to 1, ignoring its current
  /// alpha.
  /// </summary>
  public static IEnumerator fadeIn (GameObject item, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    CanvasGroup grp = item.GetComponent <CanvasGroup> ();
    if (grp != null) {
      return interp (animTime, animDelay, mode, pct => {
        if (grp != null) {
          grp.alpha = pct;
        }
      }, pct => {
        if (grp != null) {
          grp.alpha = 0f;
        }
      }, onDone);
    }
    
    Graphic g = item.GetComponent <Graphic> ();
    if (g != null) {
      return fadeIn (g, animTime, animDelay, mode, onDone);
    }
    
    SpriteRenderer sprite = item.GetComponent <SpriteRenderer> ();
    if (sprite != null) {
      return fadeIn (sprite, animTime, animDelay, mode, onDone);
    }
    
    // None of the three components was found, so the caller gets no enumerator.
    return null;
  }
  
  public static IEnumerator fadeOut (GameObject item, Action onDone) {
    return fadeOut (item, 0.3f, 0f, Modes.EaseInOut, onDone);
  }
  
  /// <summary>
  /// The CanvasGroup path always fades from 1 to 0, and begin forces alpha to 1. The other paths
  /// fade from the current colour.
  /// </summary>
  public static IEnumerator fadeOut (GameObject item, float animTime = 0.3f, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    CanvasGroup grp = item.GetComponent <CanvasGroup> ();
    if (grp != null) {
      return interp (animTime, animDelay, mode, pct => {
        if (grp != null) {
          grp.alpha = 1 - pct;
        }
      }, pct => {
        if (grp != null) {
          grp.alpha = 1f;
        }
      }, onDone);
    }
    
    Graphic g = item.GetComponent <Graphic> ();
    if (g != null) {
      return fadeOut (g, animTime, animDelay, mode, onDone);
    }
    
    SpriteRenderer sprite = item.GetComponent <SpriteRenderer> ();
    if (sprite != null) {
      return fadeOut (sprite, animTime, animDelay, mode, onDone);
    }
    return null;
  }
  
  /// <summary>
  /// The target is the current local position. The start is 50 units toward dir, so Down means the
  /// item rises into place from below. Alpha goes from 0 to 1 at the same time.
  /// </summary>
  public static IEnumerator slideIn (Graphic item, SlideDir dir, float animTime, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Transform xform = item.transform;
    Vector3 end = xform.localPosition;
    Vector3 start = end;
    switch (dir) {
      case SlideDir.Down  : start.y -= 50f; break;
      case SlideDir.Up    : start.y += 50f; break;
      case SlideDir.Left  : start.x -= 50f; break;
      case SlideDir.Right : start.x += 50f; break;
    }
    
    Color endColor = item.color.alpha (1f);
    Color startColor = item.color.alpha (0f);
    
    return interp (animTime, animDelay, mode, pct => {
      if (item != null) {
        xform.localPosition = Vector3.LerpUnclamped (start, end, pct);
        item.color = Color.LerpUnclamped (startColor, endColor, pct);
      }
    }, pct => {
      xform.localPosition = start;
      item.color = startColor;
    }, onDone);
  }
  
  /// <summary>
  /// The CanvasGroup is looked up once, at call time. Without one, only the position moves.
  /// </summary>
  public static IEnumerator slideIn (Transform xform, SlideDir dir, float animTime, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Vector3 end = xform.localPosition;
    Vector3 start = end;
    switch (dir) {
      case SlideDir.Down  : start.y -= 50f; break;
      case SlideDir.Up    : start.y += 50f; break;
      case SlideDir.Left  : start.x -= 50f; break;
      case SlideDir.Right : start.x += 50f; break;
    }

    CanvasGroup grp = xform.gameObject.GetComponent <CanvasGroup> ();
    return interp (animTime, animDelay, mode, pct => {
      if (xform != null) {
        xform.localPosition = Vector3.LerpUnclamped (start, end, pct);
      }
      if (grp != null) {
        grp.alpha = pct;
      }
    }, pct => {
      if (xform != null) {
        xform.localPosition = start;
      } 
      if (grp != null) {
        grp.alpha = 0f;
      }
    }, onDone);
  }
  
  /// <summary>
  /// The item moves 50 units toward dir while its alpha goes from 1 to 0.
  /// </summary>
  public static IEnumerator slideOut (Graphic item, SlideDir dir, float animTime, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Transform xform = item.transform;
    Vector3 end = xform.localPosition;
    Vector3 start = end;
    switch (dir) {
      case SlideDir.Down  : end.y -= 50f; break;
      case SlideDir.Up    : end.y += 50f; break;
      case SlideDir.Left  : end.x -= 50f; break;
      case SlideDir.Right : end.x += 50f; break;
    }
    
    Color endColor = item.color.alpha (0f);
    Color startColor = item.color.alpha (1f);

    return interp (animTime, animDelay, mode, pct => {
      if (item != null) {
        xform.localPosition = Vector3.LerpUnclamped (start, end, pct);
        item.color = Color.LerpUnclamped (startColor, endColor, pct);
      }
    }, pct => {
      if (item != null) {
        xform.localPosition = start;
        item.color = startColor;
      }
    }, () => {
      // Puts the item back at its starting position once it is invisible, so a later slideIn reads
      // the correct resting point.
      if (item != null) {
        xform.localPosition = start;
      }
      if (onDone != null) {
        onDone ();
      }
    });
  }
  
  /// <summary>
  /// The same as the Graphic version, but the alpha is driven through an optional CanvasGroup.
  /// Afterwards the transform returns to its starting position.
  /// </summary>
  public static IEnumerator slideOut (Transform xform, SlideDir dir, float animTime, float animDelay = 0.0f, Modes mode = Modes.EaseInOut, Action onDone = null) {
    // assume that the graphic is fully opaque when active.
    Vector3 end = xform.localPosition;
    Vector3 start = end;
    switch (dir) {
      case SlideDir.Down  : end.y -= 50f; break;
      case SlideDir.Up    : end.y += 50f; break;
      case SlideDir.Left  : end.x -= 50f; break;
      case SlideDir.Right : end.x += 50f; break;
    }
    
    CanvasGroup grp = xform.gameObject.GetComponent <CanvasGroup> ();
    return interp (animTime, animDelay, mode, pct => {
      if (xform != null) {
        xform.localPosition = Vector3.LerpUnclamped (start, end, pct);
      }
      if (grp != null) {
        grp.alpha = 1f - pct;
      }
    }, pct => {
      if (xform != null) {
        xform.localPosition = start;
      } 
      if (grp != null) {
        grp.alpha = 1f;
      }
    }, () => {
      if (xform != null) {
        xform.localPosition = start;
      }
      if (onDone != null) {
        onDone ();
      }
    });
  }
  
  // delay a simple action or method.
  // very useful for short delays (like showing "LEVEL" before "START" for instance).

  public static IEnumerator delay (float delayTime, Action onDone) {
    // With a delay of zero or less there is no yield, so onDone runs inside the StartCoroutine
    // call itself.
    if (delayTime > 0f) {
      yield return new WaitForSeconds (delayTime);
    }
    
    if (onDone != null) {
      onDone ();
    }
  }
}
