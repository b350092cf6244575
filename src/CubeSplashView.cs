/*
 * Sets every listed particle system's start colour, moves the splash and rotates it about z. It
 * scales the splash so that a size of baseSize maps to the requested scale.
 */
using UnityEngine;

public class CubeSplashView : MonoBehaviour
{
	public ParticleSystem[] particleSystems;
	public Vector2 baseSize = Vector2.one;

	[System.NonSerialized]
	private Transform mTransform;

	private void Awake()
	{
		mTransform = transform;
	}
	
	public void show(Vector3 pos, Vector2 scale, Color color, float ang)
	{
		int len = particleSystems.Length;
		for (int i = 0; i < len; i++)
		{
			var particleMain = particleSystems[i].main;
			var grad = particleMain.startColor;
			grad.color = color;
			particleMain.startColor = grad;
		}
		mTransform.position = pos;
		// Example: baseSize (2, 1) and scale (4, 1) give a local scale of (2, 1); mTransform is
		// cached in Awake, so show must come after it.
		float scaleX = scale.x / baseSize.x;
		float scaleY = scale.y / baseSize.y;
		
		mTransform.localScale = new Vector3(scaleX, scaleY, 1);
		mTransform.localEulerAngles = new Vector3(0, 0, ang);
	}
}
