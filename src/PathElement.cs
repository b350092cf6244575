/*
 * Base for elements that ride a MovePath spline, where pathPosition is a 0–1 fraction of the
 * spline and radius sets spacing between neighbours. Subclasses supply the colour and recycling;
 * UpdateTransform must run after pathPosition changes to move the object.
 */
using UnityEngine;

public abstract class PathElement : MonoBehaviour
{
	public float radius;

	public Vector3 direction;

	public float pathPosition;

	[HideInInspector]
	public int debugHighlightFrames;

	[HideInInspector]
	public Color gizmoColor = Color.red;

	public MovePath movePath;

	public bool isCollider = true;

	/// <summary>
	/// Converts between the fraction and world distance using the sampled spline length. The setter
	/// clamps: with length 200, setting 250 stores 1, and reading it back gives 200.
	/// </summary>
	public float distanceAlongPath
	{
		get
		{
			return pathPosition * movePath.spline.getSampledLength();
		}
		set
		{
			pathPosition = value / movePath.spline.getSampledLength();
			pathPosition = Mathf.Clamp(pathPosition, 0f, 1f);
		}
	}

	public RectTransform mTransform { get; private set; }

	public abstract NamedColor namedColor { get; set; }

	public virtual void Awake()
	{
		// Requires a RectTransform, and subclasses overriding Awake must call this to set
		// mTransform and the default white colour.
		mTransform = (RectTransform)base.transform;
		namedColor = new NamedColor
		{
			color = Color.white,
			name = MarbleColor.white
		};
	}

	/// <summary>
	/// Uses only the x scale, so scaling is assumed uniform.
	/// </summary>
	public float worldRadius => mTransform.lossyScale.x * radius;

	/// <summary>
	/// Spacing is the sum of both radii as a path fraction; the result is not clamped, so it can
	/// fall below 0 or above 1 at the path ends.
	/// </summary>
	public void PositionBeforeElementOnPath(PathElement other)
	{
		pathPosition = other.pathPosition - movePath.GetDistanceAsPercent(other.radius + radius);
	}

	public void PositionAfterElementOnPath(PathElement other)
	{
		pathPosition = other.pathPosition + movePath.GetDistanceAsPercent(other.radius + radius);
	}

	public void UpdateTransform()
	{
		base.transform.position = movePath.spline.GetPoint(pathPosition);
		direction = movePath.spline.GetDirection(pathPosition);
	}

	private void OnDrawGizmos()
	{
		if (debugHighlightFrames > 0)
		{
			debugHighlightFrames--;
			Gizmos.color = gizmoColor;
			Gizmos.DrawSphere(base.transform.position, worldRadius);
		}
	}

	public abstract void Recycle();
}
