/*
 * Plays a two-phase pipe instruction. First texts appear and the phase 1 pipes slide up and fill
 * one at a time; then second texts appear and the phase 2 pipes slide down and fill in turn. Each
 * pipe array has a direction array read with the same index, used both to orient fills in reset
 * and as the fill direction in show. Each fill lasts about flowTimeMax seconds, and the page hides
 * postFillDelay seconds after the last phase 2 pipe is full.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InstructionAnimViewPipe4 : InstructionAnimView
{
	public Text[] phase1Text;
	public float flowTimeMax = 1;
	public float postFillDelay = 2;
	public float phase1PipeShowStep;
	public PipeShape[] phase1Pipes;
	/// <summary>
	/// Needs at least as many entries as phase1Pipes; phase2FillDir likewise for phase2Pipes.
	/// </summary>
	public Anims.SlideDir[] phase1FillDir;

	public Text[] phase2Text;
	public float phase2PipeShowStep;
	public PipeShape[] phase2Pipes;
	public Anims.SlideDir[] phase2FillDir;

	public float pipeFadeSpeed = 0.5f;
	public float pipeSlideSpeed = 0.5f;

	public override void reset()
	{
		base.reset();

		skipAllowed = false;

		foreach (Text t in phase1Text)
			Tools.Hide(t);

		foreach (Text t in phase2Text)
			Tools.Hide(t);

		// Fills are cleared and oriented before the pipe is deactivated, so it is empty when slid
		// in.
		for (int i = 0; i < phase1Pipes.Length; i++)
		{
			PipeShape pipeShape = phase1Pipes[i];

			Anims.SlideDir fillDir = phase1FillDir[i];
			pipeShape.resetFills(true);
			pipeShape.orientFillsToDir(fillDir, pipeShape.isPrimaryAxis(fillDir));
			pipeShape.mTransform.localPosition = Vector3.zero;
			pipeShape.gameObject.Deactivate();
		}

		for (int i = 0; i < phase2Pipes.Length; i++)
		{
			PipeShape pipeShape = phase2Pipes[i];
			Anims.SlideDir fillDir = phase2FillDir[i];
			pipeShape.resetFills(true);
			pipeShape.orientFillsToDir(fillDir, pipeShape.isPrimaryAxis(fillDir));
			pipeShape.mTransform.localPosition = Vector3.zero;
			pipeShape.gameObject.Deactivate();
		}

		Tools.Hide(skipBtn);
	}

	public override IEnumerator show()
	{
		if (skipBtn != null)
			StartCoroutine(Anims.fadeIn(skipBtn, skipShowSpeed, skipDelay, Anims.Modes.EaseInOut, () => { skipAllowed = true; }));

		StartCoroutine(Anims.fadeIn(gameObject, animSpeed));
		yield return new WaitForSeconds(animSpeed);

		//text1
		foreach (Text t in phase1Text)
		{
			StartCoroutine(Anims.fadeIn(t, animSpeed));
			// Texts are staggered by animSpeed, the same time each fade is given.
			yield return new WaitForSeconds(animSpeed);
		}

		//1st pipes
		for (int i = 0; i < phase1Pipes.Length; i++)
		{
			PipeShape pipeShape = phase1Pipes[i];

			pipeShape.gameObject.Activate();
			StartCoroutine(Anims.slideIn(pipeShape.transform, Anims.SlideDir.Up, pipeSlideSpeed));

			// Unlike phase 2, every phase 1 pipe is activated and slid in without checking whether
			// it is already active.
			yield return new WaitForSeconds(phase1PipeShowStep);
		}

		float flowTime;

		//1st fill
		flowTime = 0;
		int flowShape = 0;
		while (flowShape < phase1Pipes.Length)
		{
			// flowTime grows before it is used, so the first frame already shows some fill; time
			// past the full mark is dropped when it resets for the next pipe.
			flowTime += Time.deltaTime;

			float t = Mathf.Clamp01(flowTime / flowTimeMax);
			phase1Pipes[flowShape].setFill(t, phase1FillDir[flowShape], true);

			if (t >= 1)
			{
				flowTime = 0;
				flowShape++;
			}

			yield return null;
		}

		//text2
		foreach (Text t in phase2Text)
		{
			StartCoroutine(Anims.fadeIn(t, animSpeed));
			yield return new WaitForSeconds(animSpeed);
		}

		//pipes
		for (int i = 0; i < phase2Pipes.Length; i++)
		{
			PipeShape pipeShape = phase2Pipes[i];

			// A pipe that is already active, such as one also listed in phase1Pipes, is not slid
			// in again and adds no phase2PipeShowStep wait.
			if (!pipeShape.gameObject.activeSelf)
			{
				pipeShape.gameObject.Activate();
				StartCoroutine(Anims.slideIn(pipeShape.transform, Anims.SlideDir.Down, pipeSlideSpeed));
				yield return new WaitForSeconds(phase2PipeShowStep);
			}
		}

		//2nd fill
		flowTime = 0;
		flowShape = 0;
		while (flowShape < phase2Pipes.Length)
		{
			PipeShape pipeShape = phase2Pipes[flowShape];

			flowTime += Time.deltaTime;

			float t = Mathf.Clamp01(flowTime / flowTimeMax);
			// Cross pieces are filled with false as the last argument, all other shapes with true.
			pipeShape.setFill(t, phase2FillDir[flowShape], pipeShape.shapeType != PipeShape.ShapeType.Cross);

			if (t >= 1)
			{
				flowTime = 0;
				flowShape++;
			}

			yield return null;
		}

		yield return new WaitForSeconds(postFillDelay);
		yield return hide(false);
	}
}
