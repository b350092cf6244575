/*
 * Serves as a base tutorial page. show fades the skip button in after skipDelay and fades the page
 * in, then waits endPageDelay and hides. hide fades the page out and then asks the intro
 * controller for the next stage, or the previous one.
 */
using System.Collections;
using UnityEngine;

public class InstructionAnimView : MonoBehaviour
{
	public float animSpeed = 0.3f;
	public float endPageDelay = 3;
	public float skipDelay = 1;
	public float skipShowSpeed = 1;

	public GameObject skipBtn;

	protected bool skipped;
	protected bool skipAllowed;
	
	public virtual void reset()
	{
		skipped = false;
		// Subclasses can set this back to false and rely on the skip button's fade callback to
		// re-enable it.
		skipAllowed = true;
	}
	
	public virtual void shutdown()
	{
		// Stops every coroutine on this page, including fades in flight and a pending stage change
		// from hide.
		StopAllCoroutines();
	}
	
	public virtual IEnumerator hide(bool showPrev = false)
	{
		StartCoroutine(
			Anims.fadeOut(
				gameObject,
				animSpeed));

		// The stage only changes after the fade-out has had its full duration.
		yield return new WaitForSeconds(animSpeed);

		if (showPrev)
		{
			PipeIntroController.instance.prevStage();
		}
		else
		{
			PipeIntroController.instance.nextStage();
		}
	}

	public virtual IEnumerator show()
	{
		if (skipBtn != null)
		{
			StartCoroutine(
				Anims.fadeIn(
					skipBtn, 
					skipShowSpeed, 
					skipDelay,
					Anims.Modes.EaseInOut,
					() =>
					{
						skipAllowed = true;
					}));
		}
		StartCoroutine(
			Anims.fadeIn(
				gameObject,
				animSpeed));

		yield return new WaitForSeconds(animSpeed);
		
		yield return new WaitForSeconds(endPageDelay);
		yield return hide();
	}

	public bool canSkip()
	{
		return skipAllowed;
	}
}
