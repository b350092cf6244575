/*
 * A pooled score callout that shows streak text, subtext and a running score, scales itself in,
 * and later removes itself. appear or reappear start the scale-up coroutine and replace any one
 * already running. scheduleRemove arms a countdown that Update lowers each frame. When the
 * countdown drops below zero, the label fades, the object shrinks and deactivates, and the
 * callback receives the label position and the accumulated score.
 */
using System;
using UnityEngine;
using TMPro;

public class BackgammonStreakView : MonoBehaviour
{
	public TMP_Text subtextLabel;
	public TMP_Text streakLabel;
	public TMP_Text valueLabel;

	public float scoreValue;
	float scaleMax = 1.0f;

	float? removeDelay;
	Action<Vector3, float> onDoneCallback;
	float scaleOutTime;
	float fadeOutLabelTime;

	Coroutine scaleUpCoroutine;

	public void show (float score, string streakText, string subtext, Color c1, Color c2, bool isViewUpdate = false)
	{
		streakLabel.text = streakText;
		subtextLabel.text = subtext;
		// An update adds the delta to the shown total instead of replacing it, so 50 followed by
		// an update of 30 shows +80.
		scoreValue = isViewUpdate == true ? scoreValue + score : score;
		if (valueLabel != null) {
			valueLabel.text = "+" + Formatter.commaSep (scoreValue);
			// A total of exactly zero hides the value label instead of showing +0.
			if (scoreValue == 0.0f) {
				valueLabel.gameObject.Deactivate ();
			} else {
				valueLabel.gameObject.Activate ();
			}
		}
		streakLabel.color = c1;
		subtextLabel.color = c2;
	}

	public void fadeInLabel (float time, float delay)
	{
		if (valueLabel == null) {
			return;
		}
		StartCoroutine (Anims.fadeIn (valueLabel, time, delay));
	}

	public void fadeOutLabel (float time, float delay)
	{
		if (valueLabel == null) {
			return;
		}
		StartCoroutine (Anims.fadeOut (valueLabel, time, delay));
	}

	public Vector3 getLabelPosition ()
	{
		if (valueLabel == null) {
			return streakLabel.transform.position;
		}
		return valueLabel.transform.position;
	}

	/// <summary>
	/// newScale is ignored; only the streak label colour changes.
	/// </summary>
	public void customize (Color newColor, float newScale)
	{
		if (streakLabel != null) {
			streakLabel.color = newColor;
		}
	}

	void Update ()
	{
		if (removeDelay != null) {
			removeDelay = removeDelay - Time.deltaTime;
			if (removeDelay < 0) {
				fadeOutLabel (fadeOutLabelTime, 0.0f);
				// The shrink starts from the scaleMax stored by scheduleRemove, not from the value
				// passed to appear.
				StartCoroutine (Anims.scale (transform, scaleMax, 0.0f, scaleOutTime, 0.0f, Anims.Modes.EaseIn, () => {
					this.gameObject.Deactivate ();
				}));
				// The callback fires at once, before the shrink ends, so the position is read
				// while the callout is still in place.
				onDoneCallback (getLabelPosition (), scoreValue);
				// Clearing the countdown makes the callback fire once for each scheduleRemove
				// call.
				removeDelay = null;
			}
		}
	}

	public void appear (float delay, float fadeInLabelTime, float scaleStart, float scaleMax, 
	                    float scaleTime, Anims.Modes scaleMode)
	{
		fadeInLabel (fadeInLabelTime, delay);
		// Stopping the previous scale-up keeps two coroutines from writing the transform's scale
		// at the same time.
		if (scaleUpCoroutine != null) {
			StopCoroutine (scaleUpCoroutine);
			scaleUpCoroutine = null;
		}
		scaleUpCoroutine = StartCoroutine (Anims.scale (transform, scaleStart, scaleMax, scaleTime, delay, scaleMode));
	}

	public void reappear (float delay, float scaleStart, float scaleMax, 
	                      float scaleTime, Anims.Modes scaleMode)
	{
		if (scaleUpCoroutine != null) {
			StopCoroutine (scaleUpCoroutine);
			scaleUpCoroutine = null;
		}
		scaleUpCoroutine = StartCoroutine (Anims.scale (transform, scaleStart, scaleMax, scaleTime, delay, scaleMode));
	}

	public void scheduleRemove (float delay, float scaleMax, float scaleOutTime, 
	                            float fadeOutLabelTime, Action<Vector3, float> onDone)
	{
		removeDelay = delay;
		this.scaleMax = scaleMax;
		this.scaleOutTime = scaleOutTime;
		this.fadeOutLabelTime = fadeOutLabelTime;
		onDoneCallback = onDone;
	}

}
