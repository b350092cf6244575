/*
 * Shows one subgoal in the goal HUD: up to three icons, a remaining count and a done marker. show
 * and showCombo reset it to not-done with the count visible, updateCount and updateSprite change
 * it in place, and setDone swaps between count and done marker with animations. icon3 is optional;
 * when present it holds the swap sprite and is preferred by getSprite, getGoalPosition and the
 * bump pulse. animateBump restarts a scale pulse on that icon, and tryToShowBumpFX rate-limits
 * effects by level time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;

public class MatchSubgoalView : MonoBehaviour
{
	[FoldoutGroup("Refs")]
	public Image icon1;
	[FoldoutGroup("Refs")]
	public Image icon2;
	[FoldoutGroup("Refs")]
	public Image icon3;
	[FoldoutGroup("Refs")]
	public TMP_Text countLabel;
	[FoldoutGroup("Refs")]
	public TMP_Text descLabel;
	[FoldoutGroup("Refs")]
	public TMP_Text titleLabel;
	[FoldoutGroup("Refs")]
	public GameObject doneParent;

	[FoldoutGroup("Animation")]
	public float unblockScaleTime = 1;
	[FoldoutGroup("Animation")]
	public Anims.Modes unblockScaleMode = Anims.Modes.Spring;
	[FoldoutGroup("Animation")]
	public AnimationCurve unblockScaleCurve;

	[FoldoutGroup("Animation")]
	public float bumpFXTimeMin = 0.5f;
	/// <summary>
	/// Level time of the last accepted bump effect; starts at 0.
	/// </summary>
	private float bumpFXTime;
	[FoldoutGroup("Animation")]
	public float bumpAnimTimeMax = 1.0f;
	[FoldoutGroup("Animation")]
	public Anims.Modes bumpAnimMode = Anims.Modes.CustomCurve;
	[FoldoutGroup("Animation")]
	public AnimationCurve bumpAnimCurve;	
	/// <summary>
	/// Seconds into the current bump; animateBump resets it to 0.
	/// </summary>
	private float bumpAnimTime = -1;
	private Coroutine bumpAnimCO;
	private Coroutine countOutCO;

	/// <summary>
	/// Unity stops coroutines when the object is disabled, so the handle is cleared to let the next
	/// animateBump start a fresh one.
	/// </summary>
	void OnDisable()
	{
		bumpAnimCO = null;
	}

	public void hide()
	{
		gameObject.Deactivate();
	}

	/// <summary>
	/// spriteSwap goes to icon3 only if that icon exists.
	/// </summary>
	public void show(Sprite sprite, Sprite spriteSwap, int newCount)
	{
		gameObject.Activate();
		icon1.sprite = sprite;
		if (icon3 != null)
		{
			icon3.sprite = spriteSwap;
		}
		countLabel.text = Formatter.commaSep(newCount);
		countLabel.gameObject.Activate();
		countLabel.transform.localScale = Vector3.one;
		// Resets the done flag directly and hides the marker, so a later setDone(true) animates
		// again.
		isDone = false;
		doneParent.Deactivate();
	}
	
	public void showCombo(Sprite sprite1, Sprite sprite2, Sprite sprite3, int newCount)
	{
		gameObject.Activate();
		icon1.sprite = sprite1;
		icon2.sprite = sprite2;
		icon3.sprite = sprite3;
		countLabel.text = Formatter.commaSep(newCount);
		countLabel.gameObject.Activate();
		countLabel.transform.localScale = Vector3.one;
		isDone = false;
		doneParent.Deactivate();
	}
	
	public void showDescription(string title, string desc)
	{
		if (titleLabel != null)
			titleLabel.text = title;
		if (descLabel != null)
			descLabel.text = desc;
	}

    void Update()
    {
        updateBumpScale();
    }

	public Sprite getSprite()
	{
		if (icon3 != null)
		{
			return icon3.sprite;
		}
		return icon1.sprite;
	}

	public void updateSprite(Sprite newSprite, Sprite newSprite2)
	{
		icon1.sprite = newSprite;
		if (icon3 != null)
		{
			icon3.sprite = newSprite2;
		}
	}

	public void updateCount(int newCount)
	{
		countLabel.text = Formatter.commaSep(newCount);
	}
	
	private bool isDone;
	public void setDone(bool newIsDone)
	{
		// Same state returns early, so repeated calls don't restart the animations.
		if (isDone == newIsDone)
			return;
		isDone = newIsDone;
		if (isDone)
		{
			animateDone();
		}
		else
		{
			doneParent.Deactivate();
			// Stops a count fade-out still in progress before restoring the label, so it can't
			// shrink or hide the label afterwards.
			if (countOutCO != null)
			{
				StopCoroutine(countOutCO);
				countOutCO = null;
			}
			countLabel.transform.localScale = Vector3.one;
			countLabel.gameObject.Activate();
		}
	}
	
	void animateDone()
	{
		float timeOut = 1.0f;
		Anims.Modes modeOut = Anims.Modes.Spring;
		float timeIn = 0.6f;
		Anims.Modes modeIn = Anims.Modes.EaseIn;
		
		doneParent.Activate();

		// The marker scales up with a spring over 1 s while the count shrinks over 0.6 s; the
		// count's coroutine is kept so setDone(false) can stop it, and its callback deactivates
		// the label.
		StartCoroutine (Anims.scale(doneParent.transform, 0, 1, timeOut, 0, modeOut));
		countOutCO = StartCoroutine (Anims.scale(countLabel.transform, 1, 0, timeIn, 0, modeIn, () => countLabel.gameObject.Deactivate()));

	}
	
	IEnumerator updateBumpScale()
	{
		// Pulses icon3 when present, otherwise icon1.
		Transform tf = (icon3 != null ? icon3.transform : icon1.transform);
		while (bumpAnimTime < bumpAnimTimeMax)
		{
			bumpAnimTime += Time.deltaTime;
			
			// The icon's scale is set straight to this value each frame, so the curve's values are
			// absolute scales.
			float pct = Anims.getPct(bumpAnimTime, bumpAnimTimeMax, bumpAnimMode, bumpAnimCurve);
			
			tf.localScale = Vector3.one * pct;
			
			yield return null;	
		}
		bumpAnimCO = null;
	}
	
	public void animateBump()
	{
		// Resetting the time restarts a running pulse from the start instead of launching a second
		// coroutine.
		bumpAnimTime = 0;
		if (bumpAnimCO == null)
		{
			bumpAnimCO = StartCoroutine(updateBumpScale());
		}
	}

	public bool tryToShowBumpFX()
	{
		// With bumpFXTimeMin 0.5, calls at 10.0, 10.3 and 10.6 s return true, false and true; only
		// accepted calls move the timestamp.
		if (Time.timeSinceLevelLoad - bumpFXTime >= bumpFXTimeMin)
		{
			bumpFXTime = Time.timeSinceLevelLoad;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// World position of icon3 when present, otherwise of this object.
	/// </summary>
	public Vector3 getGoalPosition()
	{
		if (icon3 != null)
		{
			return icon3.transform.position;
		}
		else
		{
			return transform.position;
		}
	}
}
