/*
 * Animates a subgoal card into and out of its slot. setup fills texts, image and count and leaves
 * the back face active; fitToSize picks a width and stores targetScale, which each animation frame
 * multiplies into localScale. show(slot) parks the card hidden at the world origin, waits a
 * per-slot delay, fades it in and moves it to its parent's position, spinning in the Spin style
 * while setVisibleSide swaps faces to match the camera. hide stops running coroutines and flies
 * the card to the slot's position from the goal view. setAnimStyle picks the coroutines and tuning
 * fields used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

public class MatchSubgoalCardView : MonoBehaviour
{
	/// <summary>
	/// Cached in Awake; the animation coroutines read mTransform, so they depend on Awake having
	/// run.
	/// </summary>
	private Transform mTransform;
	/// <summary>
	/// Used by setVisibleSide to decide which face the camera sees; fetched again there if null.
	/// </summary>
	private Camera mCam;
	
	[FoldoutGroup("Refs")]
	public GameObject parentBack;
	[FoldoutGroup("Refs")]
	public GameObject parentFront;
	[FoldoutGroup("Refs")]
	public Image image;
	[FoldoutGroup("Refs")]
	public TMP_Text labelTitle;
	[FoldoutGroup("Refs")]
	public TMP_Text labelBody;
	[FoldoutGroup("Refs")]
	public TMP_Text labelCount;
	[FoldoutGroup("Refs")]
	public TMP_Text labelType;
	[FoldoutGroup("Refs")]
	public GameObject fxStart;
	[FoldoutGroup("Refs")]
	public GameObject fxEnd;

	public enum AnimStyle
	{
		Spin, Scale,
	}
	
	/// <summary>
	/// Seconds. baseShowDelay is added before every card's entry in both styles, not only Spin.
	/// </summary>
	[FoldoutGroup("Anim Spin")] public float baseShowDelay = 0.333f;
	/// <summary>
	/// Per-slot stagger for entry: slot 2 with the defaults starts after 0.333 + 2 * 0.5 = 1.333 s.
	/// </summary>
	[FoldoutGroup("Anim Spin")] public float cardSlotDelay = 0.5f;
	/// <summary>
	/// Per-slot stagger for exit, with no base delay, so slot 0 leaves at once.
	/// </summary>
	[FoldoutGroup("Anim Spin")] public float cardSlotDelayOut = 0.25f;
	[FoldoutGroup("Anim Spin")] [Title("Enter")] public float fadeInTime = 0.2f;
	/// <summary>
	/// Euler angles the card starts from and lerps to zero; 180 on Y starts it turned away, so the
	/// back shows first.
	/// </summary>
	[FoldoutGroup("Anim Spin")] public Vector3 spinStart = new Vector3(0, 180, 0);
	/// <summary>
	/// moveTime, spinTime and scaleTime run in parallel from one clock; the entry loop lasts as
	/// long as the longest of them.
	/// </summary>
	[FoldoutGroup("Anim Spin")] public float moveTime = 1.00f;
	[FoldoutGroup("Anim Spin")] public float spinTime = 1.00f;
	[FoldoutGroup("Anim Spin")] public float scaleTime = 1.00f;
	[FoldoutGroup("Anim Spin")] [Title("Exit")] public float fadeOutTime = 0.2f;
	[FoldoutGroup("Anim Spin")] public float fadeOutDelay = 1.00f;
	/// <summary>
	/// Euler angles the exit lerps to, starting from zero rotation.
	/// </summary>
	[FoldoutGroup("Anim Spin")] public Vector3 exitSpin = new Vector3(0, 180, 0);
	[FoldoutGroup("Anim Spin")] public float moveOutTime = 1.00f;
	[FoldoutGroup("Anim Spin")] public float spinOutTime = 1.00f;
	[FoldoutGroup("Anim Spin")] public float scaleOutTime = 1.00f;

	/// <summary>
	/// Each mode and curve pair is handed with its channel's duration to Anims.getPct to shape that
	/// channel's progress.
	/// </summary>
	[FoldoutGroup("Anim Spin")] public Anims.Modes moveMode;
	[FoldoutGroup("Anim Spin")] public AnimationCurve moveCurve;
	[FoldoutGroup("Anim Spin")] public Anims.Modes spinMode;
	[FoldoutGroup("Anim Spin")] public AnimationCurve spinCurve;
	[FoldoutGroup("Anim Spin")] public Anims.Modes scaleMode;
	[FoldoutGroup("Anim Spin")] public AnimationCurve scaleCurve;
	[FoldoutGroup("Anim Spin")] public Anims.Modes moveOutMode;
	[FoldoutGroup("Anim Spin")] public AnimationCurve moveOutCurve;
	[FoldoutGroup("Anim Spin")] public Anims.Modes spinOutMode;
	[FoldoutGroup("Anim Spin")] public AnimationCurve spinOutCurve;
	[FoldoutGroup("Anim Spin")] public Anims.Modes scaleOutMode;
	[FoldoutGroup("Anim Spin")] public AnimationCurve scaleOutCurve;

	/// <summary>
	/// Scale-style counterparts of the Spin settings; this style has no rotation channel.
	/// </summary>
	[FoldoutGroup("Anim Scale")] public float animScalecardSlotDelay = 0.5f;
	[FoldoutGroup("Anim Scale")] public float animScalecardSlotDelayOut = 0.25f;
	[FoldoutGroup("Anim Scale")] [Title("Enter")] public float animScalefadeInTime = 0.2f;
	[FoldoutGroup("Anim Scale")] public float animScalemoveTime = 1.00f;
	[FoldoutGroup("Anim Scale")] public float animScalescaleTime = 1.00f;
	[FoldoutGroup("Anim Scale")] [Title("Exit")] public float animScalefadeOutTime = 0.2f;
	[FoldoutGroup("Anim Scale")] public float animScalefadeOutDelay = 1.00f;
	[FoldoutGroup("Anim Scale")] public float animScalemoveOutTime = 1.00f;
	[FoldoutGroup("Anim Scale")] public float animScalescaleOutTime = 1.00f;

	[FoldoutGroup("Anim Scale")] public Anims.Modes animScalemoveMode;
	[FoldoutGroup("Anim Scale")] public AnimationCurve animScalemoveCurve;
	[FoldoutGroup("Anim Scale")] public Anims.Modes animScalescaleMode;
	[FoldoutGroup("Anim Scale")] public AnimationCurve animScalescaleCurve;
	[FoldoutGroup("Anim Scale")] public Anims.Modes animScalemoveOutMode;
	[FoldoutGroup("Anim Scale")] public AnimationCurve animScalemoveOutCurve;
	[FoldoutGroup("Anim Scale")] public Anims.Modes animScalescaleOutMode;
	[FoldoutGroup("Anim Scale")] public AnimationCurve animScalescaleOutCurve;
	
	[FoldoutGroup("Refs")]
	public float referenceSize = 300f;
	[FoldoutGroup("Refs")]
	public float widthLG = 300f;
	[FoldoutGroup("Refs")]
	public float widthSM = 200f;
	[FoldoutGroup("Refs")]
	public Vector2 scaleRange = new Vector2(0, 1f);
	/// <summary>
	/// Set by fitToSize and multiplied into the scale on every animation frame, so the card grows
	/// to and leaves from this size; fitToSize should run before show, or this stays 1.
	/// </summary>
	private float targetScale = 1.00f;

	/// <summary>
	/// Spin unless setAnimStyle changes it; read when show or hide starts, so a change
	/// mid-animation only affects the next call.
	/// </summary>
	private AnimStyle animStyle = AnimStyle.Spin;

    private void Awake()
	{
		mCam = Camera.main;
		mTransform = transform;
	}

	public void setAnimStyle(MatchSubgoalCardView.AnimStyle newStyle)
	{
		animStyle = newStyle;
	}

	/// <summary>
	/// Uses widthLG or widthSM as the card width and shrinks it further when sz is below widthSM.
	/// With the defaults 300 and 200: sz 350 gives width 300 and scale 1, sz 250 gives width 200
	/// and scale 1, sz 150 gives width 200 and scale 150 / 200 = 0.75.
	/// </summary>
	public void fitToSize(float sz)
	{
		RectTransform rt = (RectTransform)transform;
		if (sz > widthLG)
		{
			// Horizontal offsets are set symmetrically about the anchors so the card stays
			// centred; the vertical offsets are kept.
			rt.offsetMin = new Vector2(widthLG * -0.5f, rt.offsetMin.y);
			rt.offsetMax = new Vector2(widthLG * 0.5f, rt.offsetMax.y);
			targetScale = 1.00f;
		}
		else
		{
			rt.offsetMin = new Vector2(widthSM * -0.5f, rt.offsetMin.y);
			rt.offsetMax = new Vector2(widthSM * 0.5f, rt.offsetMax.y);

			if (sz < widthSM)
			{
				targetScale = sz / widthSM;
			}
			else
			{
				targetScale = 1.00f;
			}
		}
		// The result is clamped to scaleRange, 0 to 1 by default, and applied at once so the card
		// has its size even before an animation runs.
		targetScale = Mathf.Clamp(targetScale, scaleRange.x, scaleRange.y);
		transform.localScale = Vector3.one * targetScale;
	}

	public void setup(Sprite sprite, string title, string body, int count, string typeName )
	{
		labelCount.text = Formatter.commaSep(count);
		labelTitle.text = title;
		labelBody.text = body;
		image.sprite = sprite;
		labelType.text = typeName;
		// Back active and front inactive is the state setVisibleSide expects before the spin
		// brings the front round.
		this.parentBack.Activate();
		this.parentFront.Deactivate();
	}

	public void show(int slot)
	{
		if (animStyle == AnimStyle.Spin)
		{
			// Delay = baseShowDelay + slot * cardSlotDelay, so cards in higher slots enter later.
			StartCoroutine(animateInSpin(baseShowDelay + ((float)slot) * cardSlotDelay));
		}
		else
		{
			// The Scale style still uses baseShowDelay from the Spin group, plus slot *
			// animScalecardSlotDelay.
			StartCoroutine(animateInScale(baseShowDelay + ((float)slot) * animScalecardSlotDelay));
		}
	}
	
	IEnumerator animateInSpin(float delay)
	{
		Vector3 posStart = Vector3.zero;
		// The target is the parent's world position captured now, before the delay; if the parent
		// moves during the wait the card still heads to the old spot.
		Vector3 posEnd = mTransform.parent.position;
		Vector3 angStart = spinStart;
		Vector3 angEnd = Vector3.zero;
		
		// The card is placed at the world origin with zero scale and hidden so nothing shows
		// during the delay.
		mTransform.position = posStart;
		mTransform.eulerAngles = angStart;
		mTransform.localScale = Vector3.zero;
	    Tools.Hide(this.gameObject);
	    if( delay > 0 ) yield return new WaitForSeconds(delay);

		// The fade runs as its own coroutine alongside the move, spin and scale loop.
		StartCoroutine (Anims.fadeIn(this.gameObject, fadeInTime));

		float timeMax = Mathf.Max(Mathf.Max(moveTime, spinTime),scaleTime);
		float time = 0;
		// Time advances after the pose is set, so the first frame uses time 0 and the loop exits
		// on the first check where time has passed timeMax.
		while(time <= timeMax)
		{
			float pctMove = Anims.getPct(time, moveTime, moveMode, moveCurve);
			float pctSpin = Anims.getPct(time, spinTime, spinMode, spinCurve);
			float pctScale = Anims.getPct(time, scaleTime, scaleMode, scaleCurve);
			
			mTransform.position = Vector3.Lerp(posStart, posEnd, pctMove);
			mTransform.eulerAngles = Vector3.Lerp(angStart, angEnd, pctSpin);
			mTransform.localScale = Vector3.one * targetScale * pctScale;

			time += Time.deltaTime;
			
			// Called every frame because the spin can carry the card past edge-on at any point.
			setVisibleSide();
			
			yield return null;	
		}
		
		// Snaps to the exact end pose, since the last loop frame can fall short of it.
		mTransform.position = posEnd;
		mTransform.eulerAngles = angEnd;
		mTransform.localScale = Vector3.one * targetScale;
	}

	IEnumerator animateInScale(float delay)
	{
		Vector3 posStart = Vector3.zero;
		Vector3 posEnd = mTransform.parent.position;
		mTransform.position = posStart;
		mTransform.eulerAngles = Vector3.zero;
		mTransform.localScale = Vector3.zero;
	    // No rotation in this style, so the face is chosen once, with the card upright.
	    setVisibleSide();
		Tools.Hide(this.gameObject);
	    if( delay > 0 ) yield return new WaitForSeconds(delay);
		
		StartCoroutine (Anims.fadeIn(this.gameObject, animScalefadeInTime));

		float timeMax = Mathf.Max(animScalemoveTime, animScalescaleTime);
		float time = 0;
		while(time <= timeMax)
		{
			float pctMove = Anims.getPct(time, animScalemoveTime, animScalemoveMode, animScalemoveCurve);
			float pctScale = Anims.getPct(time, animScalescaleTime, animScalescaleMode, animScalescaleCurve);

			mTransform.position = Vector3.Lerp(posStart, posEnd, pctMove);
			mTransform.localScale = Vector3.one * targetScale * pctScale;

			time += Time.deltaTime;

			yield return null;	
		}
		
		mTransform.position = posEnd;
		mTransform.eulerAngles = Vector3.zero;
		mTransform.localScale = Vector3.one * targetScale;
	}

	public void hide(MatchGoalView mainGoalView, int slot)
	{
		// Stops the entry animation if it is still running, along with any other coroutine started
		// on this behaviour, so the two don't fight over the transform.
		StopAllCoroutines();
		Vector3 posEnd;
		mainGoalView.getGoalPosition(slot, out posEnd);
		if (animStyle == AnimStyle.Spin)
		{
			// Exit delay is slot * cardSlotDelayOut with no base delay.
			StartCoroutine(animateOutSpin(posEnd, slot * cardSlotDelayOut));
		}
		else
		{
			StartCoroutine(animateOutScale(posEnd, slot * animScalecardSlotDelayOut));
		}
	}

	IEnumerator animateOutSpin(Vector3 posEnd, float delay)
	{
		// Starts from wherever the card is now, which may be mid-entry if hide interrupted show.
		Vector3 posStart = mTransform.position;
		// Rotation starts from zero, so a card interrupted mid-spin snaps upright on the first
		// exit frame.
		Vector3 angStart = Vector3.zero;
		Vector3 angEnd = exitSpin;
		
		if( delay > 0 ) yield return new WaitForSeconds(delay);
		
		// fadeOutTime and fadeOutDelay go to Anims.fadeOut, which runs alongside the move loop.
		StartCoroutine (Anims.fadeOut(this.gameObject, fadeOutTime, fadeOutDelay));

		float timeMax = Mathf.Max(Mathf.Max(moveOutTime, spinOutTime),scaleOutTime);
		float time = 0;
		while(time <= timeMax)
		{
			float pctMove = Anims.getPct(time, moveOutTime, moveOutMode, moveOutCurve);
			float pctSpin = Anims.getPct(time, spinOutTime, spinOutMode, spinOutCurve);
			float pctScale = Anims.getPct(time, scaleOutTime, scaleOutMode, scaleOutCurve);
			
			mTransform.position = Vector3.Lerp(posStart, posEnd, pctMove);
			mTransform.eulerAngles = Vector3.Lerp(angStart, angEnd, pctSpin);
			mTransform.localScale = Vector3.one * targetScale * pctScale;

			time += Time.deltaTime;
			
			setVisibleSide();
			
			yield return null;	
		}
		
		mTransform.position = posEnd;
		mTransform.eulerAngles = angEnd;
	}

	IEnumerator animateOutScale(Vector3 posEnd, float delay)
	{
		Vector3 posStart = mTransform.position;
		
		if( delay > 0 ) yield return new WaitForSeconds(delay);
		
		StartCoroutine (Anims.fadeOut(this.gameObject, animScalefadeOutTime, animScalefadeOutDelay));
		
		float timeMax = Mathf.Max(animScalemoveOutTime, animScalescaleOutTime);
		float time = 0;
		while(time <= timeMax)
		{
			float pctMove = Anims.getPct(time, animScalemoveOutTime, animScalemoveOutMode, animScalemoveOutCurve);
			float pctScale = Anims.getPct(time, animScalescaleOutTime, animScalescaleOutMode, animScalescaleOutCurve);
			
			mTransform.position = Vector3.Lerp(posStart, posEnd, pctMove);
			mTransform.localScale = Vector3.one * targetScale * pctScale;
			
			time += Time.deltaTime;
			
			yield return null;	
		}
		
		mTransform.position = posEnd;
	}

	bool setVisibleSide()
	{
		if (mCam == null)
			mCam = Camera.main;
		// Dot of the front-to-camera vector with the front's forward axis: a negative value means
		// the camera is on the side the front's forward points away from, the side a UI element's
		// face is seen from.
		float val = Vector3.Dot(mCam.transform.position - parentFront.transform.position, parentFront.transform.forward);
		if (val < 0) // facing the right way?
		{
			// Activation changes only when the face actually changes, not on every frame.
			if (parentFront.activeSelf == false)
			{
				parentFront.Activate();
				parentBack.Deactivate();
				updateShadow();
			}
		}
		else if (parentFront.activeSelf == true)
		{
			parentFront.Deactivate();
			parentBack.Activate();
			updateShadow();
		}
		return false;
	}//..	setVisibleSide()

	void updateShadow()
	{
	}
}
