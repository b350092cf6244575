/*
 * Spawns terrain pieces from a prefab pool as the camera moves along x, one per stage index, each
 * placed spawnSize apart at spawnHeight. Once the active session's seeds are ready, Update keeps
 * the camera's stage and its two neighbours loaded. activePrefabs maps each stage index to its
 * spawned transform, so each stage is built only once until init clears the map. Other code
 * reaches the spawner through the static instance to fetch a stage's terrain object or its world
 * limits.
 */
using System.Collections.Generic;
using UnityEngine;

public class GolfTerrainSpawner : MonoBehaviour {
  public Camera gameCamera;

  /// <summary>
  /// Set in Awake; if several spawners wake, the last one wins.
  /// </summary>
  public static GolfTerrainSpawner instance;

  public GameObject grassPrefab;
  public int poolSize = 20;

  //  could be skipping stages
  public Dictionary<int, Transform> activePrefabs;

  PrefabPool prefabPool;
  public bool spawnTerrain = false;

  public float spawnSize = 100.0f;
  public float spawnHeight = -50.0f;

  //=========================================
  //  Mono
  //=========================================
  void Awake() {
    GolfTerrainSpawner.instance = this;

    prefabPool = new PrefabPool( transform );
    // The pool is filled before any spawn request can reach it.
    prefabPool.warmup( grassPrefab, poolSize );

    activePrefabs = new Dictionary<int, Transform>();
  }

  public void init() {
    // Deactivates every child, then resets and deactivates each mapped terrain. Emptying the map
    // lets the next Update or getTerrainObject build stages again.
    foreach ( Transform child in transform ) {
      child.gameObject.Deactivate();
    }

    foreach ( KeyValuePair<int, Transform> entry in activePrefabs ) {
      if ( entry.Value != null ) {
        resetTerrainPrefab( entry.Value.gameObject );

        entry.Value.gameObject.Deactivate();
      }
    }
    activePrefabs.Clear();
  }

  void Update() {
    //  optional mode
    if ( spawnTerrain ) {
      GolfGameSession session = GolfGameSession.ActiveGame;

      if ( session.stageSeedsReady() ) {
        Vector3 camPos = gameCamera.transform.position;
        // The index can be negative: with the camera at x = 0, the previous stage is -1 and gets
        // its own entry.
        int currStageIndex = getIndexForPos( camPos );

        //  load prev, this and current upcoming stages,
        //  if not already loaded
        spawnTerrainForStage( currStageIndex - 1, session );
        spawnTerrainForStage( currStageIndex, session );
        spawnTerrainForStage( currStageIndex + 1, session );
      }
    }
  }

  public int getIndexForPos( Vector2 pos ) {
    // Rounds to the nearest stage. With spawnSize 100, x = 149 gives 1 and x = 151 gives 2, so
    // each stage's span is centred on index * spawnSize.
    return Mathf.RoundToInt( pos.x / spawnSize );
  }

  public int getIndexForPos( Vector3 pos ) {
    return Mathf.RoundToInt( pos.x / spawnSize );
  }

  public Vector2 getPosForIndex( int index ) {
    // With the defaults, index 3 gives (300, -50). When this is assigned to a Vector3 position, z
    // becomes 0.
    return new Vector2( index * spawnSize, spawnHeight );
  }

  public GameObject getTerrainObject( int stageIndex ) {
    // Builds the stage first if needed, so the lookup below finds the key.
    spawnTerrainForStage( stageIndex, GolfGameSession.ActiveGame );

    return activePrefabs[stageIndex].gameObject;
  }

  public bool getTerrainLimits( int stageIndex,
                                out Vector3 worldMin,
                                out Vector3 worldMax ) {
    GameObject obj = getTerrainObject( stageIndex );

    if ( obj != null ) {
      GolfTerrain terrain = obj.GetComponent<GolfTerrain>();

      if ( terrain != null ) {
        return terrain.getWorldLimits( out worldMin, out worldMax );
      }
    }

    // Returns zero limits and false when there is no object or it has no GolfTerrain.
    worldMin = Vector3.zero;
    worldMax = Vector3.zero;
    return false;
  }

  //=========================================
  //  Privates
  //=========================================
  public void spawnTerrainForStage( int stageIndex,
                                    GolfGameSession game,
                                    bool reset = false ) {
    // Stages already in the map are left alone. Calling this every frame is therefore cheap, and
    // reset only affects a stage built by this call.
    if ( !activePrefabs.ContainsKey( stageIndex ) ) {
      GameObject prefab = prefabPool.getInstance( grassPrefab );
      // The name is one-based: stage 0 becomes "Terrain Stage 1".
      prefab.name = string.Concat( "Terrain Stage ", stageIndex + 1 );
      Transform child = prefab.transform;

      child.position = getPosForIndex( stageIndex );

      activePrefabs[stageIndex] = child;

      GolfTerrain terrain = prefab.GetComponent<GolfTerrain>();

      if ( terrain != null ) {
        // initialize receives the session before generateTerrain builds from the stage index and
        // the session's difficulty.
        terrain.initialize( game );

        terrain.generateTerrain( stageIndex, game.difficulty );
      }

      if ( reset ) {
        resetTerrainPrefab( child.gameObject );
      }
    }
  }

  void resetTerrainPrefab( GameObject obj ) {
    // Calls raiseFlag(false) on a hole and lowerTee(false) on a tee found anywhere under the
    // object, skipping whichever is absent.
    GolfHole hole = obj.GetComponentInChildren<GolfHole>();
    if ( hole != null ) {
      hole.raiseFlag( false );
    }

    GolfHoleTee tee = obj.GetComponentInChildren<GolfHoleTee>();
    if ( tee != null ) {
      tee.lowerTee( false );
    }
  }
}
