/*
 * Tints the detail sprite with a palette color chosen by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleGlowView : MonoBehaviour {
	public Color[] bubbleColors;
	public SpriteRenderer detailImage;

	public void setColor( int colorIndex ) {
		detailImage.color = bubbleColors[colorIndex];
	}
}
