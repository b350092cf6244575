/*
 * Slides a panel between local zero and an offset sized by its own rect, swapping the show and
 * hide images so only the one matching the next action is enabled. toggle picks show or hide from
 * shown. Start hides without animation only when shown was set true, because hide returns early
 * when the panel is already hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlidingControlPanel : MonoBehaviour {
	public Anims.Modes animMode = Anims.Modes.SpringTight;
	public float animTime = 0.6f;
	public Vector2 slideDirection = Vector2.zero;
	public Vector2 slideDirectionAndroid = Vector2.zero;
	public Image showImage;
	public Image hideImage;
	public bool shown;

	void Start () {
		this.hide(false);
	}

	public void toggle () {
		if (shown) {
			this.hide(true);
		}
		else {
			this.show(true);
		}
	}

	public void show (bool animated) {
		this.shown = true;
		if (showImage != null) {
			showImage.enabled = false;
		}
		if (hideImage != null) {
			hideImage.enabled = true;
		}
		var rect = GetComponent<RectTransform>().rect;
		var dir = slideDirection;
#if UNITY_ANDROID
		dir = slideDirectionAndroid;
#endif
		// Example: a 300-wide panel with a slide direction of (-1, 0) moves to local x -300.
		var showPos = new Vector3(rect.width * dir.x, rect.height * dir.y, 0);
		if (animated) {
			// Starts from the current local position, so toggling mid-slide continues from
			// wherever the panel is.
			StartCoroutine(
				Anims.localMove(
					this.transform,
					this.transform.localPosition,
					showPos,
					this.animTime,
					0f,
					this.animMode
				)
			);
		}
		else {
			this.transform.localPosition = showPos;
		}
	}

	public void hide (bool animated) {
		// Already hidden: the images and position are left as they are.
		if (!this.shown) {
			return;
		}

		this.shown = false;
		if (showImage != null) {
			showImage.enabled = true;
		}
		if (hideImage != null) {
			hideImage.enabled = false;
		}
		if (animated) {
			StartCoroutine(
				Anims.localMove(
					this.transform,
					this.transform.localPosition,
					Vector3.zero,
					this.animTime,
					0f,
					this.animMode
				)
			);
		}
		else {
			this.transform.localPosition = Vector3.zero;
		}
	}
}
