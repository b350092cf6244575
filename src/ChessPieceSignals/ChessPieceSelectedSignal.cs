using SimpleSignals;

namespace ChessPieceSignals
{
    /// <summary>
    /// Signal which triggers when ChessPiece component(s) is selected
    /// </summary>
    public class ChessPieceSelectedSignal : Signal<ChessPiece, ChessPiece> { }

    /// <summary>
    /// Signal which triggers when ChessPiece component(s) has been moved
    /// </summary>
    public class ChessPieceMovedSignal : Signal<ChessPiece, GridPosition, int, int> { }

    /// <summary>
    /// Signal which triggers when ChessPiece component(s) has been moved via an undo action
    /// </summary>
    public class ChessPieceMoveUndoneSignal : Signal<ChessPiece> { }

    /// <summary>
    /// Signal which triggers when ChessPiece component(s) has been captured by a ChessPiece
    /// </summary>
    public class ChessPieceCapturedSignal : Signal<ChessPiece, ChessPiece> { }
}
