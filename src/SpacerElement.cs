/*
 * A path element that holds open a slot and draws a target element along a curved spline into it.
 * Expand records the sizes and timing and builds the curve; StepTargetTowardsSpacer then moves the
 * target along it each frame until elapsed reaches duration.
 */
using UnityEngine;

public class SpacerElement : PathElement
{
	public float expandDuration { get; private set; }

	public float duration;

	public float elapsed;

	public float expandToSize;

	public float initialSize;

	public PathElement targetElement;

	public BezierSpline spline;

	private Vector3 debugOffsetVector;

	public override NamedColor namedColor
	{
		get;
		set;
	}

	private void Start()
	{
		gizmoColor = Color.white;
	}

	/// <summary>
	/// Also deactivates the target, so targetElement must be set first; the overload lets a caller
	/// keep the target active.
	/// </summary>
	public override void Recycle()
	{
		base.gameObject.Deactivate();
		targetElement.gameObject.Deactivate();
	}

	public void Recycle(bool ignoreTargetElement)
	{
		base.gameObject.Deactivate();
		if (!ignoreTargetElement)
		{
			targetElement.gameObject.Deactivate();
		}
	}

	/// <summary>
	/// Starts at 30% of toSize as a diameter: toSize 40 gives initialSize 12, radius 6, and
	/// expandDuration 20% of duration. direction and targetElement must be valid because
	/// UpdateSpline reads them.
	/// </summary>
	public void Expand(float toSize, float duration, PathElement targetElement)
	{
		elapsed = 0f;
		initialSize = toSize * 0.3f;
		expandToSize = toSize;
		radius = initialSize / 2f;
		this.duration = duration;
		expandDuration = duration * 0.2f;
		this.targetElement = targetElement;
		UpdateSpline();
	}

	/// <summary>
	/// Builds a cubic curve in the spacer's local space from the spacer (point 0) to the target
	/// (point 3). Point 2 is the target pulled back along the spacer's direction by the target
	/// offset's component on that direction, so the curve meets the target running parallel to the
	/// path. Point 1 is left as it was.
	/// </summary>
	private void UpdateSpline()
	{
		spline.SetControlPoint(0, Vector3.zero);
		spline.SetControlPoint(3, mTransform.InverseTransformPoint(targetElement.mTransform.position));
		Vector3 toTarget = targetElement.mTransform.position - mTransform.position;
		float alongDirection = Vector3.Dot(toTarget, direction.normalized);
		// The dot product is in world units; dividing by the x scale turns it into local units,
		// assuming uniform scale.
		alongDirection /= mTransform.lossyScale.x;
		Vector3 directionOffset = direction.normalized * alongDirection;
		Vector3 controlPoint = spline.GetControlPoint(3, local: true);
		controlPoint -= directionOffset;
		spline.SetControlPoint(2, controlPoint, mirrored: false);
		spline.resampleCurve();
		debugOffsetVector = toTarget;
	}

	/// <summary>
	/// The curve parameter runs from 1 down to 0, so the target starts at its own position and
	/// reaches the spacer when elapsed equals duration; for example, duration 0.5 and elapsed 0.25
	/// gives 0.5, and later frames stay clamped at 0.
	/// </summary>
	public void StepTargetTowardsSpacer()
	{
		elapsed += Time.deltaTime;
		float time = Mathf.Clamp(1f - elapsed / duration, 0f, 1f);
		targetElement.mTransform.position = spline.GetPoint(time);
	}

	private void OnDrawGizmos()
	{
		if (targetElement != null)
		{
			// Draws two 100-unit bars across the path at plus and minus worldRadius along
			// direction, perpendicular in the XY plane, plus the last offset to the target.
			Vector3 halfWidth = Vector3.Cross(direction, new Vector3(0f, 0f, 1f));
			halfWidth *= 50f;
			Vector3 from = transform.position + direction * worldRadius - halfWidth;
			Vector3 to = transform.position + direction * worldRadius + halfWidth;
			Gizmos.color = gizmoColor;
			Gizmos.DrawLine(from, to);
			from = transform.position - direction * worldRadius - halfWidth;
			to = transform.position - direction * worldRadius + halfWidth;
			Gizmos.DrawLine(from, to);
			Gizmos.color = Color.red;
			Gizmos.DrawLine(mTransform.position, mTransform.position + debugOffsetVector);
		}
	}
}
