/*
 * Runs an instruction page in which pipe pieces slide in and then fill one after another while a
 * running score counts up. reset puts every text, score label and pipe back into a hidden, empty
 * state. show fades the view in, reveals the first texts, slides the pipes in and runs scoreFlow.
 * It then shows the second texts and hides the view. scoreFlow reads scoreTexts with the same
 * index as shapes, so scoreTexts needs at least as many entries as shapes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InstructionAnimViewPipe2 : InstructionAnimView
{
	public Text[] textPhase1;
	public Text[] textPhase2;
	public PipeShape[] shapes;

	public float textPhase1Speed = 0.3f;
	public float textPhase2Speed = 0.3f;

	public float pipeFlowDelay = 2.0f;
	public float flowTimeMax = 1.0f;
	public float pipeFlowRepeatDelay = 2.0f;

	public float pipeShowStep = 0.3f;
	public float pipeSlideSpeed = 0.5f;

	public float scoreMoveDist = 50.0f;

	/// <summary>
	/// Seconds spent filling the current pipe; it goes back to 0 when a pipe is full, which starts
	/// the next pipe's label pop-up.
	/// </summary>
	private float flowTime;
	private int flowShape;

	public Text totalScore;
	public Text[] scoreTexts;

	public override void reset()
	{
		base.reset();

		skipAllowed = false;

		totalScore.text = "0";

		foreach (Text t in textPhase1)
			Tools.Hide(t);

		foreach (Text t in textPhase2)
			Tools.Hide(t);

		foreach (Text t in scoreTexts)
			Tools.Hide(t);

		foreach (PipeShape pipeShape in shapes)
		{
			pipeShape.resetFills(true);

			Anims.SlideDir fillDir = (pipeShape.shapeType == PipeShape.ShapeType.CornerTR) ? Anims.SlideDir.Right : Anims.SlideDir.Up;
			pipeShape.orientFillsToDir(fillDir, pipeShape.isPrimaryAxis(fillDir));

			// Puts the pipe back at its local origin, undoing any offset left from an earlier run.
			pipeShape.mTransform.localPosition = Vector3.zero;

			pipeShape.gameObject.Deactivate();
		}

		Tools.Hide(skipBtn);
	}

	public override IEnumerator show()
	{
		// skipAllowed stays false until the fade's completion callback sets it.
		if (skipBtn != null)
			StartCoroutine(Anims.fadeIn(skipBtn, skipShowSpeed, skipDelay, Anims.Modes.EaseInOut, () => { skipAllowed = true; }));

		StartCoroutine(Anims.fadeIn(gameObject, animSpeed));
		yield return new WaitForSeconds(animSpeed);

		//text 1
		foreach (Text t in textPhase1)
		{
			// Fades are started without waiting, so each text begins textPhase1Speed seconds after
			// the previous one and the fades may overlap.
			StartCoroutine(Anims.fadeIn(t, animSpeed));
			yield return new WaitForSeconds(textPhase1Speed);
		}

		//display pipes
		yield return new WaitForSeconds(pipeFlowDelay);

		// Only pipes that are still inactive are slid in, each followed by a pipeShowStep wait;
		// with 0.3 s, four pipes start at 0, 0.3, 0.6 and 0.9 s.
		for (int i = 0; i < shapes.Length; i++)
		{
			PipeShape pipeShape = shapes[i];

			if (!pipeShape.gameObject.activeSelf)
			{
				pipeShape.gameObject.Activate();

				StartCoroutine(Anims.slideIn(pipeShape.transform, Anims.SlideDir.Down, pipeSlideSpeed));
				yield return new WaitForSeconds(pipeShowStep);
			}
		}

		//score flow
		yield return scoreFlow();

		//text 2
		foreach (Text t in textPhase2)
		{
			StartCoroutine(Anims.fadeIn(t, animSpeed));
			yield return new WaitForSeconds(textPhase2Speed);
		}

		yield return new WaitForSeconds(endPageDelay);
		yield return hide(false);
	}

	IEnumerator scoreFlow()
	{
		for (int i = 0; i < shapes.Length; i++)
		{
			// All score labels are hidden and all pipes emptied before the flow starts.
			Tools.Hide(scoreTexts[i]);

			switch (shapes[i].shapeType)
			{
				case PipeShape.ShapeType.CornerTR:
					shapes[i].setFill(0, Anims.SlideDir.Top, true);
					break;

				default:
					shapes[i].setFill(0, Anims.SlideDir.Left, true);
					break;
			}
		}

		int score = 0;
		// Each pipe adds scoreStep times its 1-based position, so with three pipes the total reads
		// 10, then 30, then 60.
		int scoreStep = 10;

		Anims.SlideDir fillDir = Anims.SlideDir.Left;

		totalScore.text = "0";

		flowShape = 0;
		flowTime = 0;
		while (flowShape < shapes.Length)
		{
			// flowTime is 0 only on the first frame of each pipe, because it is incremented right
			// after this check, so the label pop-up and score update happen once per pipe.
			if (flowTime <= 0)
			{
				Vector3 sourcePos = Vector3.zero;
				Vector3 toPos;

				switch (shapes[flowShape].shapeType)
				{
					// Top-right corners send their label left and fill toward Left; every other
					// shape sends its label up and fills toward Top.
					case PipeShape.ShapeType.CornerTR:
						toPos = sourcePos + Vector3.left * scoreMoveDist;
						fillDir = Anims.SlideDir.Left;
						break;

					default:
						toPos = sourcePos + Vector3.up * scoreMoveDist;
						fillDir = Anims.SlideDir.Top;
						break;
				}

				StartCoroutine(Anims.fadeIn(scoreTexts[flowShape], 0.3f));
				StartCoroutine(Anims.localMove(scoreTexts[flowShape].transform, sourcePos, toPos, 0.5f, 0, Anims.Modes.EaseOut));
				StartCoroutine(Anims.scale(scoreTexts[flowShape].transform, 0.0f, 1.0f, 1.0f, 0, Anims.Modes.Spring));

				score += scoreStep * (flowShape + 1);
				totalScore.text = Formatter.commaSep(score);
			}

			flowTime += Time.deltaTime;

			// Each pipe takes about flowTimeMax seconds; any time past the full mark is dropped
			// when flowTime is reset.
			float t = Mathf.Clamp01(flowTime / flowTimeMax);
			shapes[flowShape].setFill(t, fillDir, true);

			if (t >= 1)
			{
				flowTime = 0;
				flowShape++;
			}

			yield return null;
		}
	}
}
