/*
 * Runs a tutorial page that demonstrates dragging and flow. reset hides every text, the pointer
 * and the skip button, parks the drag shape at moveStart and deactivates the pieces at local zero.
 * Skipping stays disabled until the skip button has faded in. show fades the page in, reveals the
 * first-phase texts one by one and waits for dragFlow. It then reveals the second-phase texts,
 * waits endPageDelay and hides.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InstructionAnimViewPipe1 : InstructionAnimView
{
	public Text[] textPhase1;
	public Text[] textPhase2;
	public Image moveHighlight;
	public Image movePointer;
	public Transform moveShape;
	public Vector3 moveStart;
	public Vector3 moveEnd;
	public float textPhase1Speed = 0.3f;
	public float textPhase2Speed = 0.3f;
	public float moveTime = 1;
	public Anims.Modes moveMode = Anims.Modes.EaseInOut;

	public PipeShape[] shapes;
	public float flowTimeMax;

	private float flowTime;
	private int flowShape;

	public override void reset()
	{
		base.reset();
		// Overrides the base reset, so skipping is off until the skip fade's callback turns it on.
		skipAllowed = false;
		foreach (Text textField in textPhase1)
		{
			Tools.Hide(textField);
		}
		foreach (Text textField in textPhase2)
		{
			Tools.Hide(textField);
		}
		moveShape.localPosition = moveStart;
		Tools.Hide(moveHighlight);
		Tools.Hide(movePointer);

		foreach (PipeShape shape in shapes)
		{
			// Pieces return to local zero and stay inactive until dragFlow drops them in.
			shape.mTransform.localPosition = Vector3.zero;
			shape.gameObject.Deactivate();
		}

		Tools.Hide(skipBtn);

	}
	
	public override IEnumerator show()
	{
		if (skipBtn != null)
		{
			StartCoroutine(
				Anims.fadeIn(
					skipBtn, 
					skipShowSpeed, 
					skipDelay,
					Anims.Modes.EaseInOut,
					() => { skipAllowed = true; }));
		}
		StartCoroutine(
			Anims.fadeIn(
				gameObject,
				animSpeed));

		yield return new WaitForSeconds(animSpeed);

		foreach (Text textField in textPhase1)
		{
			StartCoroutine(
				Anims.fadeIn(
					textField,
					animSpeed));
			// The texts are staggered by textPhase1Speed, while each fade lasts animSpeed.
			yield return new WaitForSeconds(textPhase1Speed);
		}

		yield return StartCoroutine(dragFlow());
		
		foreach (Text textField in textPhase2)
		{
			StartCoroutine(
				Anims.fadeIn(
					textField,
					animSpeed));
			yield return new WaitForSeconds(textPhase2Speed);
		}
		
		yield return new WaitForSeconds(endPageDelay);
		yield return hide();
	}

	private IEnumerator dragFlow()
	{
		// Drop Pieces
		float slideTime = 0.3f;
		// Pieces drop in this fixed order, each slide given slideTime before the next starts.
		int[] order = {0, 2, 1};
		foreach (int shape in order)
		{
			shapes[shape].gameObject.Activate();
			StartCoroutine(
				Anims.slideIn(
					shapes[shape].mTransform, 
					Anims.SlideDir.Down,
					slideTime));
			// Each piece appears empty, so the later flow visibly fills it.
			shapes[shape].setFill(0, Anims.SlideDir.Left, true);
			yield return new WaitForSeconds(slideTime);
		}

		// Play Drag Demo
		float fadeSpeed = 0.3f;
		StartCoroutine(
			Anims.fadeIn(
				moveHighlight,
				fadeSpeed));
		StartCoroutine(
			Anims.fadeIn(
				movePointer,
				fadeSpeed));
		// fadeSpeed sits where Anims.scale takes its delay, and the yield waits until the shape
		// reaches moveEnd.
		yield return 
			Anims.localMove(
				moveShape, 
				moveStart,
				moveEnd, 
				moveTime,
				fadeSpeed,
				moveMode);
		StartCoroutine(
			Anims.fadeOut(
				moveHighlight,
				fadeSpeed));
		StartCoroutine(
			Anims.fadeOut(
				movePointer,
				fadeSpeed));
		
		// Flow!!!
		flowShape = 0;
		flowTime = 0;
		
		// Fills pieces one at a time in array order, each over flowTimeMax seconds. Example: with
		// flowTimeMax = 2, a piece is half full after 1 s. flowTime returns to 0 as each piece
		// fills, and the loop yields once per frame.
		while (flowShape < shapes.Length)
		{
			flowTime += Time.deltaTime;
			float flowAmt = Mathf.Clamp01(flowTime / flowTimeMax);
			shapes[flowShape].setFill(flowAmt, Anims.SlideDir.Left, true);
			if (flowAmt >= 1)
			{
				flowTime = 0;
				flowShape++;
			}
			yield return null;
		}
	}
	
}
