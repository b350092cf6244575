/*
 * Builds a flat disc as a triangle fan. A center vertex in colorInner is surrounded by steps rim
 * vertices on a unit circle in colorOuter, so vertex-color interpolation fades from center to
 * edge. The mesh is generated at start and again on the frame after needsUpdate is set.
 */
using UnityEngine;

//*********************************************
//  RadialGradientMesh
//  .. used for starbursts
//*********************************************
public class RadialGradientMesh : MonoBehaviour {
  MeshFilter mMeshFilter;
  Mesh mMesh;

  public float vertScale = 0.5f;

  public int steps = 36;
  public Color colorInner = Colors.yellowLt( 0.5f );
  public Color colorOuter = Colors.yellowLt( 0.0f );

  public bool needsUpdate;

  void Start() {
    mMeshFilter = GetComponent<MeshFilter>();
    mMesh = mMeshFilter.mesh;

    generateMesh();
  }

  void Update() {
    if ( needsUpdate ) {
      // The flag is cleared first so each request triggers exactly one rebuild.
      needsUpdate = false;

      generateMesh();
    }
  }

  void generateMesh() {
    int numVerts = steps + 1;
    int numTris = ( steps + 1 ) * 3;

    Vector3[] vertList = new Vector3[numVerts];
    Color[] clrList = new Color[numVerts];
    Vector3[] normList = new Vector3[numVerts];

    int[] triList = new int[numTris];

    //-----------------------------------------
    //  arrange the triangles radially
    //-----------------------------------------
    float step = 0.0f;
    // One full turn in radians, split into steps. The angle runs from +y toward +x, since x uses
    // sin and y uses cos.
    float radStep = 6.28318548f / steps;

    int triIndex = 0;
    int radStepIndex = 0;

    {
      //-----------------------------------------
      //   center vert
      //-----------------------------------------
      vertList[0] = Vector3.zero;
      clrList[0] = colorInner;
      normList[0] = -Vector3.forward;

      //-----------------------------------------
      //  first pair of radial verts
      //-----------------------------------------
      vertList[1] = new Vector3( Mathf.Sin( step ),
                                 Mathf.Cos( step ),
                                 0.0f );
      clrList[1] = colorOuter;
      normList[1] = -Vector3.forward;

      radStepIndex = 2;
      step += radStep;
    }

    // With steps 4, the rim is (0,1), (1,0), (0,-1), (-1,0) at indices 1..4, and this loop adds
    // triangles (0,1,2), (0,2,3) and (0,3,4).
    for ( int n = 2; n <= steps; ++n ) {
      vertList[radStepIndex] = new Vector3( Mathf.Sin( step ),
                                            Mathf.Cos( step ),
                                            0.0f );
      clrList[radStepIndex] = colorOuter;
      normList[radStepIndex] = -Vector3.forward;

      //-----------------------------------------
      //  connect the tris
      //-----------------------------------------
      triList[triIndex + 0] = 0;
      triList[triIndex + 1] = radStepIndex - 1;
      triList[triIndex + 2] = radStepIndex;

      ++radStepIndex;
      triIndex += 3;
      step += radStep;
    }

    // The closing triangle joins the last rim vertex back to vertex 1; with steps 4 this is
    // (0,4,1).
    triList[triIndex + 0] = 0;
    triList[triIndex + 1] = radStepIndex - 1;
    triList[triIndex + 2] = 1;

    // Clear runs before assigning so that old triangles cannot index vertices beyond a smaller new
    // list when steps shrinks.
    mMesh.Clear();
    mMesh.vertices = vertList;
    mMesh.triangles = triList;
    mMesh.colors = clrList;
    mMesh.normals = normList;
  }
}
