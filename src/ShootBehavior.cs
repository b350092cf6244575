/*
 * Moves a fired element in a straight line each frame, sweep-testing it against every element on
 * each move path. On a hit it snaps to the contact point, chooses an insert position one radius
 * before or after the hit element, records path gaps it crossed, and asks the controller to insert
 * it. If its trailing point leaves the controller's rect, the shot is reported missed and
 * recycled. ShootAt must be called first to reset the per-shot state.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShootBehavior : MonoBehaviour
{
	public float speed = 20f;

	public PathElement pathElement;

	private Vector3 startPos;

	private Vector3 targetPos;

	private MarbleGameController marbleGC;

	public bool isShooting;

	public Vector3 velocity;

	private Vector3 debugOffset;

	private Vector3 debugOffsetPos;

	private Vector3 debugOffsetPos2;

	private Vector3 relativeVelocity;

	private Vector3 circleOffset;

	private bool isCollided;

	private int drawingGizmoFrames;

	private Vector3 debugCollisionPos;

	private List<PathElement> pathElements;

	/// <summary>
	/// Passed by ref to TryFindGapsInPath, which may replace it; gapCount tells how many entries
	/// are valid.
	/// </summary>
	private GapData[] gaps = new GapData[10];

	public RectTransform mTransform { get; private set; }

	/// <summary>
	/// Per-shot gap statistics, reset in ShootAt; shortestGapLength stays float.MaxValue when no
	/// gap was crossed.
	/// </summary>
	public int numGapsInShot { get; private set; }

	public float shortestGapLength { get; private set; }

	public Vector3 firstGapPos { get; private set; }

	private void Awake()
	{
		mTransform = (RectTransform)base.transform;
	}

	private void Start()
	{
		isShooting = false;
		marbleGC = MarbleGameController.instance;
	}

	/// <summary>
	/// The velocity points at worldPos with the given speed; if worldPos equals the current
	/// position, the normalised vector is zero and the shot never moves.
	/// </summary>
	public void ShootAt(Vector3 worldPos, float speed)
	{
		velocity = worldPos - mTransform.position;
		velocity = velocity.normalized * speed;
		this.speed = speed;
		isShooting = true;
		startPos = mTransform.position;
		targetPos = worldPos;
		isCollided = false;
		drawingGizmoFrames = 0;
		pathElements = new List<PathElement>(20);
		numGapsInShot = 0;
		shortestGapLength = float.MaxValue;
	}

	private void Update()
	{
		if (!isShooting)
		{
			return;
		}
		MarbleGameController instance = MarbleGameController.instance;
		// This frame's displacement, used both as the sweep length for collisions and as the step
		// taken when nothing is hit.
		relativeVelocity = velocity * Time.deltaTime;
		for (int i = 0; i < marbleGC.movePaths.Length; i++)
		{
			MovePath movePath = marbleGC.movePaths[i];
			Vector3 hitPos = Vector3.zero;
			float closestHitDist = 0f;
			PathElement hitElement = null;
			movePath.GetPathElements(pathElements);
			for (int j = 0; j < pathElements.Count; j++)
			{
				PathElement candidate = pathElements[j];
				Vector3 collisionPos = Vector3.zero;
				if (TryToCollide(relativeVelocity, candidate, out collisionPos))
				{
					float hitDist = Vector3.Distance(collisionPos, mTransform.position);
					// The first hit is accepted, and later ones only if closer; because the loop
					// returns after the first path with any hit, that path wins even if another
					// path has a nearer element.
					if (!isCollided || hitDist < closestHitDist)
					{
						isCollided = true;
						isShooting = false;
						hitPos = collisionPos;
						closestHitDist = hitDist;
						hitElement = candidate;
					}
				}
			}
			if (!isCollided)
			{
				continue;
			}
			mTransform.position = hitPos;
			float insertPathPos = 0f;
			// The value from GetClosestPointOnPath is compared with the hit element's path
			// position: at or before it inserts one radius earlier, otherwise one radius later.
			if (movePath.spline.GetClosestPointOnPath(hitPos, hitElement.pathPosition) <= hitElement.pathPosition)
			{
				insertPathPos = hitElement.pathPosition - movePath.GetDistanceAsPercent(hitElement.radius);
			}
			else
			{
				insertPathPos = hitElement.pathPosition + movePath.GetDistanceAsPercent(hitElement.radius);
			}
			MarbleBlock marbleBlockFor = movePath.GetMarbleBlockFor(hitElement);
			int gapCount = 0;
			// Gaps are searched along the whole shot, from where it was fired to the contact
			// point.
			if (movePath.TryFindGapsInPath(startPos, mTransform.position, ref gaps, ref gapCount))
			{
				for (int k = 0; k < gapCount; k++)
				{
					if (numGapsInShot == 0)
					{
						firstGapPos = gaps[k].intersection;
					}
					if (gaps[k].gapLength < shortestGapLength)
					{
						shortestGapLength = gaps[k].gapLength;
					}
					numGapsInShot++;
				}
			}
			if (instance.AddElementToPath(marbleBlockFor, insertPathPos, pathElement))
			{
				drawingGizmoFrames = 30;
			}
			return;
		}
		mTransform.position += relativeVelocity;
		// Tests a point 100 units behind the element, converted to the controller's local space to
		// match its rect, so a miss is declared only once the marble is already past the edge.
		Vector3 trailPoint = mTransform.position - velocity.normalized * 100f;
		Vector3 point = marbleGC.mTransform.InverseTransformPoint(trailPoint);
		if (!marbleGC.mTransform.rect.Contains(point))
		{
			isShooting = false;
			instance.OnMarbleMissed((MarbleElement)pathElement);
			pathElement.Recycle();
		}
	}

	/// <summary>
	/// Swept circle test along this frame's displacement, returning the first point of contact.
	/// </summary>
	private bool TryToCollide(Vector3 relativeVelocity, PathElement other, out Vector3 collisionPos)
	{
		if (!other.isCollider)
		{
			collisionPos = Vector3.zero;
			return false;
		}
		circleOffset = other.mTransform.position - mTransform.position;
		float magnitude = relativeVelocity.magnitude;
		Vector3 normalized = relativeVelocity.normalized;
		float reach = pathElement.worldRadius * 2f;
		// Cheap reject when the other centre is farther than the step plus twice this element's
		// radius.
		if (circleOffset.magnitude > magnitude + reach)
		{
			collisionPos = Vector3.zero;
			return false;
		}
		float alongShot = Vector3.Dot(circleOffset, normalized);
		Vector3 closestApproach = mTransform.position + normalized * alongShot;
		Vector3 approachOffset = closestApproach - other.mTransform.position;
		float radiusSum = pathElement.worldRadius + other.worldRadius;
		// Projects the other centre onto the ray and backs off by sqrt(r² − d²). For example,
		// radii 10 and 10 (sum 20), a perpendicular offset of 12 and a projection of 30 give a
		// back-off of 16, so contact is 14 along the ray: a hit if the step is 15, not if it is
		// 10.
		if (approachOffset.magnitude < radiusSum)
		{
			float backOff = (float)System.Math.Sqrt(Mathf.Pow(radiusSum, 2f) - Mathf.Pow(approachOffset.magnitude, 2f));
			Vector3 contactPos = closestApproach - normalized * backOff;
			if ((contactPos - mTransform.position).magnitude > relativeVelocity.magnitude)
			{
				collisionPos = Vector3.zero;
				return false;
			}
			collisionPos = contactPos;
			debugOffsetPos = other.mTransform.position;
			debugOffsetPos2 = mTransform.position;
			debugOffset = approachOffset;
			debugCollisionPos = collisionPos;
			return true;
		}
		collisionPos = Vector3.zero;
		return false;
	}

	private void OnDrawGizmos()
	{
		if (isShooting)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(startPos, targetPos);
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(mTransform.position, mTransform.position + relativeVelocity);
		}
		if (isCollided && drawingGizmoFrames > 0)
		{
			drawingGizmoFrames--;
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(debugOffsetPos, debugOffsetPos + debugOffset);
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(debugOffsetPos2, debugOffsetPos2 + relativeVelocity);
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(debugCollisionPos, pathElement.worldRadius);
		}
	}
}
