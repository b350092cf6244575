/*
 * Runs the end-of-game summary popup. show hides every part, chooses the buttons by whether a
 * multiplayer match is in progress and sets the title, texts and colours, then starts showFull.
 * showFull fades in the background and window, then the final score, today's best and the all-time
 * best rows in turn. For a new best it swaps the old value for the new one. It ends by fading in
 * the active buttons and starting their fuses, which click their button when they run out. Each
 * button handler first hides the popup, which stops the fuses, then forwards to the delegate.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro ;

public class CubeScoreSummaryView : MonoBehaviour
{

	/// <summary>
	/// Set by show, and may be null; the handlers check it before forwarding.
	/// </summary>
	public IGameControllerDelegate gameDelegate;

	/// <summary>
	/// Duration of the window's spring scale-in, also part of the first wait in showFull.
	/// </summary>
	protected float springSpeed = 0.8f;
	/// <summary>
	/// Base fade duration; every row timing in showFull and the hide timings derive from it.
	/// </summary>
	protected float animSpeed = 0.3f;

	[FoldoutGroup("Refs")] public SummaryAudioModel audioModel;
	[FoldoutGroup("Refs")] public GameObject background;
	[FoldoutGroup("Refs")] public GameObject popupWindow;

	[FoldoutGroup("Refs")] public TMP_Text windowTitle;
	[FoldoutGroup("Refs")] public TMP_Text scoreValue;
	[FoldoutGroup("Refs")] public TMP_Text scoreLabel;

	[FoldoutGroup("Refs")] public TMP_Text dayScoreValue;
	[FoldoutGroup("Refs")] public TMP_Text dayScoreValueOld;
	[FoldoutGroup("Refs")] public TMP_Text dayScoreLabel;
	[FoldoutGroup("Refs")] public GameObject dayScoreNewParent;
	[FoldoutGroup("Refs")] public GameObject dayScoreNewFX;

	[FoldoutGroup("Refs")] public TMP_Text highScoreValue;
	[FoldoutGroup("Refs")] public TMP_Text highScoreValueOld;
	[FoldoutGroup("Refs")] public TMP_Text highScoreLabel;
	[FoldoutGroup("Refs")] public GameObject highScoreNewParent;
	[FoldoutGroup("Refs")] public GameObject highScoreNewFX;
	
	[FoldoutGroup("Refs")] public Button submitBtn;
	[FoldoutGroup("Refs")] public Button quitBtn;
	[FoldoutGroup("Refs")] public Button restartBtn;

	[FoldoutGroup("Anims")]
	public Vector2 newLabelScale = new Vector2(3, 1);
	[FoldoutGroup("Anims")]
	public float newLabelFadeOutTime = 0.2f;
	[FoldoutGroup("Anims")]
	public float newLabelFadeOutDelay = 0.1f;
	[FoldoutGroup("Anims")]
	public float newLabelFadeInTime = 0.2f;
	[FoldoutGroup("Anims")]
	public float newLabelScaleTime = 1;
	[FoldoutGroup("Anims")]
	public Anims.Modes newLabelScaleMode = Anims.Modes.Spring;

	/// <summary>
	/// These flags make the matching row act as a new best whatever the scores are.
	/// </summary>
	public bool forceHighAllTime;
	public bool forceHighToday;
	
	/// <summary>
	/// During a match only submit is shown; otherwise restart and quit are. showFull later fades in
	/// only buttons that are active, so this must run before it.
	/// </summary>
	protected void setupButton()
	{
		if (MultiplayerModel.IsMatchInProgress())
		{
			if (submitBtn != null)
			{
				submitBtn.gameObject.SetActive(true);
			}
			if (restartBtn != null)
			{
				restartBtn.gameObject.SetActive(false);
			}
			if (quitBtn != null)
			{
				quitBtn.gameObject.SetActive(false);
			}
		}
		else
		{
			if (submitBtn != null)
			{
				submitBtn.gameObject.SetActive(false);
			}
			if (restartBtn != null)
			{
				restartBtn.gameObject.SetActive(true);
			}
			if (quitBtn != null)
			{
				quitBtn.gameObject.SetActive(true);
			}
		}
	}
	
	protected void startFuses(float delay = 0)
	{
		// The parameterless GetComponentsInChildren skips inactive objects, so fuses on buttons
		// that setupButton turned off are never started.
		ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
		if (fuses.Length > 0)
		{
			foreach (ButtonFuse fuse in fuses)
			{
				Button btn = fuse.gameObject.GetComponent<Button>();
				if (btn != null)
				{
					// When a fuse runs out it fires the button's onClick as if it had been tapped;
					// a fuse with no Button on its object is skipped.
					fuse.startFuse(delay, () => { btn.onClick.Invoke(); });
				}
			}
		}
	}
	
	/// <summary>
	/// hide calls this first, so no fuse can click a button once the popup starts closing.
	/// </summary>
	protected void stopFuses()
	{
		ButtonFuse[] fuses = gameObject.GetComponentsInChildren<ButtonFuse>();
		if (fuses.Length > 0)
		{
			foreach (ButtonFuse fuse in fuses)
			{
				fuse.stopFuse();
			}
		}
	}

	protected void setTitle(GameSession.EndGameReason reason)
	{
		switch (reason)
		{
			case GameSession.EndGameReason.Timeout:
				windowTitle.text = "Time's Up";
				break;
			case GameSession.EndGameReason.NoMoves:
				windowTitle.text = "Out of Moves";
				break; 
			case GameSession.EndGameReason.Complete:
				windowTitle.text = "Game Complete";
				break; 
			// Any other reason falls back to the generic title.
			default:
				windowTitle.text = "Game Over";
				break;
		}
	}

	/// <summary>
	/// Everything starts at zero alpha so showFull can fade each part in; the new-best markers are
	/// deactivated until animateNewScoreLabel turns them on.
	/// </summary>
	protected virtual void hideComponents()
	{
		Tools.setAlpha(background, 0);
		Tools.setAlpha(popupWindow, 0);
		Tools.setAlpha(scoreLabel, 0);
		Tools.setAlpha(scoreValue, 0);
		Tools.setAlpha(dayScoreLabel, 0);
		Tools.setAlpha(dayScoreValue, 0);
		Tools.setAlpha(dayScoreValueOld, 0);
		Tools.setAlpha(highScoreLabel, 0);
		Tools.setAlpha(highScoreValue, 0);
		Tools.setAlpha(highScoreValueOld, 0);
		dayScoreNewParent.Deactivate();
		dayScoreNewFX.Deactivate();
		highScoreNewParent.Deactivate();
		highScoreNewFX.Deactivate();
		if (submitBtn != null) Tools.setAlpha(submitBtn.gameObject, 0);
		if (restartBtn != null) Tools.setAlpha(restartBtn.gameObject, 0);
		if (quitBtn != null) Tools.setAlpha(quitBtn.gameObject, 0);
	}

	/// <summary>
	/// Fills the value texts and colours; the visible alpha comes later from the fades.
	/// </summary>
	private void setupView(int finalScore, int highScore, int highScoreOld, int topScoreToday, int topScoreTodayOld)
	{
		if (forceHighToday)
		{
			// With a force flag, the old value shown is replaced by a fixed negative number, so it
			// reads below any score.
			topScoreTodayOld = -69;
		}
		if (forceHighAllTime)
		{
			highScoreOld = -69;
		}
		
		dayScoreValue.text = Formatter.commaSep(topScoreToday);
		dayScoreValueOld.text = Formatter.commaSep(topScoreTodayOld);
		highScoreValue.text = Formatter.commaSep(highScore);
		highScoreValueOld.text = Formatter.commaSep(highScoreOld);
		scoreValue.text = Formatter.commaSep(finalScore);
		// Example: a final score of 1200 with today's best at 1200 gets the highlight colour,
		// while today's best at 1500 leaves it grey, because the best came from an earlier game.
		if (forceHighToday || finalScore >= topScoreToday)
		{
			dayScoreValue.color = Colors.yellowLt(0);
		} else
		{
			dayScoreValue.color = Colors.grayVeryLight(0);
		}
		dayScoreValueOld.color = Colors.grayVeryLight(0);

		if (forceHighAllTime || finalScore >= highScore)
		{
			highScoreValue.color = Colors.yellowLt(0);
		} else
		{
			highScoreValue.color = Colors.grayVeryLight(0);
		}
		highScoreValueOld.color = Colors.grayVeryLight(0);
	}

	/// <summary>
	/// Swaps an old best for the new one. After newLabelFadeOutDelay it fades the old value out and
	/// the new one in, and scales the new value from newLabelScale.x to newLabelScale.y (3 down to
	/// 1 by default). It then plays the new-best sound. Both objects passed in are activated, so
	/// their order makes no difference.
	/// </summary>
	private IEnumerator animateNewScoreLabel(Graphic labelOld, Graphic labelNew, GameObject fxParent, GameObject funParent)
	{
		yield return new WaitForSeconds(newLabelFadeOutDelay);
		StartCoroutine(
			Anims.fadeOut(
				labelOld,
				newLabelFadeOutTime,
				0,
				Anims.Modes.EaseInOut,
				null));
				
		StartCoroutine(
			Anims.fadeIn(
				labelNew,
				newLabelFadeInTime,
				0,
				Anims.Modes.EaseInOut,
				null));


		StartCoroutine(
			Anims.scale(
				labelNew.transform,
				newLabelScale.x,
				newLabelScale.y,
				newLabelScaleTime,
				0,
				newLabelScaleMode,
				null));
		audioModel.Play(audioModel.highScoreRowNew);
		fxParent.Activate();
		funParent.Activate();
	}
	
	/// <summary>
	/// The force flags override the flags worked out in show here, because setupView only altered
	/// its own copies of the old scores.
	/// </summary>
	protected IEnumerator showFull(bool isHighToday, bool isHighAllTime)
	{
		if (forceHighAllTime)
		{
			isHighAllTime = true;
		}
		if (forceHighToday)
		{
			isHighToday = true;
		}
		// delay stays 0, so the buttons and fuses start straight after the last row.
		float delay = 0;
		StartCoroutine(
			Anims.fadeIn(
				background,
				animSpeed,
				0,
				Anims.Modes.EaseInOut,
				null));
		
		StartCoroutine(
			Anims.fadeIn(
				popupWindow,
				animSpeed,
				0,
				Anims.Modes.EaseInOut,
				null));

		StartCoroutine(
			Anims.scale(
				popupWindow.transform,
				0.3f,
				1,
				springSpeed,
				0,
				Anims.Modes.SpringTight,
				null));

		// With the defaults this waits 0.15 + 0.8 = 0.95 s, until the window has faded and sprung
		// in, before the first row.
		yield return new WaitForSeconds(animSpeed * 0.5f + springSpeed);


		// Final Score
		audioModel.Play(audioModel.finalScoreRow);
		StartCoroutine(
			Anims.fadeIn(
				scoreLabel,
				animSpeed,
				0,
				Anims.Modes.EaseInOut,
				null));

		// Each row's value starts fading about a third of animSpeed after its label, roughly 0.1 s
		// with the defaults.
		StartCoroutine(
			Anims.fadeIn(
				scoreValue,
				animSpeed,
				animSpeed * 0.333f,
				Anims.Modes.EaseInOut,
				null));
			
		// Each row takes 1.5 × animSpeed, which is 0.45 s with the defaults, before the next one
		// begins.
		yield return new WaitForSeconds(animSpeed + animSpeed * 0.5f);



		// Best Today
		if (isHighToday)
		{
			StartCoroutine(
				Anims.fadeIn(
					dayScoreNewParent,
					animSpeed,
					animSpeed * 0.666f,
					Anims.Modes.EaseInOut,
					null));
			
			StartCoroutine(
				animateNewScoreLabel(
					dayScoreValueOld,
					dayScoreValue,
					dayScoreNewParent,
					dayScoreNewFX));
		}
		audioModel.Play(audioModel.highScoreRowOld);
		StartCoroutine(
			Anims.fadeIn(
				dayScoreLabel,
				animSpeed,
				0,
				Anims.Modes.EaseInOut,
				null));
		StartCoroutine(
			Anims.fadeIn(
				dayScoreValueOld,
				animSpeed,
				animSpeed * 0.333f,
				Anims.Modes.EaseInOut,
				null));
			
		yield return new WaitForSeconds(animSpeed + animSpeed * 0.5f);


		// Best All Time
		if (isHighAllTime)
		{
			StartCoroutine(
				Anims.fadeIn(
					highScoreNewParent,
					animSpeed,
					animSpeed * 0.666f,
					Anims.Modes.EaseInOut,
					null));
			
			StartCoroutine(
				animateNewScoreLabel(
					highScoreValueOld,
					highScoreValue,
					highScoreNewFX,
					highScoreNewParent));
		}
		audioModel.Play(audioModel.highScoreRowOld);
		StartCoroutine(
			Anims.fadeIn(
				highScoreLabel,
				animSpeed,
				0,
				Anims.Modes.EaseInOut,
				null));
		StartCoroutine(
			Anims.fadeIn(
				highScoreValueOld,
				animSpeed,
				animSpeed * 0.333f,
				Anims.Modes.EaseInOut,
				null));
		yield return new WaitForSeconds(animSpeed + animSpeed * 0.5f);


		// activeInHierarchy reflects the choice made in setupButton, so hidden buttons stay
		// invisible.
		if (submitBtn != null && submitBtn.gameObject.activeInHierarchy)
		{
			StartCoroutine(
				Anims.fadeIn(
					submitBtn.gameObject,
					animSpeed,
					delay,
					Anims.Modes.EaseInOut,
					null));
		}

		if (restartBtn != null && restartBtn.gameObject.activeInHierarchy)
		{
			StartCoroutine(
				Anims.fadeIn(
					restartBtn.gameObject,
					animSpeed,
					delay,
					Anims.Modes.EaseInOut,
					null));

		}

		if (quitBtn != null && quitBtn.gameObject.activeInHierarchy)
		{
			StartCoroutine(
				Anims.fadeIn(
					quitBtn.gameObject,
					animSpeed,
					delay,
					Anims.Modes.EaseInOut,
					null));
		}
		startFuses(delay);
	}

	public virtual void show(
		IGameControllerDelegate del,
		GameSession.EndGameReason reason, 
		int finalScore, 
		int highScore, 
		int highScoreOld,
		int topScoreToday,
		int topScoreTodayOld)
	{
		gameDelegate = del;
		hideComponents();
		setupButton();
		setTitle(reason);
		setupView(finalScore, highScore, highScoreOld, topScoreToday, topScoreTodayOld);

		// Example: today's best rising from 1200 to 1500 gives a new-best row, while equal values
		// do not.
		bool isHighToday = (topScoreToday > topScoreTodayOld);
		bool isHighAllTime = (highScore > highScoreOld);
		StartCoroutine(showFull(isHighToday, isHighAllTime));
	}

	/// <summary>
	/// Without animation the popup vanishes at once. With animation the background fades and the
	/// window shrinks from 1 to 0.3 over 1.1 × animSpeed, and the object is deactivated in the
	/// scale's completion callback.
	/// </summary>
	public void hide(bool animated)
	{
		stopFuses();
		if (!animated)
		{
			gameObject.SetActive(false);
		}
		else
		{
			StartCoroutine(
				Anims.fadeOut(
					background,
					animSpeed,
					0,
					Anims.Modes.EaseInOut,
					null));

						
			StartCoroutine(
				Anims.scale(
					popupWindow.transform,
					1f,
					0.3f,
					animSpeed * 1.1f,
					0,
					Anims.Modes.EaseIn,
					() =>
					{
						gameObject.SetActive(false);
					},
					null));
		}
	}

	public virtual void saveGame()
	{
		hide(true);
		if (gameDelegate != null)
		{
			gameDelegate.saveGame();
		}
	}
	
	public virtual void newGame()
	{
		hide(true);
		if (gameDelegate != null)
		{
			gameDelegate.startNewGame();
		}
	}

	public virtual void exitGame()
	{
		hide(true);
		if (gameDelegate != null)
		{
			gameDelegate.exitGame();
		}
		else
		{
			// With no delegate, exiting falls back to loading the home scene.
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}
	}

	

	/// <summary>
	/// A null scoreValue skips the score texts, but the title is always recoloured.
	/// </summary>
	public virtual void setColors(Color colorText, Color colorBG)
	{
		if (scoreValue != null)
		{
			scoreValue.color = colorText;
			scoreLabel.color = colorText;
		}
		windowTitle.color = colorText;
	}
}
