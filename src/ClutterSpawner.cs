/*
 * Draws many small sprite quads as a single mesh. Awake builds a fixed mesh of numQuads quads with
 * every corner at the origin, so unused slots draw nothing. The add methods fill slots in order,
 * each sized and textured from a randomly chosen TextureGroup atlas region, and push the updated
 * lists to the mesh. Start places the full quota in a seeded random walk to the right of startX,
 * and clearClutter collapses the used quads so the slots can be refilled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClutterSpawner : MonoBehaviour {
    private MeshFilter  mMeshFilter;
    private Mesh        mMesh;

    public int          numQuads = 10;
    /// <summary>
    /// Number of slots filled so far; slot i owns vertices 4i to 4i+3.
    /// </summary>
    public int          assignedQuads = 0;
    public float        startX = -100;

    /// <summary>
    /// Kept alongside the mesh so single slots can be edited and the whole list sent again.
    /// </summary>
    List<Vector3> verts;
    List<Vector2> uvs;
    List<Color> colors;

    public Vector3      walkMin;
    public Vector3      walkMax;
    public Vector3      scaleMin;
    public Vector3      scaleMax;

    /// <summary>
    /// One atlas region with its tint; uvMin and uvMax are opposite corners. With the field
    /// defaults both corners match, so a quad drawn from such a group has zero size.
    /// </summary>
    [Serializable]
    public class TextureGroup {
        public Color    color;
        public Vector2  uvMin = new Vector2(0.0f, 1.0f);
        public Vector2  uvMax = new Vector2(0.0f, 1.0f);
    };

    public TextureGroup[] clutterGroups;

    private void Awake() {
        mMeshFilter = GetComponent<MeshFilter>();
        // Reading MeshFilter.mesh gives this object its own mesh instance, so edits leave the
        // shared asset alone.
        mMesh = mMeshFilter.mesh;

        verts = new List<Vector3>(4*numQuads);
        uvs = new List<Vector2>(4*numQuads);
        colors = new List<Color>(4*numQuads);

        generateMesh();
    }

    private void Start() {
        Vector3 prevMoveTarget = new Vector3(startX, 0, 0);

        for (int ii = 0; ii < numQuads; ii++) {
            // x accumulates a random step each time, while y and z are fresh picks between walkMin
            // and walkMax, so the quads march rightward from startX.
            prevMoveTarget = new Vector3( 
                                 prevMoveTarget.x + Mathf.Lerp(walkMin.x, walkMax.x, MultiplayerModel.Random.SeededValue()),
                                    Mathf.Lerp(walkMin.y, walkMax.y, MultiplayerModel.Random.SeededValue()),    
                                    Mathf.Lerp(walkMin.z, walkMax.z, MultiplayerModel.Random.SeededValue()));

            Vector3 newScale = Vector3.Lerp(scaleMin, scaleMax, MultiplayerModel.Random.SeededValue());
            addLocalClutter( prevMoveTarget, newScale);
        }
    }

    void generateMesh() {
        assignedQuads = 0;

        mMesh.Clear();
        verts.Clear();
        uvs.Clear();
        colors.Clear();

        Vector3[] normals = new Vector3[4*numQuads];
        int[] triangles = new int[6*numQuads];
            
        for (int ii=0; ii < numQuads; ii++) {
            int baseIndex = ii*4;

            verts.Add(Vector3.zero);
            verts.Add(Vector3.zero);
            verts.Add(Vector3.zero);
            verts.Add(Vector3.zero);

            uvs.Add(Vector2.zero);
            uvs.Add(Vector2.zero);
            uvs.Add(Vector2.zero);
            uvs.Add(Vector2.zero);

            colors.Add(Color.white);
            colors.Add(Color.white);
            colors.Add(Color.white);
            colors.Add(Color.white);

            // Normals point along -z, toward a camera looking down +z.
            normals[baseIndex+0] = Vector3.back;
            normals[baseIndex+1] = Vector3.back;
            normals[baseIndex+2] = Vector3.back;
            normals[baseIndex+3] = Vector3.back;

            int baseTriIndex = 6*ii;
            // Corners run top-left, top-right, bottom-left, bottom-right; triangles (0,1,2) and
            // (2,1,3) cover the quad.
            triangles[baseTriIndex+0] = baseIndex;
            triangles[baseTriIndex+1] = baseIndex+1;
            triangles[baseTriIndex+2] = baseIndex+2;
            triangles[baseTriIndex+3] = baseIndex+2;
            triangles[baseTriIndex+4] = baseIndex+1;
            triangles[baseTriIndex+5] = baseIndex+3;
        }

        // Colors are filled with white here but reach the mesh only when a quad is added.
        mMesh.SetVertices(verts);
        mMesh.SetUVs(0, uvs);
        mMesh.normals = normals;
        mMesh.triangles = triangles;
    }

    //-------------------
    public void clearClutter() {
        // Only the used slots are collapsed; colors stay as they were and are overwritten by the
        // next add.
        for (int ii=0; ii < assignedQuads; ii++) {
            verts[ii*4+0] = Vector3.zero;
            verts[ii*4+1] = Vector3.zero;
            verts[ii*4+2] = Vector3.zero;
            verts[ii*4+3] = Vector3.zero;

            uvs[ii*4+0] = Vector2.zero;
            uvs[ii*4+1] = Vector2.zero;
            uvs[ii*4+2] = Vector2.zero;
            uvs[ii*4+3] = Vector2.zero;
        }

        mMesh.SetVertices(verts);
        mMesh.SetUVs(0, uvs);
        assignedQuads = 0;
    }

    public bool addClutter(Vector3 worldPos, Vector3 scale) {
        // Returns false once every slot is used; clearClutter must run before more can be placed.
        if (assignedQuads >= numQuads)
            return false;

        // The group is picked with the shared seeded generator, so the sequence of tints and
        // regions follows its current seed.
        int whichColor = MultiplayerModel.Random.SeededRange(0, clutterGroups.Length);
        TextureGroup group = clutterGroups[whichColor];

        int orderIndex = assignedQuads * 4;
        // Quad size is scale times the UV extent, which keeps the region's aspect: a 0.25 by 0.5
        // region with scale 40 by 20 gives a 10 by 10 quad.
        Vector2 UVOffset = group.uvMax - group.uvMin;
    
        // Mesh vertices are local, so the world position is converted first; addLocalClutter takes
        // a local position and skips this step.
        Vector3 localPt = transform.InverseTransformPoint(worldPos);
    
        verts[orderIndex+0] = localPt + new Vector3(scale.x * UVOffset.x*-0.5f, scale.y * UVOffset.y * 0.5f, 0.0f);
        verts[orderIndex+1] = localPt + new Vector3(scale.x * UVOffset.x* 0.5f, scale.y * UVOffset.y * 0.5f, 0.0f);
        verts[orderIndex+2] = localPt + new Vector3(scale.x * UVOffset.x*-0.5f, scale.y * UVOffset.y*-0.5f, 0.0f);
        verts[orderIndex+3] = localPt + new Vector3(scale.x * UVOffset.x* 0.5f, scale.y * UVOffset.y*-0.5f, 0.0f);

        uvs[orderIndex+0] = new Vector2(group.uvMin.x, group.uvMax.y);
        uvs[orderIndex+1] = new Vector2(group.uvMax.x, group.uvMax.y);
        uvs[orderIndex+2] = new Vector2(group.uvMin.x, group.uvMin.y);
        uvs[orderIndex+3] = new Vector2(group.uvMax.x, group.uvMin.y);

        colors[orderIndex+0] = group.color;
        colors[orderIndex+1] = group.color;
        colors[orderIndex+2] = group.color;
        colors[orderIndex+3] = group.color;

        mMesh.SetVertices(verts);
        mMesh.SetUVs(0, uvs);
        mMesh.SetColors(colors);

        assignedQuads++;
        return true;
    }

    public bool addLocalClutter(Vector3 localPos, Vector3 scale) {
        if (assignedQuads >= numQuads)
            return false;

        int whichColor = MultiplayerModel.Random.SeededRange(0, clutterGroups.Length);
        TextureGroup group = clutterGroups[whichColor];

        int orderIndex = assignedQuads * 4;
        Vector2 UVOffset = group.uvMax - group.uvMin;
    
        verts[orderIndex+0] = localPos + new Vector3(scale.x * UVOffset.x*-0.5f, scale.y * UVOffset.y * 0.5f, 0.0f);
        verts[orderIndex+1] = localPos + new Vector3(scale.x * UVOffset.x* 0.5f, scale.y * UVOffset.y * 0.5f, 0.0f);
        verts[orderIndex+2] = localPos + new Vector3(scale.x * UVOffset.x*-0.5f, scale.y * UVOffset.y*-0.5f, 0.0f);
        verts[orderIndex+3] = localPos + new Vector3(scale.x * UVOffset.x* 0.5f, scale.y * UVOffset.y*-0.5f, 0.0f);

        uvs[orderIndex+0] = new Vector2(group.uvMin.x, group.uvMax.y);
        uvs[orderIndex+1] = new Vector2(group.uvMax.x, group.uvMax.y);
        uvs[orderIndex+2] = new Vector2(group.uvMin.x, group.uvMin.y);
        uvs[orderIndex+3] = new Vector2(group.uvMax.x, group.uvMin.y);

        colors[orderIndex+0] = group.color;
        colors[orderIndex+1] = group.color;
        colors[orderIndex+2] = group.color;
        colors[orderIndex+3] = group.color;

        mMesh.SetVertices(verts);
        mMesh.SetUVs(0, uvs);
        mMesh.SetColors(colors);

        assignedQuads++;
        return true;
    }
}
