/*
 * Shows the running stroke count, split into earlier strokes and this stage's strokes, plus the
 * power and angle of the last shot and an icon that copies the rotation of a moving ball. setSpin
 * starts a per-frame coroutine that mirrors the ball's rotation. stopSpin clears the ball, which
 * ends that loop, and fades and shrinks the icon group.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GolfShotMeter : MonoBehaviour
{
  public Text strokeValueAll;
  public Text strokeValueStage;
  public Image strokeIcon;
  public Image strokeBG;

  public void reset()
  {
    strokeValueAll.text = String.Empty;
    strokeValueStage.text = String.Empty;

    lastShotPower.text = String.Empty;
    lastShotAngle.text = String.Empty;
  }

  public void setStrokes(int all, int stage)
  {
    // Example: all = 12 and stage = 3 show "9" and "+3". When stage is 0, the stage text is left
    // empty.
    strokeValueAll.text = Formatter.commaSep(all - stage);

    if (stage > 0)
      strokeValueStage.text = "+" + Formatter.commaSep(stage);
    else 
      strokeValueStage.text = string.Empty;
  }

  GolfBall spinningBall;

  public GameObject ballMovingGroup;
  public Image ballMovingIcon;

  public GameObject lastShotParent;
  public TMPro.TMP_Text lastShotPower;
  public TMPro.TMP_Text lastShotAngle;

  public void setLastStroke(int power, int angle)
  {
    Tools.setAlpha(lastShotParent, 1f);

    lastShotPower.text = Formatter.commaSep(power);
    lastShotAngle.text = Formatter.commaSep(angle);
  }

  public void hideLastStroke()
  {
    lastShotPower.text = "-";
    lastShotAngle.text = "-";
  }

  public void stopSpin()
  {
    spinningBall = null;

    StartCoroutine(Anims.fadeOut(ballMovingGroup, 0.3f, 0f, Anims.Modes.EaseInOut));

    // animate the scale to 0
    Transform xform = ballMovingIcon.transform;
    StartCoroutine(Anims.scale(xform, 1f, 0f, 0.33f, 0f, Anims.Modes.EaseIn, () => {
      // The scale is restored after the shrink so the icon is full size the next time it appears.
      xform.localScale = Vector3.one;
    }));
  }

  public void setSpin(GolfBall ball)
  {
    // The scale is reset here because StopAllCoroutines below can cut off a shrink before its
    // callback restores it.
    ballMovingIcon.transform.localScale = Vector3.one;

    spinningBall = ball;
    // This ends a previous updateSpin loop and any running stopSpin fade, so only one loop mirrors
    // a ball at a time.
    StopAllCoroutines();

    StartCoroutine(Anims.fadeIn(ballMovingGroup, 0.3f, 0f, Anims.Modes.EaseInOut));

    StartCoroutine(updateSpin());
  }

  IEnumerator updateSpin()
  {
    // The field is read every frame, so setting it to null in stopSpin ends the loop on the next
    // frame.
    while (spinningBall != null)
    {
      ballMovingIcon.transform.localRotation = spinningBall.mTransform.localRotation;

      yield return null;
    }
  }
}
