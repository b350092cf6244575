/*
 * Fills a dialog with one tip per subgoal of a match goal, each showing the goal's sprite plus a
 * title and description edited in the inspector. show opens the dialog and walks the goal's
 * subgoals. Active ones get their slot filled by showSubView and their shade switched on; inactive
 * ones, and any slots past the subgoal count, are hidden with their shade off. showSubView picks
 * the text pair from the subgoal's type, then from its powerup type or the traits of its tile
 * shape.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

public class MatchGoalTipView : MonoBehaviour
{
  /// <summary>
  /// Opened by show and closed by hide; both pass true.
  /// </summary>
  public AlertDialog dialog;
  /// <summary>
  /// Slot i shows subgoal i, so this array needs at least as many entries as the goal has subgoals.
  /// </summary>
  public MatchSubgoalTipView[] subTips;
  /// <summary>
  /// Parallel to subTips by index: the shade at i is on only while tip i shows an active subgoal.
  /// </summary>
  public GameObject[] subShades;
  
  /// <summary>
  /// Each title/description pair sits on one inspector row, with the title taking 0.3 of the width;
  /// showSubView copies a pair into the tip as it stands.
  /// </summary>
  [LabelText("Title: Default"), LabelWidth(150), HorizontalGroup("Default", 0.3f)]
  public string titleDefault;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Default")]
  public string msgDefault;
  [LabelText("Title: Creeper"), LabelWidth(150), HorizontalGroup("Creeper", 0.3f)]
  public string titleCreeper;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Creeper")]
  public string msgCreeper;
  [LabelText("Title: Digger"), LabelWidth(150), HorizontalGroup("Digger", 0.3f)]
  public string titleDigger;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Digger")]
  public string msgDigger;
  [LabelText("Title: Spawner"), LabelWidth(150), HorizontalGroup("Spawner", 0.3f)]
  public string titleSpawner;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Spawner")]
  public string msgSpawner;
  /// <summary>
  /// Used for tiles that only powerups can damage and that have no swapOnDamage.
  /// </summary>
  [LabelText("Title: PupD"), LabelWidth(150), HorizontalGroup("Pupd", 0.3f)]
  public string titlePowerupDamage;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Pupd")]
  public string msgPowerupDamage;
  /// <summary>
  /// Used instead of the PupD pair when such a tile also has a swapOnDamage value.
  /// </summary>
  [LabelText("Title: Pupop"), LabelWidth(150), HorizontalGroup("Pupop", 0.3f)]
  public string titlePowerupDamageFirst;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Pupop")]
  public string msgPowerupDamageFirst;
  [LabelText("Title: Crate"), LabelWidth(150), HorizontalGroup("Crate", 0.3f)]
  public string titleCrate;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Crate")]
  public string msgCrate;
  [LabelText("Title: Pop2"), LabelWidth(150), HorizontalGroup("Pop2", 0.3f)]
  public string titlePop2;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Pop2")]
  public string msgPop2;
  [LabelText("Title: Pop1"), LabelWidth(150), HorizontalGroup("Pop1", 0.3f)]
  public string titlePop1;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Pop1")]
  public string msgPop1;
  [LabelText("Title: Bubble"), LabelWidth(150), HorizontalGroup("Bubble", 0.3f)]
  public string titleBreakOverlay;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Bubble")]
  public string msgBreakOverlay;
  [LabelText("Title: RocketX"), LabelWidth(150), HorizontalGroup("RocketX", 0.3f)]
  public string titlePowerupRocketX;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("RocketX")]
  public string msgPowerupRocketX;
  [LabelText("Title: RocketY"), LabelWidth(150), HorizontalGroup("RocketY", 0.3f)]
  public string titlePowerupRocketY;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("RocketY")]
  public string msgPowerupRocketY;
  [LabelText("Title: Bomb"), LabelWidth(150), HorizontalGroup("Bomb", 0.3f)]
  public string titlePowerupBomb;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Bomb")]
  public string msgPowerupBomb;
  [LabelText("Title: Spinner"), LabelWidth(150), HorizontalGroup("Spinner", 0.3f)]
  public string titlePowerupSpinner;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("Spinner")]
  public string msgPowerupSpinner;
  [LabelText("Title: DoubleRocket"), LabelWidth(150), HorizontalGroup("DblRocket", 0.3f)]
  public string titlePowerupDoubleRocket;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("DblRocket")]
  public string msgPowerupDoubleRocket;
  [LabelText("Title: TripleRocket"), LabelWidth(150), HorizontalGroup("TplRocket", 0.3f)]
  public string titlePowerupTripleRocket;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("TplRocket")]
  public string msgPowerupTripleRocket;
  [LabelText("Title: DoubleBomb"), LabelWidth(150), HorizontalGroup("DblBomb", 0.3f)]
  public string titlePowerupDoubleBomb;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("DblBomb")]
  public string msgPowerupDoubleBomb;
  [LabelText("Title: SpinRocket"), LabelWidth(150), HorizontalGroup("SpinRocket", 0.3f)]
  public string titlePowerupSpinRocket;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("SpinRocket")]
  public string msgPowerupSpinRocket;
  [LabelText("Title: SpinBomb"), LabelWidth(150), HorizontalGroup("SpinBomb", 0.3f)]
  public string titlePowerupSpinBomb;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("SpinBomb")]
  public string msgPowerupSpinBomb;
  [LabelText("Title: SpinSpin"), LabelWidth(150), HorizontalGroup("SpinSpin", 0.3f)]
  public string titlePowerupSpinSpin;
  [LabelText("Desc"), LabelWidth(50), HorizontalGroup("SpinSpin")]
  public string msgPowerupSpinSpin;

  /// <summary>
  /// Leaves the tip slots as they are; the next show rewrites or hides every slot up to
  /// subTips.Length.
  /// </summary>
  public void hide() {
    dialog.hide(true);
  }

  public void show(MatchGoalInstance inst, MatchGoalView goalView) {
    dialog.show(true);

    // The first loop indexes subgoalActive, goalView.subgoalViews, subTips and subShades with the
    // same i, so any of them shorter than this count throws IndexOutOfRangeException.
    int subgoalsCount = inst.model.subgoals.Length;
    for (int i = 0; i < subgoalsCount; ++i) {
      if (inst.subgoalActive[i]) {
        showSubView(i, inst, goalView.subgoalViews[i].getSprite());
        subShades[i].Activate();
      }
      else {
        subTips[i].hide();
        subShades[i].Deactivate();
      }
    }

    // Clears the slots past the subgoal count. With 2 subgoals and 4 slots, slots 2 and 3 are
    // hidden; with as many subgoals as slots, the loop does nothing.
    int subTipsCount = subTips.Length;
    for (int i = subgoalsCount; i < subTipsCount; ++i) {
      subTips[i].hide();
      subShades[i].Deactivate();
    }
  }

  public void showSubView(
    int which,
    MatchGoalInstance goalInst,
    Sprite goalSprite) {
    // which indexes the tip slot, the subgoal tile types and the model's subgoals together.
    MatchSubgoalTipView tipView = subTips[which];
    MatchShapeModel tile = goalInst.subgoalTypes[which];
    var subGoal = goalInst.model.subgoals[which];
    var powerupType = subGoal.powerupType;
    // These stay empty when no branch below matches, for example a powerup class other than 1 to 3
    // or a powerup type not listed, and the tip then shows empty text.
    var title = string.Empty;
    var msg = string.Empty;
    switch (subGoal.type) {
      case MatchGoalModel.Type.BreakOverlay:
        title = titleBreakOverlay;
        msg = msgBreakOverlay;
        break;
      case MatchGoalModel.Type.PowerupClass:
        // The powerup type is reduced to a class number and only classes 1, 2 and 3 have text.
        // Class 1 takes the RocketX pair, so a RocketY of that class shows RocketX text here.
        var pup = MatchShapeModel.PowerupClass(powerupType, false);
        if (pup == 1) {
          title = titlePowerupRocketX;
          msg = msgPowerupRocketX;
        }
        else if (pup == 2) {
          title = titlePowerupBomb;
          msg = msgPowerupBomb;
        }
        else if (pup == 3) {
          title = titlePowerupSpinner;
          msg = msgPowerupSpinner;
        }
        break;
      case MatchGoalModel.Type.Powerup:
        // Unlike PowerupClass, each listed powerup type maps to its own pair, so RocketY gets
        // RocketY text.
        switch(powerupType) {
          case MatchShapeModel.PowerupType.RocketX:
            title = titlePowerupRocketX;
            msg = msgPowerupRocketX;
            break;
          case MatchShapeModel.PowerupType.RocketY:
            title = titlePowerupRocketY;
            msg = msgPowerupRocketY;
            break;
          case MatchShapeModel.PowerupType.Bomb:
            title = titlePowerupBomb;
            msg = msgPowerupBomb;
            break;
          case MatchShapeModel.PowerupType.Spinner:
            title = titlePowerupSpinner;
            msg = msgPowerupSpinner;
            break;
          case MatchShapeModel.PowerupType.RocketDouble:
            title = titlePowerupDoubleRocket;
            msg = msgPowerupDoubleRocket;
            break;
          case MatchShapeModel.PowerupType.RocketTriple:
            title = titlePowerupTripleRocket;
            msg = msgPowerupTripleRocket;
            break;
          case MatchShapeModel.PowerupType.DoubleBomb:
            title = titlePowerupDoubleBomb;
            msg = msgPowerupDoubleBomb;
            break;
          case MatchShapeModel.PowerupType.SpinnerRocket:
            title = titlePowerupSpinRocket;
            msg = msgPowerupSpinRocket;
            break;
          case MatchShapeModel.PowerupType.SpinnerBomb:
            title = titlePowerupSpinBomb;
            msg = msgPowerupSpinBomb;
            break;
          case MatchShapeModel.PowerupType.DoubleSpinner:
            title = titlePowerupSpinSpin;
            msg = msgPowerupSpinSpin;
            break;
        }
        break;
      // Shares the Spawner pair with tiles that spawn on damage.
      case MatchGoalModel.Type.SpawnTile:
        title = titleSpawner;
        msg = msgSpawner;
        break;
      // All other goal types are described by the tile's traits, checked in order with the first
      // match winning. A tile that both pops at the bottom and creeps shows the Digger text.
      default:
        if (tile.popAtBottom) {
          title = titleDigger;
          msg = msgDigger;
        } else if (tile.willCreep) {
          title = titleCreeper;
          msg = msgCreeper;
        } else if (tile.powerupDamageOnly) {
          if (tile.swapOnDamage != null) {
            title = titlePowerupDamageFirst;
            msg = msgPowerupDamageFirst;
          }
          else {
            title = titlePowerupDamage;
            msg = msgPowerupDamage;
          }
        } else if (tile.spawnOnDamage != null) {
          title = titleSpawner;
          msg = msgSpawner;
        } else if (tile.canDamage && !tile.canMerge) {
          if (tile.hitsToBreak == 1) {
            title = titlePop2;
            msg = msgPop2;
          } else if (!tile.canMove) {
            title = titleCrate;
            msg = msgCrate;
          } else {
            title = titlePop1;
            msg = msgPop1;
          }
        } else {
          // Catches tiles with none of the traits above, including tiles that can merge or cannot
          // be damaged.
          title = titleDefault;
          msg = msgDefault;
        }
        break;
    }
    // goalSprite comes from the goal view's subgoal view at the same index.
    tipView.show(
      goalSprite,
      title,
      msg);
  }
}
