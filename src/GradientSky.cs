/*
 * Drives a day–night sky: a six-vertex background mesh in three color rows, a sun and moon moved
 * along an elliptical arc, star and glare tints, and the scene's ambient light and fog. All of
 * these blend between indexed color sets. Update either advances a looping local clock and maps it
 * through setTimeInc to a pair of sets plus a fraction, or previews one set. blendTimes then fills
 * the Start/End fields from that pair and applies the blend. The per-set arrays are read in
 * parallel by the same indices, so each needs an entry for every index in use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GradientSky : MonoBehaviour {
  public static GradientSky instance;

  //-----------------------------------------
  //  VARS
  //-----------------------------------------
	public MeshFilter mMeshFilter;
  public Mesh mMesh;

  public GameObject sunParent;
  public GameObject moonParent;

  /// <summary>
  /// Sun angle in degrees for each color set, measured from +x toward +y on the arc.
  /// </summary>
  public float[] sunAng;
  /// <summary>
  /// Horizontal and vertical radii of the ellipse the sun travels.
  /// </summary>
  public Vector2 sunArc;

  /// <summary>
  /// Number of sets one full day spans in setTime; setTimeInc uses ambientColors.Length instead.
  /// </summary>
  public int dayColors = 1;
  public float timeOfDay;
  public float timeOfDayMax = 300.0f;
  /// <summary>
  /// Added to the clock before normalising, which shifts which set the day starts on.
  /// </summary>
  public float timeOffset;
  public bool updateLocalTime;

  public float updateDelay = 1.0f;
  public float updateSpeed = 0.1f;
  /// <summary>
  /// Set shown while updateLocalTime is off; a negative value disables the preview.
  /// </summary>
  public int targetIndex = -1;

  public Color[] ambientColors;
  public Color[] fogColors;
  public Vector2[] fogDistances;

  public Color[] topColors;
  public Color[] midColors;
  public Color[] botColors;
  public Color[] sunColors;

  public Color[] starColors;

  public SpriteRenderer sunSprite;
  public SpriteRenderer sunGlare;
  public SpriteRenderer moonGlare;
  public SpriteRenderer[] stars;

  /// <summary>
  /// The moon shows while the sun's arc height is below this. With both thresholds at -5, exactly
  /// one of sun and moon is active.
  /// </summary>
  public float moonThreshold = -5.0f;
  public float moonGlowThreshold = 5.0f;
  public float sunThreshold = -5.0f;
  /// <summary>
  /// Arc height at which the sun glare reaches full strength.
  /// </summary>
  public float sunGlowThreshold = 5.0f;

  /// <summary>
  /// The first set index most recently passed to blendTimes.
  /// </summary>
  public int colorIndex = 0;

  public bool moveCamera;
  public bool updateActive;

  float updateTime;
  public float updateTimeMax = 2.0f;
  public Anims.Modes updateMode = Anims.Modes.EaseInOut;

  //-----------------------------------------
  //  Timer Colors
  //-----------------------------------------
  public Color ambientColorStart;
  public Color ambientColorEnd;

  public Vector2 fogDistStart;
  public Vector2 fogDistEnd;
  public Color fogColorStart;
  public Color fogColorEnd;

  public Color topColorStart;
  public Color topColorEnd;
  public Color midColorStart;
  public Color midColorEnd;
  public Color botColorStart;
  public Color botColorEnd;

  //=========================================
  //  Mono
  //=========================================
	void Awake() {
    GradientSky.instance = this;

		mMeshFilter = GetComponent<MeshFilter>();
    // This mesh instance belongs to this object, which is why OnDestroy destroys it.
    mMesh = mMeshFilter.mesh;
    setupVerts();
	}

  void Update() {
    if ( updateLocalTime ) {
      timeOfDay += Time.deltaTime;

      //  if we've gone past the max time, clamp it to the remainder
      if ( timeOfDay > timeOfDayMax ) {
        // For example, 301 with a max of 300 becomes 1.
        timeOfDay %= timeOfDayMax;
      }

      setTimeInc( timeOfDay, timeOfDayMax );
    } else {
      //  preview mode
      if ( targetIndex >= 0 ) {
        // Using the same set at both ends with a zero fraction shows that set exactly.
        blendTimes( targetIndex, targetIndex, 0.0f );
      }
    }

    //-----------------------------------------
    //  move this gameobject with the camera
    //  when the game is running
    //-----------------------------------------
    if ( moveCamera ) {
      Vector3 camPos = Camera.main.transform.position;
      Vector3 currPos = transform.position;

      // Only x follows the camera; y and z stay put.
      transform.position = new Vector3( camPos.x, currPos.y, currPos.z );
    }
  }

  void OnDestroy() {
    Object.Destroy( mMesh );
  }
  //=========================================
  //  Virts
  //=========================================
  public void setTimeInc( float timeNow, float timeMax ) {
    //  adjust start time
    float finalTime = ( timeOffset + timeNow ) / timeMax % 1.0f;

    int numIndices = ambientColors.Length;
    // With 4 sets, max 300, offset 0 and time 240: 0.8 * 4 = 3.2, giving set 3 with fraction 0.2.
    // Set 3 is the last one, so it blends into set 0 wrapped.
    float currTime = finalTime * numIndices;
    int setIndex = Mathf.FloorToInt( currTime );
    float blendTime = currTime - setIndex;

    if ( setIndex >= numIndices ) {
      blendTimes( 0, 1, blendTime, false );
    } else if ( setIndex >= numIndices - 1 ) {
      // wrapped lets the sun angle keep rising past 360 into set 0 instead of swinging back.
      blendTimes( setIndex, 0, blendTime, true );
    } else {
      blendTimes( setIndex, setIndex + 1, blendTime, false );
    }
  }

  public void setTime( float timeNow, float timeMax ) {
    // setTime counts down: remaining time as a fraction, plus the offset, scaled by dayColors.
    // With max 300, now 150, offset 0 and dayColors 4: 0.5 * 4 = 2, so set 2 blends into set 3 at
    // fraction 0.
    float delta = timeMax - timeNow;
    float deltaPct = delta / timeMax + timeOffset;

    float currDay = deltaPct * dayColors;
    int setIndex = Mathf.FloorToInt( deltaPct * dayColors );

    float blendTime = currDay - setIndex;

    int numIndices = ambientColors.Length;

    if ( setIndex >= numIndices ) {
      blendTimes( 0, 1, blendTime, false );
    } else if ( setIndex >= numIndices - 1 ) {
      blendTimes( setIndex, 0, blendTime, true );
    } else {
      blendTimes( setIndex, setIndex + 1, blendTime, false );
    }
  }

  public void setTimeSeed( float timeSeed ) {

  }

	void setupVerts(){
		mMesh.Clear();

    //-----------------------------------------
    //  4 cells
    //-----------------------------------------
    Vector3[] verts = new Vector3[6];
    // Rows sit at y = 1, 0 and -1 across x -1..1. Vertex pairs 0-1, 2-3 and 4-5 are the rows that
    // setGradient colors.
    verts[0] = new Vector3( -1.0f,  1.0f, 0.0f );
    verts[1] = new Vector3(  1.0f,  1.0f, 0.0f );

    verts[2] = new Vector3( -1.0f,  0.0f, 0.0f );
    verts[3] = new Vector3(  1.0f,  0.0f, 0.0f );

    verts[4] = new Vector3( -1.0f, -1.0f, 0.0f );
    verts[5] = new Vector3(  1.0f, -1.0f, 0.0f );

    mMesh.vertices = verts;

    Vector3[] normals = new Vector3[6];
    for ( int n = 0; n < 6; ++n ) {
      normals[n] = Vector3.forward;
    }
    mMesh.normals = normals;

    int[] tris = new int[4 * 3];
    tris[0] = 0;
    tris[1] = 1;
    tris[2] = 2;

    tris[3] = 2;
    tris[4] = 1;
    tris[5] = 3;

    tris[6] = 2;
    tris[7] = 3;
    tris[8] = 4;

    tris[9] = 3;
    tris[10] = 5;
    tris[11] = 4;

    mMesh.triangles = tris;

    // Initial colors, shown until the first blend.
    setGradient( Colors.purple( 1.0f ),
                 Colors.yellowLt( 1.0f ),
                 Colors.blue( 1.0f ) );
	}

  void blendTimes( int set1, int set2, float pct, bool wrapped = false ) {
    colorIndex = set1;

    //  wrap if out of range
    if ( set2 > sunAng.Length ) {
      set2 -= sunAng.Length;
    }

    // With sunAng[3] = 270 and sunAng[0] = 0, the wrapped blend at 0.2 gives lerp(270, 360) = 288
    // instead of 216.
    float ang = ( wrapped ) ?
                  Mathf.Lerp( sunAng[set1], sunAng[set2] + 360.0f, pct ) :
                  Mathf.Lerp( sunAng[set1], sunAng[set2], pct );

    // Converts degrees to radians and places the sun on the ellipse; 90 degrees gives (0,
    // sunArc.y).
    Vector2 outPos = new Vector2( sunArc.x * Mathf.Cos( 0.0174532925f * ang ),
                                  sunArc.y * Mathf.Sin( 0.0174532925f * ang ) );

    setSunPosition( outPos );

    ambientColorStart = ambientColors[set1];
    fogColorStart = fogColors[set1];
    fogDistStart = fogDistances[set1];

    topColorStart = topColors[set1];
    midColorStart = midColors[set1];
    botColorStart = botColors[set1];

    ambientColorEnd = ambientColors[set2];
    fogColorEnd = fogColors[set2];
    fogDistEnd = fogDistances[set2];

    topColorEnd = topColors[set2];
    midColorEnd = midColors[set2];
    botColorEnd = botColors[set2];

    //-----------------------------------------
    //  star twinkle colors
    //-----------------------------------------
    if ( stars.Length > 0 ) {
      // Stars and the sun tint blend linearly by pct. The gradient, ambient light and fog below
      // use the eased blendPct instead.
      Color starCol = Color.Lerp( starColors[set1],
                                  starColors[set2],
                                  pct );

      foreach( SpriteRenderer starSprite in stars ) {
        starSprite.color = starCol;
      }
    }

    //-----------------------------------------
    //  time of day sun color
    //-----------------------------------------
    sunSprite.color = Color.Lerp( sunColors[set1], sunColors[set2], pct );

    //-----------------------------------------
    //  glare color
    //-----------------------------------------
    float pctSun = Mathf.Clamp01( outPos.y / sunGlowThreshold );
    sunGlare.color = Colors.alpha( sunSprite.color, 0.2f * pctSun );

    float blendPct = Anims.getPct( pct, 1.0f, updateMode );

    setGradient( Color.Lerp( topColorStart, topColorEnd, blendPct ),
                 Color.Lerp( midColorStart, midColorEnd, blendPct ),
                 Color.Lerp( botColorStart, botColorEnd, blendPct ) );

    RenderSettings.ambientLight = Color.Lerp( ambientColorStart,
                                              ambientColorEnd,
                                              blendPct );

    RenderSettings.fogColor = Color.Lerp( fogColorStart,
                                          fogColorEnd,
                                          blendPct );

    // x is the fog start distance and y is the fog end distance.
    Vector2 fogDist = Vector2.Lerp( fogDistStart, fogDistEnd, blendPct );

    RenderSettings.fogStartDistance = fogDist.x;
    RenderSettings.fogEndDistance = fogDist.y;
  }

  void setSunPosition( Vector2 targetPos ) {
    Vector3 parentPos = Vector3.zero;

    //-----------------------------------------
    //  sun
    //-----------------------------------------
    if ( sunParent != null ) {
      if ( targetPos.y >= sunThreshold ) {
        sunParent.Activate();
        Vector3 sunPos = new Vector3( targetPos.x,
                                      targetPos.y,
                                      sunParent.transform.localPosition.z );

        // The sun takes the arc's x and y but keeps its own z.
        sunParent.transform.localPosition = sunPos;

        parentPos += sunPos;
      } else {
        sunParent.Deactivate();
      }
    }

    //-----------------------------------------
    //  moon
    //-----------------------------------------
    if ( moonParent != null ) {
      if ( targetPos.y < moonThreshold ) {
        moonParent.Activate();
        // The moon sits opposite the sun on the same arc, mirrored through its centre.
        Vector3 moonPos = new Vector3( -targetPos.x,
                                       -targetPos.y,
                                       moonParent.transform.localPosition.z );

        moonParent.transform.localPosition = moonPos;

        parentPos += moonPos;
      } else {
        moonParent.Deactivate();
      }
    }
  }

  //-----------------------------------------
  //  courotines
  //-----------------------------------------
  IEnumerator updateColors() {
    // Records the start time. Each pass eases toward the end colors over updateTimeMax and repeats
    // every updateDelay seconds. Once the clock passes updateTimeMax, one final pass still applies
    // before the loop exits. Fog distances are left untouched here.
    updateTime = Time.timeSinceLevelLoad;
    updateActive = true;

    while ( updateActive ) {
      float timeNow = Time.timeSinceLevelLoad;
      float deltaTime = timeNow - updateTime;

      if ( deltaTime > updateTimeMax ) {
        updateActive = false;
      }

      float pct = Anims.getPct( deltaTime, updateTimeMax, updateMode );

      setGradient( Color.Lerp( topColorStart, topColorEnd, pct ),
                   Color.Lerp( midColorStart, midColorEnd, pct ),
                   Color.Lerp( botColorStart, botColorEnd, pct ) );

      RenderSettings.ambientLight = Color.Lerp( ambientColorStart,
                                                ambientColorEnd,
                                                pct );

      RenderSettings.fogColor = Color.Lerp( fogColorStart,
                                            fogColorEnd,
                                            pct );

      yield return new WaitForSeconds( updateDelay );
    }
  }

  //  top to bottom
  public void setGradient( Color top, Color mid, Color bottom ) {
    // Colors are written as top pair, middle pair, bottom pair to match setupVerts; interpolation
    // across each cell produces the gradient.
    Color[] cList = new Color[6];
    cList[0] = top;
    cList[1] = top;

    cList[2] = mid;
    cList[3] = mid;

    cList[4] = bottom;
    cList[5] = bottom;

    mMesh.colors = cList;
  }
}
