/*
 * Pools and hands out match-board tiles, powerup pieces, rocket effects, hint markers and grid
 * overlays through one PrefabPool. Awake creates that pool under poolTransform and the random
 * channels, and it stores the static instance, so it must run before any spawn call. Base colors
 * come from ten seeded channels that resetRandomSeeds reseeds from MultiplayerModel.Random, and
 * activeShapeCount caps how many base types can be picked. Each tile spawn resolves a
 * MatchShapeModel, takes a pooled instance of its tilePrefab and calls setModel on the MatchTile
 * found under it. Powerup and effect objects are placed under fxParent, while hints and overlays
 * are left for the caller to place.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Object = UnityEngine.Object;

public class MatchTileSpawner : MonoBehaviour
{
   /// <summary>
   /// Set in Awake, so with several spawners in a scene the last one to wake is the one that the
   /// static spawnRandom uses.
   /// </summary>
   public static MatchTileSpawner instance;
   
   [Title("Shapes by Type")]
   public MatchShapeModel[]         shapesBase;
   public GameObject[]              baseTilePrefabs;
   
   [Title("Powerup Shapes")]
   public MatchShapeModel           shapeCommonBomb;
   public MatchShapeModel           shapeCommonRow;
   public MatchShapeModel           shapeCommonCol;
   public MatchShapeModel           shapeCommonSpinner;

   [Title("Prefabs")]
   public GameObject                tileHintPrefab;
   public GameObject                overlayPrefab;
   public GameObject                powerupPrefabRocketX           = null;
   public GameObject                powerupPrefabRocketY           = null;
   public GameObject                powerupPrefabRocketDouble      = null;
   public GameObject                powerupPrefabRocketTriple      = null;
   public GameObject                powerupPrefabBomb              = null;
   public GameObject                powerupPrefabDoubleBomb        = null;
   public GameObject                powerupPrefabSpin              = null;
   public GameObject                powerupPrefabSpinRocket        = null;
   public GameObject                powerupPrefabSpinBomb          = null;
   public GameObject                powerupPrefabSpinSpin          = null;
   public GameObject                fxRocket                       = null;
   public GameObject                fxRocketTriple                 = null;
   public GameObject                fxRocketBlank                 = null;

   [Title("Pool")]
   public MatchTile[]               prespawnPool                   = null;
   public Transform                 poolTransform                  = null;
   public Transform                 fxParent                       = null;

   public int                       poolSizeBase                  = 100;
   public int                       poolSizeTileTypes             = 10;
   
   /// <summary>
   /// Passed to each SeededRandomSequence constructor in Awake; changing it after Awake has no
   /// effect.
   /// </summary>
   private int                      randomPoolSize                = 20;
   private SeededRandomSequence[]   randomChannels                = null;
   /// <summary>
   /// Starts at the swap-style count to match isSwapStyle's initial true value; setShapeCount
   /// recomputes it with the adjustments.
   /// </summary>
   public int                       activeShapeCount              = MatchShapeModel.TypeCountSwap;
   
   private bool                     isSwapStyle                   = true;
   private int                      adjustSwapTileCount           = 0;
   private int                      adjustTapTileCount            = 0;

   private PrefabPool               prefabPool                    = null;

   /// <summary>
   /// Cursor for getRandomType's round-robin; only Awake resets it.
   /// </summary>
   private int randomTileIndex      = 0;
   
   void Awake()
   {
      instance = this;

      prefabPool = new PrefabPool(poolTransform);
      // Two hint instances are created up front so the first hints shown do not instantiate.
      prefabPool.warmup(tileHintPrefab, 2);
      
      var count = prespawnPool.Length;
      for (int i = 0; i < count; i++)
      {
         prefabPool.gatherPrefab(prespawnPool[i].model.tilePrefab, prespawnPool[i].gameObject);
      }

      // There are exactly ten channels, so spawnRandom's channel argument must be 0 to 9 or the
      // array index throws.
      randomChannels = new SeededRandomSequence[10];
      for (int ch = 0; ch < 10; ch++) { randomChannels[ch] = new SeededRandomSequence(randomPoolSize); }
      
      randomTileIndex = 0;
   }
   
   // --------------------------------------------------------------------------
   // Seeded randomness
   // --------------------------------------------------------------------------
   
   public void resetRandomSeeds()
   {
      // Each channel takes its own seed from the shared MultiplayerModel.Random, so the seeds
      // depend on that generator's state when this is called.
      for (int ch = 0; ch < 10; ch++) { randomChannels[ch].setSeed(MultiplayerModel.Random.ValueInt()); }
   }
   
   // --------------------------------------------------------------------------
   // Legacy Shape Generation Compatibility
   // --------------------------------------------------------------------------

   public void setTileAdjust(int newSwap, int newTap)
   {
      adjustSwapTileCount = newSwap;
      adjustTapTileCount  = newTap;
      
      // Reapplies the current style so new adjustments take effect immediately rather than on the
      // next style change.
      setShapeCount(isSwapStyle);
   }
   
   public void setShapeCount(bool newSwapStyle)
   {
      isSwapStyle = newSwapStyle;
      
      // Example: swap style with adjustSwapTileCount of -1 gives one fewer base type than
      // MatchShapeModel.TypeCountSwap.
      if (isSwapStyle) { activeShapeCount = MatchShapeModel.TypeCountSwap + adjustSwapTileCount; }
      else             { activeShapeCount = MatchShapeModel.TypeCountTap  + adjustTapTileCount;  }
   }

   public MatchShapeModel.Type getRandomType()
   {
      // Tap style may count more types than swap, but only the first TypeCountSwap entries are
      // color types that can be picked here.
      var count = Mathf.Min(activeShapeCount, MatchShapeModel.TypeCountSwap); // colors index separate from tap types index
      // Types come in a fixed rotation rather than at random: with count 4 the calls return 0, 1,
      // 2, 3, 0, 1 and so on.
      var newType = (MatchShapeModel.Type)randomTileIndex;
      randomTileIndex++;
      
      if (randomTileIndex >= count) { randomTileIndex = 0; }

      return newType;
   }

   /// <summary>
   /// Returns null when no instance exists, or when all 1000 draws land on a blocked type, e.g.
   /// count 2 with both 0 and 1 blocked.
   /// </summary>
   public static MatchTile spawnRandom(int channel, int blockType1 = -1, int blockType2 = -1)
   {
      if (instance != null)
      {
         var maxTries = 1000;
         var count = Mathf.Min(instance.activeShapeCount, MatchShapeModel.TypeCountSwap); // colors index separate from tap types index

         for (int attempt = 0; attempt < maxTries; attempt++)
         {
            // Mathf.Lerp clamps its factor to 0..1, so the channel value is scaled to 0..count and
            // floored; with count 5, a draw of 0.63 gives 3.15, which is type 3.
            var idx = Mathf.FloorToInt(Mathf.Lerp(0, count, instance.randomChannels[channel].next()));
            
            // The default -1 never equals a valid index, so omitting the block arguments blocks
            // nothing.
            if (idx != blockType1 && idx != blockType2)
            {
               // PowerupType.None takes spawnShape's default branch, so idx indexes shapesBase
               // directly.
               return instance.spawnShape(idx, MatchShapeModel.PowerupType.None);
            }
         }
      }

      return null;
   }
   
   /// <summary>
   /// Index 0 gives the column model, 1 the bomb and 2 the spinner; any other index gives null, and
   /// the row model is not reachable here.
   /// </summary>
   public MatchShapeModel getPowerupClass(int classIndex)
   {
      switch (classIndex)
      {
         case 0:
         {
            return shapeCommonCol;
         }
         
         case 1:
         {
            return shapeCommonBomb;
         }
         
         case 2:
         {
            return shapeCommonSpinner;
         }
      }

      return null;
   }

   /// <summary>
   /// Only four powerup types map to a model; combined types such as DoubleBomb or the spinner
   /// combinations return null here.
   /// </summary>
   public MatchShapeModel getPowerupModel(MatchShapeModel.PowerupType type)
   {
      switch(type)
      {
         case MatchShapeModel.PowerupType.Bomb:
         {
            return shapeCommonBomb;
         }
         
         case MatchShapeModel.PowerupType.Spinner:
         {
            return shapeCommonSpinner;
         }

         case MatchShapeModel.PowerupType.RocketX:
         {
            return shapeCommonRow;
         }

         case MatchShapeModel.PowerupType.RocketY:
         {
            return shapeCommonCol;
         }
      }

      return null;
   }
   
   public MatchShapeModel getModel(int typeIndex)
   {
      // Out-of-range indexes return null instead of throwing, so callers must check the result.
      if (!shapesBase.isValidIndex(typeIndex)) { return null; }
      return shapesBase[typeIndex];
   }

   public MatchShapeModel getModel(MatchShapeModel.Type type)
   {
      var idx = (int)type;
      if (!shapesBase.isValidIndex(idx)) { return null; }
      return shapesBase[idx];
   }
   
   public MatchTile spawnShape(MatchShapeModel model)
   {
      // The model must be non-null, since its tilePrefab is read before anything else.
      var pooledObject = prefabPool.getInstance(model.tilePrefab);
      var tile = pooledObject.GetComponentInChildren<MatchTile>();
      tile.setModel(model);
      return tile;
   }
   
   public MatchTile spawnShape(int typeIndex, MatchShapeModel.PowerupType powerupType)
   {
      var prefab   = (GameObject) null;
      
      var newModel = (MatchShapeModel)null;

      // All four spinner variants share shapeCommonSpinner; they differ only in spawnPowerup's
      // effect prefab.
      switch (powerupType)
      {
         case MatchShapeModel.PowerupType.RocketX: { newModel = shapeCommonRow;       break; }
         case MatchShapeModel.PowerupType.RocketY: { newModel = shapeCommonCol;       break; }
         case MatchShapeModel.PowerupType.Bomb:    { newModel = shapeCommonBomb;      break; }
         
         case MatchShapeModel.PowerupType.Spinner:
         {
            
               newModel = shapeCommonSpinner;
            
            break;
         }

         case MatchShapeModel.PowerupType.SpinnerBomb:
         {
            
               newModel = shapeCommonSpinner;
            
            break;
         }

         case MatchShapeModel.PowerupType.SpinnerRocket:
         {
            
               newModel = shapeCommonSpinner;
            
            break;
         }

         case MatchShapeModel.PowerupType.DoubleSpinner:
         {
            
               newModel = shapeCommonSpinner;
            
            break;
         }
               
         // The default also covers powerup types without a case, such as RocketDouble, which then
         // spawn as base tile typeIndex; typeIndex is not range-checked here.
         default:                                  { newModel = shapesBase[typeIndex];break; }
      }

      prefab = newModel.tilePrefab;
      
      var pooledObject = prefabPool.getInstance(prefab);
      // The MatchTile may sit on the pooled root or on a child, and GetComponentInChildren finds
      // either.
      var tile = pooledObject.GetComponentInChildren<MatchTile>();
      tile.setModel(newModel);

      return tile;
   }

   public GameObject spawnEffect(GameObject prefab)
   {
      var go = prefabPool.getInstance(prefab);
      
      var tf = go.transform;
      // Passing false keeps the prefab's local position, rotation and scale, and moving it to last
      // sibling draws it over earlier UI effects.
      tf.SetParent(fxParent, false);
      tf.SetAsLastSibling();
      
      return go;
   }

   public GameObject spawnPowerup(MatchShapeModel.PowerupType powerupType)
   {
      var pooledObject = (GameObject) null;

      // The type must be one of the listed cases; any other value, such as None, leaves
      // pooledObject null and the SetParent call below dereferences it.
      switch (powerupType)
      {
         case MatchShapeModel.PowerupType.RocketX:      { pooledObject = prefabPool.getInstance(powerupPrefabRocketX);      break;   }
         case MatchShapeModel.PowerupType.RocketY:      { pooledObject = prefabPool.getInstance(powerupPrefabRocketY);      break;   }
         case MatchShapeModel.PowerupType.RocketDouble: { pooledObject = prefabPool.getInstance(powerupPrefabRocketDouble); break;   }
         case MatchShapeModel.PowerupType.RocketTriple: { pooledObject = prefabPool.getInstance(powerupPrefabRocketTriple); break;   }
         case MatchShapeModel.PowerupType.Bomb:         { pooledObject = prefabPool.getInstance(powerupPrefabBomb);         break;   }
         case MatchShapeModel.PowerupType.DoubleBomb:   { pooledObject = prefabPool.getInstance(powerupPrefabDoubleBomb);   break;   }
         case MatchShapeModel.PowerupType.Spinner:      { pooledObject = prefabPool.getInstance(powerupPrefabSpin);         break;   }
      
         case MatchShapeModel.PowerupType.SpinnerRocket: 
         {
            
               pooledObject = prefabPool.getInstance(powerupPrefabSpinRocket);
            
            break;   
         }

         case MatchShapeModel.PowerupType.SpinnerBomb:
         {
            
               pooledObject = prefabPool.getInstance(powerupPrefabSpinBomb);
            
            break;
         }

         case MatchShapeModel.PowerupType.DoubleSpinner: 
         {
            
               pooledObject = prefabPool.getInstance(powerupPrefabSpinSpin);
            
            break;   
         }
      }

      pooledObject.transform.SetParent(fxParent, false);
      
      return pooledObject;
   }

   /// <summary>
   /// This and the next two methods differ only in which rocket effect prefab they pull; none
   /// changes sibling order.
   /// </summary>
   public GameObject spawnRocket()
   {
      var pooledObject = prefabPool.getInstance(fxRocket);
      
      var tf = pooledObject.transform;
      tf.SetParent(fxParent, false);
      
      return pooledObject;
   }
   
   public GameObject spawnRocketTriple()
   {
      var pooledObject = prefabPool.getInstance(fxRocketTriple);
      
      var tf = pooledObject.transform;
      tf.SetParent(fxParent, false);
      
      return pooledObject;
   }
   
   public GameObject spawnRocketBlank()
   {
      var pooledObject = prefabPool.getInstance(fxRocketBlank);
      
      var tf = pooledObject.transform;
      tf.SetParent(fxParent, false);
      
      return pooledObject;
   }

   /// <summary>
   /// Hints and overlays stay wherever the pool leaves them; the caller parents and positions them.
   /// </summary>
   public GameObject spawnTileHint()
   {
      var pooledObject = prefabPool.getInstance(tileHintPrefab);
      
      return pooledObject;
   }

   public GameObject spawnGridOverlay()
   {
      var pooledObject = prefabPool.getInstance(overlayPrefab);
      
      return pooledObject;
   }
}
