/*
 * Shows a bonus badge that displays a score gain. show caches the transform, writes "+delta" into
 * the label and sets the sprite. animate then places the badge and grows the image and the label
 * from zero after a delay. It waits showDelay, passes the label's world position to the callback,
 * shrinks the whole badge to nothing and deactivates it. show must run before animate, because
 * playAnimation uses mTransform, which only show assigns.
 */
using System;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CubeBonusView : MonoBehaviour
{
	private Transform mTransform;

	[FoldoutGroup("Refs")]
	public TMP_Text label;

	[FoldoutGroup("Refs")]
	public Image image;

	[Title("Intro")]
	[FoldoutGroup("Animation")]
	public float scaleTime = 1f;
	[FoldoutGroup("Animation")]
	public Anims.Modes scaleMode = Anims.Modes.Spring;
	[FoldoutGroup("Animation")]
	public float textDelay = 0.2f;
	[FoldoutGroup("Animation")]
	public AnimationCurve scaleCurve;

	[Title("Display")]
	[FoldoutGroup("Animation")]
	public float showDelay = 1f;
	[FoldoutGroup("Animation")]
	public float moveDist = 20f;
	[FoldoutGroup("Animation")]
	public Anims.Modes moveMode = Anims.Modes.Linear;

	[Title("Outro")]
	[FoldoutGroup("Animation")]
	public float scaleOutTime = 0.3f;
	[FoldoutGroup("Animation")]
	public Anims.Modes scaleOutMode = Anims.Modes.EaseIn;

	public void show(float delta, Sprite newSprite)
	{
		mTransform = transform;

		label.text = "+" + Formatter.commaSep(delta);

		image.sprite = newSprite;
	}

	public void animate(Vector3 pos, float delay, Action<Vector3> onShown)
	{
		base.StartCoroutine(playAnimation(pos, delay, onShown));
	}
	
	private System.Collections.IEnumerator playAnimation(Vector3 pos, float delay, Action<Vector3> onShown)
	{
		// The root is reset to full scale each run, because the previous run ended by shrinking it
		// to zero.
		mTransform.localScale = Vector3.one;
		mTransform.position = pos;
		Transform tfi = image.transform;
		Transform tft = label.transform;
		// The image and label start at zero scale, so nothing shows during the initial delay.
		tfi.localScale = Vector3.zero;
		tft.localScale = Vector3.zero;


		yield return new WaitForSeconds(delay);
		base.StartCoroutine(
			Anims.scale(tfi, 0, 1, scaleTime, 0, scaleMode, null, scaleCurve));
		// The label's scale uses textDelay as its delay, so the text pops in just after the image,
		// with both sharing scaleTime and scaleCurve.
		base.StartCoroutine(
			Anims.scale(tft, 0, 1, scaleTime, textDelay, scaleMode, null, scaleCurve));
		yield return new WaitForSeconds(showDelay);
		if (onShown != null)
		{
			// The label's world position is passed on, so whatever the callback spawns starts
			// where the "+delta" text sits.
			onShown(tft.position);
		}
		// This yield waits for the shrink to finish before deactivating, so the badge disappears
		// only once its scale reaches zero.
		yield return 
			Anims.scale(transform, 1, 0, scaleOutTime, 0, scaleOutMode);
		gameObject.Deactivate();
	}
}
