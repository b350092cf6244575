/*
 * Shows training progress. Start loads saved progress, builds the level rows and counts visits in
 * PlayerPrefs. prepareView walks the levels in order and marks a row ready only while every
 * earlier level is complete. The final multiplayer row appears only when all levels are done. The
 * button handlers load a stage, reset progress and rebuild, launch multiplayer or go home.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class PipeTrainingController : MonoBehaviour
{
	public PipeTrainingStatusRow[] rows;
	public GameObject finalRow;

	void Start() {
		PipeTrainingProgressModel.LoadSettings();
		prepareView();

		var seen = PlayerPrefs.GetInt("TRAINING_seen_pipe", 0);
		PlayerPrefs.SetInt("TRAINING_seen_pipe", seen + 1);
	}

	void prepareView() {
		bool mpActive = true;
		// rows must have at least levelMax entries.
		for (int i = 0; i < PipeTrainingProgressModel.instance.levelMax; i++) {
			var complete = PipeTrainingProgressModel.instance.isComplete(i);
			rows[i].setup(complete);

			// highlight row if previous rows are completed
			rows[i].setReady(mpActive, false);

			// The flag is cleared after setReady, so the first incomplete level is still ready.
			// For example, with levels 0 and 1 done and 2 not, rows 0–2 are ready and rows from 3
			// on are not.
			if (complete == false)
				mpActive = false;
		}

		if (mpActive) {
			finalRow.Activate();
		} else {
			finalRow.Deactivate();
		}
	}

	public void loadTraining(int which) {
		// The chosen stage is handed over through this static before the scene changes.
		PipeTrainingModel.currentStage = which;
		// track start of level
		Analytics.track("training Level", "level", which);

		string[] scenes = AppModel.SceneList(AppModel.ActiveConfig);
		// Always loads the fifth scene of the active config's scene list.
		TransitionView.LoadScene(true, scenes[4]);
	}

	public void resetTraining() {
		PipeTrainingProgressModel.instance.resetAll();
		prepareView();
	}

	public void playMultiplayer() {
        // track the start of gameplay
        Analytics.track("training Multiplayer");

        TransitionView.ShowBlocker(Colors.black(1), () => {
            MultiplayerModel.Launch();
        });
	}

	public void exit() {
		TransitionView.LoadScene(true, AppModel.HomeScene);
	}
}
