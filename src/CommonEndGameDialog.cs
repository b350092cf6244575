/*
 * Shows this dialog when a RequestEndGameSignal arrives and hides it on a ResumeGameSignal or
 * EndGameSignal, fading the canvas group while scaling the dialog between 0.9 and full size. Start
 * binds the signal handlers and then hides without animation, so the dialog begins invisible and
 * lets clicks pass through. Show and Hide switch raycast blocking and interactability before any
 * animation runs, so input follows the new state at once while the visuals catch up.
 */
using UnityEngine;

public class CommonEndGameDialog : MonoBehaviour {

	public float animSpeed = 0.25f;
	public CanvasGroup CanvasGroup;
	public Transform DialogTransform;

	/// <summary>
	/// Size the dialog grows from on show and shrinks to on hide; at pct 0.5 the scale is 0.95.
	/// </summary>
	private float scale = 0.9f;
	private bool isShown;

	void Start () {
		GlobalContext.BindSignals(this);
		Hide(false);
	}

	[SimpleSignals.ListenTo(typeof(RequestEndGameSignal))]
	public void OnRequestEndGameSignal() {
        Show(true);
    }

	[SimpleSignals.ListenTo(typeof(ResumeGameSignal))]
	public void OnResumeGameSignal() {
        // Animates only if the dialog was visible, so a resume while hidden just sets alpha to
        // zero without replaying a fade.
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
			// Stops any running fade first so a leftover coroutine cannot overwrite the alpha set
			// here.
			StopAllCoroutines();
            this.CanvasGroup.alpha = 1f;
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
						// Restores full scale once hidden, because a non-animated Show never sets
						// the scale.
						this.DialogTransform.localScale = Vector3.one;
					}
				)
			);
		}
		else {
			StopAllCoroutines();
            this.CanvasGroup.alpha = 0f;
		}
	}
}
