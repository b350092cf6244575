/*
 * Rotates the transform either continuously at spinSpeed degrees per second, or by oscillating its
 * Euler angles between animMin and animMax when spinSpeed is zero. The angles captured in init are
 * restored each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tether
{
	public class AnimAutoSpin : AnimAutoBase
	{
		public Vector3 animMin = Vector3.zero;
		public Vector3 animMax = Vector3.one * Mathf.PI;
		public Vector3 spinSpeed = Vector3.zero;

		private Vector3 startAngles;

		protected override void init()
		{
			base.init();
			startAngles = mTransform.localEulerAngles;
		}

		void OnEnable()
		{
			mTransform.localEulerAngles = startAngles;
			if (looping || autoPlay) play();
			else stop();
		}

		void Update()
		{
			if (playing)
			{
				// Any nonzero spinSpeed selects continuous spin; when a Rigidbody2D is present,
				// only its z component is applied.
				if (spinSpeed.sqrMagnitude > Mathf.Epsilon)
				{
					updateTime(animPeriod, false);
					if (mRB2D != null)
						mRB2D.rotation += spinSpeed.z * Time.deltaTime;
					else
						mTransform.localEulerAngles += spinSpeed * Time.deltaTime;
				}
				else
				{
					updateTime(animPeriod, animReflected);
					mTransform.localEulerAngles = updateVector(animPeriod, animMode, animReflected, animMin, animMax, animPeriodOffset);
				}
			}
		}
	}
}
