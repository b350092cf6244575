/*
 * While playing, each frame advances the local time and sets the local position to an unclamped
 * lerp from animMin to animMax, so eased values beyond 0..1 overshoot.
 */
using Risto.CSharpEasings;
using UnityEngine;
using UnityEngine.UI;

namespace Tether
{
	public class AnimAutoMove : AnimAutoBase
	{
		public Vector3 animMin = Vector3.zero;
		public Vector3 animMax = Vector3.one;

		void Update()
		{
			if (playing)
			{
				updateLocalTime();
				updateRotate();
			}
		}

		private void updateRotate()
		{
			float pct = Anims.getPct(getOffsetTime(), animPeriod, animMode, animCurve);
			mTransform.localPosition = Vector3.LerpUnclamped(animMin, animMax, pct);
		}
	}
}
