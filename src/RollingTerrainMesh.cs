/*
 * Builds a strip mesh in the XY plane whose top edge follows a sine curve, using a parameter set
 * picked at random, and scatters decorations along the same curve. Start, and any frame with
 * needsUpdate set, run generateMesh and then spawnClutter. The order matters because generateMesh
 * sets activeParams, which clutter placement reads to follow the hill. Clutter positions are
 * handed to the ClutterSpawner after MultiplayerModel.Random is reseeded from the session's
 * clutter seed.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
public class RollingTerrainMesh : MonoBehaviour {
	private MeshFilter mMeshFilter;
	private Mesh mMesh;
	public ClutterSpawner clutterSpawner;
	public bool needsUpdate = false;
	private int activeParams;
	public RollingTerrainParams[] terrainParams;

	private List<GameObject> activeClutter;
	private PrefabPool prefabPool;
	public ClutterGroup[] clutterGroups;
	public bool forceSpawn = false;
	public float forceSeed = 0f;
    
	// Use this for initialization
	void Awake () {
		mMeshFilter = GetComponent<MeshFilter>();
		// MeshFilter.mesh gives this object its own mesh instance, so rewriting its vertices below
		// leaves the shared asset untouched.
		mMesh = mMeshFilter.mesh;

		activeClutter = new List<GameObject>();
		prefabPool = new PrefabPool(transform.parent);
		// Warmup clutter
		foreach (var item in clutterGroups) {
			if(item.prefab != null){
				// Pre-creates poolSize instances per group so later spawns can reuse them; groups
				// without a prefab are skipped.
				prefabPool.warmup(item.prefab, item.poolSize);
			}
		}
	}
    
	void Start() {
		generateMesh ();
		spawnClutter();
	}
    
	void Update () {
		if(needsUpdate){
			// Cleared before regenerating so that one request rebuilds only once.
			needsUpdate = false;
			generateMesh();
			spawnClutter();
		}
	}
    
	void generateMesh(){
		activeParams = MultiplayerModel.Random.Range(0,terrainParams.Length);
		var p = terrainParams[activeParams];
        
		List<Vector3> verts = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<int> tris = new List<int>();
        
		float t = p.curveStart;
		// Sine phase added per column; e.g. curveCycles 2 and steps 36 give 2/36, so the top edge
		// runs through about two full waves across the strip.
		float curveStep = p.curveCycles/p.steps;

		float x = -0.5f;
		float xStep = (1.0f/p.steps);

		// First column: the top vertex sits on the curve at t=curveStart and the bottom vertex is
		// fixed at y=-0.5; a gradient list's first entry takes priority over the single colour.
		float y = 0.5f + Mathf.Sin(t *Mathf.PI * 2.0f)*p.vertScale;
		verts.Add (new Vector3(x,y, 0));
		if(p.colorTopList.Length > 0){
			colors.Add(p.colorTopList[0]);
		}else{
			colors.Add(p.colorTop);
		}
		verts.Add (new Vector3(x,-0.5f, 0));
		if(p.colorBotList.Length > 0){
			colors.Add(p.colorBotList[0]);
		}else{
			colors.Add(p.colorBot);
		}
        
		t += curveStep;
		x += xStep;
        
		int topMax = p.colorTopList.Length - 1;
		int botMax = p.colorBotList.Length - 1;

		// Center Mesh
		for (int i = 1; i <= p.steps; i++) {
			int idx = verts.Count;

			y = 0.5f + Mathf.Sin(t *Mathf.PI * 2.0f)*p.vertScale;
			verts.Add (new Vector3(x,y, 0));
			verts.Add (new Vector3(x,-0.5f, 0));

			// Gradient position: fi reaches 1 on the last column, so the index is held below the
			// last entry; e.g. 3 colours with i=18 of 36 gives lerpT 1.0, exactly the middle
			// colour.
			float fi = (float)i/(float)p.steps;
			if(topMax > 0){
				float lerpT = fi * topMax;
				int topIndex = Mathf.Min(Mathf.FloorToInt(lerpT), topMax - 1);
				float topLerpT = lerpT - topIndex;
				colors.Add(Color.Lerp(p.colorTopList[topIndex],p.colorTopList[topIndex+1],topLerpT));
			} else {
				colors.Add(p.colorTop);
			}

			if(botMax > 0){
				float lerpT = fi * botMax;
				int botIndex = Mathf.Min(Mathf.FloorToInt(lerpT), botMax - 1);
				float botLerpT = lerpT - botIndex;
				colors.Add(Color.Lerp(p.colorBotList[botIndex],p.colorBotList[botIndex+1],botLerpT));
			} else {
				colors.Add(p.colorBot);
			}
            
			// Two triangles join the previous column (idx-2 top, idx-1 bottom) to this one (idx
			// top, idx+1 bottom) and form one quad.
			tris.Add(idx-2);
			tris.Add(idx);
			tris.Add(idx-1);

			tris.Add(idx-1);
			tris.Add(idx);
			tris.Add(idx+1);
            
			t += curveStep;
			x += xStep;
		}
        
		// Clearing first means the new triangle indices are never checked against a stale vertex
		// array of a different size.
		mMesh.Clear();
		mMesh.vertices = verts.ToArray();
		mMesh.colors = colors.ToArray();
		mMesh.triangles = tris.ToArray();
		computeNormals();

	}
    
	void computeNormals(){

		int count = mMesh.vertexCount;
		Vector3[] normals = new Vector3[count];
		for(int i=0; i<count; i++){
			// Every normal points along -z, which matches a flat mesh lying in the XY plane.
			normals[i] = Vector3.back;
		}

		mMesh.normals = normals;

	}

	/// <summary>
	/// Hides the pooled objects rather than destroying them, then forgets them.
	/// </summary>
	void clearClutter(){
		foreach (var c in activeClutter) {
			c.SetActive(false);
		}
		activeClutter.Clear();
	} 

	public void spawnClutter(float seed = 0){

		if(clutterSpawner == null){return;}

		clutterSpawner.clearClutter();
		// A zero seed means none was given, so the active session's clutter seed is used if a
		// session exists.
		if(seed == 0f && GolfGameSession.ActiveGame != null){
			seed = GolfGameSession.ActiveGame.clutterSeed;
		}
		// Lerp clamps seed to the range 0 to 1 and maps it onto the int range; e.g. 0.25 gives
		// about 536870912.
		MultiplayerModel.Random.SetSeed((int)Mathf.Lerp(0f, int.MaxValue, seed));

		for (int i = 0; i < clutterGroups.Length; i++) {
			spawnClutterWithFriend(clutterSpawner, clutterGroups[i]);
		}
	}

	void spawnClutterForGroup(ClutterSpawner spawner, ClutterGroup group)
	{
		RollingTerrainParams p = terrainParams[activeParams];

		// Instance count is picked between density.x and density.y and then rounded; the defaults
		// give 5 to 20.
		int density = Mathf.RoundToInt(Mathf.Lerp(group.density.x,group.density.y,Random.value));

		var parent = transform.parent;
		var meshTransform = transform;

		for (int i = 0; i < density; i++) {
			// Pooled instances are placed under the terrain's parent and tracked so that
			// clearClutter can hide them.
			GameObject obj= prefabPool.getInstance(group.prefab);
			activeClutter.Add(obj);
			Transform t = obj.transform;
			t.SetParent(parent);

			// generate spawn point
			float x = Mathf.Lerp(group.spawnPosMin.x,group.spawnPosMax.x,Random.value);
			float y = Mathf.Lerp(group.spawnPosMin.y,group.spawnPosMax.y,Random.value);
			float z = Mathf.Lerp(group.spawnPosMin.z,group.spawnPosMax.z,Random.value);

			// Follow Curve
			float lt = (x + 0.5f) * p.curveCycles + p.curveStart; // local t
			float ry = 0.5f + Mathf.Sin(lt *Mathf.PI * 2.0f)*p.vertScale;
			Vector3 localPos = new Vector3(x, ry-y, z);

			t.position = meshTransform.TransformPoint(localPos);


			float r = Random.value;
			t.localScale = Vector3.Lerp(group.spawnScaleMin, group.spawnScaleMax, r);
		}
	}

	void spawnClutterWithFriend(ClutterSpawner spawner, ClutterGroup group)
	{
		RollingTerrainParams p = terrainParams[activeParams];
        
		int density = Mathf.RoundToInt(Mathf.Lerp(group.density.x,group.density.y,Random.value));
        
		var meshTransform = transform;

		for (int i = 0; i < density; i++) {
			// generate spawn point
			float x = Mathf.Lerp(group.spawnPosMin.x,group.spawnPosMax.x,Random.value);
			float y = Mathf.Lerp(group.spawnPosMin.y,group.spawnPosMax.y,Random.value);
			float z = Mathf.Lerp(group.spawnPosMin.z,group.spawnPosMax.z,Random.value);

			// Follow Curve
			float lt = (x + 0.5f) * p.curveCycles + p.curveStart; // local t
			float ry = 0.5f + Mathf.Sin(lt *Mathf.PI * 2.0f)*p.vertScale;
			Vector3 localPos = new Vector3(x, ry-y, z);
            
			Vector3 worldPos = meshTransform.TransformPoint(localPos);

			float r = Random.value;
			Vector3 scale =  Vector3.Lerp(group.spawnScaleMin, group.spawnScaleMax, r);
            
			// The world position and scale go to the spawner instead of being instantiated here.
			spawner.addClutter(worldPos, scale);
		}
	}

	[System.Serializable]
	public class RollingTerrainParams {
		public float curveStart;
		public int steps = 36;
		public float curveCycles = 2f;
		public Color colorTop = Colors.green(1f);
		public Color colorBot = Colors.white(1f);
		public Color[] colorTopList;
		public Color[] colorBotList;
		public float vertScale = 0.5f;
	}

	[System.Serializable]
	public class ClutterGroup {
		public GameObject prefab;
		public int poolSize = 20;
		public Vector3 spawnPosMin = new Vector3(-100f,100f, 0f);
		public Vector3 spawnPosMax = new Vector3(100f,100f, 0f);
		public Vector3 spawnScaleMin = Vector3.one;
		public Vector3 spawnScaleMax = Vector3.one;
		public Vector2 density = new Vector2(5f, 20f);


	}
}
