/*
 * Builds layer bit masks from named layer indices: MaskIn sets one bit, MaskAdd sets one bit in a
 * given mask, and MaskOut clears up to four bits from a given mask.
 */
using UnityEngine;

public class LayerModel {
    /// <summary>
    /// Bits 0 to 27 are set, covering layers 0 through 27.
    /// </summary>
    public static int All { get { return (int)(0x0fffffff); } }
    public enum Presets
    {
        Default = 0,
        TransparentFX = 1,
        IgnoreRaycast = 2,
        Water = 4,
        UI = 5,
        Player = 8,
        Boundary = 9,
        Sky = 10,
        SkyGlare = 11

    }

    public static int MaskIn(Presets id) {
        // e.g. Player (8) gives 256.
        return 1<<(int)id;
    }

    public static int MaskAdd(int mask, Presets id) {
        return mask | MaskIn(id);
    }

    public static int MaskOut(int mask, Presets id) {
        return mask & ~MaskIn(id);
    }
    public static int MaskOut(int mask, Presets id1, Presets id2)
    {
        return mask & ~(MaskIn(id1) | MaskIn(id2));
    }
    public static int MaskOut(int mask, Presets id1, Presets id2, Presets id3)
    {
        return mask & ~(MaskIn(id1) | MaskIn(id2) | MaskIn(id3));
    }
    
    public static int MaskOut(int mask, Presets id1, Presets id2, Presets id3, Presets id4)
    {
        return mask & ~(MaskIn(id1) | MaskIn(id2) | MaskIn(id3)| MaskIn(id4));
    }

}
