/*
 * Registers the chess piece signals and the session and turn signals on top of those the base
 * OnRegister registers, so listeners such as TurnIndicator can bind to them.
 */
using ChessBlitz;
using ChessPieceSignals;

namespace ChessBlitz
{
    public class ChessBlitzSignals : SignalContextCommon
    {
        public override void OnRegister()
        {
            base.OnRegister();
            RegisterSignal(typeof(ChessPieceSelectedSignal));
            RegisterSignal(typeof(ChessPieceMovedSignal));
            RegisterSignal(typeof(ChessPieceMoveUndoneSignal));
            RegisterSignal(typeof(ChessPieceCapturedSignal));

            RegisterSignal(typeof(SessionInitializedSignal));
            RegisterSignal(typeof(StartTurnSignal));
            RegisterSignal(typeof(EndTurnSignal));
            RegisterSignal(typeof(ConsumeTurnActionSignal));
        }
    }
}
