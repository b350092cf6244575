/*
 * Scatters numSpawns randomly chosen prefabs under this object at start. It walks rightward from
 * startX with random steps, heights, depths and scales. All draws come from the shared seeded
 * generator, which is reseeded from the active session's clutter seed so that a given seed
 * reproduces the layout.
 */
using UnityEngine;

//*********************************************
//  PrefabSpawner
//*********************************************
public class PrefabSpawner : MonoBehaviour {
  public int numSpawns = 10;

  public float startX = -100.0f;
  public Vector3 walkMin;
  public Vector3 walkMax;
  public Vector3 scaleMin;
  public Vector3 scaleMax;

  public GameObject[] prefabs;

  void Start() {
    spawnPrefabs();
  }

  //=========================================
  //  Instantiates the prefabs
  //=========================================
  void spawnPrefabs() {
    if ( GolfGameSession.ActiveGame != null ) {
      // Maps a clutterSeed in 0..1 onto the int range; 0.5 gives about 1.07 billion. Without a
      // session, the generator keeps its current state.
      MultiplayerModel.Random.SetSeed( (int)Mathf.Lerp( 0, 2147483647,
                                                        GolfGameSession.ActiveGame.clutterSeed ) );
    }

    Transform parent = transform;
    Vector3 posStart = new Vector3( startX, 0.0f, 0.0f );
    Vector3 posSpawn = posStart;

    for ( int n = 0; n < numSpawns; ++n ) {
      //-----------------------------------------
      //  randomize the walk offset
      //-----------------------------------------
      posSpawn = new Vector3( posSpawn.x + Mathf.Lerp( walkMin.x,
                                                       walkMax.x,
                                                       MultiplayerModel.Random.SeededValue() ),
                              Mathf.Lerp( walkMin.y,
                                          walkMax.y,
                                          MultiplayerModel.Random.SeededValue() ),
                              Mathf.Lerp( walkMin.z,
                                          walkMax.z,
                                          MultiplayerModel.Random.SeededValue() ) );

      //-----------------------------------------
      //  randomize the scale
      //-----------------------------------------
      Vector3 scale = Vector3.Lerp( scaleMin,
                                    scaleMax,
                                    MultiplayerModel.Random.SeededValue() );

      //-----------------------------------------
      //  create the obj,
      //  set its parent so we don't "leave" this
      //-----------------------------------------
      int prefabIndex = MultiplayerModel.Random.SeededRange( 0, prefabs.Length );

      GameObject obj = ( GameObject )Instantiate( prefabs[prefabIndex] );
      obj.transform.SetParent( parent );

      //-----------------------------------------
      //  set the local position + scale
      //-----------------------------------------
      obj.transform.localPosition = posSpawn;

      Vector3 origScale = obj.transform.localScale;
      // The random scale multiplies the prefab's own scale rather than replacing it.
      obj.transform.localScale = new Vector3( scale.x * origScale.x,
                                              scale.y * origScale.y,
                                              scale.z * origScale.z );
    }
  }
}
