/*
 * Holds the game's colour theme on a scene component, reached through the static instance set in
 * Awake. A theme is a ColorBlock. It is either one of the serialized colorBlocks, picked by index,
 * or one built from this component's own template colours with their hue replaced by a value
 * derived from the index.
 */
using System;
using UnityEngine;

public class PipeColorModel : MonoBehaviour {
    public static PipeColorModel instance;

    /// <summary>
    /// Serializable so that blocks can be edited in the inspector. Its fields match the template
    /// colours below one for one.
    /// </summary>
    [Serializable]
    public class ColorBlock {
        public Color goalText;
        public Color shapeEmpty;
        public Color shapeEmptyClosed;
        public Color shapeFill;
        public Color shapeDone;
        public Color shapeDoneEmpty;
        public Color shapeBG;
        public Color shapeBGClosed;
        public Color shapeBGFill;
        public Color shapeBGDone;
        public Color cameraBG;
        public Color imageBG;
        public Color gridBG;
        public Color gridHighlight;
    }

    public Color goalText;
    public Color shapeEmpty;
    public Color shapeEmptyClosed;
    public Color shapeFill;
    public Color shapeDone;
    public Color shapeDoneEmpty;
    public Color shapeBG;
    public Color shapeBGClosed;
    public Color shapeBGFill;
    public Color shapeBGDone;
    public Color cameraBG;
    public Color imageBG;
    public Color gridBG;
    public Color gridHighlight;
    
    public Color[] baseColors;
    public Color[] fillColors;
    
    public ColorBlock[] colorBlocks;
    
    private void Awake () {
        instance = this;
    }
    
    /// <summary>
    /// Wraps the index, so with 3 blocks index 5 gives block 2. The index must be non-negative and
    /// colorBlocks non-empty.
    /// </summary>
    public ColorBlock getColorBlock (int index) {
        return colorBlocks[index % colorBlocks.Length];
    }

    public ColorBlock getColorBlockFromBase (int index) {
        float HFill, SFill, VFill;
        Color baseColor = baseColors[index % baseColors.Length];
        Color fillColor = fillColors[index % fillColors.Length];
        
        Color.RGBToHSV(baseColor, out HFill, out SFill, out VFill);
        Color.RGBToHSV(fillColor, out HFill, out SFill, out VFill);
        // Steps the hue by 50 degrees per index starting from 150 and wraps at 360. Index 0 gives
        // 150/360, and index 5 gives 400 % 360 = 40, so 40/360. The pattern repeats every 36
        // indices.
        float HBase = (150 + index * 50) % 360 / 360.0f;
        // Fill fields and base fields therefore get the same hue.
        HFill = HBase;
        
        return new ColorBlock {
            goalText = Colors.hue(goalText, HBase),
            shapeEmpty = Colors.hue(shapeEmpty, HFill),
            shapeEmptyClosed = Colors.hue(shapeEmptyClosed, HFill),
            shapeFill = Colors.hue(shapeFill, HFill),
            shapeDone = Colors.hue(shapeDone, HFill),
            shapeDoneEmpty = Colors.hue(shapeDoneEmpty, HFill),
            shapeBG = Colors.hue(shapeBG, HBase),
            shapeBGClosed = Colors.hue(shapeBGClosed, HBase),
            shapeBGFill = Colors.hue(shapeBGFill, HBase),
            shapeBGDone = Colors.hue(shapeBGDone, HBase),
            cameraBG = Colors.hue(cameraBG, HBase),
            imageBG = Colors.hue(imageBG, HBase),
            gridBG = Colors.hue(gridBG, HBase),
            gridHighlight = Colors.hue(gridHighlight, HBase),
        };
    }
}
