/*
 * On Start, shows one sprite from the list, chosen by the shared seeded generator.
 */
using UnityEngine;

public class SpriteRandomizer : MonoBehaviour {
	public Sprite[] sprites;
	public SpriteRenderer sprite;
	// Use this for initialization
	void Start () {
		int i = MultiplayerModel.Random.SeededRange(0, sprites.Length);
		sprite.sprite = sprites[i];
	}
}
