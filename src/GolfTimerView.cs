/*
 * Adds floating shot-bonus popups to the game timer. A score change becomes a delta. A pooled
 * popup is placed where the 3D hit position falls on the UI plane, then scales up and floats
 * upward. When it finishes, its position is passed to the score-delta effect and the collecting
 * step. Popups started close together are delayed so that consecutive ones begin at least
 * minInfoEffectTime apart, tracked through lastInfoEffectTime.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GolfTimerView : GameTimerView
{
  /// <summary>
  /// Distance from the projected hit point up to where the popup starts its float.
  /// </summary>
  public float showBonusMoveMin = 100f;
  public float shotBonusMoveMax = 300f;

  /// <summary>
  /// Every popup waits at least this long before it appears.
  /// </summary>
  public float shotBonusDelayMin = 0.25f;

  public float shotBonusScaleTime = 1f;
  public Anims.Modes shotBonusScaleMode = Anims.Modes.Spring;

  public float shotBonusMoveTime = 1f;
  public Anims.Modes shotBonusMoveMode = Anims.Modes.EaseOut;

  // do the animation on the timer
  public void setScoreWithShotBonus(float newScore, Vector3 startPos, int bonusIndex, bool combo = true, float extraScale = 1f)
  {
    // only handleable from current timer value
    if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
      return;

    // dela is the amount of score we will add
    float delta = newScore - currentScore;

    // let's do the bonusAdd => animation chain here.
    spawnShotBonusEffect(delta, startPos, bonusIndex, combo, extraScale, (pos) => {
      // when the effect is done, let's do the DeltaScore animation with this position
      spawnScoreDeltaEffect(delta, pos);

      // start the collecting process
      startCollecting(delta);
    });

    // update the current score
    currentScore = newScore;
  }

  /// <summary>
  /// Spacing example: with minInfoEffectTime of 0.5 and the previous popup 0.2 s ago, startTime
  /// becomes 0.25 + 0.3 = 0.55. lastInfoEffectTime is set to the current time plus any spacing
  /// delay that was added.
  /// </summary>
  public void spawnShotBonusEffect(float delta, Vector3 startPos, int bonusIndex, bool combo, float extraScale, Action<Vector3> onDone)
  {
    // bump performance due to UI animation
    DeviceMonitor.highFPS();

    // the time that this info effect starts on: a little delay, plus what keeps it spaced from
    // the previous popup to avoid visual noise (pun intended)
    float startTime = shotBonusDelayMin + spacedDelay(ref lastInfoEffectTime, minInfoEffectTime);


    // A pooled instance can keep its scale and position from an earlier use, so it is reparented
    // without keeping its world position and then reset.
    GameObject go = prefabPool.getInstance(bonusAddPrefab);
    Transform xform = go.transform;
    xform.SetParent(transform.parent.parent, false);
    xform.localScale = Vector3.one;
    xform.localPosition = Vector3.zero;

    // setup respective texts
    Text bonusLabel = go.GetComponentInChildren<Text>();
    if (bonusLabel != null)
    {
      //let's do the calculation here.
      string scorestr = "+" + Formatter.commaSep(Mathf.RoundToInt(delta));
      bonusLabel.text = scorestr;

      // make it a nice color
      bonusLabel.color = ColorController.textPrimary();
    }

    Image bonusIcon = go.GetComponentInChildren<Image>();

    if (combo)
    {
      // The index is clamped so that values past the end reuse the last sprite; with 3 sprites,
      // index 7 uses sprite 2. combo chooses between the combo and streak sprite sets.
      int spriteIndex = Mathf.Clamp(bonusIndex, 0, comboSprites.Length - 1);
      bonusIcon.sprite = comboSprites[spriteIndex];
    }
    else 
    {
      int spriteIndex = Mathf.Clamp(bonusIndex, 0, streakSprites.Length - 1);
      bonusIcon.sprite = streakSprites[spriteIndex];
    }

    // Convert the combo location to camera position
    Vector3 combo2D = camera3D.WorldToScreenPoint(startPos);
    // The hit point is projected to the screen by the 3D camera, then cast back as a ray from the
    // UI camera through the same screen point.
    Ray ray = cameraUI.ScreenPointToRay(combo2D);

    // The plane faces back and passes through the score's position, so the popup lands at the
    // score's depth. If the ray misses the plane, ScreenToWorldPoint is used instead.
    Plane xy = new Plane(Vector3.back, score.transform.position);
    float dist = 0f;
    Vector3 startAt;

    if (xy.Raycast(ray, out dist))
    {
      startAt = ray.GetPoint(dist);
    }
    else
    {
      startAt = cameraUI.ScreenToWorldPoint(combo2D);
    }

    // Bonus goes up for 1 sec
    Vector3 bonusAddupAt = startAt + Vector3.up * showBonusMoveMin;
    // Bonus floats a bit
    Vector3 bonusAddupFloat = bonusAddupAt + (Vector3.up * shotBonusMoveMax);

    // Example: with bonusAnimScaleMax 1.2 and extraScale 1.5, the popup grows to 1.8.
    float scaleMax = bonusAnimScaleMax * extraScale;

    float fadeInTime = 0.25f;
    float fadeOutTime = 0.15f;

    float fadeOutDelay = 0.5f;

    // Bonus Animation
    // start at 0 scale, move up and fade away.
    StartCoroutine(Anims.fadeIn(bonusLabel, fadeInTime, startTime, Anims.Modes.EaseInOut));
    StartCoroutine(Anims.scale(xform, 0f, scaleMax, shotBonusScaleTime, startTime, shotBonusScaleMode));
    // The popup travels from bonusAddupAt to bonusAddupFloat, a rise of shotBonusMoveMax; it
    // starts after the same startTime as the fade-in and the scale-up.
    StartCoroutine(Anims.move(xform, bonusAddupAt, bonusAddupFloat, 
      shotBonusMoveTime, startTime, shotBonusMoveMode, () => {

      // bump performance
      DeviceMonitor.highFPS();

      // The text fade and the onDone call both wait fadeOutDelay (0.5 s), so the score-delta
      // effect starts where the popup's text sits at that moment.
      StartCoroutine(Anims.fadeOut(bonusLabel, fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut));

      if (onDone != null)
      {
        StartCoroutine(Anims.delay(fadeOutDelay, () => {
          onDone(bonusLabel.transform.position);
        }));
      }

      float dur = 0.4f;
      // After the same 0.5 s delay, the popup shrinks to zero over 0.4 s and is then deactivated.
      StartCoroutine(Anims.scale(xform, scaleMax, 0f, dur, fadeOutDelay, Anims.Modes.EaseIn, () => {
        go.Deactivate();
      }));
    }));
  }
}
