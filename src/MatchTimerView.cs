/*
 * Extends GameTimerView with match-specific score popups, bonus popups and move and time warnings,
 * all pulled from the inherited prefabPool. setMatchScore and setMatchScoreWithBonus both skip
 * unchanged scores, pass the change to startCollecting, spawn and animate a popup, then store the
 * new score, so each popup shows the difference from the score before the call. Popups fired close
 * together are staggered by delays kept in lastEffectTime and lastObjectiveTime. Animations run as
 * Anims coroutines on this component and deactivate their objects when finished. warmup registers
 * this view as its own timer delegate.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using Object = System.Object;

public class MatchTimerView : GameTimerView, ITimerViewDelegate
{
   /// <summary>
   /// Selects which bonus prefab setMatchScoreWithBonus spawns.
   /// </summary>
   public enum BonusType
   {
      SubgoalComplete,
      AllGoalsComplete,
      ExtraMoves
   }

   // -----------------------------------------------------------
   
   [FoldoutGroup("Refs")] public MatchAudioModel    matchAudioModel   = null;
   
   [FoldoutGroup("Refs")] public Transform          fxParentCombo     = null;
   [FoldoutGroup("Refs")] public Transform          fxParentBonus     = null;

   /// <summary>
   /// damageAngle is running state shared by both score animations: each popup uses it and then
   /// advances it by damageAngleStep, wrapping to -damageAngleRange once above the range. With the
   /// defaults 0, 30 and 50, popups fly at 0, -30, 20, -30, 20 degrees.
   /// </summary>
   [FoldoutGroup("Score Animation")] public float damageAngle         = 0;
   [FoldoutGroup("Score Animation")] public float damageAngleRange    = 30;
   [FoldoutGroup("Score Animation")] public float damageAngleStep     = 50;
   [FoldoutGroup("Score Animation")] public float damageMoveDist      = 50;
   
   [FoldoutGroup("Combo Animation")] public float scoreComboScaleMin  = 1f;
   [FoldoutGroup("Combo Animation")] public float scoreComboScaleMax  = 4f;
   [FoldoutGroup("Combo Animation")] public float scoreComboScaleTime = 1;
   [FoldoutGroup("Combo Animation")] public Anims.Modes scoreComboScaleMode = Anims.Modes.Spring;
   [FoldoutGroup("Combo Animation")] public float scoreComboAnimTime  = 1;
   [FoldoutGroup("Combo Animation")] public float scoreComboFadeTime  = 0.3f;

   /// <summary>
   /// Minimum spacing between bonus popups; only setMatchScoreWithBonus applies it, through
   /// lastObjectiveTime.
   /// </summary>
   [FoldoutGroup("Animation")] public float minObjectiveTime          = 0.0333f;
   
   [FoldoutGroup("Prefabs")]  public GameObject boardLockedPrefab     = null;
   [FoldoutGroup("Prefabs")]  public GameObject scoreAddComboPrefab   = null;

   [FoldoutGroup("Refs")] public Animator animatorMoves               = null;
   [FoldoutGroup("Refs")] public Animator animatorTime                = null;

   /// <summary>
   /// Time of the latest bonus popup, including any delay already scheduled for it.
   /// </summary>
   private float lastObjectiveTime;

   [FoldoutGroup("Prefabs")] public GameObject warnMovesPrefab        = null;
   [FoldoutGroup("Prefabs")] public GameObject bonusPrefabAllGoalsComplete = null;
   [FoldoutGroup("Prefabs")] public GameObject bonusPrefabSubgoalComplete = null;
   [FoldoutGroup("Prefabs")] public GameObject bonusPrefabExtraMoves  = null;

   [FoldoutGroup("Warning Animation")] public float warnScaleMax = 0.75f;
   [FoldoutGroup("Warning Animation")] public float warnScaleTime = 0.9f;
   [FoldoutGroup("Warning Animation")] public Anims.Modes warnScaleMode = Anims.Modes.Spring;
   [FoldoutGroup("Warning Animation")] public float warnMoveTime = 0.9f;
   [FoldoutGroup("Warning Animation")] public float warnMoveFadeOutTime = 0.15f;
   [FoldoutGroup("Warning Animation")] public float warnMoveFadeOutDelay = 0.666f;
   [FoldoutGroup("Warning Animation")] public Anims.Modes warnMoveMode = Anims.Modes.EaseOut;
   [FoldoutGroup("Warning Animation")] public Vector3 warnMoveOffsetStart = new Vector3(0,  -30);
   [FoldoutGroup("Warning Animation")] public Vector3 warnMoveOffsetEnd   = new Vector3(-50, -150);

   [Title("Move Limit Warnings")]
   [FoldoutGroup("Warning Animation")] public string triggerWarnMoves;
   [FoldoutGroup("Warning Animation")] public string triggerWarnTime;

   [Title("Objective Animations")]
   [FoldoutGroup("Warning Animation")] public float objectiveSideAngle = 30;
   
   public override void warmup()
   {
      base.warmup();

      // The extra-moves bonus prefab is not warmed here, so its first use is created on demand.
      prefabPool.warmup(warnMovesPrefab,               1);
      prefabPool.warmup(bonusPrefabAllGoalsComplete,   1);
      prefabPool.warmup(bonusPrefabSubgoalComplete,    1);
      
      // Registers this view as its own ITimerViewDelegate for the base timer.
      setDelegate(this);
   }

   /// <summary>
   /// Asks for a high frame rate for the effect, then puts the board-locked popup on top of the
   /// bonus layer.
   /// </summary>
   public void spawnBoardLocked(Action<Vector3> onDone = null)
   {
      DeviceMonitor.highFPS();
      
      var pooledObject = prefabPool.getInstance(boardLockedPrefab);

      var tf = pooledObject.transform;
      tf.SetParent(fxParentBonus, false);
      tf.SetAsLastSibling();
   }
   
   private GameObject spawnScoreAdd(bool isCombo)
   {
      // Combo popups use their own prefab and a separate parent from plain score popups.
      var prefab   = isCombo ? scoreAddComboPrefab : scoreAddPrefab;
      var parent   = isCombo ? fxParentCombo       : fxParent;
      
      var pooledObject = prefabPool.getInstance(prefab);
      
      var tf = pooledObject.transform;
      tf.SetAsLastSibling();
      tf.SetParent(parent, false);
      // Pooled objects keep the scale and position left by their last animation, so both are reset
      // before reuse.
      tf.localScale = Vector3.one;
      tf.localPosition = Vector3.zero;
      
      return pooledObject;
   }

   public float setMatchScore(float newScore, Vector3 atPos, bool isCombo)
   {
      // An unchanged score spawns nothing and reports a change of 0.
      if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
      {
         return 0;
      }

      var change = newScore - currentScore; 
      startCollecting(change);

      // The change is rounded to an int before formatting; only gains get an explicit plus sign,
      // and losses show the number's own minus sign.
      var deltaText = (change > 0)
         ? "+" + Formatter.commaSep(Mathf.RoundToInt(change))
         : Formatter.commaSep(Mathf.RoundToInt(change));
      
      var deltaColor =  (change > 0)
         ? colorScoreAdd
         : colorScoreRemove;
      
      // 1. Spawn added score
      var newDelta      = spawnScoreAdd(isCombo);
      var deltaTextMesh = setText(newDelta, deltaText);
      deltaTextMesh.color = deltaColor;

      var minDeltaDelay = 0f;

      // Staggers popups: with minEffectTime 0.1, a call 0.05s after the last one gets a 0.05s
      // delay, and lastEffectTime moves to that scheduled start, so a third call 0.01s later waits
      // 0.14s.
      var unclampedTimeElapsed = Time.timeSinceLevelLoad - lastEffectTime;
      lastEffectTime = Time.timeSinceLevelLoad;
      
      if (minEffectTime > unclampedTimeElapsed)
      {
         minDeltaDelay = (minEffectTime - unclampedTimeElapsed);
         lastEffectTime += minDeltaDelay;
      }
      
      if (!isCombo) { animateDeltaEffectStaticSpring(newDelta, deltaTextMesh, minDeltaDelay, atPos); }
      else          { animateDeltaEffectCombo       (newDelta, deltaTextMesh, minDeltaDelay, atPos); }

      // Stored only after the popup is built, so change is measured against the score from before
      // this call.
      currentScore = newScore;
      return change;
   }

   // --------------------------------------------------------------------------
   // Shared
   // --------------------------------------------------------------------------

   protected override void animateDeltaEffectStaticSpring(GameObject go, Graphic got, float delay, Vector3 fromPos)
   {
      // The current angle is read before stepping, so the first popup uses the inspector's
      // starting value.
      var angle    = damageAngle * Mathf.Deg2Rad;
      
      damageAngle += damageAngleStep;
      if (damageAngle > damageAngleRange) { damageAngle = -damageAngleRange;}
      
      // The angle is measured from straight up: with damageMoveDist 50, -30 degrees gives an
      // offset of about (-25, 43.3).
      var offset   = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * damageMoveDist;
      
      var fromPosZ = fromPos;
      var toPosZ   = fromPosZ + offset;
      
      var scaleMode    = Anims.Modes.EaseOut;
      var scaleDelay   = delay;
      
      StartCoroutine(Anims.scale(go.transform, scoreScaleMin, scoreScaleMax, scoreScaleTime, scaleDelay, scoreScaleMode));
      StartCoroutine(Anims.move (go.transform, fromPosZ, toPosZ, scoreAnimTime, delay, scaleMode));
      
      // The popup fades in, then waits scoreAnimTime minus the fade time before fading out, so the
      // fade-out starts near the end of the move; the object is deactivated once hidden.
      StartCoroutine(Anims.fadeIn(got, scoreFadeTime, delay, Anims.Modes.EaseInOut,
         () =>
         {
            var outDelay = scoreAnimTime - scoreFadeTime;
            StartCoroutine(Anims.fadeOut(got, scoreFadeTime, outDelay, Anims.Modes.EaseIn,
               () =>
               {
                  go.SetActive(false);
               }));
         }));
   }
   
   /// <summary>
   /// Same path as the static spring popup but with the combo scale, timing and easing fields; it
   /// shares damageAngle, so plain and combo popups alternate within one angle sequence.
   /// </summary>
   protected void animateDeltaEffectCombo(GameObject go, Graphic got, float delay, Vector3 fromPos)
   {
      var angle    = damageAngle * Mathf.Deg2Rad;
      
      damageAngle += damageAngleStep;
      if (damageAngle > damageAngleRange) { damageAngle = -damageAngleRange;}
      
      var offset   = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * damageMoveDist;
      
      var fromPosZ = fromPos;
      var toPosZ   = fromPosZ + offset;
      
      var scaleMode    = Anims.Modes.EaseOut;
      var scaleDelay   = delay;
      
      StartCoroutine(Anims.scale(go.transform, scoreComboScaleMin, scoreComboScaleMax, scoreComboScaleTime, scaleDelay, scoreComboScaleMode));
      StartCoroutine(Anims.move (go.transform, fromPosZ, toPosZ, scoreComboAnimTime, delay, scaleMode));
      
      // With scoreComboAnimTime 1 and scoreComboFadeTime 0.3: fade in for 0.3s, wait 0.7s, fade
      // out for 0.3s.
      StartCoroutine(Anims.fadeIn(got, scoreComboFadeTime, delay, Anims.Modes.EaseInOut,
         () =>
         {
            var outDelay = scoreComboAnimTime - scoreComboFadeTime;
            StartCoroutine(Anims.fadeOut(got, scoreComboFadeTime, outDelay, Anims.Modes.EaseIn,
               () =>
               {
                  go.SetActive(false);
               }));
         }));
   }
   
   // --------------------------------------------------------------------------
   // Status Effects
   // --------------------------------------------------------------------------
   
   public void warnMoves(int moves, int moveLimt, Vector3 startPos)
   {
      // A level without a move limit never warns.
      if (moveLimt <= 0) { return; }

      // Moves left: a limit of 20 with 15 moves used gives 5, which plays warnMoves5; counts other
      // than 10, 5, 3, 2 and 1 return without spawning anything.
      var moveCount = moveLimt - moves;
      
      switch (moveCount)
      {
         case 10:
            matchAudioModel.Play(matchAudioModel.warnMoves10);
            break;
            
         case 5:
            matchAudioModel.Play(matchAudioModel.warnMoves5);
            break;
         
         case 3:
            matchAudioModel.Play(matchAudioModel.warnMoves3);
            break;
         
         case 2:
            matchAudioModel.Play(matchAudioModel.warnMoves2);
            break;
         
         case 1:
            matchAudioModel.Play(matchAudioModel.warnMoves1);
            break;

         default:
            return;
      }

      var warnObject = prefabPool.getInstance(warnMovesPrefab);
      
      if (warnObject != null)
      {
         DeviceMonitor.highFPS();

         // An empty trigger name skips the animator while the popup still shows.
         if (animatorMoves != null && triggerWarnMoves != string.Empty)
         {
            animatorMoves.SetTrigger(triggerWarnMoves);
         }
         
         warnObject.GetComponent<MatchMoveWarningView>().show(moveCount);
         
         var warnTransform = warnObject.transform;
         warnTransform.SetParent(fxParentBonus, false);
         warnTransform.localScale = Vector3.one;

         var startPosZ = startPos + warnMoveOffsetStart;
         var endPosZ   = startPos + warnMoveOffsetEnd;
         // Alpha is reset to 1 because the previous use of this pooled object ended with a
         // fade-out.
         Tools.setAlpha(warnObject, 1);
         
         StartCoroutine(Anims.scale(warnTransform, 0, warnScaleMax, warnScaleTime, 0.0f, warnScaleMode));
         // When the move ends, the fade-out and a 0.4s shrink both start after
         // warnMoveFadeOutDelay, and the shrink's completion deactivates the object.
         StartCoroutine(Anims.move(warnTransform, startPosZ, endPosZ, warnMoveTime, 0, warnMoveMode, () =>
         {
            DeviceMonitor.highFPS();
            
            StartCoroutine(Anims.fadeOut(warnObject, warnMoveFadeOutTime, warnMoveFadeOutDelay));

            var delay = 0.4f;
            StartCoroutine(Anims.scale(warnTransform, warnScaleMax, 0, delay, warnMoveFadeOutDelay, Anims.Modes.EaseInOut, () =>
            {
               warnObject.Deactivate();
            }));
         }));
      }
   }

   public float setMatchScoreWithBonus(float newScore, BonusType bonusType, int dirIndex, Vector3 atPos)
   {
      // Same early return as setMatchScore: no change means no popup and a result of 0.
      if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
      {
         return 0;
      }

      var change = newScore - currentScore; 
      startCollecting(change);
      
      // 1. Spawn added score
      var minObjectiveDelay = 0f;

      // Same staggering as setMatchScore, but with its own timestamp, so bonus popups are spaced
      // independently of score popups.
      var unclampedTimeElapsed = Time.timeSinceLevelLoad - lastObjectiveTime;
      lastObjectiveTime = Time.timeSinceLevelLoad;
      
      if (minObjectiveTime > unclampedTimeElapsed)
      {
         minObjectiveDelay = (minObjectiveTime - unclampedTimeElapsed);
         lastObjectiveTime += minObjectiveDelay;
      }
      
      // Holds a pooled instance, not a prefab; a bonus type without a case leaves it null, so no
      // popup appears but the score still updates.
      var bonusPrefab = (GameObject)null;
      switch (bonusType)
      {
         case BonusType.SubgoalComplete:  { bonusPrefab = prefabPool.getInstance(bonusPrefabSubgoalComplete);  break; }
         case BonusType.AllGoalsComplete: { bonusPrefab = prefabPool.getInstance(bonusPrefabAllGoalsComplete);  break; }
         case BonusType.ExtraMoves:       { bonusPrefab = prefabPool.getInstance(bonusPrefabExtraMoves);  break; }
      }

      if (bonusPrefab != null)
      {
         var tf = bonusPrefab.transform;
         tf.SetParent(fxParentBonus, false);
         tf.SetAsLastSibling();
         
         var angle = objectiveSideAngle * Mathf.Deg2Rad;
         // dirIndex 0 aims down-left and 2 down-right, each objectiveSideAngle from vertical, and
         // any other value aims straight down; at 30 degrees, index 0 gives (-0.5, -0.866).
         var dir = (dirIndex == 0) ? new Vector3(-Mathf.Sin(angle), -Mathf.Cos(angle)) : ((dirIndex == 2) ? new Vector3(Mathf.Sin(angle), -Mathf.Cos(angle)) : Vector3.down);

         var bonusView = bonusPrefab.GetComponent<MatchBonusView>();
         bonusView.show(change);
         bonusView.animate(atPos, dir, minObjectiveDelay);
      }

      currentScore = newScore;

      return change;
   }
   
   public void warnTime(int mins, int secs)
   {
      // Only times under two minutes fire the time warning trigger.
      if (mins >= 2)
      {
         return;
      }
      
      if (animatorTime != null && triggerWarnTime != string.Empty)
      {
         animatorTime.SetTrigger(triggerWarnTime);
      }
   }
}
