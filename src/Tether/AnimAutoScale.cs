/*
 * While playing, each frame sets the local scale to an unclamped lerp from animMin to animMax by
 * the eased percentage, so curves beyond 0..1 overshoot.
 */
using Risto.CSharpEasings;
using UnityEngine;
using UnityEngine.UI;

namespace Tether
{
	public class AnimAutoScale : AnimAutoBase
	{
		public Vector3 animMin = Vector3.zero;
		public Vector3 animMax = Vector3.one;

		void Update()
		{
			if (playing)
			{
				updateLocalTime();
				updateScale();
			}
		}

		private void updateScale()
		{
			float pct = Anims.getPct(getOffsetTime(), animPeriod, animMode, animCurve);
            mTransform.localScale = Vector3.LerpUnclamped(animMin, animMax, pct);
		}
	}
}
