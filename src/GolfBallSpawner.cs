/*
 * Singleton that hands out pooled golf balls and bounce effects from one PrefabPool parented under
 * this transform. warmup pre-creates the pool entries. spawnBall sets up a pooled ball with the
 * saved colour index and wires in the game delegate and audio model. The bounce spawners place an
 * effect at a contact point, turned so it faces the surface normal.
 */
using UnityEngine;

public class GolfBallSpawner : MonoBehaviour 
{
	public static GolfBallSpawner instance;
	public GameObject golfBallPrefab;
	public GameObject[] grassBouncePrefabs;
	public GameObject[] dirtBouncePrefabs;

	public int poolSizeBall = 5;
	public int poolSizeFX = 3;
	public Vector2 ballSize = Vector2.one;

	private PrefabPool prefabPool;
	
	public int selectedBall;
	
	void Awake()
	{
		instance = this;
		prefabPool = new PrefabPool(this.transform);
		selectedBall = PlayerPrefs.GetInt("GOLF_custom_ball_index", -1);
		// A saved index outside 0 to GolfBallColorMax inclusive, or no saved value (-1), falls
		// back to ball 0.
		if ( selectedBall < 0 || selectedBall > GolfBall.GolfBallColorMax )
		{
			selectedBall = 0;
		}
	}
	
	public void init()
	{
		// on init, deactivate any balls in the object hierarchy
		// this happens when re-entering the scene because of name reuse under same parent
		GolfBall[] balls = this.GetComponentsInChildren<GolfBall>();
		if ( null != balls && balls.Length > 0 )
		{
			foreach( GolfBall testBall in balls )
			{
				testBall.gameObject.Deactivate();
			}
		}
	}
	
	public void warmup()
	{
		prefabPool.warmup(golfBallPrefab, poolSizeBall);
		foreach( GameObject bouncePrefab in grassBouncePrefabs )
		{
			prefabPool.warmup(bouncePrefab, poolSizeFX);
		}
		foreach( GameObject bouncePrefab in dirtBouncePrefabs )
		{
			prefabPool.warmup(bouncePrefab, poolSizeFX);
		}
	}
	
	public GolfBall spawnBall(IGolfGameDelegate del, GolfAudioModel audioModel)
	{
		// Returns null when the pool yields no instance or prepareBall rejects it, so callers must
		// check the result.
		GameObject instance = prefabPool.getInstance(golfBallPrefab);
		if ( null != instance )
		{
			GolfBall ball = GolfBall.prepareBall(instance, ballSize, selectedBall);
			if ( null != ball )
			{
				ball.gameDelegate = del;
				ball.audioModel = audioModel;
				return ball;
			}
		}
		return null;
	}
	
	public void spawnGrassBounceFX(Vector3 pos, Vector3 norm, int which)
	{
		GameObject instance = null;
		int fxPos = 0;
		// Indices past the end of the list clamp to the last effect prefab.
		if ( grassBouncePrefabs.Length > which )
		{
			fxPos = which;
		}
		else
		{
			fxPos = grassBouncePrefabs.Length-1;
		}
		// An empty prefab slot means no effect is spawned.
		if ( null == grassBouncePrefabs[fxPos] )
		{
			return;
		}
		
		instance = prefabPool.getInstance(grassBouncePrefabs[fxPos]);
		
		if ( null != instance )
		{
			Transform fxTransform = instance.transform;
			fxTransform.position = pos;
			// LookRotation with the normal as the up hint turns the effect's local up axis along
			// the surface normal.
			fxTransform.rotation = Quaternion.LookRotation(Vector3.forward, norm);
		}
	}
	
	public void spawnDirtBounceFX(Vector3 pos, Vector3 norm, int which)
	{
		GameObject instance = null;
		if ( dirtBouncePrefabs.Length > which )
		{
			instance = prefabPool.getInstance(dirtBouncePrefabs[which]);
		}
		else
		{
			instance = prefabPool.getInstance(dirtBouncePrefabs[dirtBouncePrefabs.Length-1]);
		}
		
		if ( null != instance )
		{
			Transform fxTransform = instance.transform;
			fxTransform.position = pos;
			fxTransform.rotation = Quaternion.LookRotation(Vector3.forward, norm);
		}
	}
}
