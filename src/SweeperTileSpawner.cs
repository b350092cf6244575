/*
 * Pools sweeper tiles. The single instance creates the pool in Awake and prewarms 96 tiles in
 * Start, and SpawnTile returns pooled tiles that are already reset.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class SweeperTileSpawner : MonoBehaviour
{
	public static SweeperTileSpawner instance;

	[Title("Prefabs")]
	public GameObject sweeperTilePrefab;

	[Title("Pool")]
	public Transform poolTransform;

	PrefabPool prefabPool;


	private void Awake()
	{
		if(instance != null)
		{
			// A second spawner destroys itself, so instance keeps pointing at the first.
			DestroyImmediate(gameObject);
		}
		else
		{
			instance = this;
			prefabPool = new PrefabPool(poolTransform);
		}	
	}

	private void Start()
	{
		prefabPool.warmup(sweeperTilePrefab, 96);
	}

	public SweeperTile SpawnTile()
	{
		var result = prefabPool.getInstance(sweeperTilePrefab).GetComponent<SweeperTile>();
		result.Reset();
		return result;
	}
}
