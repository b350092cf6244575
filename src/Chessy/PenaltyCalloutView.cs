/*
 * Shows a rising, fading flavor text for each penalty signal. Session setup collects the negative
 * kingMovesBonus values in order. OnShowPenaltyCalloutSignal picks the text and color at the
 * position of the received points in that list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using SimpleSignals;
using Sirenix.OdinInspector;
using System.Collections.Generic;

namespace Chessy
{
public class PenaltyCalloutView : MonoBehaviour {

	public TMP_Text FlavorLabel;
	public CanvasGroup CanvasGroup;
	
	Vector3 startPos;
	public List<int> penaltyPoints;
	
	[FoldoutGroup("Callouts")] public Color[] PenaltyTextColors;
	[FoldoutGroup("Callouts")] public string[] PenaltyTextStrings;
	
	void Start () {
		GlobalContext.BindSignals(this);
		CanvasGroup.alpha = 0;
		startPos = transform.position;
	}
	
	[ListenTo(typeof(SessionInitializedSignal))]
	public void OnSessionInitializedSignal (ChessyGameSession session)
	{
		//do not unbind when in NoMoveBonus gameType
		if (session.gameType != ChessyGameController.GameTypeEnum.NoMoveBonus)
		{
			StartCoroutine(WaitToUnbind ());
		}
		
		// The default table gives [-50, -100], so -100 maps to index 1.
		penaltyPoints = new List<int>(session.kingMovesBonus.Length);
		
		//collect the negative values as penalty points
		for (int i=0; i<session.kingMovesBonus.Length; i++)
		{
			if (session.kingMovesBonus[i] < 0)
			{
				penaltyPoints.Add (session.kingMovesBonus[i]);
			}
		}
	}
	
	IEnumerator WaitToUnbind ()
	{
		yield return new WaitForEndOfFrame();
		GlobalContext.UnbindSignals(this);
	}
	
	[ListenTo(typeof(ShowPenaltyCalloutSignal))]
	public void OnShowPenaltyCalloutSignal(int points)
	{
		//reset/restart
		StopAllCoroutines();
		transform.position = startPos;
		
		// Points not in the list give -1, which the clamps below turn into index 0.
		int index = penaltyPoints.IndexOf(points);
		
		StartCoroutine( FadeIn(0.2f, 0));
		StartCoroutine( Anims.scale(transform,0.2f,1f,0.6f,0f,Anims.Modes.Spring) );
		StartCoroutine( Anims.move(transform, startPos, startPos + new Vector3(0,70,0), 0.7f, 0f, Anims.Modes.EaseOut)) ;
		CanvasGroup.alpha = 1;
		
		int stringIndex = Mathf.Clamp(index, 0, PenaltyTextStrings.Length - 1);
		int colorIndex = Mathf.Clamp(index, 0, PenaltyTextColors.Length - 1);
		
		FlavorLabel.text = PenaltyTextStrings[stringIndex];
		FlavorLabel.color = PenaltyTextColors[colorIndex];
		
		// Runs alongside the fade-in: it waits 0.8 seconds, then fades over 0.3.
		StartCoroutine(FadeOut(0.8f));
	}
	
	IEnumerator FadeOut(float delay = 0f)
	{
		yield return StartCoroutine( Anims.interp(0.3f, delay, Anims.Modes.Linear, delegate(float v) {
			CanvasGroup.alpha = 1 - v;
		}));
	}
	
	IEnumerator FadeIn(float duration, float delay = 0f)
	{
		yield return StartCoroutine (Anims.interp (duration, delay, Anims.Modes.Linear, delegate(float v) {
			CanvasGroup.alpha = v;
		}));
	}
}
}
