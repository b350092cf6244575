/*
 * Plays an onboarding hint: after four seconds it shows a help label and enables the first half of
 * the board's stacks. It records the top position of each non-empty stack among them, then sweeps
 * a hand across those positions three times with tap animations. isShowingTips stays true from
 * StartTips until Dismiss, even after the animation ends. Dismiss stops every coroutine, disables
 * the same stacks and makes all three graphics transparent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class BackgammonTipView : MonoBehaviour {
    private BackgammonBoard board;
    public Graphic handGraphic;
    public Graphic tapGraphic;

    public Graphic helpLabel;

    private List<Vector3> targets;
    private Coroutine tipsCoroutine;

    public bool isShowingTips { get { return tipsCoroutine != null; } }

	public void Dismiss() {
		StopAllCoroutines();
        tipsCoroutine = null;

		board = BackgammonBoard.instance;
		// Only indices below half the stack count are touched, matching the stacks that
		// AnimateTips enables.
		for (var i = 0; i < board.stacks.Length / 2; i++) {
			board.stacks[i].setInteractive(false);
		}

        Color clear = new Color(1, 1, 1, 0);
		handGraphic.color = clear;
		tapGraphic.color =   clear;
		helpLabel.color =    clear;
	}

    public void StartTips() {
		tipsCoroutine = StartCoroutine(AnimateTips());
	}

	IEnumerator AnimateTips() {
		yield return new WaitForSeconds(4);
		StartCoroutine(Anims.scale(helpLabel.transform, 0, 1, .3f));
		yield return Anims.fadeIn(helpLabel, .3f);

		board = BackgammonBoard.instance;
		targets = new List<Vector3>();
		for (var i = 0; i < board.stacks.Length / 2; i++) {
			var stack = board.stacks[i];
			stack.setInteractive(true);
			if (stack.checkers.Count > 0) {
				targets.Add(stack.topPosition(true));
			}
		}


		yield return AnimateTaps();
		yield return AnimateTaps();
		yield return AnimateTaps();
	}

	IEnumerator MoveHandToAndTap(Vector3 target, float duration) {
		var tapRotation = new Vector3(0, 0, 15);
		// The parent carries the position, while the hand's own transform takes the tilt that
		// mimics a tap.
		yield return Anims.move(handGraphic.transform.parent, handGraphic.transform.parent.position, target, duration);
		yield return Anims.rotate(handGraphic.transform, Vector3.zero, tapRotation, .2f, 0, Anims.Modes.EaseIn);

		tapGraphic.color = Color.white;
		StartCoroutine(Anims.scale(tapGraphic.transform, .2f, .3f, .35f, 0, Anims.Modes.EaseOut));
		StartCoroutine(Anims.fadeOut(tapGraphic, .3f));

		yield return Anims.rotate(handGraphic.transform, tapRotation, Vector3.zero, .1f, 0, Anims.Modes.Linear);

		yield return new WaitForSeconds(.3f);
	}

	IEnumerator AnimateTaps() {
		// move to 0
		handGraphic.transform.parent.localPosition = Vector3.zero;

		// The fade-in is not awaited, so it overlaps the first move.
		StartCoroutine(Anims.fadeIn(handGraphic, .3f));
		for (var i = 0; i < targets.Count; i++) {
			// move hand to targets[i], simulate tap, pause
			var distance = (targets[i] - handGraphic.transform.parent.position).magnitude;
			// This keeps the hand at a constant 300 units per second, so a target 600 units away
			// takes 2 seconds.
			var duration = distance / 300;

			yield return StartCoroutine(MoveHandToAndTap(targets[i], duration));
		}

		yield return new WaitForSeconds(.3f);

		// fade out, pause
		yield return Anims.fadeOut(handGraphic, .3f, .2f);
		yield return new WaitForSeconds(.3f);
	}
}
