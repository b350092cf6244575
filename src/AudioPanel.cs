/*
 * Runs the sound settings panel: toggles and sliders for effects and music, a music track switcher
 * and a haptic switch. The settings live in static AudioModel members. Each action writes one
 * setting there and then calls updateFromModel, which redraws every control from the model, so the
 * panel keeps no copy of the state itself. The musicAudioModel instance is used only for the track
 * name, track switching and resuming playback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class AudioPanel : MonoBehaviour
{
  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------
  public IAudioPanelDelegate panelDelegate;

  // Settings only
  [FoldoutGroup("Settings")] public Color colorSliderEnabled = Colors.green(1f);
  /// <summary>
  /// The enabled colour tints controls whose setting is on and this one those that are off; slider
  /// backgrounds take either colour at 25% alpha.
  /// </summary>
  [FoldoutGroup("Settings")] public Color colorSliderDisabled = Colors.red(1f);

  [FoldoutGroup("Refs")] public Button panelToggleBtn;
  [FoldoutGroup("Refs")] public GameObject panelWindow;
  [FoldoutGroup("Refs")] public AudioModel musicAudioModel;

  [FoldoutGroup("Refs")] public Image masterToggleOnImage;
  [FoldoutGroup("Refs")] public Image masterToggleOffImage;

  [FoldoutGroup("Sound FX")] public Image audioOnImage;
  [FoldoutGroup("Sound FX")] public Image audioOffImage;
  [FoldoutGroup("Music")] public Image musicOnImage;
  [FoldoutGroup("Music")] public Image musicOffImage;

  [FoldoutGroup("Sound FX")] public Button audioToggleBtn;
  [FoldoutGroup("Music")] public Button musicToggleBtn;

  [FoldoutGroup("Sound FX")] public Slider audioSlider;
  [FoldoutGroup("Sound FX")] public Image audioSliderFill;
  [FoldoutGroup("Sound FX")] public Image audioSliderBG;

  [FoldoutGroup("Music")] public Slider musicSlider;
  [FoldoutGroup("Music")] public Image musicSliderFill;
  [FoldoutGroup("Music")] public Image musicSliderBG;
  [FoldoutGroup("Music")] public Button trackToggleBtn;
  [FoldoutGroup("Music")] public TMP_Text trackLabel;

  [FoldoutGroup("Haptic")] public Button hapticToggleBtn;
  [FoldoutGroup("Haptic")] public GameObject hapticOn;
  [FoldoutGroup("Haptic")] public GameObject hapticOff;
  [FoldoutGroup("Haptic")] public Text hapticLabel;
  /// <summary>
  /// When both labels are assigned, the TextMeshPro one gets the haptic text and the legacy Text is
  /// left alone.
  /// </summary>
  [FoldoutGroup("Haptic")] public TMP_Text tm_hapticLabel;

  // ---------------------------------------------------------------------------
  // LIFECYCLE
  // ---------------------------------------------------------------------------
  void Start() 
  {
    // Start also redraws, so the panel shows the stored settings even when init is never called.
    updateFromModel();
  }

  public void init(IAudioPanelDelegate del=null)
  {
    panelDelegate = del;

    // In case there are no starting tracks, try again, we need them for the view
    if (musicAudioModel != null)
    {
      // Runs before the redraw so trackLabel has a track name to show.
      musicAudioModel.initMusicTrack();
    }

    updateFromModel();
  }

  public void updateFromModel(bool forceResumeMusic=false)
  {
    // update track name
    if (trackLabel != null && musicAudioModel != null)
    {
      // trackLabel and musicAudioModel are optional; without either, the track name is left as it
      // is.
      trackLabel.text = musicAudioModel.getTrackName();
    }

    // haptic
    if (AudioModel.hapticEnabled)
    {
      if (hapticToggleBtn != null)
      {
        hapticToggleBtn.image.color = colorSliderEnabled;
      }
      if (hapticOn != null)
      {
        hapticOn.Activate();
        hapticOff.Deactivate();

        if (tm_hapticLabel != null)
        {
          tm_hapticLabel.text = "Haptic feedback ON";
        } else if (hapticLabel != null) {
          hapticLabel.text = "Haptic feedback ON";
        }
      }
    }
    else
    {
      if (hapticToggleBtn != null)
      {
        hapticToggleBtn.image.color = colorSliderDisabled;
      }
      if (hapticOn != null)
      {
        hapticOn.Deactivate();
        hapticOff.Activate();

        if (tm_hapticLabel != null)
        {
          tm_hapticLabel.text = "Haptic feedback OFF";
        } else if (hapticLabel != null) {
          hapticLabel.text = "Haptic feedback OFF";
        }
      }
    }

    // audio & music
    audioSlider.value = AudioModel.audioVolume;
    // Slider positions follow the stored volumes whether or not the channel is enabled; only
    // colours and icons show the on or off state.
    musicSlider.value = AudioModel.musicVolume;
    
    // audio
    if (AudioModel.audioEnabled)
    {
      audioOnImage.enabled = true;
      audioOffImage.enabled = false;
      audioSliderFill.color = colorSliderEnabled;
      audioToggleBtn.image.color = colorSliderEnabled;
      audioSliderBG.color = Colors.alpha(colorSliderEnabled, 0.25f);
    }
    else
    {
      audioOnImage.enabled = false;
      audioOffImage.enabled = true;
      audioSliderFill.color = colorSliderDisabled;
      audioToggleBtn.image.color = colorSliderDisabled;
      audioSliderBG.color = Colors.alpha(colorSliderDisabled, 0.25f);
    }

    // music
    if (AudioModel.musicEnabled)
    {
      musicOnImage.enabled = true;
      musicOffImage.enabled = false;
      musicToggleBtn.image.color = colorSliderEnabled;
      musicSliderFill.color = colorSliderEnabled;
      musicSliderBG.color = Colors.alpha(colorSliderEnabled, 0.25f);

      // check to re-activate music
      if (musicAudioModel != null && forceResumeMusic)
      {
        // Resume runs only when music is enabled and the caller asked for it, which setVolumeMusic
        // does when raising the volume from zero.
        musicAudioModel.ResumeMusic(false);
      }
    }
    else
    {
      musicOnImage.enabled = false;
      musicOffImage.enabled = true;
      musicToggleBtn.image.color = colorSliderDisabled;
      musicSliderFill.color = colorSliderDisabled;
      musicSliderBG.color = Colors.alpha(colorSliderDisabled, 0.25f);
    }

    // The master icon shows on while either effects or music is enabled, and off only when both
    // are disabled.
    var audioEnabled = AudioModel.audioEnabled || AudioModel.musicEnabled;
    if (masterToggleOnImage != null)
      masterToggleOnImage.enabled = audioEnabled;
    if (masterToggleOffImage != null)
      masterToggleOffImage.enabled = !audioEnabled;
  }

  // ---------------------------------------------------------------------------
  // ACTIONS
  // ---------------------------------------------------------------------------
  public void show()
  {
    // Acts as a toggle: calling show on an open panel closes it instead.
    if (gameObject.activeInHierarchy)
    {
      hide();
      return;
    }

    gameObject.SetActive(true);
    StartCoroutine(Anims.fadeIn(panelWindow, 0.3f));

    if (panelDelegate != null) panelDelegate.audioPanelShown();
  }

  public void hide()
  {
    if (!gameObject.activeInHierarchy) return;

    // The delegate hears of the close before the 0.2 s fade, and the object is deactivated only
    // after the fade ends.
    if (panelDelegate != null) panelDelegate.audioPanelHidden();
    StartCoroutine(Anims.fadeOut(panelWindow, 0.2f, 0f, Anims.Modes.EaseInOut, delegate {
      gameObject.SetActive(false);
    }));
  }

  public void setVolumeAudio(float newVolume)
  {
    AudioModel.setVolumeAudio(newVolume);
    updateFromModel();
  }
  public void setVolumeMusic(float newVolume)
  {
    var prevVolume = AudioModel.musicVolume;

    AudioModel.setVolumeMusic(newVolume);

    // Moving the music slider from 0 to 0.5 sets reloadMusic, while 0.3 to 0.5, or any move down
    // to 0, does not.
    var reloadMusic = prevVolume == 0 && newVolume > 0;
    updateFromModel(reloadMusic);
  }
  public void toggleAudio()
  {
    AudioModel.enableAudio(!AudioModel.audioEnabled);
    updateFromModel();
  }
  public void toggleMusic()
  {
    AudioModel.enableMusic(!AudioModel.musicEnabled);
    updateFromModel();
  }
  public void toggleHaptic()
  {
    AudioModel.enableHaptic(!AudioModel.hapticEnabled);
    updateFromModel();

    // haptic preview
    AudioModel.TriggerImpact(AudioModel.Impact.Medium);
  }

  public void toggleMusicTrack()
  {
    // Without a music model the track stays the same, but the panel is still redrawn.
    if (musicAudioModel != null)
    {
      musicAudioModel.toggleMusicTrack();
    }

    updateFromModel();
  }
}
