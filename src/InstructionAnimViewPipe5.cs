/*
 * Runs an interactive pipe page whose fill speed can be switched between slow and fast. show fades
 * in the first texts, slides the end pipes in from the left and then the middle pipes from above,
 * and marks the path closed. It then starts updateFlow as a separate coroutine and shows the
 * second texts and a tap hint. toggleSpeed flips fastForwardActive, which updateFlow reads each
 * frame to pick its rate, and setButtonColor turns the flags into the button's look. show waits
 * until updateFlow sets fillComplete before hiding the page.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InstructionAnimViewPipe5 : InstructionAnimView
{
	public Text[] phase1Text;
	public Text[] phase2Text;
	public PipeShape[] allPipes;
	public Anims.SlideDir[] allPipesDir;

	public float flowSpeedSlow = 0.1f;
	public float flowSpeedFast = 1.0f;
	public float pipeShowStartBefore = 1.0f;
	public float pipeShowStartAfter = 1.0f;
	public float pipeShowAllAfter = 1.0f;
	public float pipeFillAfter = 1.0f;
	public float pipeShowStep = 0.3f;
	public float pipeFadeSpeed = 0.5f;
	public float pipeSlideSpeed = 0.5f;
	public GameObject tapHandParent;
	public GameObject speedFastGlow;
	public GameObject speedFastImage;
	public GameObject speedNormalImage;
	public Image speedFastButton;
	public Color speedFastColor;

	/// <summary>
	/// Read each frame by updateFlow; a pipe takes 1/flowSpeedSlow or 1/flowSpeedFast seconds to
	/// fill.
	/// </summary>
	private bool fastForwardActive = false;
	/// <summary>
	/// Set by updateFlow once the last pipe is full; show polls it before hiding.
	/// </summary>
	private bool fillComplete = false;
	/// <summary>
	/// Set once every pipe has been shown; only then does the fast button glow.
	/// </summary>
	private bool pathClosed = false;
	/// <summary>
	/// Set by the first toggleSpeed call, so the tap hand is either never shown or faded out.
	/// </summary>
	private bool tapDone = false;

	public override void reset()
	{
		base.reset();

		skipAllowed = false;

		fillComplete = false;

		pathClosed = false;

		fastForwardActive = false;
		// Button visuals are refreshed right after the flags are cleared so they match the reset
		// state.
		setButtonColor();

		tapHandParent.Deactivate();
		tapDone = false;

		foreach (Text t in phase1Text)
			Tools.Hide(t);

		foreach (Text t in phase2Text)
			Tools.Hide(t);

		for (int i = 0; i < allPipes.Length; i++)
		{
			PipeShape pipeShape = allPipes[i];
			Anims.SlideDir fillDir = allPipesDir[i];

			pipeShape.resetFills(true);
			pipeShape.orientFillsToDir(fillDir, pipeShape.isPrimaryAxis(fillDir));
			pipeShape.transform.localPosition = Vector3.zero;
			pipeShape.gameObject.Deactivate();
		}

		Tools.Hide(skipBtn);
	}

	public override IEnumerator show()
	{
		//skip allowed?
		if (skipBtn != null)
			StartCoroutine(Anims.fadeIn(skipBtn, skipShowSpeed, skipDelay, Anims.Modes.EaseInOut, () => { skipAllowed = true; }));

		StartCoroutine(Anims.fadeIn(gameObject, animSpeed));
		yield return new WaitForSeconds(animSpeed);

		foreach (Text t in phase1Text)
		{
			StartCoroutine(Anims.fadeIn(t, animSpeed));
			yield return new WaitForSeconds(animSpeed);
		}

		yield return new WaitForSeconds(pipeShowStartBefore);

		//pipes
		allPipes[0].gameObject.Activate();
		// First and last pipes slide in together from the left before the rest; with one pipe both
		// refer to the same object.
		StartCoroutine(Anims.slideIn(allPipes[0].transform, Anims.SlideDir.Left, pipeSlideSpeed));

		allPipes[allPipes.Length - 1].gameObject.Activate();
		StartCoroutine(Anims.slideIn(allPipes[allPipes.Length - 1].transform, Anims.SlideDir.Left, pipeSlideSpeed));

		yield return new WaitForSeconds(pipeShowStartAfter);

		// Starts at 1 and stops before the last entry, since both ends are already shown.
		for (int i = 1; i < allPipes.Length - 1; i++)
		{
			PipeShape pipeShape = allPipes[i];

			if (!pipeShape.gameObject.activeSelf)
			{
				pipeShape.gameObject.Activate();
				StartCoroutine(Anims.slideIn(pipeShape.transform, Anims.SlideDir.Down, pipeSlideSpeed));
				yield return new WaitForSeconds(pipeShowStep);
			}
		}

		//enable path complete speed
		pathClosed = true;
		setButtonColor();

		//stream animation
		StartCoroutine(updateFlow());
		// updateFlow runs alongside, so the second texts and tap hand appear while the pipes fill.
		yield return new WaitForSeconds(pipeShowAllAfter);

		//text2
		foreach (Text t in phase2Text)
		{
			StartCoroutine(Anims.fadeIn(t, animSpeed));
			yield return new WaitForSeconds(animSpeed);
		}

		//tap hand!
		if (!tapDone)
		{
			// Skipped when toggleSpeed has already run during the earlier waits.
			tapHandParent.Activate();
			StartCoroutine(Anims.fadeIn(tapHandParent, 0.3f));
		}

		//wait for flow finish
		while (fillComplete == false)
			yield return null;
		// Reached only after updateFlow sets fillComplete; the loop above checks once per frame.
		yield return new WaitForSeconds(pipeFillAfter);
		yield return hide(false);
	}

	/// <summary>
	/// Three looks: when fast, the button is white with no glow and shows the normal-speed image;
	/// when slow, it shows the fast image and glows in speedFastColor only once pathClosed is set.
	/// </summary>
	void setButtonColor()
	{
		if (fastForwardActive)
		{
			speedFastButton.color = Colors.white();
			speedFastGlow.Deactivate();
			speedFastImage.Deactivate();
			speedNormalImage.Activate();
		}
		else
		{
			if (pathClosed)
			{
				speedFastButton.color = speedFastColor;
				speedFastGlow.Activate();
			}
			else
			{
				speedFastButton.color = Colors.white();
				speedFastGlow.Deactivate();
			}

			speedFastImage.Activate();
			speedNormalImage.Deactivate();
		}
	}

	public void toggleSpeed()
	{
		//hide the hand after first tap
		if (!tapDone)
		{
			tapDone = true; //fade out ongoing or already started

			// Fades out only if the hand is visible; if it was never shown, tapDone alone keeps
			// show from showing it later.
			if (tapHandParent.activeInHierarchy)
				StartCoroutine(Anims.fadeOut(tapHandParent, animSpeed, 0, Anims.Modes.EaseInOut, () => { tapHandParent.Deactivate(); }));
		}

		// Each call flips the speed, so a second tap returns to slow.
		fastForwardActive = !fastForwardActive;
		setButtonColor();
	}

	IEnumerator updateFlow()
	{
		fillComplete = false;

		//display pipes
		for (int i = 0; i < allPipes.Length; i++)
		{
			PipeShape pipeShape = allPipes[i];

			// Pipes already activated by show are skipped, so when started from show this loop
			// only acts on pipes that are still hidden.
			if (!pipeShape.gameObject.activeSelf)
			{
				pipeShape.gameObject.Activate();
				pipeShape.resetFills(false);
				pipeShape.mTransform.localPosition = Vector3.zero;

				StartCoroutine(Anims.slideIn(pipeShape.transform, Anims.SlideDir.Down, pipeSlideSpeed));
				yield return new WaitForSeconds(pipeShowStep);
			}
		}

		float flowTime = 0;
		int flowShape = 0;
		while (flowShape < allPipes.Length)
		{
			// The speed is read each frame, so a switch mid-pipe changes the rate from the next
			// frame; flowSpeedSlow 0.1 gives 10 s per pipe, flowSpeedFast 1.0 gives 1 s.
			flowTime += Time.deltaTime * (fastForwardActive ? flowSpeedFast : flowSpeedSlow);

			// Here flowTime is fill progress from 0 to 1 rather than seconds, so no division is
			// needed.
			float t = Mathf.Clamp01(flowTime);
			allPipes[flowShape].setFill(t, allPipesDir[flowShape], true);

			if (t >= 1)
			{
				flowTime = 0;
				flowShape++;
			}

			yield return null;
		}

		fillComplete = true;
	}
}
