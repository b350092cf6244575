/*
 * Receives Skillz match callbacks through one persistent object. Awake keeps the first instance
 * across scene loads and registers it as the delegate. A match start stores the match info and
 * loads the active game's scene; exit clears that info, loads the home scene and quits.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TetherSkillzDelegateCommon : MonoBehaviour, SkillzMatchDelegate
{ 
	public static TetherSkillzDelegateCommon instance;

	public static SkillzSDK.Match lastMatchInfo;

	public void matchWillBegin(SkillzSDK.Match matchInfo) {
		lastMatchInfo = matchInfo;
		SceneManager.LoadScene(AppModel.GameScene(AppModel.ActiveConfig));
	}

	public void skillzWillExit() {
		lastMatchInfo = null;
		SceneManager.LoadScene(AppModel.HomeScene);
		Application.Quit();
	}

	private void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);
			register();
		} else {
			Destroy (gameObject);
		}
	}

	private void OnDestroy() {
		// Only the registered instance clears the static field, so destroying a duplicate leaves
		// it in place.
		if (instance == this) {
			instance = null;
		}
	}

    public void register()
    {
		instance	   = this;

		SkillzDelegate.AssignSkillzDelegate(this);
    }


}
