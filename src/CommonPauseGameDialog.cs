/*
 * Shows the pause dialog instantly when a PauseGameSignal arrives and hides it on a
 * ResumeGameSignal or EndGameSignal. Opacity and a 0.9-to-1 scale move together inside one Anims
 * interpolation callback. Raycast blocking and interactability change before the animation starts,
 * so input matches the shown state immediately. Start binds the handlers and then hides without
 * animation.
 */
using UnityEngine;

public class CommonPauseGameDialog : MonoBehaviour {

	public float animSpeed = 0.25f;
	public CanvasGroup CanvasGroup;
	public Transform DialogTransform;

	private float scale = 0.9f;
	private bool isShown;

	void Start () {
		GlobalContext.BindSignals(this);
		Hide(false);
	}

	[SimpleSignals.ListenTo(typeof(PauseGameSignal))]
	public void OnPauseGameSignal() {
        // Not animated, so the dialog is at full alpha on the same frame the pause arrives.
        Show(false);
    }

	[SimpleSignals.ListenTo(typeof(ResumeGameSignal))]
	public void OnResumeGameSignal() {
        // Fades out only when visible; otherwise alpha is set straight to zero.
        Hide(this.isShown);
    }

	[SimpleSignals.ListenTo(typeof(EndGameSignal))]
	public void OnEndGameSignal() {
        Hide(this.isShown);
    }

	public void Show(bool animated) {
		this.CanvasGroup.blocksRaycasts = true;
    	this.CanvasGroup.interactable = true;
    	this.isShown = true;

		if (animated) {
			StartCoroutine(
				Anims.interp(
					this.animSpeed,
					0.0f,
					Anims.Modes.EaseOut,
					(pct) => {
						if (this.CanvasGroup != null) {
							this.CanvasGroup.alpha = pct;
						}
						this.DialogTransform.localScale = Vector3.Lerp(Vector3.one * scale, Vector3.one, pct);
					}
				)
			);
		}
		else {
			StopAllCoroutines();
            this.CanvasGroup.alpha = 1f;
            this.DialogTransform.localScale = Vector3.one;
		}
	}

	public void Hide (bool animated) {
		this.CanvasGroup.blocksRaycasts = false;
    	this.CanvasGroup.interactable = false;
    	this.isShown = false;

    	if (animated) {
			StartCoroutine(
				Anims.interp(
					this.animSpeed,
					0.0f,
					Anims.Modes.EaseIn,
					(pct) => {
						if (this.CanvasGroup != null) {
							this.CanvasGroup.alpha = 1f - pct;
						}
						this.DialogTransform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * scale, pct);
					},
					null,
					() => {
						// Resets the scale after the fade, so the dialog is at full size when
						// shown again.
						this.DialogTransform.localScale = Vector3.one;
					}
				)
			);
		}
		else {
			// Stopping coroutines keeps an unfinished fade from changing alpha after this
			// assignment.
			StopAllCoroutines();
            this.CanvasGroup.alpha = 0f;
		}
	}
}
