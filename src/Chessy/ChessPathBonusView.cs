using UnityEngine;
using SimpleSignals;
using System.Collections;
using TMPro;
using UnityEngine.UI;

namespace Chessy
{
public class ChessPathBonusView : MonoBehaviour {
	
	public ChessPiece KingPiece;
	
	public TMP_Text BonusValueLabel;
	public TMP_Text MoveCountValueLabel;
	public TMP_Text PenaltyLabel;
	public TMP_Text PenaltyValueLabel;
	public Image MoveCountCircleFill;
	public Image MoveCountCircle;
	
	public ChessTimerView ChessTimerView;
	
	ChessyGameSession session;
	int currentBonus;
	int maxMoveCount;
	int moveCount;
	Vector2 startAnchorPos;
	
	// Use this for initialization
	void Start () {
		KingPiece.SetTeam (ChessTeamEnum.Player);
		KingPiece.SetType (ChessPieceEnum.King);
		
		GlobalContext.BindSignals (this);
		startAnchorPos = BonusValueLabel.rectTransform.anchoredPosition;
	}
	
	public void SetSession(ChessyGameSession session)
	{
		this.session = session;
		PenaltyValueLabel.CrossFadeAlpha (0,0,true);
		PenaltyLabel.CrossFadeAlpha (0,0,true);
		
		//find the move count that will result max points
		//this is the first index where it is a negative value
		for (int i=0; i<session.kingMovesBonus.Length; i++)
		{
			if (session.kingMovesBonus[i] < 0)
			{
				maxMoveCount = i;
				break;
			}
		}
		if (maxMoveCount == 0)
		{
			//no negative values, never ending
			maxMoveCount = session.kingMovesBonus.Length;
		}
		
		moveCount = maxMoveCount;
	}
	
	void UpdateLabels()
	{
		int bonus = session.GetKingMoveBonus();
		
		//Hide points if coroutine is disabled, and this gets called during start
		//happens when in minigame challenge
		if (isActiveAndEnabled)
		{
		BonusValueLabel.text = bonus > 0 ? "+" : "";
		BonusValueLabel.text += bonus > 0 ? Formatter.commaSep(bonus) : "0";
		
		if(currentBonus <= bonus)
			StartCoroutine(Anims.scale(BonusValueLabel.transform, 1.4f,1f,0.2f,0.2f,Anims.Modes.Linear));
		
		StartCoroutine(NextBonusAnim());
		currentBonus = bonus;
		}
		
		//Penalty Points
		if (moveCount > 1)
		{
			PenaltyValueLabel.CrossFadeAlpha (0,0,true);
			PenaltyLabel.CrossFadeAlpha (0,0,true);
			MoveCountCircle.color = Color.white;
		}
		else
		{
			PenaltyValueLabel.CrossFadeAlpha (1,0,true);
			PenaltyLabel.CrossFadeAlpha (1,0,true);
			
			int moveBonusIndex = Mathf.Clamp(maxMoveCount - moveCount + 1, 0, session.kingMovesBonus.Length-1);
			PenaltyValueLabel.text = session.kingMovesBonus[moveBonusIndex].ToString();
			MoveCountCircle.color = ChessTimerView.colorScoreRemove;
		}
		
		if(moveCount == maxMoveCount || bonus < 0)
		{
			//Move Count value
			MoveCountValueLabel.CrossFadeAlpha (1,0, true);
			MoveCountValueLabel.text = moveCount > 0 ? moveCount.ToString() : "0";
			MoveCountValueLabel.color = bonus > 0 ? ChessTimerView.colorScoreAdd : ChessTimerView.colorScoreRemove;
		}
		else
		{
			//Some tricks are required here. 
			//Set alpha to 0 with a fade out, so player can't read the text since it will be stale.
			//This will be reset in NextBonusAnim()
			MoveCountValueLabel.CrossFadeAlpha (0,0.3f, true);
		}
		
		MoveCountCircleFill.fillAmount = (float)moveCount/(float)maxMoveCount;
	}
	
	IEnumerator NextBonusAnim()
	{
		BonusValueLabel.CrossFadeAlpha (0,0,true);
		yield return new WaitForSeconds (0.1f);
		BonusValueLabel.CrossFadeAlpha (1,0.1f,true);
		BonusValueLabel.rectTransform.anchoredPosition = startAnchorPos;
		Vector3 startPos = BonusValueLabel.transform.position;
		Vector3 endPos = startPos + new Vector3(20,0,0);
		yield return StartCoroutine(Anims.move (BonusValueLabel.transform, endPos, startPos, 0.1f, 0.05f, Anims.Modes.Linear));
	}
	
	[ListenTo(typeof(KingAdvancedSignal))]
	public void OnKingAdvancedSignal(ChessPiece kingPiece)
	{
		moveCount = maxMoveCount;
	}
	
	[ListenTo(typeof(ChessPieceSignals.ChessPieceMovedSignal))]
	public void OnChessPieceMovedSignal(ChessPiece piece, GridPosition previousGridPosition, int moveIndex, int numMoves)
	{
		if (piece.Type != ChessPieceEnum.King)
			moveCount--;
	}
	
	[ListenTo(typeof(UpdateMovesCountSignal))]
	public void OnUpdateMovesCountSignal(int moves)
	{
		UpdateLabels();
	}
}
}
