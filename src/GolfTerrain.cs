/*
 * Builds one procedurally generated 2D golf stage as a mesh plus a matching collider outline.
 * generateTerrain first calls setDifficulty to blend the easy and hard tuning into the working
 * fields, seeds the shared random generator through getTrailingHeight, then walks x from -0.5 to
 * 0.5 appending a tee, random features and the hole. Each feature appends three-vertex columns
 * (surface, crust, bottom) to verts and uvs, triangles to tris and surface points to pathPts, and
 * returns the position where the next feature starts. The finished lists go into the mesh and the
 * PolygonCollider2D at the end. initialize must run first so the mesh and session exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
public class GolfTerrain : MonoBehaviour
{

	public enum TerrainFeatures {
		PointMid,
		PointL,
		PointR,
		GapSM,
		GapMD,
		GapLG,
		LineSM,
		LineMD,
		LineLG,
		QuarterPipe,
		CosCurve,
		Total
	};

	/// <summary>
	/// Difficulty thresholds for the swaps in generateTerrain: below the SM limit the small gap and
	/// line become medium ones; at or above the LG limit the large ones do.
	/// </summary>
	public float difficultyLimitSM = 0.45f;
	public float difficultyLimitLG = 0.85f;

	/// <summary>
	/// Height snapping bands for getDeadzoneHeight; inner must stay below outer for the middle band
	/// to exist.
	/// </summary>
	public float featureHeightDeadzoneInner = 0.025f;
	public float featureHeightDeadzoneOuter = 0.05f;
	/// <summary>
	/// Easy and hard end points that setDifficulty blends into limitMin and limitMax; x bounds the
	/// random horizontal offset of point features and y the surface height.
	/// </summary>
	public Vector2 limitMinEasy = new Vector2(0.05f, 0.42f);
	public Vector2 limitMaxEasy = new Vector2(0.15f, 0.65f);
	public Vector2 limitMinHard = new Vector2(0.075f, 0.45f);
	public Vector2 limitMaxHard = new Vector2(0.175f, 0.625f);
	/// <summary>
	/// Working limits, overwritten by every setDifficulty call.
	/// </summary>
	public Vector2 limitMin = new Vector2(-0.5f, 0.3f);
	public Vector2 limitMax = new Vector2(0.5f, 0.6f);
	/// <summary>
	/// Range of the random amount by which the hole threshold is pulled left of its latest possible
	/// x.
	/// </summary>
	public Vector2 holeThresholdLimit = new Vector2(0.0f, 0.2f);

	private Mesh mMesh;
	/// <summary>
	/// Local-space bounding box of feature end points, rebuilt in generateTerrain and read by
	/// getWorldLimits.
	/// </summary>
	private Vector3 vertMax = Vector3.zero;
	private Vector3 vertMin = Vector3.zero;

	public float screenWidth = 1f;
	/// <summary>
	/// Vertical thickness of the crust band under the surface; bottom is the y of the lowest vertex
	/// row.
	/// </summary>
	public float crustHeight = 0.05f;
	public float crustDepth = 0.05f;
	public float bottom = -0.5f;

	/// <summary>
	/// cupHeight is how far the cup floor sits below the lips; cupWidth and holeLip are working
	/// values set from their Easy/Hard pairs.
	/// </summary>
	public float cupHeight = 0.025f;
	public float cupWidthEasy = 0.025f;
	public float cupWidthHard = 0.025f;
	public float cupWidth = 0.025f;
	public float cupDepth = 1f;

	public float holeLipEasy = 0.05f;
	public float holeLipHard = 0.05f;
	public float holeLip = 0.05f;

	public float teeWidth = 0.1f;
	public float teeHeight = 0.01f;

	/// <summary>
	/// Easy (x) and hard (y) widths blended into the matching featureWidth fields;
	/// featureWidthCosCurve and featureHeightCosCurve have no such pair and keep their own values.
	/// </summary>
	public Vector2 featureRangePoint = new Vector2(0.05f, 0.05f);
	public Vector2 featureRangeLineSM = new Vector2(0.05f, 0.05f);
	public Vector2 featureRangeLineMD = new Vector2(0.1f, 0.1f);
	public Vector2 featureRangeLineLG = new Vector2(0.2f, 0.2f);
	public Vector2 featureRangeGapSM = new Vector2(0.05f, 0.05f);
	public Vector2 featureRangeGapMD = new Vector2(0.1f, 0.1f);
	public Vector2 featureRangeGapLG = new Vector2(0.2f, 0.2f);
	public Vector2 featureRangeQPipe = new Vector2(0.25f, 0.2f);
	public Vector2 featureRangeTrailQPipeUp = new Vector2(0.025f, 0.025f);
	public Vector2 featureRangeTrailQPipeDown = new Vector2(0.01f, 0.01f);
	public Vector2 featureRangeLipCosCurve = new Vector2(0.025f, 0.025f);

	public float featureWidthPoint = 0.05f;
	public float featureWidthLineSM = 0.05f;
	public float featureWidthLineMD = 0.1f;
	public float featureWidthLineLG = 0.2f;
	public float featureWidthGapSM = 0.05f;
	public float featureWidthGapMD = 0.1f;
	public float featureWidthGapLG = 0.2f;
	public float featureWidthQPipe = 0.2f;
	public float featureTrailQPipeUp = 0.025f;
	public float featureTrailQPipeDown = 0.01f;
	public float featureTrailAllCurves = 0.01f;
	public float featureWidthCosCurve = 0.2f;
	public float featureHeightCosCurve = 0.1f;

	public float featureLipCosCurve = 0.025f;

	/// <summary>
	/// Surface vertices per curve; the quarter pipes also add the same number of crust vertices.
	/// </summary>
	public int featureStepsQuarterPipe = 16;
	public int featureStepsCosCurve = 16;

	/// <summary>
	/// Lead ranges (min, max) for the random offset before a feature, blended by difficulty into
	/// the working featureLead fields.
	/// </summary>
	public Vector2 featureLeadEasyPoint = new Vector2(0.01f, 0.02f);
	public Vector2 featureLeadEasyLine = new Vector2(0.01f, 0.02f);
	public Vector2 featureLeadEasyGap = new Vector2(0f, 0f);
	public Vector2 featureLeadEasyQPipe = new Vector2(0f, 0f);
	public Vector2 featureLeadEasyCosCurve = new Vector2(0f, 0f);

	public Vector2 featureLeadHardPoint = new Vector2(0.01f, 0.02f);
	public Vector2 featureLeadHardLine = new Vector2(0.01f, 0.02f);
	public Vector2 featureLeadHardGap = new Vector2(0f, 0f);
	public Vector2 featureLeadHardQPipe = new Vector2(0f, 0f);
	public Vector2 featureLeadHardCosCurve = new Vector2(0f, 0f);

	public Vector2 featureLeadPoint = new Vector2(0.01f, 0.02f);
	public Vector2 featureLeadLine = new Vector2(0.01f, 0.02f);
	public Vector2 featureLeadGap = new Vector2(0f, 0f);
	public Vector2 featureLeadQPipe = new Vector2(0f, 0f);
	public Vector2 featureLeadCosCurve = new Vector2(0f, 0f);

	/// <summary>
	/// V coordinates for the surface, crust and bottom rows; U is always the vertex x.
	/// </summary>
	public float uvTop = 1f;
	public float uvCrust = 0.5f;
	public Color vertColor = Colors.green();

	[NonSerialized] public float difficulty;

	public List<string> featureDetails;

    public float uvBot;

	public PolygonCollider2D polyCollider;

	public GolfAudioModel audioModel;

	public GolfGameSession game;

	/// <summary>
	/// Build buffers: verts and uvs grow together in matching order, tris holds indices into verts,
	/// and pathPts holds the collider outline.
	/// </summary>
	private List<Vector3> verts;
	private List<Vector2> uvs;
	private List<Vector2> pathPts;

	private List<int> tris;

    /// <summary>
    /// Must run before generateTerrain, which rebuilds this mesh and asks the session for stage
    /// seeds. MeshFilter.mesh hands back a per-object mesh instance, so rebuilding it does not
    /// touch a shared asset.
    /// </summary>
    public void initialize(GolfGameSession session)
    {
        var meshFilter = GetComponent<MeshFilter>();
		mMesh = meshFilter.mesh;
		game = session;
    }

    /// <summary>
    /// Reseeds the shared generator with the stage's seed and draws one height between limitMin.y
    /// and limitMax.y. Stage n exits at getTrailingHeight(n), and stage n+1 enters at the same
    /// call, so neighbouring stages meet at one height while their limits match.
    /// </summary>
    public float getTrailingHeight(int stage)
    {
		MultiplayerModel.Random.SetSeed(game.getStageSeed(stage));

		return MultiplayerModel.Random.SeededRange(limitMin.y, limitMax.y);
    }
    /// <summary>
    /// Converts the local bounding box tracked in generateTerrain into world space through this
    /// transform; it returns true in every case.
    /// </summary>
    public bool getWorldLimits(out Vector3 worldMin, out Vector3 worldMax)
    {
		worldMin = transform.TransformPoint(vertMin);
		worldMax = transform.TransformPoint(vertMax);

		return true;
    }

    /// <summary>
    /// Blends every easy/hard pair with the ease-out weight 1-(1-d)^2, so tuning moves quickly at
    /// low difficulty and flattens near 1. Example: d 0.5 gives lin 0.5 and weight 0.75, so
    /// limitMin.x = 0.05 + 0.75*(0.075-0.05) = 0.06875.
    /// </summary>
    private void setDifficulty(float diffRating)
    {
        difficulty = Mathf.Clamp01(diffRating);

		float lin = 1 - diffRating;
		float sqrt = Mathf.Clamp01(1-(lin*lin));


		cupWidth = Mathf.Lerp(cupWidthEasy, cupWidthHard, sqrt);
		holeLip = Mathf.Lerp(holeLipEasy, holeLipHard, sqrt);

		limitMin = Vector3.Lerp(limitMinEasy, limitMinHard, sqrt);
		limitMax = Vector3.Lerp(limitMaxEasy, limitMaxHard, sqrt);

		featureWidthPoint = Mathf.Lerp(featureRangePoint.x, featureRangePoint.y, sqrt);
		featureWidthLineSM = Mathf.Lerp(featureRangeLineSM.x, featureRangeLineSM.y, sqrt);
		featureWidthLineMD = Mathf.Lerp(featureRangeLineMD.x, featureRangeLineMD.y, sqrt);
		featureWidthLineLG = Mathf.Lerp(featureRangeLineLG.x, featureRangeLineLG.y, sqrt);
		featureWidthGapSM = Mathf.Lerp(featureRangeGapSM.x, featureRangeGapSM.y, sqrt);
		featureWidthGapMD = Mathf.Lerp(featureRangeGapMD.x, featureRangeGapMD.y, sqrt);
		featureWidthGapLG = Mathf.Lerp(featureRangeGapLG.x, featureRangeGapLG.y, sqrt);
		featureWidthQPipe = Mathf.Lerp(featureRangeQPipe.x, featureRangeQPipe.y, sqrt);
		featureTrailQPipeUp = Mathf.Lerp(featureRangeTrailQPipeUp.x, featureRangeTrailQPipeUp.y, sqrt);
		featureTrailQPipeDown = Mathf.Lerp(featureRangeTrailQPipeDown.x, featureRangeTrailQPipeDown.y, sqrt);
		featureLipCosCurve = Mathf.Lerp(featureRangeLipCosCurve.x, featureRangeLipCosCurve.y, sqrt);

		featureLeadPoint = Vector2.Lerp(featureLeadEasyPoint, featureLeadHardPoint, sqrt);
		featureLeadLine = Vector2.Lerp(featureLeadEasyLine, featureLeadHardLine, sqrt);
		featureLeadGap = Vector2.Lerp(featureLeadEasyGap, featureLeadHardGap, sqrt);
		featureLeadQPipe = Vector2.Lerp(featureLeadEasyQPipe, featureLeadHardQPipe, sqrt);
		featureLeadCosCurve = Vector2.Lerp(featureLeadEasyCosCurve, featureLeadHardCosCurve, sqrt);

	}

    public void generateTerrain(int stage, float diffScale)
    {
		// Difficulty must be applied before anything reads the limits, holeLip or cupWidth, and
		// that includes the two trailing heights below.
		setDifficulty(diffScale);

		// Keep this order: the second call reseeds last, so every later draw in this method
		// follows this stage's seed. Swapping the lines would change every layout.
		float topEntry = getTrailingHeight(stage-1);
		float topExit = getTrailingHeight(stage);

		// The buffers are reused between generations; all four are created together, so checking
		// verts alone covers them.
		if(verts != null)
		{
			verts.Clear();
			uvs.Clear();
			tris.Clear();
			pathPts.Clear();
		} else
		{
			verts = new List<Vector3>();
			uvs = new List<Vector2>();
			tris = new List<int>();
			pathPts = new List<Vector2>();
		}

		// The collider outline starts at the bottom-right and bottom-left corners and then follows
		// the surface left to right; the polygon path closes back to its first point.
		pathPts.Add(new Vector2(0.5f, -0.5f));
		pathPts.Add(new Vector2(-0.5f, -0.5f));

		//Starting position for leading edge features
		var pos = new Vector2(-0.5f,topEntry);

		//Single flat piece of terrain at the beginning
		pos = addLeadingVert(pos);
		// addLeadingVert places the first column without triangles, so every later
		// joinToPriorShape finds a column at vertStart-3..-1 to connect to.
		pos = addFeatureTee(pos);

		int featureCount = 0;

		bool holeAdded = false;
		// The hole footprint is lip, cup, lip. With the defaults, 0.05*2 + 0.025 = 0.125, so the
		// threshold starts at 0.375, and the random pull-back of 0 to 0.2 puts it between 0.175
		// and 0.375.
		float holeSize = holeLip*2f + cupWidth;
		float holeWorldThreshold = 0.5f - holeSize;
		// Each feature draws a fixed number of values in a fixed order, so adding, removing or
		// reordering a draw anywhere changes all terrain that follows for the same seed.
		holeWorldThreshold -= MultiplayerModel.Random.SeededRange(holeThresholdLimit.x, holeThresholdLimit.y);

		int randMax = (int)TerrainFeatures.Total;

		// The box starts as the full width at the entry height and grows only with the end
		// positions of random features.
		vertMin = new Vector3(-0.5f,topEntry,0);
		vertMax = new Vector3(0.5f,topEntry,0);

		//continue populating the screen with terrain until we hit the edge of the screen
		while(pos.x < 0.5f)
		{
			// Once x passes the threshold the hole goes in, and x jumps to 0.5, which ends the
			// loop.
			if( !holeAdded && pos.x >= holeWorldThreshold)//time to add the hole
			{
				holeAdded = true;
				pos = addFeatureHole(pos, stage);

				//move to the far limit of the screen
				pos.x = 0.5f;
			}  else
			{
				//distance to the exit
				float exitDistance = 0.5f - holeSize - pos.x;

				//pick a feature at random
				int randFeature = MultiplayerModel.Random.SeededRange(0, randMax);
				featureCount++;

				//swap out features that don't suit the current difficulty for medium sized ones
				if(difficulty < difficultyLimitSM)
				{
					// These swaps consume no random values, so they do not shift the sequence.
					switch(randFeature)
					{
						case (int)TerrainFeatures.GapSM:
							randFeature = (int)TerrainFeatures.GapMD;
							break;
						case (int)TerrainFeatures.LineSM:
							randFeature = (int)TerrainFeatures.LineMD;
							break;
					}
				} else if(difficulty >= difficultyLimitLG)
				{
					switch(randFeature)
					{
						case (int)TerrainFeatures.GapLG:
							randFeature = (int)TerrainFeatures.GapMD;
							break;
						case (int)TerrainFeatures.LineLG:
							randFeature = (int)TerrainFeatures.LineMD;
							break;
					}
				}

				//constrain the height limits to account for the hole being added at the end
				Vector2 localLimitMinPos = new Vector2(Mathf.Min(limitMin.x, exitDistance),limitMin.y);
				// exitDistance is the room left before the hole footprint; for example, pos.x 0.1
				// with holeSize 0.125 leaves 0.275. Capping the x limits at it keeps point offsets
				// inside that room, while the y limits pass through unchanged.
				Vector2 localLimitMaxPos = new Vector2(Mathf.Min(limitMax.x, exitDistance),limitMax.y);

				//if there is not enough space for the randomly selected feature, reselect it to a small point
				if(getFeatureWidth((TerrainFeatures)randFeature) <= exitDistance)
				{
					//use the feature calculation functions to add a some random terrain terrain
					switch(randFeature)
					{
						// The fit test uses getFeatureWidth alone; any lead offset the feature
						// adds inside its own method is not part of it.
						case (int)TerrainFeatures.PointMid:
							pos = addFeaturePointMid(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.PointL:
							pos = addFeaturePointL(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.PointR:
							pos = addFeaturePointR(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.GapSM:
							pos = addFeatureGapSM(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.GapMD:
							pos = addFeatureGapMD(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.GapLG:
							pos = addFeatureGapLG(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.LineSM:
							pos = addFeatureLineSM(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.LineMD:
							pos = addFeatureLineMD(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.LineLG:
							pos = addFeatureLineLG(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.QuarterPipe:
							pos = addFeatureQuarterPipe(pos, localLimitMinPos, localLimitMaxPos);
							break;
						case (int)TerrainFeatures.CosCurve:
							pos = addFeatureCosCurve(pos, localLimitMinPos, localLimitMaxPos);
							break;
					}

				} else
				{
					// When there is too little room, a mid point is used if one still fits;
					// otherwise x snaps to the threshold so the next pass adds the hole.
					if(exitDistance > getFeatureWidth(TerrainFeatures.PointMid))
					{
						pos = addFeaturePointMid(pos, localLimitMinPos, localLimitMaxPos);
					} else
					{
						//move to the edge
						pos.x = holeWorldThreshold;
					}

				}

				// Only the feature's end position feeds the box; intermediate vertices such as
				// curve points are not included.
				vertMin.x = Mathf.Min(vertMin.x,pos.x);
				vertMin.y = Mathf.Min(vertMin.y,pos.y);
				vertMax.x = Mathf.Max(vertMax.x,pos.x);
				vertMax.y = Mathf.Max(vertMax.y,pos.y);
			}
		}

		// Ensures a hole when a single feature carried x from below the threshold to 0.5 or
		// beyond, which bypasses the hole branch.
		if(!holeAdded)
		{
			pos = addFeatureHole(pos, stage);
		}

        //add final section of terrain
		pos = addFeaturePoint(new Vector2(0.5f, topExit));

		// Clearing first drops the old triangles, so they cannot index past a new, shorter vertex
		// list while it is assigned.
		mMesh.Clear();
		mMesh.SetVertices(verts);
		mMesh.SetUVs(0,uvs);
		mMesh.SetTriangles(tris,0);

        // Normals and colours are per-vertex arrays, so they are set after the new vertices.
        computeColorNormals();

		// The collider gets the two bottom corners followed by every surface point in the order
		// the features added them.
		polyCollider.SetPath(0,pathPts.ToArray());
	}

	/// <summary>
	/// Returns a random forward offset for a feature group: the SeededValue draw picks a point in
	/// the group's lead range via Mathf.Lerp. For example, featureLeadPoint (0.01, 0.02) and a draw
	/// of 0.5 give 0.015. The draw happens before the switch, so each call consumes one value even
	/// for zero ranges or the default case.
	/// </summary>
	float getFeatureLead(TerrainFeatures type)
	{
		var random = MultiplayerModel.Random.SeededValue();

		Vector2 leadRange;

		switch(type)
		{
		case TerrainFeatures.PointMid:
		case TerrainFeatures.PointL:
		case TerrainFeatures.PointR:
			leadRange = featureLeadPoint;
			break;
		case TerrainFeatures.GapSM:
		case TerrainFeatures.GapMD:
		case TerrainFeatures.GapLG:
			leadRange = featureLeadGap;
			break;
		case TerrainFeatures.LineSM:
		case TerrainFeatures.LineMD:
		case TerrainFeatures.LineLG:
			leadRange = featureLeadLine;
			break;
		case TerrainFeatures.QuarterPipe:
			leadRange = featureLeadQPipe;
			break;
		case TerrainFeatures.CosCurve:
			leadRange = featureLeadCosCurve;
			break;
		default:
			return 0f;
		}

		return Mathf.Lerp(leadRange.x, leadRange.y, random);

	}

	/// <summary>
	/// Nominal width per type, used by the fit test in generateTerrain and by the gap and line
	/// features; the three point types share featureWidthPoint.
	/// </summary>
	float getFeatureWidth(TerrainFeatures type)
	{
		switch(type)
		{
		case TerrainFeatures.PointMid:
			return featureWidthPoint;
		case TerrainFeatures.PointL:
			return featureWidthPoint;
		case TerrainFeatures.PointR:
			return featureWidthPoint;
		case TerrainFeatures.GapSM:
			return featureWidthGapSM;
		case TerrainFeatures.GapMD:
			return featureWidthGapMD;
		case TerrainFeatures.GapLG:
			return featureWidthGapLG;
		case TerrainFeatures.LineSM:
			return featureWidthLineSM;
		case TerrainFeatures.LineMD:
			return featureWidthLineMD;
		case TerrainFeatures.LineLG:
			return featureWidthLineLG;
		case TerrainFeatures.QuarterPipe:
			return featureWidthQPipe;
		case TerrainFeatures.CosCurve:
			return featureWidthCosCurve;
		default:
			return 0f;
		}
	}

	void joinToPriorShapeSmooth(int vertStart)
	{
	}

	/// <summary>
	/// Stitches the previous column (vertStart-3 top, -2 crust, -1 bottom) to the new column at
	/// vertStart..vertStart+2 with two quads: one for the crust band and one for the body down to
	/// bottom. Both columns must already exist.
	/// </summary>
	void joinToPriorShape(int vertStart)
	{
		//last points of the prior feature
		tris.Add(vertStart - 3);//top
		tris.Add(vertStart);//top
		tris.Add(vertStart - 2);//crustThickness

		tris.Add(vertStart - 2);//crustThickness
		tris.Add(vertStart);//top
		tris.Add(vertStart + 1);//top

		tris.Add(vertStart - 1);//crustthickness
		tris.Add(vertStart - 2);//top
		tris.Add(vertStart + 1);//crust

		tris.Add(vertStart - 1);//crust
		tris.Add(vertStart + 1);//top
		tris.Add(vertStart + 2);//top

	}

	/// <summary>
	/// Uses the same two quads, but the new column is given explicitly as top vertA, crust vertB
	/// and bottom vertC. The quarter pipes pass their first surface vertex, their first crust
	/// vertex and a bottom corner, since their vertices are not laid out as consecutive columns.
	/// </summary>
	void joinToPriorShape(int vertStart, int vertA, int vertB, int vertC)
	{
		//last points of the prior feature
		tris.Add(vertStart - 2);//crustThickness
		tris.Add(vertStart - 3);//top
		tris.Add(vertA);//top

		tris.Add(vertStart - 2);//crustThickness
		tris.Add(vertA);//top
		tris.Add(vertB);//top

		tris.Add(vertStart - 1);//crustthickness
		tris.Add(vertStart - 2);//top
		tris.Add(vertB);//crust

		tris.Add(vertStart - 1);//crust
		tris.Add(vertB);//top
		tris.Add(vertC);//top
	}

    /// <summary>
    /// Appends one column at pos (surface, crust one crustHeight lower, bottom row) and joins it to
    /// the prior column, giving a straight segment from the previous surface point. pos is returned
    /// unchanged.
    /// </summary>
    Vector2 addFeaturePoint(Vector2 pos)
	{
		int vertStart = verts.Count;

		pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y,0));
		verts.Add(new Vector3(pos.x, pos.y - crustHeight,0));
		verts.Add(new Vector3(pos.x, bottom,0));

		uvs.Add(new Vector2(pos.x, uvTop));
		uvs.Add(new Vector2(pos.x, uvCrust));
		uvs.Add(new Vector2(pos.x, uvBot));

		joinToPriorShape(vertStart);

		return pos;
	}

    /// <summary>
    /// Like addFeaturePoint(pos), but the crust vertex goes to crustPos so curves can tilt the
    /// crust along the surface; the UVs still use pos.x.
    /// </summary>
    Vector2 addFeaturePoint(Vector2 pos, Vector2 crustPos)
	{
		int vertStart = verts.Count;

        	pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y,0));
		verts.Add(new Vector3(crustPos.x, crustPos.y,0));
		verts.Add(new Vector3(pos.x, bottom,0));

        	uvs.Add(new Vector2(pos.x, uvTop));
        	uvs.Add(new Vector2(pos.x, uvCrust));
        	uvs.Add(new Vector2(pos.x, uvBot));

		joinToPriorShape(vertStart);

		return pos;
	}

	/// <summary>
	/// Draws a height in the range and then snaps small changes. A draw closer than the inner band
	/// keeps prev; one between inner and outer becomes exactly prev ± outer. With prev 0.5 and the
	/// defaults, 0.51 returns 0.5, 0.535 returns 0.55 and 0.6 returns 0.6. A step is therefore zero
	/// or at least 0.05, and a snapped value near a limit can fall slightly outside the range.
	/// </summary>
	float getDeadzoneHeight(float prev, float rangeMin, float rangeMax)
	{
		float act = MultiplayerModel.Random.SeededRange(rangeMin, rangeMax);
		float disp = act - prev;
		if(Mathf.Abs(disp) < featureHeightDeadzoneOuter)
		{

			if(Mathf.Abs(disp) < featureHeightDeadzoneInner)
			{
				return prev;
			} else
			{
				if(act < prev)
				{
					return prev - featureHeightDeadzoneOuter;
				} else
				{
					return prev + featureHeightDeadzoneOuter;
				}
			}
		}
		return act;
	}

	/// <summary>
	/// Creates the list on first use and empties it afterwards.
	/// </summary>
	void clearFeatureDetails()
	{
		if(featureDetails == null)
		{
			featureDetails = new List<string>();
		} else
		{
			featureDetails.Clear();
		}
	}

	void addFeatureTitle(string label)
	{
	}

	void addFeatureTitle(string label, float detail)
	{
	}

	void addFeatureTitle(string label, Vector2 detail)
	{
	}

	/// <summary>
	/// Places the point at the current x with a new height, then advances x by a random offset, so
	/// the next feature's join draws the slope to the right. No lead is drawn here.
	/// </summary>
	Vector2 addFeaturePointL(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		float xOffset = MultiplayerModel.Random.SeededRange(limMin.x, limMax.x);
		startPos.y = getDeadzoneHeight(startPos.y, limMin.y, limMax.y);
		startPos = addFeaturePoint(startPos);
		startPos.x += xOffset;

		return startPos;
	}

	/// <summary>
	/// Advances x by the random offset first and then places the point, so the join from the
	/// previous column ramps to it.
	/// </summary>
	Vector2 addFeaturePointR(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		float xOffset = MultiplayerModel.Random.SeededRange(limMin.x, limMax.x);
		startPos.x += xOffset;
		startPos.y = getDeadzoneHeight(startPos.y, limMin.y, limMax.y);
		startPos = addFeaturePoint(startPos);

		return startPos;
	}

	/// <summary>
	/// After the lead, centres the point in its random width, with half the offset before and half
	/// after. For example, an offset of 0.1 places the point 0.05 in and returns x 0.1 past the
	/// lead.
	/// </summary>
	Vector2 addFeaturePointMid(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.PointMid);

		float xOffset = MultiplayerModel.Random.SeededRange(limMin.x, limMax.x);
		startPos.x += xOffset*0.5f;
		startPos.y = getDeadzoneHeight(startPos.y, limMin.y, limMax.y);
		startPos = addFeaturePoint(startPos);
		startPos.x += xOffset*0.5f;

		return startPos;
	}

	/// <summary>
	/// Adds no vertices and only advances x by lead plus width, so the next column's join spans the
	/// gap with one straight segment. The MD and LG versions differ only in width.
	/// </summary>
	Vector2 addFeatureGapSM(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.GapSM);

		startPos.x += getFeatureWidth(TerrainFeatures.GapSM);

		return startPos;
	}

	Vector2 addFeatureGapMD(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.GapMD);

		startPos.x += getFeatureWidth(TerrainFeatures.GapMD);

		return startPos;
	}

	Vector2 addFeatureGapLG(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.GapLG);

		startPos.x += getFeatureWidth(TerrainFeatures.GapLG);

		return startPos;
	}

	/// <summary>
	/// Picks a new deadzoned height and lays a flat run of the small line width; the join from the
	/// previous column forms the ramp onto it. The MD and LG versions differ only in width.
	/// </summary>
	Vector2 addFeatureLineSM(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.LineSM);

		startPos.y = getDeadzoneHeight(startPos.y, limMin.y, limMax.y);

		return addFeatureLineFlat(startPos, getFeatureWidth(TerrainFeatures.LineSM));
	}

	Vector2 addFeatureLineMD(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.LineMD);

		startPos.y = getDeadzoneHeight(startPos.y, limMin.y, limMax.y);

		return addFeatureLineFlat(startPos, getFeatureWidth(TerrainFeatures.LineMD));
	}

	Vector2 addFeatureLineLG(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.LineLG);

		startPos.y = getDeadzoneHeight(startPos.y, limMin.y, limMax.y);

		return addFeatureLineFlat(startPos, getFeatureWidth(TerrainFeatures.LineLG));
	}

	/// <summary>
	/// Adds two columns len apart at one height and joins them to each other, first joining the
	/// earlier column when joinPrior is set. skipCrust changes only the UVs: the surface row gets
	/// uvCrust instead of uvTop, while the crust vertex still sits crustHeight lower. The returned
	/// x is advanced by len.
	/// </summary>
	Vector2 addFeatureLineFlat(Vector2 pos, float len, bool joinPrior = true, bool skipCrust = false)
	{
		//create first vert of flat line
		//doesn't apply when using skipCrust, which is used for the hole
		int vertStart = verts.Count;

		pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y, 0));
		verts.Add(new Vector3(pos.x, pos.y - crustHeight, 0));
		verts.Add(new Vector3(pos.x, bottom, 0));

		if(skipCrust)
		{
			uvs.Add(new Vector2(pos.x, uvCrust));
			uvs.Add(new Vector2(pos.x, uvCrust));
			uvs.Add(new Vector2(pos.x, uvBot));
		} else
		{
			uvs.Add(new Vector2(pos.x, uvTop));
			uvs.Add(new Vector2(pos.x, uvCrust));
			uvs.Add(new Vector2(pos.x, uvBot));
		}

		//create other vert of flat line
		pos.x += len;

		pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y, 0));
		verts.Add(new Vector3(pos.x, pos.y - crustHeight, 0));
		verts.Add(new Vector3(pos.x, bottom, 0));

		if(skipCrust)
		{
			uvs.Add(new Vector2(pos.x, uvCrust));
			uvs.Add(new Vector2(pos.x, uvCrust));
			uvs.Add(new Vector2(pos.x, uvBot));
		} else
		{
			uvs.Add(new Vector2(pos.x, uvTop));
			uvs.Add(new Vector2(pos.x, uvCrust));
			uvs.Add(new Vector2(pos.x, uvBot));
		}

		//Join to the prior feature unless it used to make the cup
		if(joinPrior)
		{
			joinToPriorShape(vertStart);
		}

		//join to the previous points added by this function
		joinToPriorShape(vertStart+3);

		return pos;
	}

	/// <summary>
	/// A draw from -1 to 1 picks rise or drop, with a height change of half the pipe width (width
	/// 0.2 gives 0.1). If the chosen direction would cross limMin.y or limMax.y, the opposite
	/// direction is used.
	/// </summary>
	Vector2 addFeatureQuarterPipe(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.QuarterPipe);

		float xOffs = featureWidthQPipe * 0.5f;
		//choose up or down first
		float rand = MultiplayerModel.Random.SeededRange(-1f,1f);
		//clamp height to legal space
		if(rand < 0f)
		{
			float newH = startPos.y - xOffs;
			if(newH >= limMin.y)
			{
				return addFeatureQuarterPipeDown(startPos, newH, featureWidthQPipe);
			} else
			{
				return addFeatureQuarterPipeUp(startPos, startPos.y + xOffs, featureWidthQPipe);
			}
		} else
		{
			float newH = startPos.y + xOffs;
			if(newH <= limMax.y)
			{
				return addFeatureQuarterPipeUp(startPos, newH, featureWidthQPipe);
			} else
			{
				return addFeatureQuarterPipeDown(startPos, startPos.y - xOffs, featureWidthQPipe);
			}
		}
	}

	/// <summary>
	/// Builds a rising concave ramp. It adds two bottom corners first (vertStart at the far right,
	/// vertStart+1 under the start), then 16 surface vertices from featureStart, then 16 crust
	/// vertices from bottomStart, then a closing column at endTopStart. The curve spans width minus
	/// featureTrailQPipeUp, the trail adds a flat top, and featureTrailAllCurves leaves a further
	/// gap.
	/// </summary>
	Vector2 addFeatureQuarterPipeUp(Vector2 pos, float endHeight, float width)
	{
		//get vert start values
		int vertStart = verts.Count;

		//get height delta
		float delta = endHeight - pos.y;

		verts.Add(new Vector3(pos.x+width,bottom,0));
		uvs.Add(new Vector2(pos.x+width, uvBot));

		verts.Add(new Vector3(pos.x,bottom,0));
		uvs.Add(new Vector2(pos.x, uvBot));

		//add positions

		//how many segments
		int segCount = featureStepsQuarterPipe;

		float div = segCount;

		int featureStart = verts.Count;

		//first top vert
		pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y, 0));
		uvs.Add(new Vector2(pos.x, uvTop));

		float qLen = width - featureTrailQPipeUp;

		//middle top verts
		for( int i = 1; i < segCount; i++)
		{
			// With 16 steps, i 1 gives x ≈ 0.12 of qLen but y only (2/16)^2 ≈ 0.016 of delta, and
			// i 15 reaches full height at x ≈ 0.996. The surface therefore starts shallow and
			// steepens into a near-vertical wall at the top.
			float ySeg = Mathf.Clamp01(((float)i + 1)/div);
			float xSeg = 1-Mathf.Clamp01(((float)i)/div);

			float x = pos.x + qLen * (1-xSeg*xSeg);
			float y = pos.y + delta * (ySeg*ySeg);

			pathPts.Add(new Vector2(x,y));

			verts.Add(new Vector3(x, y, 0));
			uvs.Add(new Vector2(x, uvTop));

		}

		int bottomStart = verts.Count;

		//crust verts
		for( int i = 0; i < segCount; i++)
		{
			// Each crust vertex is offset crustHeight along the right-hand normal of the direction
			// from the first surface vertex; a direction of (0.6, 0.8) gives (0.8,
			// -0.6)*crustHeight. The first vertex has no direction and drops straight down. The z
			// of that copy is pushed back by crustDepth times the offset's horizontal part.
			Vector3 src = verts[featureStart+i];
			Vector3 disp = src - verts[featureStart];
			Vector3 dir;
			if(disp.sqrMagnitude <= Mathf.Epsilon)
			{
				dir = new Vector3(0f, - crustHeight, 0f);
			} else
			{
				var norm = disp.normalized;
				//find right normal
				dir =  new Vector3(-norm.y, norm.x, 0f);
				dir = -dir * crustHeight;

				//adjust depth of crust
				src.z = crustDepth*Mathf.Abs(dir.x);
			}

			verts.Add(src + dir);
			uvs.Add(new Vector2(src.x, uvCrust));
		}

		//set bottom verts
		pos.x += qLen;
		pos.y = endHeight;

		//join start of feature to prior shape
		joinToPriorShape(vertStart, featureStart, bottomStart, vertStart);

		// Fans out from the far bottom corner: one triangle to the start corner and first crust
		// vertex, then one per crust segment, filling the body under the crust.
		tris.Add(vertStart);
		tris.Add(vertStart+1);
		tris.Add(bottomStart);

		//tris for straight upwards section
		for(int i = 0; i < segCount-1; i++)
		{
			tris.Add(vertStart);

			tris.Add(bottomStart+i);
			tris.Add(bottomStart+i+1);
		}

		// Two triangles per step join surface i..i+1 with crust i..i+1 to form the crust band.
		for( int i = 0; i < segCount-1; i++)
		{
			tris.Add(featureStart+i);
			tris.Add(bottomStart+i+1);
			tris.Add(bottomStart+i);

			tris.Add(featureStart+i);
			tris.Add(featureStart+i+1);
			tris.Add(bottomStart+i+1);
		}

		pos.x += featureTrailQPipeUp;

		int endTopStart = verts.Count;

		//end top
		pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y, 0));
		verts.Add(new Vector3(pos.x, pos.y - crustHeight, 0));
		verts.Add(new Vector3(pos.x, bottom, 0));

		uvs.Add(new Vector2(pos.x, uvTop));
		uvs.Add(new Vector2(pos.x, uvCrust));
		uvs.Add(new Vector2(pos.x, uvBot));

		// Closes the last surface vertex (bottomStart-1) and the last crust vertex onto the end
		// column, then fills down to its bottom from the far corner.
		tris.Add(bottomStart-1);
		tris.Add(endTopStart);
		tris.Add(endTopStart-1);

		tris.Add(endTopStart-1);
		tris.Add(endTopStart);
		tris.Add(endTopStart + 1);

		tris.Add(vertStart);
		tris.Add(endTopStart-1);
		tris.Add(endTopStart+1);

		tris.Add(vertStart);
		tris.Add(endTopStart+1);
		tris.Add(endTopStart+2);

		pos.x += featureTrailAllCurves;

		return pos;
	}

	/// <summary>
	/// Mirror of the rise. Here vertStart is the corner under the start and vertStart+1 the far
	/// one. The surface follows x = qLen*ySeg^2 and y = delta*(1-xSeg^2), so i 1 drops about 0.12
	/// of delta over only 0.016 of qLen: steep first, then levelling out.
	/// </summary>
	Vector2 addFeatureQuarterPipeDown(Vector2 pos, float endHeight, float width)
	{
		//get vert start values
		int vertStart = verts.Count;

		//get height delta
		float delta = endHeight - pos.y;

		verts.Add(new Vector3(pos.x,bottom,0));
		uvs.Add(new Vector2(pos.x, uvBot));

		verts.Add(new Vector3(pos.x+width,bottom,0));
		uvs.Add(new Vector2(pos.x+width, uvBot));

		//add positions

		//how many segments
		int segCount = featureStepsQuarterPipe;

		float div = segCount;

		int featureStart = verts.Count;

		//first top vert
		pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y, 0));
		uvs.Add(new Vector2(pos.x, uvTop));

		float qLen = width - featureTrailQPipeDown;

		//middle top verts
		for( int i = 1; i < segCount; i++)
		{
			float ySeg = Mathf.Clamp01(((float)i + 1)/div);
			float xSeg = 1-Mathf.Clamp01(((float)i)/div);

			float x = pos.x + qLen * (ySeg*ySeg);
			float y = pos.y + delta * (1-xSeg*xSeg);

			pathPts.Add(new Vector2(x,y));

			verts.Add(new Vector3(x, y, 0));
			uvs.Add(new Vector2(x, uvTop));

		}

		int bottomStart = verts.Count;

		//crust verts
		for( int i = 0; i < segCount; i++)
		{
			Vector3 src = verts[featureStart+i];
			Vector3 disp = src - verts[featureStart];
			Vector3 dir;
			if(disp.sqrMagnitude <= Mathf.Epsilon)
			{
				dir = new Vector3(0f, - crustHeight, 0f);
			} else
			{
				//get mostly upwards vector
				Vector3 vec = new Vector3(-disp.y,disp.x,0);
				vec = vec.normalized + Vector3.up;

				//get normalized direction
				dir = vec.normalized;
				dir = dir * -crustHeight;

				//adjust depth of crust
				src.z = crustDepth*Mathf.Abs(dir.x);
			}

			verts.Add(src + dir);
			uvs.Add(new Vector2(src.x, uvCrust));
		}

		//set bottom verts
		pos.x += qLen;
		pos.y = endHeight;

		//join start of feature to prior shape
		joinToPriorShape(vertStart, featureStart, bottomStart, vertStart);

		//triangles for three on outside of below slope
		tris.Add(vertStart);//outer vert of bottom
		tris.Add(bottomStart + segCount-1);//outer vert of last crust

		tris.Add(vertStart+1);//inner vert of bottom

		//tris for the rest of the outsides
		for( int i = 0; i < segCount-1; i++)
		{

			// Fans out from the near bottom corner through consecutive crust vertices to fill the
			// body under the slope.
			tris.Add(vertStart);
			tris.Add(bottomStart+i);
			tris.Add(bottomStart+i+1);
		}

		//tris for inward-facing wall
		for( int i = 0; i < segCount-1; i++)
		{
			tris.Add(bottomStart+i);
			tris.Add(featureStart+i);
			tris.Add(featureStart+i+1);

			tris.Add(bottomStart+i);
			tris.Add(featureStart+i+1);
			tris.Add(bottomStart+i+1);
		}

		//sealing tris for whole thing
		pos.x += featureTrailQPipeDown;

		int endTopStart = verts.Count;

		//end top and bottom
		pathPts.Add(new Vector2(pos.x, pos.y));

		verts.Add(new Vector3(pos.x, pos.y, 0));
		verts.Add(new Vector3(pos.x, pos.y - crustHeight, 0));
		verts.Add(new Vector3(pos.x, bottom, 0));

		uvs.Add(new Vector2(pos.x, uvTop));
		uvs.Add(new Vector2(pos.x, uvCrust));
		uvs.Add(new Vector2(pos.x, uvBot));

		// Closing column: the last surface and crust vertices join onto it, and its lower part is
		// filled from the far bottom corner vertStart+1.
		tris.Add(featureStart+segCount-1);
		tris.Add(endTopStart);
		tris.Add(endTopStart-1);

		tris.Add(endTopStart-1);
		tris.Add(endTopStart);
		tris.Add(endTopStart + 1);

		tris.Add(vertStart+1);
		tris.Add(endTopStart-1);
		tris.Add(endTopStart+1);

		tris.Add(vertStart+1);
		tris.Add(endTopStart+1);
		tris.Add(endTopStart+2);

		pos.x += featureTrailAllCurves;


		return pos;
	}

	/// <summary>
	/// Uses the same direction choice as the quarter pipe, but the change is featureHeightCosCurve,
	/// passed on as a signed height.
	/// </summary>
	Vector2 addFeatureCosCurve(Vector2 startPos, Vector2 limMin, Vector2 limMax)
	{
		startPos.x += getFeatureLead(TerrainFeatures.CosCurve);

		float xOffs = featureHeightCosCurve;
		//choose up or down first
		float rand = MultiplayerModel.Random.SeededRange(-1f,1f);
		//clamp height to legal space
		if(rand < 0f)
		{
			float newH = startPos.y - xOffs;
			if(newH >= limMin.y)
			{
				return addFeatureCosCurve(startPos, -xOffs, featureWidthCosCurve);
			} else
			{
				return addFeatureCosCurve(startPos, xOffs, featureWidthCosCurve);
			}
		} else
		{
			float newH = startPos.y + xOffs;
			if(newH <= limMax.y)
			{
				return addFeatureCosCurve(startPos, xOffs, featureWidthCosCurve);
			} else
			{
				return addFeatureCosCurve(startPos, -xOffs, featureWidthCosCurve);
			}
		}
	}

	/// <summary>
	/// Builds a half-cosine step between two lips. After a lip of featureLipCosCurve, 16 points
	/// follow y = startY + h/2*(1 - cos(pi*s)) for s = i/16 across the width minus both lips (0.15
	/// for width 0.2), and a final point sits one lip further on. Since s stops at 15/16, the curve
	/// reaches about 0.99 of h, and the final point repeats that height.
	/// </summary>
	Vector2 addFeatureCosCurve(Vector2 pos, float height, float width)
	{
		//how many segments
		int segCount = featureStepsCosCurve;

		float div = segCount;

		pos.x += featureLipCosCurve;

		float startX = pos.x;
		float startY = pos.y;

		float cosWidth = width - 2f*featureLipCosCurve;

		var last = new Vector2(startX, startY);
		//middle top verts
		for( int i = 0; i < segCount; i++)
		{
			float seg = Mathf.Clamp01(((float)i)/div);

			pos.x = startX + seg * cosWidth;
			pos.y = startY + height * 0.5f - 0.5f * height * Mathf.Cos(seg * Mathf.PI * 1f);

			// last is set once, so diff is the vector from the curve's start. At i 0 it is zero,
			// and the crust drops straight down; otherwise the crust follows the upward-biased
			// normal, as in the falling quarter pipe.
			var diff = pos - last;

			Vector2 dir;

			if(diff.sqrMagnitude <= Mathf.Epsilon)
			{
				dir = new Vector2(0f, - crustHeight);
			} else
			{
				//find crust mostly upwards
				Vector2 norm = new Vector2(-diff.y,diff.x);
				norm = norm.normalized + Vector2.up;

				//invert and scale
				dir = norm.normalized;
				dir *= -crustHeight;
			}

			pos = addFeaturePoint(pos, pos + dir);
		}

		pos.x += featureLipCosCurve;
		pos = addFeaturePoint(pos);

		pos.x += featureTrailAllCurves;

		return pos;
	}

    /// <summary>
    /// The tee spot comes from the incoming pos before the flat run moves it: centred on the
    /// teeWidth run and teeHeight above it, in this object's local space like the vertices.
    /// </summary>
    Vector2 addFeatureTee(Vector2 pos)
    {
		Vector3 teePos = new Vector3(pos.x + teeWidth*0.5f, pos.y + teeHeight, 0f);

		pos = addFeatureLineFlat(pos, teeWidth);

		GolfTee tee = base.gameObject.GetComponentInChildren<GolfTee>();
		tee.transform.localPosition = teePos;

		return pos;
    }

    /// <summary>
    /// Lays a lip, a cup cupHeight lower, and a second lip. Joining the sunken run to the lip
    /// before it makes the near cup wall, and the second lip's join makes the far wall. The
    /// GolfHole child is centred on the cup and given stage+1.
    /// </summary>
    Vector2 addFeatureHole(Vector2 pos, int stage)
	{
		Vector3 holePos = new Vector3(pos.x + holeLip + cupWidth*0.5f, pos.y, 0f);

		GolfHole hole = base.gameObject.GetComponentInChildren<GolfHole>();
		hole.setHole(stage+1);
		hole.transform.localPosition = holePos;

		pos = addFeatureLineFlat(pos, holeLip);

		pos.y -= cupHeight;

		pos = addFeatureLineFlat(pos, cupWidth, true, true);

		pos.y += cupHeight;

		pos = addFeatureLineFlat(pos, holeLip);

		return pos;
	}

    /// <summary>
    /// Starts the surface with a lone column and no triangles. It must be the first vertex call of
    /// a generation, because every join looks back three vertices.
    /// </summary>
    Vector2 addLeadingVert(Vector2 pos)
    {
		pathPts.Add(new Vector2(pos.x, pos.y));

        	verts.Add(new Vector3(pos.x, pos.y,0));
		verts.Add(new Vector3(pos.x, pos.y - crustHeight,0));
		verts.Add(new Vector3(pos.x, bottom,0));

		uvs.Add(new Vector2(pos.x, uvTop));
		uvs.Add(new Vector2(pos.x, uvCrust));
		uvs.Add(new Vector2(pos.x, uvBot));

		return pos;
    }

	/// <summary>
	/// Gives every vertex the same -Z normal and the single vertColor, so shading is uniform across
	/// the mesh.
	/// </summary>
	void computeColorNormals()
    {
        int size = verts.Count;
        var normals = new Vector3[size];
        var colors = new Color[size];

		var lightSource = -Vector3.forward;

        for( int i = 0; i < size; i++)
        {
            normals[i] = lightSource;
            colors[i] = vertColor;
        }

        mMesh.colors = colors;
        mMesh.normals = normals;
    }

	/// <summary>
	/// Sets the same -Z normals without touching colours.
	/// </summary>
	void computeNormals()
    {
        int size = verts.Count;
        var normals = new Vector3[size];
        for( int i = 0; i < size; i++)
        {
            normals[i] = -Vector3.forward;
        }

        mMesh.normals = normals;
    }
}
