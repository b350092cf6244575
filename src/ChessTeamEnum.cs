/// <summary>
/// The two sides a turn can belong to, and Null for none. TurnIndicator colors by these.
/// </summary>
public enum ChessTeamEnum
{
    Player,
    Computer,
    Null
}
