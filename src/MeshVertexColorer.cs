/*
 * Paints a vertical color gradient into a mesh's vertex colors at startup. The gradient is
 * stretched either over the mesh's own height or over a fixed -0.5..0.5 band. Before that, it can
 * overwrite the UVs and normals of a four-vertex quad from inspector values. The bool fields
 * choose which steps Start runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshVertexColorer : MonoBehaviour {
  MeshFilter mMeshFilter;
  Mesh mMesh;

  public Color colorTop = Colors.white( 1.0f );
  public Color colorBot = Colors.white( 1.0f );

  public Vector2 uvMin = Vector2.zero;
  public Vector2 uvMax = Vector2.one;

  public Vector3 normLeft = Vector3.back;
  public Vector3 normRight = Vector3.back;

  public bool colorToVerts;
  public bool needsUpdate;
  public bool setUVS;
  public bool setNormals;

  void Start() {
    mMeshFilter = GetComponent<MeshFilter>();
    mMesh = mMeshFilter.mesh;

    if ( setUVS ) {
      computeUVs();
    }

    if ( setNormals ) {
      computeNormals();
    }

    if ( colorToVerts ) {
      computeColorsVerts();
    } else {
      computeColorsAbsolute();
    }
  }

  void computeColorsVerts() {
    int vCount = mMesh.vertexCount;
    Color[] cList = new Color[mMesh.vertexCount];

    // Finds the lowest and highest y so that each vertex maps onto 0..1.
    float minY = float.MaxValue;
    float maxY = float.MinValue;

    for ( int n = 0; n < vCount; ++n ) {
      minY = Mathf.Min( minY, mMesh.vertices[n].y );
      maxY = Mathf.Max( maxY, mMesh.vertices[n].y );
    }

    float rangeY = maxY - minY;

    // A flat mesh gets colorTop everywhere, which avoids dividing by zero.
    if ( rangeY <= 0.0f ) {
      for ( int n = 0; n < vCount; ++n ) {
        cList[n] = colorTop;
      }
    } else {
      for ( var n = 0; n < vCount; ++n ) {
        // With y ranging from -1 to 3, a vertex at y = 1 gives 0.5, halfway between colorBot and
        // colorTop.
        float pct = ( mMesh.vertices[n].y - minY ) / rangeY;

        cList[n] = Color.Lerp( colorBot, colorTop, pct );
      }
    }

    mMesh.colors = cList;
  }

  void computeColorsAbsolute() {
    int vCount = mMesh.vertexCount;
    Color[] cList = new Color[mMesh.vertexCount];

    float minY = -0.5f;
    // maxY holds the band height of 1, so pct = y + 0.5. Color.Lerp clamps, so vertices outside
    // the band take the end colors.
    float maxY = 0.5f - minY;

    for ( var n = 0; n < vCount; ++n ) {
      float pct = ( mMesh.vertices[n].y - minY ) / maxY;

      cList[n] = Color.Lerp( colorBot, colorTop, pct );
    }

    mMesh.colors = cList;
  }

  void computeUVs() {
    // Four entries in the order min, max, (max x, min y), (min x, max y). The mesh needs exactly
    // four vertices in that corner order.
    List<Vector2> uvList = new List<Vector2>( 4 );
    uvList.Add( new Vector2( uvMin.x, uvMin.y ) );
    uvList.Add( new Vector2( uvMax.x, uvMax.y ) );
    uvList.Add( new Vector2( uvMax.x, uvMin.y ) );
    uvList.Add( new Vector2( uvMin.x, uvMax.y ) );

    mMesh.SetUVs( 0, uvList );
  }

  void computeNormals() {
    // Vertices 0 and 3 take normLeft and vertices 1 and 2 take normRight, matching the UV corners
    // set above.
    Vector3[] normals = new Vector3[4];
    normals[0] = normLeft;
    normals[1] = normRight;
    normals[2] = normRight;
    normals[3] = normLeft;

    mMesh.normals = normals;
  }
}
