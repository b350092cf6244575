/*
 * Moves an actor across a MatchGameGrid in one direction, triggering each cell it enters and
 * setting that cell's refill timer. spawn places the actor, registers it with the grid and sets
 * its direction and rotation. updateOnGrid then advances it on each call and reports whether it is
 * still on the grid. Once it is off the grid, deactivate(true) starts a lifetime clock that
 * updateOffGrid checks, while deactivate(false) hides it at once.
 */
using UnityEngine;

public class MatchGridActor : MonoBehaviour
{
	Transform mTransform;

	public float moveSpeed;

	[Tooltip("Amount of time to keep actor alive while off the grid")]
	public float minLifeTime = 1.0f;
	float gizmosz = 20;
	
	public Vector2Int gridPos;
	public Vector3 moveDir;

	public MatchGameGrid.RefillLength refillLength;

	MatchGameGrid grid;
	float refillTime;
	float offGridTime;

	void Awake()
	{
		mTransform = transform;
	}

	public void spawn( MatchGameGrid toGrid, Vector2 newPos, Vector2Int newGridPos, Anims.SlideDir dir )
	{
		mTransform.position = newPos;
		grid = toGrid;
		grid.registerActor( this );
		gridPos = newGridPos;
		// Refill time is fetched from the grid once at spawn and reused for every cell the actor
		// passes.
		refillTime = toGrid.getRefillTime(refillLength);

		switch( dir )
		{
			// Rotation is chosen per direction, with Left as the unrotated pose.
			case Anims.SlideDir.Right:
				moveDir = Vector2.right;
				mTransform.localEulerAngles = new Vector3( 0, 0, 180 );
				break;
			case Anims.SlideDir.Left:
				moveDir = Vector2.left;
				mTransform.localEulerAngles = new Vector3( 0, 0, 0 );
				break;
			case Anims.SlideDir.Up:
				moveDir = Vector2.up;
				mTransform.localEulerAngles = new Vector3( 0, 0, -90 );
				break;
			case Anims.SlideDir.Down:
				moveDir = Vector2.down;
				mTransform.localEulerAngles = new Vector3( 0, 0, 90 );
				break;
		}
	}
	public Vector3 getPos() { return mTransform.position; }

	public bool updateOnGrid()
	{
		Vector3 move = moveDir * moveSpeed * Time.deltaTime;
		mTransform.position += move;

		Vector2Int newGridPos;
		// newGridPos is compared even after the actor has left the grid, so indexInRange guards
		// each cell before it is triggered.
		bool onGrid = grid.gridCellStrict( mTransform.position, out newGridPos );
		if( newGridPos != gridPos )
		{
			// moved to a new cell - activate those
			if( newGridPos.x > gridPos.x )
			{
				// These loops cover every cell between the old and new positions, so a fast frame
				// skips none; e.g. x moving from 2 to 5 triggers cells 3, 4 and 5.
				for( int x = gridPos.x+1; x <= newGridPos.x; x++ )
				{
					Vector2Int coord = new Vector2Int( x, gridPos.y );
	                if( grid.indexInRange(coord) ) { grid.triggerCell( coord, refillLength ); grid.setRefillTimer( coord, refillTime ); }
				}
			}
			else if( newGridPos.x < gridPos.x )
			{
				for( int x = gridPos.x-1; x >= newGridPos.x; x-- )
				{
					Vector2Int coord = new Vector2Int( x, gridPos.y );
	                if( grid.indexInRange(coord) ) { grid.triggerCell( coord, refillLength ); grid.setRefillTimer( coord, refillTime ); }
				}
			}
			else if( newGridPos.y > gridPos.y )
			{
				for( int y = gridPos.y+1; y <= newGridPos.y; y++ )
				{
					Vector2Int coord = new Vector2Int( gridPos.x, y );
	                if( grid.indexInRange(coord) ) { grid.triggerCell( coord, refillLength ); grid.setRefillTimer( coord, refillTime ); }
				}
			}
			else if( newGridPos.y < gridPos.y )
			{
				for( int y = gridPos.y-1; y >= newGridPos.y; y-- )
				{
					Vector2Int coord = new Vector2Int( gridPos.x, y );
	                if( grid.indexInRange(coord) ) { grid.triggerCell( coord, refillLength ); grid.setRefillTimer( coord, refillTime ); }
				}
			}
			gridPos = newGridPos;
		}

		return onGrid;
	}

	public bool updateOffGrid()
	{
		Vector3 move = moveDir * moveSpeed * Time.deltaTime;
		mTransform.position += move;

		// The actor stays alive until minLifeTime seconds after deactivate(true) recorded
		// offGridTime; without that call offGridTime is zero and the age counts from level load.
		return (Time.timeSinceLevelLoad - offGridTime) < minLifeTime;
	}

	public void deactivate( bool timed )
	{
		if( timed ) offGridTime = Time.timeSinceLevelLoad;
		else gameObject.Deactivate();
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere( transform.position, gizmosz );
	}
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere( transform.position, gizmosz * 1.333f );
	}
}
