/*
 * After a delay, the red and blue checks slide in from opposite sides of the screen to their rest
 * positions, and the particle effect is turned on once they arrive. Start hides both checks and
 * the effect so nothing shows during introDelay.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// makes the backgammon logo for the home screen do some sweet animations
/// </summary>
public class HomeBackgammonAnimator : MonoBehaviour
{
  [FoldoutGroup("Settings")]
  public float introDelay = 3f; // how long to wait before showing the intro animation

  [FoldoutGroup("Settings")]
  public float moveDist = 2f;
  [FoldoutGroup("Settings")]
  public float moveTime = 3f; // how long each piece takes to move into place
  [FoldoutGroup("Settings")]
  public Anims.Modes moveMode = Anims.Modes.EaseIn;

  [FoldoutGroup("Refs")]
  public Image checkR; // the red check
  [FoldoutGroup("Refs")]
  public Image checkB; // the blue check
  [FoldoutGroup("Refs")]
  public GameObject parentFX; // the game object that has the particle system on it
  [FoldoutGroup("Refs")]
  public HomeBackgammonChecker homeChecker; // hops along its path onto homeStack once the checks are in
  [FoldoutGroup("Refs")]
  public CheckerStack homeStack;

  void Start()
  {
    // hide everything in the scene
    checkR.gameObject.Deactivate();
    checkB.gameObject.Deactivate();
    parentFX.Deactivate();

    // start the coroutine that animates the checks
    StartCoroutine(animateIntro());
  }

  IEnumerator animateIntro()
  {
    yield return new WaitForSeconds(introDelay);

    // show the two icons at their offscreen positions
    checkR.gameObject.Activate();
    checkB.gameObject.Activate();

    // create the offsets for the checks
    Vector3 introOffsetR = Vector3.right * Screen.width * moveDist;
    // Both offsets are moveDist screen widths. With a 1080-pixel
    // screen and moveDist 2, red starts 2160 local units to the right and blue 2160 to the left.
    // Both reach zero in moveTime, so they move at the same speed.
    Vector3 introOffsetB = Vector3.left * Screen.width * moveDist;

    // animate the local position from the offsets to zero
    StartCoroutine(Anims.localMove(checkR.transform, introOffsetR, Vector3.zero, moveTime, 0, moveMode));
    StartCoroutine(Anims.localMove(checkB.transform, introOffsetB, Vector3.zero, moveTime, 0, moveMode));

    // Both moves started in the same frame with no delay, so waiting moveTime turns the effect on
    // as they finish.
    yield return new WaitForSeconds(moveTime);

    // turn on the effects
    parentFX.Activate();

    if (homeChecker != null)
    {
      HomeBackgammonChecker.AnimationPanel = transform;
      homeChecker.addToStack(homeStack);
    }
  }
}
