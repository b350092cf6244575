/*
 * Shows a circle near the last moved non-king piece, counting the moves made since the king
 * advanced. Session setup fixes maxMoveCount. The move, undo and king signals change moveCount and
 * redraw through UpdateVisuals. Selecting a computer piece shows the circle there, and deselecting
 * fades it out through coroutines tracked by fadeOutCoroutine. Unless the game type is
 * NoMoveBonus, it unbinds from all signals at the end of the frame.
 */
using UnityEngine;
using SimpleSignals;
using System.Collections;
using UnityEngine.UI;
using TMPro;

namespace Chessy
{
public class MoveCountIndicatorView : MonoBehaviour {
	
	public Color WarningColor = Color.red;
	public Color DefaultColor = Color.white;
	public Image MoveCountCircleFill;
	public Image MoveCountCircleFillPrevious;
	public CanvasGroup CircleFillCanvasGroup;
	
	public Color[] MoveColors;
	public Image MoveCountCircle;
	public Image MoveCountCircleBG;
	public CanvasGroup CanvasGroup;
	public TMP_Text PenaltyValueLabel;
	
	int maxMoveCount;
	int moveCount;
	Vector3 pieceOffset = new Vector3 (0,55,0);
	
	Vector3 startPos;
	
	ChessPiece selectedPiece;
	Coroutine fadeOutCoroutine;
	ChessyGameSession session;
	// Use this for initialization
	void Start () {
		GlobalContext.BindSignals (this);
		startPos = transform.position;
	}
	
	[ListenTo(typeof(SessionInitializedSignal))]
	public void OnSessionInitializedSignal (ChessyGameSession newSession)
	{
		this.session = newSession;
		if (session.gameType != ChessyGameController.GameTypeEnum.NoMoveBonus)
			StartCoroutine(WaitToUnbind ());
		// Stops at the first entry that is not positive; the default table gives 5.
		maxMoveCount = session.kingMovesBonus.Length;
		
		for (int i=0; i<session.kingMovesBonus.Length; i++)
		{
			if (session.kingMovesBonus[i] <= 0)
			{
				maxMoveCount = i;
				break;
			}
		}
		
		moveCount = maxMoveCount;
		UpdateVisuals ();
	}
	
	IEnumerator WaitToUnbind ()
	{
		yield return new WaitForEndOfFrame ();
		GlobalContext.UnbindSignals (this);
	}
	
	void UpdateVisuals ()
	{
		CircleFillCanvasGroup.alpha = 0f;
		PenaltyValueLabel.gameObject.Activate ();
		PenaltyValueLabel.color = DefaultColor;
		
		MoveCountCircleFill.fillAmount = 1f;
		// Shows the moves used, not the moves left. With max 5 and moveCount 3, it reads 2 and
		// uses colorIndex 1. Once moveCount passes zero it keeps rising, so -1 reads 6.
		PenaltyValueLabel.text = (maxMoveCount - moveCount).ToString ();
		
		int colorIndex = Mathf.Clamp (maxMoveCount - moveCount -1, 0, MoveColors.Length-1);
			
		MoveCountCircle.color = MoveColors [colorIndex];
		MoveCountCircleFill.color = MoveCountCircle.color;
		MoveCountCircleFillPrevious.color = MoveCountCircle.color;
		
		if(moveCount <= 0)
		{
			CircleFillCanvasGroup.alpha = 0.25f;
			MoveCountCircleFill.fillAmount = 0f;
			PenaltyValueLabel.color = WarningColor;
		}
	}
	
	[ListenTo(typeof(KingAdvancedSignal))]
	public void OnKingAdvancedSignal(ChessPiece kingPiece)
	{
		moveCount = maxMoveCount;
		UpdateVisuals ();
	}
	
	[ListenTo(typeof(ChessPieceSignals.ChessPieceMovedSignal))]
	public void OnChessPieceMovedSignal(ChessPiece piece, GridPosition previousGridPosition, int moveIndex, int numMoves)
	{
		if (piece.Type != ChessPieceEnum.King)
		{
			//Move immediately
			transform.position = piece.transform.position + pieceOffset;

			if(moveCount > 0)
			{
				CanvasGroup.alpha = 1f;
				fadeOutCoroutine = StartCoroutine (FadeOut(0.5f));
			}
			else
			{
				transform.position = startPos;
			}
			
			moveCount--;
			UpdateVisuals ();
		}
	}
	
	[ListenTo(typeof(ChessPieceSignals.ChessPieceMoveUndoneSignal))]
	public void OnChessPieceMoveUndone(ChessPiece piece)
	{
		// Increments before the check, so undoing back to the full count returns the circle to
		// startPos.
		moveCount++;
		UpdateVisuals ();
		
		//Move immediately
		transform.position = piece.transform.position + pieceOffset;
		
		if(moveCount < maxMoveCount)
		{
			CanvasGroup.alpha = 1f;
			fadeOutCoroutine = StartCoroutine (FadeOut(0.5f));
		}
		else
		{
			transform.position = startPos;
		}
	}
	
	IEnumerator Show (Vector3 worldPos)
	{
		// Cancels any pending fade, which is why the handle is cleared; the final position is
		// worldPos plus the offset.
		StopAllCoroutines();
		fadeOutCoroutine = null;
		transform.position = worldPos;
		transform.position = worldPos + pieceOffset;
		yield return 0;
	}
	
	IEnumerator FadeOut (float delay)
	{
		yield return new WaitForSeconds (delay);
		yield return StartCoroutine (Anims.interp (0.3f, 0f, Anims.Modes.Linear, delegate(float v) {
			CanvasGroup.alpha = 1f - v;
		}));
		CompleteFadeOut ();
	}
	
	void CompleteFadeOut()
	{
		fadeOutCoroutine = null;
	}
	
	[ListenTo(typeof(ChessPieceSignals.ChessPieceSelectedSignal))]
	public void OnChessPieceSelectedSignal(ChessPiece piece, ChessPiece wasSelected)
	{
		if (piece != null && piece.Team == ChessTeamEnum.Computer && moveCount != maxMoveCount)
		{
			CanvasGroup.alpha = 1f;
			StartCoroutine(Show (piece.transform.position));
			selectedPiece = piece;
		}
		else if (wasSelected != null && wasSelected == selectedPiece && fadeOutCoroutine == null)
		{
			if (wasSelected == null || wasSelected.Type != ChessPieceEnum.King)
			{
				StartCoroutine(WaitToFadeOut ());
			}
		}
		
		selectedPiece = piece;
	}
	
	IEnumerator WaitToFadeOut ()
	{
		// Alpha 0 means the circle is already hidden, so nothing is faded. Otherwise it waits two
		// frames before fading, so a deselect and a quick reselect don't flicker.
		if (CanvasGroup.alpha == 0f)
		{
			//do nothing, it got hid... by chessy board
			//a real pain to track manually
			yield return null;
		}
		else
		{
			//If clicking on air, a de-selection is called first, followed quickly
			//in less than a frame time with another select call
			//so this avoids that weirdness where it bounces between fade in/out
			yield return 0;
			yield return 0;
			if (fadeOutCoroutine == null)
			{
				fadeOutCoroutine = StartCoroutine (FadeOut (0f));
			}
		}
	}

}
}
