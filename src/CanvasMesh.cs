/*
 * Draws a custom mesh on a UI canvas through a CanvasRenderer and rebuilds it every frame from the
 * public Verts, UVs, Triangles and Colors arrays. Start gives this object its own copy of
 * Material, so the Color setter tints only this mesh. OnDestroy destroys that copy and the mesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasMesh : MonoBehaviour
{
  // ---------------------------------------------------------------------------
  // PROPERTIES
  // ---------------------------------------------------------------------------

  public Color Color
  {
    set
    {
      // Does nothing until the renderer has a material, which Start assigns.
      if (CanvasRenderer.GetMaterial() != null)
     {
        CanvasRenderer.GetMaterial().color = value;
      }
    }
  }

  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------
  public CanvasRenderer CanvasRenderer;
  public Material Material;

  // Mesh
  private Mesh mesh;
  public Vector3[] Verts;
  public Vector2[] UVs;
  public int[] Triangles;
  public Color32[] Colors;

  // ---------------------------------------------------------------------------
  // ACTIONS
  // ---------------------------------------------------------------------------
  public void Clear()
  {
    // mesh exists only after Start; Clear empties what is drawn only until the next Update
    // rebuilds it from the arrays.
    if (mesh != null)
    {
      mesh.Clear();
      CanvasRenderer.SetMesh(mesh);
    }
  }

  // ---------------------------------------------------------------------------
  // LIFECYCLE
  // ---------------------------------------------------------------------------
  void Start()
  {
    // Setup mesh
    mesh = new Mesh();

    // Material
    Material = new Material(Material);
    CanvasRenderer.SetMaterial(Material, null);
  }

  void Update()
  {
    // Update the mesh

    mesh.Clear();

    mesh.vertices = Verts;
    mesh.colors32 = Colors;  
    mesh.uv = UVs;
    // Triangles are assigned after vertices because Unity checks triangle indices against the
    // current vertex count; UVs and Colors must match Verts in length.
    mesh.triangles = Triangles;

    CanvasRenderer.SetMesh(mesh);
  }

  void OnDestroy()
  {
    Destroy(Material);
    Destroy(mesh);

    Material = null;
    mesh = null;
  }
}
