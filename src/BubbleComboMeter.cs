/*
 * Shows the combo meter as a row of slots: backgrounds for the number of slots needed, filled
 * markers for progress, and missed markers after a failed round. setActiveSlots closes a round by
 * running a success or failure sequence and then stamping in the new number of backgrounds; it
 * resets filled to 0 and sets needed. setSlotsFilled raises progress and delays its animations
 * until nextAnimTime, which the round-end sequences set. slotFilled, slotMissed and slotBGs are
 * indexed together, so the first two must be at least as long as slotBGs.
 */
using System.Collections;
using UnityEngine;

public class BubbleComboMeter : MonoBehaviour
{
	public SpriteRenderer[] slotFilled;
	public SpriteRenderer[] slotMissed;
	public SpriteRenderer[] slotBGs;

	/// <summary>
	/// Colours are taken from the end of this array, one per needed slot.
	/// </summary>
	public Color[] slotFilledColors;

	public int filled;
	public int needed = 4;

	public float defaultScale = 1;

	public float introScale = 2;
	public float introTime = 0.7f;
	public float introDelayStep = 0.3f;

	public float successGrowTime = 1;
	public float successGrow = 2;

	public float failedShrink = 0.5f;
	public float failedShrinkTime = 0.5f;

	/// <summary>
	/// Estimated time when the current round-end animation finishes; fill animations wait for it.
	/// </summary>
	float nextAnimTime;

	public float stampInScale = 3;
	public float stampInTime = 1;

	public void reset()
	{
		// Reads the resting scale from the first background slot before clearing every slot
		// without animation; slotBGs must not be empty.
		defaultScale = slotBGs[0].transform.localScale.x;
		setActiveSlots(0, false);
	}

	void animateSlotGrow(SpriteRenderer slot)
	{
		var colorStart = Colors.green();
		var colorEnd = Colors.green(0);

		StartCoroutine(Anims.interp(
			successGrowTime, 0, Anims.Modes.Linear,
			(pct) =>
			{
				slot.color = Color.Lerp(colorStart, colorEnd, pct);

				slot.transform.localScale = Vector3.Lerp(
					Vector3.one,
					Vector3.one * successGrow,
					pct);
			}));
	}

	void animateSlotShrink(SpriteRenderer slot)
	{
		StartCoroutine(Anims.interp(
			failedShrinkTime, 0, Anims.Modes.Linear,
			(pct) =>
			{
				slot.transform.localScale = Vector3.Lerp(
					Vector3.one,
					Vector3.one * failedShrink,
					pct);
			}));
	}

	void animateSlotStampIn(SpriteRenderer slot)
	{
		StartCoroutine(Anims.interp(
			stampInTime, 0, Anims.Modes.Linear,
			(pct) =>
			{
				// Alpha eases in while the scale springs from stampInScale down to normal size.
				float alphaPct = Anims.getPct(pct, 1, Anims.Modes.EaseOut);
				float pctScale = Anims.getPct(pct, 1, Anims.Modes.Spring);

				slot.color = slot.color.alpha(alphaPct);

				slot.transform.localScale = Vector3.Lerp(
					Vector3.one * stampInScale,
					Vector3.one,
					pctScale);
			}));
	}

	void animateBGSlotStampIn(SpriteRenderer slot)
	{
		StartCoroutine(Anims.interp(
			introTime, 0, Anims.Modes.Linear,
			(pct) =>
			{
				float alphaPct = Anims.getPct(pct, 1, Anims.Modes.EaseOut);
				float pctScale = Anims.getPct(pct, 1, Anims.Modes.Spring);

				slot.color = slot.color.alpha(alphaPct);
				
				// Same stamp-in as above, but scaled relative to defaultScale using introScale.
				slot.transform.localScale = Vector3.Lerp(
					Vector3.one * defaultScale * introScale,
					Vector3.one * defaultScale,
					pctScale);
			}));
	}

	IEnumerator animateSlotsNeeded(int newSlots)
	{
		for (int i = 0; i < slotBGs.Length; i++)
		{
			// Stamps in backgrounds one at a time, introDelayStep apart, and hides the rest.
			if (i < newSlots)
			{
				slotBGs[i].gameObject.SetActive(true);
				slotFilled[i].gameObject.SetActive(false);
				slotMissed[i].gameObject.SetActive(false);
				animateBGSlotStampIn(slotBGs[i]);

				yield return new WaitForSeconds(introDelayStep);
			}
			else
			{
				slotBGs[i].gameObject.SetActive(false);
			}
		}
	}

	IEnumerator animateSuccess(int oldFilled, int newNeeded)
	{
		// The estimate covers one step per filled slot plus the last slot's grow time; it is
		// replaced by a closer estimate after the loop.
		nextAnimTime =
			Time.timeSinceLevelLoad +
			introDelayStep * oldFilled +
			successGrowTime;
		
		for (int i = 0; i < slotBGs.Length; i++)
		{
			if (i < oldFilled)
			{
				slotFilled[i].gameObject.SetActive(true);
				slotFilled[i].color = Colors.green();

				animateSlotGrow(slotFilled[i]);
				yield return new WaitForSeconds(introDelayStep);
			}
			else
			{
				slotBGs[i].gameObject.SetActive(false);
			}
		}

		nextAnimTime = Time.timeSinceLevelLoad + successGrowTime;
		// The last slot's grow began one step earlier, so this waits out the rest of it (defaults:
		// 1 - 0.3 = 0.7s) before the new backgrounds appear.
		yield return new WaitForSeconds(successGrowTime - introDelayStep);

		yield return animateSlotsNeeded(newNeeded);
	}

	IEnumerator animateFailure(int oldFilled, int oldNeeded, int newNeeded)
	{
		nextAnimTime =
			Time.timeSinceLevelLoad +
			introDelayStep * oldNeeded +
			stampInTime;

		for (int i = 0; i < slotBGs.Length; i++)
		{
			// Every filled marker is hidden; missed markers are stamped over each slot that was
			// needed.
			slotFilled[i].gameObject.SetActive(false);

			if (i < oldNeeded)
			{
				slotMissed[i].gameObject.SetActive(true);
				animateSlotStampIn(slotMissed[i]);
				yield return new WaitForSeconds(introDelayStep);
			}
		}

		yield return new WaitForSeconds(stampInTime - introDelayStep);
		yield return animateSlotsNeeded(newNeeded);
	}

	public void setActiveSlots(int slotNum, bool animated = true)
	{
		if (animated)
		{
			// Stops any running sequence so a new round's animation doesn't overlap the old one.
			StopAllCoroutines();

			// Success versus failure depends on progress before filled and needed are reset below.
			if (filled >= needed)
			{
				StartCoroutine(animateSuccess(filled, slotNum));
			}
			else
			{
				StartCoroutine(animateFailure(filled, needed, slotNum));
			}
		}
		else
		{
			StopAllCoroutines();

			for (int i = 0; i < slotBGs.Length; i++)
			{
				if (i >= slotNum)
				{

					slotBGs[i].gameObject.SetActive(false);
				}
				else
				{
					slotBGs[i].gameObject.SetActive(true);
				}

				slotFilled[i].gameObject.SetActive(false);
				slotMissed[i].gameObject.SetActive(false);
			}
		}
		
		filled = 0;
		needed = slotNum;
	}

	public IEnumerator setSlotFilled(SpriteRenderer slot, float delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		slot.gameObject.SetActive(true);
		
		StartCoroutine(
			Anims.scale(
				slot.transform,
				0.01f, 1, 1, 0,
				Anims.Modes.Spring));


	}

	/// <summary>
	/// Returns early if the round is already complete or the count isn't increasing. The count is
	/// capped at needed. Example: with 6 colours and needed 4, colours 2–5 are used.
	/// </summary>
	public void setSlotsFilled(int slots, bool animated = true)
	{
		if (filled >= needed || filled >= slots)
		{
			return;
		}

		int slotThresh = slots >= needed ? needed : slots;
		int colorStart = slotFilledColors.Length - needed;

		for (int i = 0; i < slotThresh; i++)
		{
			slotFilled[i].color = slotFilledColors[colorStart + i];
		}

		if (animated)
		{
			// If a round-end animation is still running, the first fill starts one second after it
			// ends; e.g. 1.5s remaining puts the fills at 2.5, 2.8 and 3.1 seconds.
			var delay = nextAnimTime - Time.timeSinceLevelLoad;

			if (delay < 0)
			{
				delay = 0;
			}
			else
			{
				delay += 1;
			}


			var delayStep = 0.3f;

			// Only slots from the current progress up to the new count animate; earlier ones stay
			// as they are.
			for (int i = filled; i < slotThresh; i++)
			{
				StartCoroutine(setSlotFilled(slotFilled[i], delay));
				delay += delayStep;
			}
		}
		else
		{
			for (int i = filled; i < slotThresh; i++)
			{
				slotFilled[i].gameObject.SetActive(true);
				slotFilled[i].transform.localScale = Vector3.one;
			}
		}

		filled = slotThresh;
	}
}
