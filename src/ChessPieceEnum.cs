/// <summary>
/// Names the chess piece kinds, with Goal as one more member.
/// </summary>
public enum ChessPieceEnum
{
    Pawn,
    Rook,
    Bishop,
    Knight,
    Queen,
    King,
    Goal
}
