/*
 * Shows a timed powerup hint toast. show picks the text, icon, panel sprite and sound for the
 * powerup index and slides the toast in. It then waits in real time until a static dismiss time
 * passes, fades the toast out, plays the hide sound and deactivates the object. The dismiss time
 * is static and shared by all instances. A nonzero value present when the slide-in ends is kept
 * rather than replaced by visibleDuration.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BubblePregameToaster : MonoBehaviour, IPointerClickHandler {
	public Image powerupIcon;
	public Image backgroundImage;
	public TMP_Text descriptionLabel;
	public CanvasGroup canvasGroup;

	public Sprite[] powerupSprites;
	public Sprite[] panelSprites;

	private bool isDismissed;
	private static float dismissTime;
	public float visibleDuration = 3f;
	
	public IEnumerator show( int powerupIndex, BubbleAudioModel audioModel ) {

		DeviceMonitor.highFPS();

		// Alpha starts at zero, so the toast stays invisible during the 0.2 second wait while its
		// sound starts.
		canvasGroup.alpha = 0;
		gameObject.SetActive( true );
		isDismissed = false;

		AudioSource selectedSrc;

		switch ( powerupIndex ) {
			case 0:
				descriptionLabel.text = "Bombs destroy\nnearby bubbles.";
				selectedSrc = audioModel.pregameBomb;
				break;
			case 1:
				descriptionLabel.text = "Rainbows match with any color.";
				selectedSrc = audioModel.pregameRainbow;
				break;
			// Any index other than 0 or 1 uses the ice text and sound. The sprite arrays below
			// still take the raw index, so it must be within their length.
			default:
			case 2:
				descriptionLabel.text = "Ice expands to empty spaces each round.";
				selectedSrc = audioModel.pregameIce;
				break;
		}

		powerupIcon.sprite = powerupSprites[powerupIndex];
		backgroundImage.sprite = panelSprites[powerupIndex];

		// This is reset before the slide-in so the check afterwards can tell whether a dismiss
		// time was set meanwhile.
		dismissTime = 0f;
		audioModel.Play( selectedSrc );

		yield return new WaitForSeconds( 0.2f );
		canvasGroup.alpha = 1f;
		yield return animateSlideIn( audioModel );

		if ( dismissTime == 0f ) {
			dismissTime = Time.realtimeSinceStartup + visibleDuration;
		}

		// Uses unscaled real time, so the wait ignores Time.timeScale.
		while ( Time.realtimeSinceStartup < dismissTime ) {
			yield return null;
		}

		yield return animateSlideOut();

		if ( isDismissed ) {
			BubbleCubeGameController.instance.firstInput = true;
		}

		audioModel.Play( audioModel.pregameHide );
		gameObject.SetActive( false );
		
		yield return null;
	}

	private IEnumerator animateSlideIn( BubbleAudioModel audioModel ) {
		yield return StartCoroutine( Anims.slideIn( transform, Anims.SlideDir.Left, 0.2f, 0f, Anims.Modes.EaseInOut ) );
	}

	IEnumerator animateSlideOut() {

		// Fades out over 0.3 seconds by setting alpha to 1 minus progress.
		yield return StartCoroutine( Anims.interp( 0.3f, 0f, Anims.Modes.Linear,
			( t ) => {
				canvasGroup.alpha = 1f - t;
			} ) );
	}

	public void OnPointerClick( PointerEventData eventData ) {
	}

}
