/// <summary>
/// The two sides a turn can belong to. TurnIndicator colors by these.
/// </summary>
public enum ChessTeamEnum
{
    Player,
    Computer
}
