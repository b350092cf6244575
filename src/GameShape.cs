/*
 * The data half of a block piece (DraggableShape is the drag half): a preset is a bit mask of up
 * to 5 x 5 cells, five bits a row from the top, lowest bit the left column. setShapeMasks lays one
 * pooled cell image per filled cell out from the top-left cell, which is the piece's own rect, at
 * the cell pitch; the grid then takes those images over when the piece is placed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameShape : MonoBehaviour
{
	/// <summary>
	/// Easiest first: difficulty 0 draws from the first presetsEasy entries, each step of
	/// difficulty adds two more.
	/// </summary>
	static readonly int[] presets = {
		0x1,                    // single
		0x3, 0x21,              // 2 across, 2 down
		0x63,                   // 2 x 2
		0x7, 0x421,             // 3 across, 3 down
		0x23, 0x61, 0x43, 0x62, // small corners
		0xF, 0x8421,            // 4 across, 4 down
		0x1CE7,                 // 3 x 3
		0x1F, 0x108421,         // 5 across, 5 down
		0x1C21, 0x1C84, 0x427, 0x1087, // big corners
	};
	static int presetsEasy = 13;

	public const int maskSize = 5;

	public int width, height, cells;
	public Color color;
	/// <summary>
	/// [row, col] from the top-left; 0 is empty, n > 0 a cell drawn with image pattern n - 1.
	/// </summary>
	public int[,] masks;
	public List<GameObject> cellImages = new List<GameObject>();

	public static int randomShapePreset(int difficulty)
	{
		int count = Mathf.Min(presets.Length, presetsEasy + 2 * Mathf.Max(0, difficulty));
		return presets[MultiplayerModel.Random.Range(0, count)];
	}

	/// <summary>
	/// Trims the preset to its filled rows and columns.
	/// </summary>
	public static int[,] getShapeMasks(int mask)
	{
		int minR = maskSize, minC = maskSize, maxR = -1, maxC = -1;
		for (int r = 0; r < maskSize; r++) {
			for (int c = 0; c < maskSize; c++) {
				if ((mask & (1 << (r * maskSize + c))) != 0) {
					minR = Mathf.Min(minR, r); maxR = Mathf.Max(maxR, r);
					minC = Mathf.Min(minC, c); maxC = Mathf.Max(maxC, c);
				}
			}
		}
		int[,] result = new int[Mathf.Max(0, maxR - minR + 1), Mathf.Max(0, maxC - minC + 1)];
		for (int r = 0; r < result.GetLength(0); r++) {
			for (int c = 0; c < result.GetLength(1); c++) {
				result[r, c] = (mask & (1 << ((r + minR) * maskSize + c + minC))) != 0 ? 1 : 0;
			}
		}
		return result;
	}

	public void setShapeMasks(int[,] newMasks, Vector2 size, Vector2 spacing)
	{
		releaseCells();
		masks = newMasks;
		height = masks.GetLength(0);
		width = masks.GetLength(1);
		cells = 0;
		((RectTransform)transform).sizeDelta = size;
		for (int r = 0; r < height; r++) {
			for (int c = 0; c < width; c++) {
				if (masks[r, c] <= 0)
					continue;
				GameObject cell = ShapeSpawnerView.instance.getImageObject(masks[r, c] - 1);
				RectTransform rt = (RectTransform)cell.transform;
				rt.SetParent(transform, false);
				rt.localScale = Vector3.one;
				rt.sizeDelta = size;
				rt.localPosition = new Vector3(c * (size.x + spacing.x), -r * (size.y + spacing.y), 0f);
				cellImages.Add(cell);
				cells++;
			}
		}
	}

	public void setColor(Color newColor)
	{
		color = newColor;
		foreach (GameObject cell in cellImages) {
			cell.GetComponent<Image>().color = color;
		}
	}

	/// <summary>
	/// The cell images in mask order, handed over to whoever keeps them; the piece holds none after.
	/// </summary>
	public List<GameObject> takeCells()
	{
		List<GameObject> taken = cellImages;
		cellImages = new List<GameObject>();
		return taken;
	}

	void releaseCells()
	{
		foreach (GameObject cell in cellImages) {
			ShapeSpawnerView.instance.releaseImageObject(cell);
		}
		cellImages.Clear();
	}

	/// <summary>
	/// Back to the pool: the cells it still holds go back, and the inactive piece is free again.
	/// </summary>
	public void deactivate()
	{
		releaseCells();
		transform.SetParent(ShapeSpawnerView.instance.poolParent, false);
		gameObject.SetActive(false);
	}
}
