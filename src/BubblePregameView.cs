/*
 * Shows the pregame powerup panel. show counts the powerup's appearances in PlayerPrefs, fills
 * title, description and sound, and reveals only the matching icon. The panel slides down from
 * above with an overshoot, waits until a static dismiss time, then slides back up. A tap sets that
 * dismiss time to now, ending the wait early; otherwise the panel stays two seconds after the
 * slide-in. Awake stores the panel's resting position and parks it 1000 units higher. Every slide
 * is an offset from that stored position.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BubblePregameView : MonoBehaviour, IPointerClickHandler {
	public IGameControllerDelegate gameDelegate;

	public GameObject background;
	public GameObject powerupSlot;
	public TMP_Text title;
	public Text subtitle;
	public Text description;
	public Image[] powerups;
	public GameObject preambleRow;

	public float maxPreablePos = 1000f;
	public float preambleSpeedMin = -1000f;
	public float preambleSpeedMax = -2500f;
	public float preambleSpeedupTime = 0.5f;
	public float preambleTimeNew = 2f;
	public float preambleTimeSeen = 1f;
	public int preableSeenLimit = 2;

	public float animFadeTime = 0.35f;
	public float animSlideTime = 0.4f;
	public float animReadTime = 2f;
	public float preambleDelayTimeNew = 1f;
	public float preambleDelayTimeSeen = 0.5f;

	private Vector3 startPos = Vector3.zero;
	/// <summary>
	/// These are vertical offsets from startPos. The panel enters from 550 above, overshoots to 50
	/// below and settles; on exit it recoils 50 down before leaving 550 up.
	/// </summary>
	private float offScreenOffset = 550f;
	private float overshootOffset = -50f;
	private float recoilOffset = -50f;
	public Transform panel;
	
	/// <summary>
	/// This is static, so it is shared by all instances. OnPointerClick writes it to end the wait
	/// in show.
	/// </summary>
	private static float dismissTime;
	
	void Awake() {
		startPos = panel.transform.position;
		panel.transform.position += new Vector3( 0f, 1000f, 0f );
	}
	
	BubbleAudioModel audioModel;

	public IEnumerator show( int powerupIndex, BubbleAudioModel audioModel ) {
		
		DeviceMonitor.highFPS();

		this.audioModel = audioModel;
		
		// Counts showings per powerup, e.g. the third showing of index 1 stores 3 under the key
		// ending in 1.
		var refreshPref = "BubbleCube_powerup_seen" + powerupIndex;
		var refreshCount = 1 + PlayerPrefs.GetInt( refreshPref, 0 );
		PlayerPrefs.SetInt( refreshPref, refreshCount );

		gameObject.SetActive( true );
		background.GetComponent<CanvasGroup>().alpha = 1f;

		// The description starts transparent and is faded in after the slide-in.
		description.color = description.color.alpha( 0f );

		// Every icon is shrunk to zero so that only the chosen one becomes visible below.
		for ( int i = 0; i < powerups.Length; i++ ) {
			powerups[i].transform.localScale = Vector3.zero;
		}

		AudioSource pregameSrc;
		switch( powerupIndex ) {
			case 0:
				subtitle.text = "Bomb";
				description.text = "Bombs go boom";
				pregameSrc = audioModel.pregameBomb;
				break;
			case 1:
				subtitle.text = "Rainbow";
				description.text = "Rainbow bubbles are wild";
				pregameSrc = audioModel.pregameRainbow;
				break;
			default:
			case 2:
				subtitle.text = "Ice";
				description.text = "Ice spreads with each advance.";
				pregameSrc = audioModel.pregameIce;
				break;
		}

		powerups[powerupIndex].transform.localScale = Vector3.one;

		// Reset here, so a tap during the slide-in leaves a nonzero, already-passed time. The
		// check below then keeps it, and the wait ends at once.
		dismissTime = 0f;
		
		yield return new WaitForSeconds( 0.3f );
		
		audioModel.Play( pregameSrc );
		
		yield return new WaitForSeconds( 0.10f );

		yield return animateSlideIn( audioModel );

		if ( dismissTime == 0f ) {
			dismissTime = Time.realtimeSinceStartup + 2f;
		}
		
		while ( Time.realtimeSinceStartup < dismissTime ) {
			yield return null;
		}

		yield return animateSlideOut();

		audioModel.Play( audioModel.pregameHide );
		gameObject.SetActive( false );

	}

	/// <summary>
	/// Sets the dismiss time to now, so the wait loop in show exits on its next frame.
	/// </summary>
	public void OnPointerClick( PointerEventData eventData ) {
		dismissTime = Time.realtimeSinceStartup;
		audioModel.Play( audioModel.buttonTapped );
	}

	IEnumerator animateSlideIn( BubbleAudioModel audioModel ) {
		
		yield return StartCoroutine( Anims.move( panel, startPos + new Vector3( 0f, offScreenOffset, 0f ), startPos + new Vector3( 0f, overshootOffset, 0f ), 0.20f, 0f, Anims.Modes.Linear ) );
		yield return StartCoroutine( Anims.move( panel, startPos + new Vector3( 0f, overshootOffset, 0f ), startPos, 0.10f, 0f, Anims.Modes.EaseIn ) );
		// Started without yielding, so show moves on while the description fades in over one
		// second.
		StartCoroutine( Anims.fadeIn( description, 1f, 0f, Anims.Modes.EaseInOut ) );

	}

	IEnumerator animateSlideOut() {

		yield return StartCoroutine( Anims.move( panel, startPos, startPos + new Vector3( 0, recoilOffset, 0 ), 0.1f, 0f, Anims.Modes.EaseIn ) );
		yield return StartCoroutine( Anims.move( panel, startPos + new Vector3( 0, recoilOffset, 0 ), startPos + new Vector3( 0f, offScreenOffset, 0f ), 0.15f, 0f, Anims.Modes.Linear ) );

		// Adds a short pause after the panel leaves, before show plays the hide sound.
		yield return new WaitForSeconds( 0.1f );
	}
}
