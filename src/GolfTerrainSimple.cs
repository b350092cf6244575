/*
 * Builds a flat vertical strip for a terrain piece at startup. It has three rows of two vertices:
 * the top edge, a thin crust line just below it, and the bottom edge. Four triangles join them.
 * The UVs are stretched so the narrow crust band takes the upper part of the texture, and every
 * vertex gets the same normal and color.
 */
using System.Collections.Generic;
using UnityEngine;

public class GolfTerrainSimple : MonoBehaviour {
  public float crustDepth = 0.05f;
  /// <summary>
  /// V coordinate at the crust line. With the defaults, the 0.05-deep band maps to V 0.5..1 and the
  /// remaining 0.95 maps to V 0..0.5.
  /// </summary>
  public float uvCrust = 0.5f;

  public Color vertColor = Colors.white( 1.0f );

  //-----------------------------------------
  //  Privates
  //-----------------------------------------
  Mesh mMesh;

  void Start() {
    MeshFilter meshFilt = GetComponent<MeshFilter>();
    // MeshFilter.mesh returns this object's own mesh instance, so rebuilding it leaves a shared
    // asset unchanged.
    mMesh = meshFilt.mesh;

    generateTerrain();
  }

  void generateTerrain() {
    int verts = 6;
    List<Vector3> vList = new List<Vector3>( verts );
  	List<Vector2> uList = new List<Vector2>( verts );
    List<int> tList = new List<int>( 4 * 3 );

    float hw = 0.5f;

    //-----------------------------------------
    //  top surface
    vList.Add( new Vector3( -hw, hw, 0.0f ) );
    vList.Add( new Vector3(  hw, hw, 0.0f ) );
    uList.Add( new Vector2( 0.0f, 1.0f ) );
    uList.Add( new Vector2( 1.0f, 1.0f ) );

    //-----------------------------------------
    //  middle surface
    vList.Add( new Vector3( -hw, hw - crustDepth, 0.0f ) );
    vList.Add( new Vector3(  hw, hw - crustDepth, 0.0f ) );
    uList.Add( new Vector2( 0.0f, uvCrust ) );
    uList.Add( new Vector2( 1.0f, uvCrust ) );

    //-----------------------------------------
    //  bottom surface
    vList.Add( new Vector3( -hw, -hw, 0.0f ) );
    vList.Add( new Vector3(  hw, -hw, 0.0f ) );
    uList.Add( new Vector2( 0.0f, 0.0f ) );
    uList.Add( new Vector2( 1.0f, 0.0f ) );

    //-----------------------------------------
    //  tri order
    tList.Add( 0 );
    tList.Add( 1 );
    tList.Add( 2 );

    tList.Add( 2 );
    tList.Add( 1 );
    tList.Add( 3 );

    tList.Add( 2 );
    tList.Add( 3 );
    tList.Add( 4 );

    tList.Add( 4 );
    tList.Add( 3 );
    tList.Add( 5 );

    // Clear runs first so the old triangles cannot index vertices beyond the new list. Triangles
    // are set only after the vertices for the same reason.
    mMesh.Clear();
    mMesh.SetVertices( vList );
    mMesh.SetTriangles( tList, 0 );
    mMesh.SetUVs( 0, uList );

    Vector3[] normList = new Vector3[verts];
    Color[] cList = new Color[verts];

    // Normals face -z, toward a camera looking down +z.
    Vector3 back = ( -Vector3.forward );
    for ( int n = 0; n < verts; ++n ) {
      normList[n] = back;
      cList[n] = vertColor;
    }
    mMesh.colors = cList;
    mMesh.normals = normList;
  }
}
