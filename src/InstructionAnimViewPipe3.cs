/*
 * Shows a sequence of phase groups, each a parent object whose children fade in one at a time.
 * After a phase has appeared and phaseDelay has passed, every phase but the last has its
 * highlighted graphics tinted to inactiveColor. Its parent also moves from startPos to endPos
 * while shrinking to endScale, and the next phase begins at once. reset returns each parent to
 * startPos at full scale with activeColor graphics, then deactivates it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InstructionAnimViewPipe3 : InstructionAnimView
{
	public float phaseDelay = 1;
	public float moveTime = 1;
	public float scaleTime = 1;
	public float colorTime = 1;

	public Anims.Modes scaleMode = Anims.Modes.EaseInOut;

	public Color activeColor = Colors.white();
	public Color inactiveColor = Colors.white();

	/// <summary>
	/// Serializable so each phase's positions, scale and objects can be set in the inspector.
	/// </summary>
	[System.Serializable]
	public class DisplayPhaseGroup
	{
		public Vector3 startPos;
		public Vector3 endPos;
		public float endScale = 0.5f;
		public GameObject parent;
		public GameObject[] objs;
		public Graphic[] activeItems;
		/// <summary>
		/// Optional per-child multipliers for fade duration; children past its length use 1.
		/// </summary>
		public float[] stepScale;
	}

	public DisplayPhaseGroup[] phaseGroups;

	public override void reset()
	{
		base.reset();

		skipAllowed = false;

		for (int i = 0; i < phaseGroups.Length; i++)
		{
			DisplayPhaseGroup phaseGroup = phaseGroups[i];

			Transform phaseTransform = phaseGroup.parent.transform;
			phaseTransform.localPosition = phaseGroup.startPos;
			phaseTransform.localScale = Vector3.one;

			for (int j = 0; j < phaseGroup.activeItems.Length; j++)
				phaseGroup.activeItems[j].color = activeColor;

			phaseGroup.parent.Deactivate();
		}

		Tools.Hide(skipBtn);
	}

	public override IEnumerator show()
	{
		if (skipBtn != null)
			StartCoroutine(Anims.fadeIn(skipBtn, skipShowSpeed, skipDelay, Anims.Modes.EaseInOut, () => { skipAllowed = true; }));

		StartCoroutine(Anims.fadeIn(gameObject, animSpeed));
		yield return new WaitForSeconds(animSpeed);

		for (int phaseIndex = 0; phaseIndex < phaseGroups.Length; phaseIndex++)
		{
			DisplayPhaseGroup phase = phaseGroups[phaseIndex];

			phase.parent.Activate();

			foreach (GameObject o in phase.objs)
				Tools.Hide(o);

			// Yielding the fade enumerator runs it inside this coroutine, so the children start
			// only after the parent has faded in.
			yield return Anims.fadeIn(phase.parent, animSpeed);

			for (int i = 0; i < phase.objs.Length; i++)
			{
				var o = phase.objs[i];

				// Example: animSpeed 0.5 and stepScale {2} give the first child a 1 s fade and
				// each later child 0.5 s.
				float scale = i >= phase.stepScale.Length ? 1 : phase.stepScale[i];

				yield return Anims.fadeIn(o, animSpeed * scale);
			}

			yield return new WaitForSeconds(phaseDelay);

			// The last phase keeps its position, scale and colour until the page hides.
			if (phaseIndex < phaseGroups.Length - 1)
			{
				for (int i = 0; i < phase.activeItems.Length; i++)
				{
					// The colour is set to activeColor first so the tween starts from that colour.
					phase.activeItems[i].color = activeColor;
					StartCoroutine(Anims.color(phase.activeItems[i], inactiveColor, colorTime));
				}

				// These run as separate coroutines, so the move and shrink overlap the next
				// phase's fade-in rather than delaying it.
				StartCoroutine(Anims.localMove(phase.parent.transform, phase.startPos, phase.endPos, scaleTime, 0, scaleMode));
				StartCoroutine(Anims.scale(phase.parent.transform, 1, phase.endScale, scaleTime, 0, scaleMode));
			}
		}

		//end page delay
		yield return new WaitForSeconds(endPageDelay);
		yield return hide(false);
	}
}
