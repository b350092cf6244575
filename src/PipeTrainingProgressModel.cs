/*
 * Keeps per-level training progress, a completion count and a best score for each of levelMax
 * levels, and mirrors both arrays into PlayerPrefs under one key per level. Call the static
 * LoadSettings first: it creates the shared instance and fills the arrays that every other method
 * indexes.
 */
using UnityEngine;

public class PipeTrainingProgressModel 
{
    public static PipeTrainingProgressModel instance;

    /// <summary>
    /// Guards LoadSettings so later calls keep the existing instance and the values it has already
    /// changed.
    /// </summary>
    private static bool settingsLoaded;

    /// <summary>
    /// Sets the array lengths and the key suffixes 0 to levelMax - 1, so it must be set before
    /// loadSettings runs.
    /// </summary>
    public int levelMax = 5; // number of training levels

    public int[] levelComplete;			// number of times complete
    public int[] levelBest;
    public int currentLevel;

    public static void LoadSettings()
    {
        if (settingsLoaded)
        {
            return;
        }
        instance = new PipeTrainingProgressModel();
        instance.loadSettings();
        settingsLoaded = true;

    }

    private void loadSettings()
    {
        // Both arrays are sized to levelMax here, and a key with no stored value reads back as 0.
        levelComplete = new int[levelMax];
        levelBest = new int[levelMax];

        for (int i = 0; i < levelMax; i++)
        {
            levelComplete[i] = PlayerPrefs.GetInt("PIPE_TrainingDone_" + i, 0);
            levelBest[i] = PlayerPrefs.GetInt("PIPE_TrainingBest_" + i, 0);
        }
    }

	/// <summary>
	/// Resets to initial state.
	/// </summary>
	public void resetAll()
	{
		for (int i = 0; i < levelMax; i++)
        {
            // The stored keys and the in-memory arrays are cleared together, so a later
            // LoadSettings reads the same zeros.
            PlayerPrefs.SetInt("PIPE_TrainingDone_" + i, 0);
            PlayerPrefs.SetInt("PIPE_TrainingBest_" + i, 0);

			levelComplete[i] = 0;
			levelBest[i] = 0;
        }
	}

	/// <summary>
	/// Marks the training level as complete.
	/// </summary>
	/// <param name="level">Level (0 based).</param>
	/// <param name="score">Score.</param>
	public void completeLevel(int level, int score)
	{
		// A level at or past levelMax is ignored rather than growing the arrays.
		if (level < levelMax)
		{
			levelComplete[level]++;
			PlayerPrefs.SetInt("PIPE_TrainingDone_" + level, levelComplete[level]);

			// The completion count always rises, but the best score is only replaced and saved
			// when the new score is strictly higher.
			if (levelBest[level] < score)
			{
				levelBest[level] = score;
				PlayerPrefs.SetInt("PIPE_TrainingBest_" + level, levelBest[level]);
			}
		}
	}

    /// <summary>
    /// Updates the level score.
    /// </summary>
    /// <param name="level">Level (0 based).</param>
    /// <param name="score">Score.</param>
    public void updateLevelScore(int level, int score)
    {
        if (level < levelMax && levelBest[level] < score)
        {
            levelBest[level] = score;
            PlayerPrefs.SetInt("PIPE_TrainingBest_" + level, levelBest[level]);
        }
    }

    public bool isComplete(int level)
    {
        // A level counts as complete once it has been finished at least once; out-of-range levels
        // report false.
        return (level < levelMax && levelComplete[level] > 0);
    }

    public int bestScore(int level)
    {
        if (level < levelMax)
        {
            return levelBest[level];
        }
        else
        {
            return 0;
        }
    }
}
