/*
 * A breakable overlay on a grid cell. It is sized with scaleToSize and parented with addToGrid,
 * and applyDamage counts its hits. Once broken, collect reports it to the goal tracker, spawns an
 * optional effect and shrinks it away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class MatchGridOverlay : MonoBehaviour
{
	[FoldoutGroup("Refs")]
	public Image image;
	[FoldoutGroup("Refs")]
	public Sprite[] breakArt;
	[FoldoutGroup("Refs")]
	public Vector2 baseSize;
	[FoldoutGroup("Refs")]
	public GameObject breakFX;

	Vector2 targetSize;
	Vector3 targetScale;

	[HideInInspector]
	public Transform mTransform;

	[HideInInspector]
	public Vector2Int gridPos;

	public int hitsToBreak = 1;
	int hitsTaken;

	public bool powerupDamageOnly;

	public void scaleToSize( Vector2 newTargetSize )
	{
		targetSize = newTargetSize;
		// Scale is the target size over the art's base size; collect later shrinks from
		// targetScale.x, so this must run first or the shrink starts at zero.
		targetScale = new Vector3( targetSize.x / baseSize.x, targetSize.y / baseSize.y, 1 );
		mTransform.localScale = targetScale;
	}

	void Awake()
	{
		mTransform = transform;
		setName();
	}

	static int NameIndex = 0;

	void setName() { name = "overlay " + NameIndex++; }

	public void addToGrid( MatchGameGrid newGrid, Transform tf, Vector3 pos, Vector2Int newGridPos )
	{
		gridPos = newGridPos;
		mTransform.SetParent( tf, false );
		mTransform.position = pos;
		mTransform.SetAsLastSibling();
	}

	public bool applyDamage( int dmg = 1, bool isPowerupDamage = false )
	{
		// Non-powerup hits are ignored without being counted when powerupDamageOnly is set.
		if( isPowerupDamage == false && powerupDamageOnly ) return false;
		hitsTaken++;
		if( (hitsTaken) < hitsToBreak && breakArt.Length > 0 )
		{
			// Damage art shows only while the overlay is unbroken; e.g. with hitsToBreak 3 and two
			// sprites, breakArt[1] shows after hits one and two, and the third hit returns true.
			int ai = Mathf.Min( hitsTaken, breakArt.Length-1 );
			image.sprite = breakArt[ai];
		}

		return (hitsTaken >= hitsToBreak);
	}

	public void collect()
	{
		StartCoroutine( animateCollect() );
	}
	IEnumerator animateCollect()
	{
		MatchGoalInstance.Instance.trackBroken( mTransform.position, this );
        if( breakFX != null )
        {
            MatchTileSpawner.instance.spawnEffect( breakFX ).transform.position = mTransform.position;
        }
        yield return Anims.scale( mTransform, targetScale.x, 0, 0.3f, 0, Anims.Modes.EaseIn, ()=>{ gameObject.Deactivate(); } );
	}
}
