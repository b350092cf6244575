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

	private void UpdateSpline()
	{
		spline.SetControlPoint(0, Vector3.zero);
		spline.SetControlPoint(3, mTransform.InverseTransformPoint(targetElement.mTransform.position));
		Vector3 vector = targetElement.mTransform.position - mTransform.position;
		float num = Vector3.Dot(vector, direction.normalized);
		num /= mTransform.lossyScale.x;
		Vector3 vector2 = direction.normalized * num;
		Vector3 vector3 = spline.GetControlPoint(3, local: true);
		vector3 -= vector2;
		spline.SetControlPoint(2, vector3, mirrored: false);
		spline.resampleCurve();
		debugOffsetVector = vector;
	}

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
			Vector3 vector = Vector3.Cross(direction, new Vector3(0f, 0f, 1f));
			vector *= 50f;
			Vector3 vector2 = transform.position + direction * worldRadius - vector;
			Vector3 to = transform.position + direction * worldRadius + vector;
			Gizmos.color = gizmoColor;
			Gizmos.DrawLine(vector2, to);
			vector2 = transform.position - direction * worldRadius - vector;
			to = transform.position - direction * worldRadius + vector;
			Gizmos.DrawLine(vector2, to);
			Gizmos.color = Color.red;
			Gizmos.DrawLine(mTransform.position, mTransform.position + debugOffsetVector);
		}
	}
}
