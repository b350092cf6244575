using UnityEngine;

[CreateAssetMenu(fileName = "Match Board Catalog", menuName = "Tether/Match/Board Catalog")]
public class MatchGameBoardLayoutCatalog : ScriptableObject
{
	public int gameVersion;

	public MatchGameBoardLayout[] layouts;

	public MatchGameBoardLayout getLayout(int version, int which)
	{
		if (gameVersion != version)
		{
			Debug.LogFormat("Need to support alternate versions");
			return null;
		}
		if (layouts.Length != 0)
		{
			int num = which;
			if (num < 0)
			{
				num = MultiplayerModel.Random.Range(0, layouts.Length);
			}
			return layouts[num];
		}
		return null;
	}

	public int getLayoutIndex(MatchGameBoardLayout layout)
	{
		int num = layouts.Length;
		for (int i = 0; i < num; i++)
		{
			if (layouts[i] == layout)
			{
				return i;
			}
		}
		return -1;
	}
}
