/*
 * The name the Bubble and instruction scripts use for LayerModel: the same masks, with the layer
 * names under Preset. Every value and mask comes from LayerModel.
 */
using UnityEngine;

public class Layers : LayerModel
{
    public enum Preset
    {
        IgnoreRaycast = (int)Presets.IgnoreRaycast,
        UI = (int)Presets.UI,
        Boundary = (int)Presets.Boundary
    }

    public static int MaskIn(Preset id)
    {
        return LayerModel.MaskIn((Presets)id);
    }

    public static int MaskAdd(int mask, Preset id)
    {
        return LayerModel.MaskAdd(mask, (Presets)id);
    }

    public static int MaskOut(int mask, Preset id)
    {
        return LayerModel.MaskOut(mask, (Presets)id);
    }
}
