using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Sirenix.OdinInspector;
using UnityEngine.SocialPlatforms;
#if UNITY_IOS
using UnityEngine.iOS;
#endif

using Facebook.Unity;

public class HomeScreenBubbleController : MonoBehaviour, IAudioPanelDelegate {
	[FoldoutGroup("Refs")]
	public HomeAudioModel audioModel;
	[FoldoutGroup("Refs")]
	public AudioPanel audioPanel;
	[FoldoutGroup("Refs")]
	public GameObject soloPanel;
	[FoldoutGroup("Refs")]
	public GameObject multiplayerPanel;
	[FoldoutGroup("Refs")]
	public GameObject panelBubble;
	[FoldoutGroup("Refs")]
	public BubbleWelcomeView bubbleWelcome;
	
	[FoldoutGroup("Colors")]
	public Color colorBubbleCamera;
	[FoldoutGroup("Colors")]
	public Color colorBubbleTransition;
	
	void Awake()
	{
		if (!Facebook.Unity.FB.IsInitialized) {
			Facebook.Unity.FB.Init (OnFBInitComplete, null);
		}
	}

	public void OnFBInitComplete()
	{
		if (Facebook.Unity.FB.IsInitialized) {
			Facebook.Unity.FB.ActivateApp ();
		}
	}

	public void OnFBHide(bool isGameShown) {
	}

	// Use this for initialization
	private IEnumerator Start() {
		soloPanel.Deactivate();
		multiplayerPanel.Activate ();
		
		Camera.main.backgroundColor = colorBubbleCamera;

		panelBubble.Activate();
		
		AudioModel.loadSettings();

		if (audioPanel != null) {
			audioPanel.init(this);
		}
		
		StartMusic();

		Achievements.Instance.checkAuthentication();

		yield return new WaitForSeconds(5.0F);

		// Welcome bubbles if you have played before (one time)
		int seenBubblePowerupTutorial = PlayerPrefs.GetInt("BubbleCube_powerup_seen1", 0);
		string seenWelcomeKey = "BubbleCube2_welcome_seen";
		if (PlayerPrefs.GetInt(seenWelcomeKey, 0) == 0) {
			if (seenBubblePowerupTutorial != 0) {
				bubbleWelcome.gameObject.Activate();
			}
			PlayerPrefs.SetInt(seenWelcomeKey, 1);
		}
	}

	public void StartMusic() {
		bool restart = true;
		bool loopIn = true;
		float delay = audioModel.musicStartDelay;
		audioModel.PlayMusic(audioModel.music, loopIn, restart, delay);
	}
	
	public void PlayMultiplayer() {
		Analytics.track("home Multiplayer");
		audioModel.StopMusic();
		TransitionView.ShowBlocker(colorBubbleTransition, delegate () {
			MultiplayerModel.Launch();
		});
	}

	public void PlayGame() {
		audioModel.StopMusic();
		Analytics.track("home Singleplayer");

		string sceneName = AppModel.GameScene(AppModel.GameConfig.Bubble);
		TransitionView.LoadScene(true, sceneName, colorBubbleTransition); 
	}
	
	public void audioPanelShown() {
	}
	
	public void audioPanelHidden() {
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit();
		}
	}
}
