/*
 * Defines a designer-made asset that describes one tile shape in the match game. It holds the
 * shape's sprites, its type and powerup, its behaviour toggles, the shapes it turns into when
 * damaged, its prefab and its effect objects. Odin attributes arrange these fields in the
 * inspector. Nested enums list the shape types, powerups and powerup classes. A static helper
 * ranks a powerup either by its exact variant or by its broad class.
 */
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Lets designers create these assets from the Unity Create menu under Tether/Match/New Shape.
/// </summary>
[CreateAssetMenu(fileName = "Match Game Shape", menuName = "Tether/Match/New Shape")]
public class MatchShapeModel : ScriptableObject
{
    // MAIN
    [HorizontalGroup("Parent", 80), BoxGroup("Parent/Art"), HideLabel, PreviewField(Alignment = Sirenix.OdinInspector.ObjectFieldAlignment.Center, Height = 60)]
    public Sprite tileSprite;

    /// <summary>
    /// Shares the "Parent/Art" box with tileSprite, so the three sprites stack in the 80-pixel left
    /// column that tileSprite's HorizontalGroup sets up.
    /// </summary>
    [BoxGroup("Parent/Art"), HideLabel, PreviewField(Alignment = Sirenix.OdinInspector.ObjectFieldAlignment.Center, Height = 60), Title("Icon")]
    public Sprite goalSprite;

    [BoxGroup("Parent/Art"), HideLabel, PreviewField(Alignment = Sirenix.OdinInspector.ObjectFieldAlignment.Center, Height = 60), Title("Decal")]
    public Sprite decalSprite;


    // basics
    [BoxGroup("Parent/Info"), LabelWidth(100)] public string title;
    /// <summary>
    /// New assets start as the first basic block with no powerup.
    /// </summary>
    [BoxGroup("Parent/Info"), LabelWidth(100)] public Type type = Type.BasicBlock1;
    [BoxGroup("Parent/Info"), LabelWidth(100)] public PowerupType powerup = PowerupType.None;
    [BoxGroup("Parent/Info"), LabelWidth(100)] public Color primaryColor;
    
    
    // flags
    [BoxGroup("Parent/Info/Toggles"), HorizontalGroup("Parent/Info/Toggles/row1", 0.333f), LabelWidth(100)] public bool canMove = true;
    [HorizontalGroup("Parent/Info/Toggles/row1", 0.333f), LabelWidth(100)] public bool canSelect = true;
    [HorizontalGroup("Parent/Info/Toggles/row1", 0.333f), LabelWidth(150)] public bool canMerge = true;
    
    [HorizontalGroup("Parent/Info/Toggles/row2", 0.333f), LabelWidth(100)] public bool canDamage = false;
    /// <summary>
    /// Odin shows this only while canDamage is ticked, but the value is still serialized when it is
    /// hidden.
    /// </summary>
    [HorizontalGroup("Parent/Info/Toggles/row2", 0.333f), LabelWidth(100), ShowIf("canDamage")] public int hitsToBreak = 0;
    [HorizontalGroup("Parent/Info/Toggles/row2", 0.333f), LabelWidth(150)] public bool hasSpinState = true;

    [HorizontalGroup("Parent/Info/Toggles/row3", 0.333f), LabelWidth(100)] public bool popAtBottom = false;
    [HorizontalGroup("Parent/Info/Toggles/row3", 0.333f), LabelWidth(100)] public bool willCreep = false;
    /// <summary>
    /// Like hitsToBreak, this is shown only for damageable shapes.
    /// </summary>
    [HorizontalGroup("Parent/Info/Toggles/row3", 0.333f), LabelWidth(150), ShowIf("canDamage")] public bool powerupDamageOnly = false;

    [HorizontalGroup("Parent/Info/Toggles/row4", 0.333f), LabelWidth(150)] public bool randomIdleAnim = true;
    [HorizontalGroup("Parent/Info/Toggles/row4", 0.333f), LabelWidth(150)] public bool blockGoalAnimation = false;

    // conversion
    public MatchShapeModel spawnOnDamage;
    /// <summary>
    /// These point at other shape assets and can be left empty.
    /// </summary>
    public MatchShapeModel swapOnDamage;

    // PREFABS
    [Title("prefabs")]
    public GameObject tilePrefab;

    // FX
    [Title("VFX")]
    public GameObject fxCollect;
    public GameObject fxDamage;
    public GameObject fxSpinning;
    public GameObject fxCollectSpinner;
    public GameObject fxCreeping;
    public GameObject fxCreeperSpawn;


    /// <summary>
    /// Holds a list of sprites, previewed 60 pixels high in the inspector.
    /// </summary>
    [PreviewField(Alignment = Sirenix.OdinInspector.ObjectFieldAlignment.Center, Height = 60)]
    public Sprite[] breakArt;


    // --- conversions / helpers

    public enum Type
    {
        /// <summary>
        /// Unknown is set to -1 so that the six basic blocks take the values 0 to 5, followed by
        /// the special blocks.
        /// </summary>
        Unknown = -1,
        BasicBlock1 = 0,
        BasicBlock2,
        BasicBlock3,
        BasicBlock4,
        BasicBlock5,
        BasicBlock6,

        BlockNoBreak,
        ObjectiveBlock, // fake block, really an objective that swaps w shapes
        SpawnerBlock // builds/spawns stuff over time
    };

    /// <summary>
    /// These are static fields rather than constants, so all shapes share one value that can be
    /// changed at run time.
    /// </summary>
    public static int TypeCountTap = 4; // how many shapes are in the "Easy Mode" roster when planting 
    public static int TypeCountSwap = 6; // how many shapes are in the roster when SWAPPING

    public enum PowerupType
    {
        /// <summary>
        /// None is 0, so the default value of the enum means no powerup.
        /// </summary>
        None = 0,

        RocketX,
        RocketY,
        RocketDouble,
        RocketTriple,

        Bomb,
        DoubleBomb,

        Spinner,
        SpinnerBomb,
        SpinnerRocket,
        DoubleSpinner
    };

    // The classes PowerupClass returns when not strict.
    public enum PowerupClassType
    {
        /// <summary>
        /// These values match what PowerupClass returns when strict is false.
        /// </summary>
        Rocket = 1,
        Bomb = 2,
        Spinner = 3
    };
    

    /// <summary>
    /// With strict set, the method ranks each variant from 1 to 9, but RocketX and RocketY share
    /// rank 1. Without strict, it folds the variants into their PowerupClassType value. For
    /// example, DoubleBomb gives 5 when strict and 2 (Bomb) when not.
    /// </summary>
    public static int PowerupClass (PowerupType pup, bool strict = false) {
        if (strict)
        {
            switch (pup)
            {
                case PowerupType.RocketX:
                case PowerupType.RocketY:
                    return 1;

                case PowerupType.RocketDouble:
                    return 2;

                case PowerupType.RocketTriple:
                    return 3;

                case PowerupType.Bomb:
                    return 4;
                case PowerupType.DoubleBomb:
                    return 5;

                case PowerupType.Spinner:
                    return 6;
                case PowerupType.SpinnerBomb:
                    return 7;
                case PowerupType.SpinnerRocket:
                    return 8;
                case PowerupType.DoubleSpinner:
                    return 9;
            }
        }
        else
        {
            switch (pup)
            {
                case PowerupType.RocketX:
                case PowerupType.RocketY:
                case PowerupType.RocketDouble:
                case PowerupType.RocketTriple:
                    return 1;

                case PowerupType.Bomb:
                case PowerupType.DoubleBomb:
                    return 2;

                case PowerupType.Spinner:
                case PowerupType.SpinnerBomb:
                case PowerupType.SpinnerRocket:
                case PowerupType.DoubleSpinner:
                    return 3;
            }
        }
        // None, and any value that no case lists, falls through to 0 in both modes.
        return 0;    
    }
    


}
