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

	private GapData[] gaps = new GapData[10];

	public RectTransform mTransform { get; private set; }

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
		relativeVelocity = velocity * Time.deltaTime;
		for (int i = 0; i < marbleGC.movePaths.Length; i++)
		{
			MovePath movePath = marbleGC.movePaths[i];
			Vector3 zero = Vector3.zero;
			float num = 0f;
			PathElement hitElement = null;
			movePath.GetPathElements(pathElements);
			for (int j = 0; j < pathElements.Count; j++)
			{
				PathElement pathElement2 = pathElements[j];
				Vector3 collisionPos = Vector3.zero;
				if (TryToCollide(relativeVelocity, pathElement2, out collisionPos))
				{
					float num2 = Vector3.Distance(collisionPos, mTransform.position);
					if (!isCollided || num2 < num)
					{
						isCollided = true;
						isShooting = false;
						zero = collisionPos;
						num = num2;
						hitElement = pathElement2;
					}
				}
			}
			if (!isCollided)
			{
				continue;
			}
			mTransform.position = zero;
			float num3 = 0f;
			if (movePath.spline.GetClosestPointOnPath(zero, hitElement.pathPosition) <= hitElement.pathPosition)
			{
				num3 = hitElement.pathPosition - movePath.GetDistanceAsPercent(hitElement.radius);
			}
			else
			{
				num3 = hitElement.pathPosition + movePath.GetDistanceAsPercent(hitElement.radius);
			}
			MarbleBlock marbleBlockFor = movePath.GetMarbleBlockFor(hitElement);
			int beamsCount = 0;
			if (movePath.TryFindGapsInPath(startPos, mTransform.position, ref gaps, ref beamsCount))
			{
				for (int k = 0; k < beamsCount; k++)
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
			if (instance.AddElementToPath(marbleBlockFor, num3, pathElement))
			{
				drawingGizmoFrames = 30;
			}
			return;
		}
		RectTransform rectTransform = mTransform;
		rectTransform.position += relativeVelocity;
		Vector3 a = mTransform.position - velocity.normalized * 100f;
		Vector3 point = marbleGC.mTransform.InverseTransformPoint(a);
		if (!marbleGC.mTransform.rect.Contains(point))
		{
			isShooting = false;
			instance.OnMarbleMissed((MarbleElement)pathElement);
			pathElement.Recycle();
		}
	}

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
		float num = pathElement.worldRadius * 2f;
		if (circleOffset.magnitude > magnitude + num)
		{
			collisionPos = Vector3.zero;
			return false;
		}
		float d = Vector3.Dot(circleOffset, normalized);
		Vector3 vector = mTransform.position + normalized * d;
		Vector3 b = vector - other.mTransform.position;
		float num2 = pathElement.worldRadius + other.worldRadius;
		if (b.magnitude < num2)
		{
			float f = (float)System.Math.Sqrt(Mathf.Pow(num2, 2f) - Mathf.Pow(b.magnitude, 2f));
			Vector3 a = vector - normalized * f;
			if ((a - mTransform.position).magnitude > relativeVelocity.magnitude)
			{
				collisionPos = Vector3.zero;
				return false;
			}
			collisionPos = a;
			debugOffsetPos = other.mTransform.position;
			debugOffsetPos2 = mTransform.position;
			debugOffset = b;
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
