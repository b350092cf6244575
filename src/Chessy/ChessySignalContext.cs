/*
 * Declares the signal types for the game. The context registers these together with the chess
 * piece signals, so that ListenTo methods bound through GlobalContext can receive them.
 */
using UnityEngine;
using SimpleSignals;

namespace Chessy
{
public class UpdateMovesCountSignal : Signal<int>{}

public class KingAdvancedSignal : Signal<ChessPiece>{}

public class PathCompletedSignal : Signal{ }

public class SessionInitializedSignal : Signal<ChessyGameSession>{ }

public class ShowMoveCalloutSignal : Signal<int>{}

public class ShowPenaltyCalloutSignal : Signal<int>{}

public class ChessySignalContext : SignalContextCommon
{
	public override void OnRegister ()
	{
		// Base registration runs first, then the game-specific signals.
		base.OnRegister();
		this.RegisterSignal(typeof(ChessPieceSignals.ChessPieceSelectedSignal));
		this.RegisterSignal(typeof(UpdateMovesCountSignal));
		this.RegisterSignal(typeof(ChessPieceSignals.ChessPieceMovedSignal));
		this.RegisterSignal(typeof(ChessPieceSignals.ChessPieceMoveUndoneSignal));
		this.RegisterSignal(typeof(KingAdvancedSignal));
		this.RegisterSignal(typeof(PathCompletedSignal));
		this.RegisterSignal(typeof(SessionInitializedSignal));
		this.RegisterSignal(typeof(ShowMoveCalloutSignal));
		this.RegisterSignal(typeof(ShowPenaltyCalloutSignal));
	}
}
}
