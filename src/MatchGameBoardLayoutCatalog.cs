/*
 * Holds the ordered board layouts for one game version and maps between an index and its layout.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Match Board Catalog", menuName = "Tether/Match/Board Catalog")]
public class MatchGameBoardLayoutCatalog : ScriptableObject
{
	public int gameVersion;

	public MatchGameBoardLayout[] layouts;

	/// <summary>
	/// Logs and returns null unless version equals gameVersion exactly, and returns null for an
	/// empty list; a negative which picks a random layout, and any other value is used directly as
	/// the index.
	/// </summary>
	public MatchGameBoardLayout getLayout(int version, int which)
	{
		if (gameVersion != version)
		{
			Debug.LogFormat("Need to support alternate versions");
			return null;
		}
		if (layouts.Length != 0)
		{
			int layoutIndex = which;
			if (layoutIndex < 0)
			{
				layoutIndex = MultiplayerModel.Random.Range(0, layouts.Length);
			}
			return layouts[layoutIndex];
		}
		return null;
	}

	/// <summary>
	/// Linear search by reference that returns the first matching index, or -1, which getLayout
	/// would treat as a request for a random layout.
	/// </summary>
	public int getLayoutIndex(MatchGameBoardLayout layout)
	{
		int count = layouts.Length;
		for (int i = 0; i < count; i++)
		{
			if (layouts[i] == layout)
			{
				return i;
			}
		}
		return -1;
	}
}
