/*
 * Shows a short floating callout when a move earns one of the configured bonus point values. On
 * session start it builds movePoints from the session's king-move bonuses. Each
 * ShowMoveCalloutSignal is looked up in that list, and the index of the match selects the flavor
 * text and colour. The callout then fades in, grows, rises and fades out again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleSignals;
using TMPro;
using Sirenix.OdinInspector;
using Chessy;

public class MoveCalloutView : MonoBehaviour
{
  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------
  public TMP_Text MoveLabel;
  public TMP_Text FlavorLabel;
  public CanvasGroup CanvasGroup;

  [FoldoutGroup("Callouts")] public Color[] MoveTextColors;
  [FoldoutGroup("Callouts")] public string[] MoveTextStrings;

  Vector3 startPos;
  public List<int> movePoints;

  // ---------------------------------------------------------------------------
  // SIGNALS
  // ---------------------------------------------------------------------------
  void Start()
  {
    GlobalContext.BindSignals(this);

    CanvasGroup.alpha = 0;
    // Recorded once, so every callout rises from the same place instead of from wherever the last
    // one ended.
    startPos = transform.position;
  }

  [ListenTo(typeof(SessionInitializedSignal), ListenerType.Every)]
  public void OnSessionInitializedSignal(ChessyGameSession session)
  {
    if (session.gameType != ChessyGameController.GameTypeEnum.NoMoveBonus)
    {
      StartCoroutine(WaitToUnbind());
    }

    movePoints = new List<int>(session.kingMovesBonus.Length);

    // Each entry is the first bonus plus the bonus at the same index, and the list stops at the
    // first bonus that is zero or negative; bonuses {10, 20, 0, 5} give {20, 30}.
    var currentScore = session.kingMovesBonus[0];
    for (var i = 0; i < session.kingMovesBonus.Length; ++i)
    {
      if (session.kingMovesBonus[i] <= 0)
      {
        break;
      }

      movePoints.Add(currentScore + session.kingMovesBonus[i]);
    }
  }

  IEnumerator WaitToUnbind()
  {
    yield return new WaitForEndOfFrame();
    GlobalContext.UnbindSignals(this);
  }

  [ListenTo(typeof(ShowMoveCalloutSignal), ListenerType.Every)]
  public void OnShowMoveCalloutSignal(int points)
  {
    // Points not in movePoints show nothing; the index of a match must also be valid in
    // MoveTextStrings and MoveTextColors.
    var index = movePoints.IndexOf(points);
    if (index < 0)
    {
      return;
    }

    // Animate in
    StartCoroutine(FadeIn(0.2f));
    StartCoroutine(Anims.scale(transform, 0.2f, 1, 0.6f));
    // Rises 70 units from startPos over 0.7 s while fading in over 0.2 s.
    StartCoroutine(Anims.move(transform, startPos, startPos + new Vector3(0f, 70f), 0.7f, 0f, Anims.Modes.EaseOut));

    // Text
    CanvasGroup.alpha = 1f;
    FlavorLabel.text = MoveTextStrings[index];
    FlavorLabel.color = MoveTextColors[index];
    MoveLabel.color = Colors.lighter(FlavorLabel.color, 2);

    // Animate out
    StartCoroutine(FadeOut(0.8f));
  }

  IEnumerator FadeOut(float delay=0)
  {
    // Fades alpha from 1 to 0 over 0.3 s after the given delay, so with the 0.8 s delay the
    // callout is gone about 1.1 s after it appears.
    yield return StartCoroutine(Anims.interp(0.3f, delay, Anims.Modes.Linear, delegate(float v) {
      CanvasGroup.alpha = 1f - v;
    }));
  }

  IEnumerator FadeIn(float duration, float delay=0)
  {
    yield return StartCoroutine(Anims.interp(duration, delay, Anims.Modes.Linear, delegate(float v) {
      CanvasGroup.alpha = v;
    }));
  }
}
