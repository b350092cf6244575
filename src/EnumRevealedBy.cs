/// <summary>
/// Names what revealed a tile: the player, the game, or a bomb.
/// </summary>
public enum EnumRevealedBy
{
    Player,
    Game,
    Bomb
}
