/// <summary>
/// States a tile can be in: default, flagged, revealed or bombed.
/// </summary>
public enum EnumTileState
{
    Default,
    Flagged,
    Revealed,
    Bombed
}
