/*
 * Supplies the "next" tile for the sliding puzzle and exposes itself as a static singleton that
 * SlidingShape reads for the style flag and the prefab. Steps are drawn from a shuffled bag that
 * refills when empty, with a small chance of a bonus step scaled by the current maximum value. A
 * caller can detach the preview tile to take ownership of it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlidingShapeSpawnerView : MonoBehaviour {

	public static SlidingShapeSpawnerView instance;
	
	public bool useTripleStyle = true;
	
	public GameObject gameShapePrefab;
	
	public Transform spawnPanel;

	public SlidingShape nextShape;

	public int maxShapes;


	public float baseThreshold1 = 0.32f;
	public float baseThreshold2 = 0.64f;
	public float baseThreshold3 = 0.96f;
	public float maxStepRatio = 0.25f;
	
	private List<int> randomStack = new List<int>();
	public int randomStackRefillSize = 4;
	public float bonusStepChance = 0.05f;
	public float bonusStepRatio = 0.25f;
	
	public Vector2 cellSize;
	public Vector2 cellSpacing;
	
	
	void Awake()
	{
		instance = this;
	}
	
	public void clearShapes()
	{
		if ( null != nextShape )
		{
			GameObject.Destroy(nextShape.gameObject);
			nextShape = null;
		}
	}
	
	public void setCellSize(Vector2 sz, Vector2 spacing)
	{
		cellSize = sz;
		cellSpacing = spacing;
	}
	
	private void refillStack()
	{
		if ( useTripleStyle )
		{
			// The triple style adds steps -2, -1 and 0 (values 1, 2, 3) once per round, so the
			// default size of 4 gives 12 entries. The doubling style adds four 0s and one 1 per
			// round, so 80% of its tiles are 2s.
			for( int i=0; i < randomStackRefillSize; i++ )
			{
				randomStack.Add(-2);
				randomStack.Add(-1);
				randomStack.Add(0);
			}
		}
		else
		{
			for( int i=0; i < randomStackRefillSize; i++ )
			{
				randomStack.Add(0);
				randomStack.Add(0);
				randomStack.Add(0);
				randomStack.Add(0);
				randomStack.Add(1);
			}
		}
		Tools.ShuffleList(randomStack);
	}
	
	private int getShapeStep(int currentMax)
	{
		if ( randomStack.Count <= 0 )
		{
			refillStack();
		}
		// A bonus roll does not take an entry from the bag. The range is bonusStepRatio times the
		// step of currentMax: a maximum of 768 in triple style is step 8, so the range is 2.0 and
		// the draw is Range(1, 2).
		if ( MultiplayerModel.Random.Value() <= bonusStepChance )
		{
			int maxStep = SlidingShape.GetStepForValue(currentMax);
			float bonusStepRange = bonusStepRatio*maxStep;
			if ( bonusStepRange >= 1f )
			{
				return MultiplayerModel.Random.Range(1, (int)bonusStepRange);
			}
		}
		
		// Pops from the end of the shuffled list.
		int nextPos = randomStack.Count-1;
		int result = randomStack[nextPos];
		randomStack.RemoveAt(nextPos);
		return result;
	}
	
	public void spawnNextShape(int maxVal, bool animated=true)
	{
		if ( null != nextShape )
		{
			clearShapes();
		}
		int nextStep = getShapeStep(maxVal);
		nextShape = SlidingShape.spawnShape(cellSize, cellSpacing, nextStep);
		nextShape.transform.SetParent(spawnPanel, false);
		if ( animated )
		{
			StartCoroutine( Anims.slideIn(nextShape.transform, Anims.SlideDir.Down, 0.3f, 0f, Anims.Modes.EaseInOut) );
		}
	}
	
	public SlidingShape getNextShape(bool detach=false)
	{
		SlidingShape next = nextShape;
		// Clearing the reference means the next clearShapes or spawnNextShape won't destroy the
		// tile the caller now holds.
		if ( detach )
		{
			nextShape = null;
		}
		return next;
	}
}
