using UnityEngine;
using SimpleSignals;

/// <summary>
/// Signal that indicates when a tile is revealed (by user or by game) so that either the score
/// can be updated or that the grid is displaying and is up to date.
/// </summary>
public class TileRevealedSignal : SimpleSignals.Signal<SweeperTile, EnumRevealedBy>
{
}

/// <summary>
/// A bomb has been revealed by the user. 
/// </summary>
public class BombRevealedSignal : SimpleSignals.Signal<SweeperTile>
{
}

public class FlagPlacedSignal : SimpleSignals.Signal<SweeperTile>
{
}

public class FlagDismissedSignal : SimpleSignals.Signal<SweeperTile>
{
}

public class UpdateStrikeCountSignal : SimpleSignals.Signal<int>
{ 
}

public class UpdateBombsRemaingSignal : SimpleSignals.Signal<int>
{ 
}

public class SweeperSignalContext : SignalContextCommon
{
    public override void OnRegister()
    {
        base.OnRegister();

        RegisterSignal(typeof(TileRevealedSignal));
        RegisterSignal(typeof(BombRevealedSignal));
        RegisterSignal(typeof(FlagPlacedSignal));
        RegisterSignal(typeof(FlagDismissedSignal));
        RegisterSignal(typeof(UpdateStrikeCountSignal));
        RegisterSignal(typeof(UpdateBombsRemaingSignal));
    }
}
