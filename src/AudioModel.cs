/*
 * Central sound controller: static fields hold the player's haptic, effect and music settings,
 * read from and written back to PlayerPrefs and shared by every derived game model. Effect methods
 * set the pitch and rescale a source from its first-seen base volume through a curved gain map.
 * They then play it at once, after a delay or in a loop. Music methods keep one static active
 * track, stop the old track when a new one starts, and fade with coroutines or with a
 * CrossfadeControl on the source. Haptic impacts go to the iOS haptic controller instance when
 * haptics are enabled.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class AudioModel : MonoBehaviour {

    /// <summary>
    /// Process-wide settings shared by all AudioModel subclasses; they keep these initializer
    /// values until loadSettings runs, and the enable and set methods below keep them and
    /// PlayerPrefs in step.
    /// </summary>
    public static bool hapticEnabled = true;
    public static bool musicEnabled = true;
    public static bool audioEnabled = true;
    public static float musicVolume = 1.0f;
    public static float audioVolume = 1.0f;
    [
        FoldoutGroup("Settings"),
    ] public bool debugSounds;
    /// <summary>
    /// Per-step pitch change for PlayPitched and the pitched PlayDelayed: a size above 0 uses this
    /// big step, and a size of 0 or below uses pitchStepSmall.
    /// </summary>
    [
        FoldoutGroup("Settings"),
    ] public float pitchStepBig     = 0.05f;
    [
        FoldoutGroup("Settings"),
    ] public float pitchStepSmall   = 0.02f;
    /// <summary>
    /// Half-width of the random pitch range in PlayRandomPitch: with 0.3 the pitch falls between
    /// 0.7 and 1.3; a size of 0 or below uses pitchRandomSmall instead.
    /// </summary>
    [
        FoldoutGroup("Settings"),
    ] public float pitchRandomBig   = 0.3f;
    [
        FoldoutGroup("Settings"),
    ] public float pitchRandomSmall = 0.1f;
    /// <summary>
    /// Added to every pitchSteps value, so with -10 and the small step 0.02, pitchSteps 0 plays at
    /// 0.8 and pitchSteps 10 plays at 1.0.
    /// </summary>
    [
        FoldoutGroup("Settings"),
    ] public int stepOffset         = -10;
    /// <summary>
    /// Fade-in length for music and animated loops; musicFadeOut sets fade-outs and is also the
    /// default length in FadeInAnimated.
    /// </summary>
    [
        FoldoutGroup("Settings"),
    ] public float musicFadeIn      = 0.5f;
    [
        FoldoutGroup("Settings"),
    ] public float musicFadeOut     = 0.5f;
    [
        FoldoutGroup("Settings"),
    ] public float musicStartDelay;

    /// <summary>
    /// The single current music track, shared by all models; it stays set after a stop, so
    /// PlayMusic ignores the same source again unless forceRestart is true.
    /// </summary>
    public static AudioSource activeMusic;

    /// <summary>
    /// Each source's volume as first seen by applyBaseVolume; later scaling always starts from this
    /// stored value.
    /// </summary>
    protected Dictionary<AudioSource, float> baseVolume = new Dictionary<AudioSource, float>();

    /// <summary>
    /// Maps a 0..1 slider value to a gain that stays low for small values: 0.5 squares to 0.25,
    /// then 1 - sqrt(0.75) ≈ 0.134, while 0 gives 0 and 1 gives 1. Squaring makes negative input
    /// positive, and the clamp caps the result at 1.
    /// </summary>
    public static float EffectiveVolume(float pct) {
        pct = Mathf.Clamp01(pct * pct);
        return 1.0f - Mathf.Sqrt(1 - pct);
    }

    /// <summary>
    /// Resets the source to its stored base volume before multiplying, so repeated calls never
    /// compound: base 0.8 at pct 0.5 gives about 0.107 every time. The first call stores whatever
    /// volume the source has at that moment.
    /// </summary>
    public float applyBaseVolume(AudioSource src, float pct) {
        if (!baseVolume.ContainsKey(src)) {
            baseVolume[src] = src.volume;
        } else {
            src.volume = baseVolume[src];
        }

        return src.volume = EffectiveVolume(pct) * src.volume;
    }

    /// <summary>
    /// Volumes are stored as whole percentages, defaulting to 75 and 60 (0.75 and 0.6); any nonzero
    /// flag counts as enabled.
    /// </summary>
    public static void loadSettings() {
        int hapticNumber     = PlayerPrefs.GetInt("Setting-haptic", 1);
        int audioVolNumber   = PlayerPrefs.GetInt("AudioVolume",   75);
        int musicVolNumber   = PlayerPrefs.GetInt("MusicVolume",   60);
        int audioEnabNumber  = PlayerPrefs.GetInt("AudioEnabled",  1);
        int musicEnabNumber  = PlayerPrefs.GetInt("MusicEnabled",  1);

        // Both Skillz SDK volumes are set to zero on every load, whatever the player's stored
        // settings are.
        SkillzCrossPlatform.setSFXVolume(0);
        SkillzCrossPlatform.setSkillzMusicVolume(0);

        hapticEnabled = hapticNumber     != 0;
        audioEnabled  = audioEnabNumber  != 0;
        musicEnabled  = musicEnabNumber  != 0;
        audioVolume   = Mathf.Clamp01(audioVolNumber / 100.0f);
        musicVolume   = Mathf.Clamp01(musicVolNumber / 100.0f);
    }

    /// <summary>
    /// Writes PlayerPrefs only when the value actually changes; enableAudio and enableMusic follow
    /// the same rule.
    /// </summary>
    public static void enableHaptic(bool enabled) {
        if (hapticEnabled != enabled) {
            hapticEnabled = enabled;
            PlayerPrefs.SetInt("Setting-haptic", enabled ? 1 : 0);
        }
    }

    public static void enableAudio(bool enabled) {
        if (audioEnabled != enabled) {
            audioEnabled = enabled;
            PlayerPrefs.SetInt("AudioEnabled", enabled ? 1 : 0);
        }
    }

    public static void enableMusic(bool enabled) {
        if (musicEnabled != enabled) {
            musicEnabled = enabled;
            PlayerPrefs.SetInt("MusicEnabled", enabled ? 1 : 0);

            // Only music needs immediate action: the active track resumes at the curved music
            // volume, not scaled by its stored base. Effects are gated only when they are next
            // played.
            if (activeMusic != null) {
                if (enabled) {
                    activeMusic.volume = EffectiveVolume(musicVolume);
                    activeMusic.Play();
                } else {
                    activeMusic.Pause();
                }
            }
        }
    }

    //
    // Default behavior for music tracks
    //
    // Override these to get different shuffle/click behavior for themes with unique tracks
    //
    public virtual void initMusicTrack() {
        // empty
    }

    public virtual void toggleMusicTrack() {
        // empty
    }

    public virtual string getTrackName() {
        return string.Empty;
    }

    /// <summary>
    /// Stores the value rounded to a whole percent, so 0.456 is saved as 46 and read back by
    /// loadSettings as 0.46.
    /// </summary>
    public static void setVolumeAudio(float value) {
        if (audioVolume != value) {
            audioVolume = value;
            PlayerPrefs.SetInt("AudioVolume", Mathf.RoundToInt(value * 100));
        }
    }

    /// <summary>
    /// Clamps first, so 1.3 is kept and saved as 1.0 (100), and the active track's volume is set
    /// straight to the curved value.
    /// </summary>
    public static void setVolumeMusic(float value) {
        value = Mathf.Clamp01(value);
        if (musicVolume != value) {
            musicVolume = value;
            PlayerPrefs.SetInt("MusicVolume", Mathf.RoundToInt(value * 100));

            if (activeMusic != null) {
                activeMusic.volume = EffectiveVolume(value);
            }
        }
    }

    /// <summary>
    /// None has no case in TriggerImpact, so it produces no haptic.
    /// </summary>
    public enum Impact {
        Light,
        Medium,
        Heavy,
        None
    }

    //
    // One Shot Sound Effects
    //
    public bool PlayPitched(AudioSource src, int pitchSteps = 0, int size = 0) {
        if (src == null) {
            return false;
        }

        // The pitch is set even when sound is off; only the volume and play steps depend on the
        // settings. For example, size 1 with pitchSteps 4 gives 1 + 0.05 × (4 - 10) = 0.7.
        float pitchStep = size <= 0 ? pitchStepSmall : pitchStepBig;

        src.pitch = 1.0f + (pitchStep * (pitchSteps + stepOffset));

        if (audioEnabled && audioVolume > 0.0f) {
            applyBaseVolume(src, audioVolume);

            if (debugSounds) {
                Debug.LogFormat("Playing Pitched Clip: {0}, pitch: {1}", src, src.pitch);
            }

            src.Play();
            return true;
        } else {
            return false;
        }
    }

    public bool PlayRandomPitch(AudioSource[] srcs) {
        if (srcs == null || srcs.Length == 0) {
            return false;
        }

        int index = Random.Range(0, srcs.Length);

        return PlayRandomPitch(srcs[index], 0, 0);
    }

    public bool PlayRandomPitch(AudioSource src, int size = 0, float delay = 0) {
        if (src == null) {
            return false;
        }

        float pitchRand = size <= 0 ? pitchRandomSmall : pitchRandomBig;

        // A small size with 0.1 gives a pitch between 0.9 and 1.1, drawn fresh on each call.
        src.pitch = 1.0f + Random.Range(-pitchRand, pitchRand);

        if (audioEnabled && audioVolume > 0.0f) {
            applyBaseVolume(src, audioVolume);

            if (delay > 0) {
                if (debugSounds) {
                    Debug.LogFormat("Playing Random Clip: {0}, delay: {1}", src, delay);
                }

                src.PlayDelayed(delay);
            } else {
                if (debugSounds) {
                    Debug.LogFormat("Playing Random Clip: {0}", src);
                }

                src.Play();
            }

            return true;
        } else {
            return false;
        }
    }

    public bool Play(AudioSource src, float delay = 0) {
        if (src == null) {
            return false;
        }

        // Play leaves the pitch alone, so a pitch set by an earlier pitched call carries over.
        if (audioEnabled && audioVolume > 0.0f) {
            applyBaseVolume(src, audioVolume);

            if (delay > 0) {
                if (debugSounds) {
                    Debug.LogFormat("Playing Clip: {0}, delay:{1}", src, delay);
                }

                src.PlayDelayed(delay);
            } else {
                if (debugSounds) {
                    Debug.LogFormat("Playing Clip: {0}", src);
                }

                src.Play();
            }

            return true;
        } else {
            return false;
        }
    }

    public bool Play(AudioSource[] srcs) {
        if (srcs.Length == 0) {
            return false;
        }

        int index = Random.Range(0, srcs.Length);

        return Play(srcs[index]);
    }

    public bool Play(AudioSource[] srcs, int index, float delay = 0) {
        if (srcs.Length == 0) {
            return false;
        }

        // Clamps the index into range instead of failing: index 7 with three sources plays the
        // last one, and index -1 plays the first.
        index = Mathf.Max(0, Mathf.Min(index, srcs.Length - 1));

        return Play(srcs[index], delay);
    }

    public bool PlayDelayed(AudioSource src, float delay, int pitchSteps, int size) {
        if (src == null) {
            return false;
        }

        // Settings and volume are checked when the sound is scheduled, not when the delay ends, so
        // a later mute does not cancel a pending sound.
        if (audioEnabled && audioVolume > 0.0f) {
            if (debugSounds) {
                Debug.LogFormat("Playing Delayed Clip: {0}", src);
            }

            applyBaseVolume(src, audioVolume);

            // Runs as a coroutine on this component, and the pitch is computed inside the callback
            // from the pitch fields as they stand when it fires.
            StartCoroutine(Anims.delay(delay, () => {
                float pitchStep = size <= 0 ? pitchStepSmall : pitchStepBig;

                src.pitch = 1.0f + (pitchStep * (pitchSteps + stepOffset));
                src.Play();
            }));

            return true;
        } else {
            return false;
        }
    }

    public bool PlayDelayed(AudioSource src, float delay) {
        if (src == null) {
            return false;
        }

        if (audioEnabled && audioVolume > 0.0f) {
            if (debugSounds) {
                Debug.LogFormat("Playing Delayed Clip: {0}", src);
            }

            applyBaseVolume(src, audioVolume);

            StartCoroutine(Anims.delay(delay, () => {
                src.Play();
            }));

            return true;
        } else {
            return false;
        }
    }

    public bool PlayDelayed(AudioSource[] srcs, float delay = 0) {
        if (srcs.Length == 0) {
            return false;
        }

        int index = Random.Range(0, srcs.Length);

        return PlayDelayed(srcs[index], delay);
    }

    public bool PlayDelayed(AudioSource[] srcs, int index, float delay = 0) {
        if (srcs.Length == 0) {
            return false;
        }

        index = Mathf.Max(0, Mathf.Min(index, srcs.Length - 1));

        return PlayDelayed(srcs[index], delay);
    }

    //
    // Looping sounds are control outside of the AudioModel
    //
    // You are responsible for turning it off yourself
    //
    public bool PlayLoop(AudioSource src, bool animated = false) {
        if (src == null) {
            return false;
        }

        // A source that is already playing is left as it is and reports false, so repeated calls
        // never restart a loop.
        if (audioEnabled && audioVolume > 0.0f && !src.isPlaying) {
            if (debugSounds) {
                Debug.LogFormat("Playing Looping Clip: {0}", src);
            }

            applyBaseVolume(src, audioVolume);
            src.Play();

            if (animated) {
                StartCoroutine(Anims.fadeIn(src, audioVolume, musicFadeIn, 0, Anims.Modes.EaseIn, null));
            }

            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Sets an absolute volume that ignores the stored base: audioVolume 0.75 maps to about 0.339,
    /// so pct 0.5 gives about 0.169. With sound off the source is silenced but keeps playing.
    /// </summary>
    public bool SetLoopVolume(AudioSource src, float pct) {
        if (src == null) {
            return false;
        }

        if (audioEnabled && audioVolume > 0.0f) {
            src.volume = EffectiveVolume(audioVolume) * pct;

            return true;
        } else {
            src.volume = 0;
            return false;
        }
    }

    public bool StopLoop(AudioSource src, bool animated = false) {
        if (src == null) {
            return false;
        }

        // Returns false when the source is not playing; on the animated path the source stops only
        // when the fade callback runs.
        if (src.isPlaying) {
            if (animated) {
                StartCoroutine(Anims.fadeOut(src, musicFadeOut, 0, Anims.Modes.EaseInOut,
                    () => {
                        src.Stop();
                    }));
            } else {
                src.Stop();
            }

            return true;
        } else {
            return false;
        }
    }

    public void Stop(AudioSource src) {
        if (src != null) {
            src.Stop();
        }
    }

    /// <summary>
    /// Marks the source active and applies its base volume even when music is off, so
    /// enableMusic(true) can start it later. The previous track is stopped with the same animated
    /// flag.
    /// </summary>
    public bool PlayMusic(AudioSource src, bool animated = true, bool forceRestart = false, float delay = 0) {
        if (src == null || (src == activeMusic && !forceRestart)) {
            return false;
        }

        if (activeMusic != null && activeMusic != src) {
            StopMusic(activeMusic, animated);
        }

        activeMusic = src;
        applyBaseVolume(activeMusic, musicVolume);

        if (musicEnabled && musicVolume > 0.0f) {
            if (debugSounds) {
                Debug.LogFormat("Playing Music Clip: {0}", src);
            }

            if (animated) {
                // The delay goes only to the fade; Play itself starts at once.
                StartCoroutine(Anims.fadeIn(activeMusic, musicVolume, musicFadeIn, delay, Anims.Modes.EaseIn, null));
            }

            activeMusic.Play();
            return true;
        } else {
            return false;
        }
    }

    public bool PlayMusic(AudioSource[] srcs, bool animated = false, bool forceRestart = false) {
        if (srcs.Length > 1) {
            int i = Random.Range(0, srcs.Length);

            return PlayMusic(srcs[i], animated, forceRestart, 0);
        } else if (srcs.Length > 0) {
            return PlayMusic(srcs[0], animated, forceRestart, 0);
        } else {
            return false;
        }
    }

    /// <summary>
    /// Returns true whenever a track is active, even when music is off and nothing plays.
    /// </summary>
    public bool ResumeMusic(bool animated = false) {
        if (activeMusic != null) {
            if (animated) {
                StartCoroutine(Anims.fadeIn(activeMusic, musicVolume, musicFadeIn, 0, Anims.Modes.EaseIn, null));
            }

            applyBaseVolume(activeMusic, musicVolume);

            if (musicEnabled && musicVolume > 0.0f) {
                activeMusic.Play();
            }
            return true;
        } else {
            return false;
        }
    }

    public bool PauseMusic(bool animated = false) {
        if (activeMusic != null) {
            if (animated) {
                // The callback pauses the track that was active when the fade began.
                AudioSource faded = activeMusic;
                StartCoroutine(Anims.fadeOut(faded, musicFadeOut, 0, Anims.Modes.EaseIn,
                    () => {
                        faded.Pause();
                    }));
            } else {
                // An immediate pause also sets the volume to zero; ResumeMusic restores it through
                // applyBaseVolume.
                applyBaseVolume(activeMusic, 0);
                activeMusic.Pause();
            }
            return true;
        } else {
            return false;
        }
    }

    public bool StopMusic(bool animated = false) {
        if (activeMusic != null) {
            if (animated) {
                // Goes through FadeOutAnimated, which prefers a CrossfadeControl on the source;
                // activeMusic stays assigned after the stop.
                FadeOutAnimated(activeMusic);
            } else {
                activeMusic.Stop();
            }
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Stops any given source, not only the active one; PlayMusic uses it to drop the old track.
    /// Unlike StopMusic(bool), animation is on by default.
    /// </summary>
    public void StopMusic(AudioSource src, bool animated = true) {
        if (src == null) {
            return;
        }

        if (animated) {
            StartCoroutine(Anims.fadeOut(src, musicFadeOut, 0, Anims.Modes.EaseIn,
                () => {
                    src.Stop();
                }));
        } else {
            src.Stop();
        }
    }

    /// <summary>
    /// A customTime of 0 or less falls back to musicFadeOut. With a CrossfadeControl, its fade to
    /// zero ends in its own Stop; otherwise the fade callback stops the source.
    /// </summary>
    protected void FadeOutAnimated(AudioSource src, float customTime = 0) {
        float FadeOutTime = customTime > 0 ? customTime : musicFadeOut;
        var crossfade = src.GetComponent<CrossfadeControl>();

        if (crossfade != null) {
            crossfade.fadeTo(0, FadeOutTime);
        } else {
            StartCoroutine(Anims.fadeOut(src, FadeOutTime, 0, Anims.Modes.EaseIn,
                () => {
                    src.Stop();
                }));
        }
    }

    /// <summary>
    /// Also defaults to the musicFadeOut length. The CrossfadeControl target is the curved music
    /// volume as an absolute value, while the fallback passes the raw musicVolume to the fade
    /// coroutine.
    /// </summary>
    protected void FadeInAnimated(AudioSource src, float customTime = 0) {
        float FadeOutTime = customTime > 0 ? customTime : musicFadeOut;
        var crossfade = src.GetComponent<CrossfadeControl>();

        if (crossfade != null) {
            crossfade.fadeTo(EffectiveVolume(musicVolume), FadeOutTime);
        } else {
            StartCoroutine(Anims.fadeIn(src, musicVolume, FadeOutTime, 0, Anims.Modes.EaseIn, null));
        }
    }

    public void PauseListener() {
    }

    public void ResumeListener() {
    }

    //
    // Impact Haptics
    //
    public void triggerImpact(Impact which) {
        TriggerImpact(which, 0);
    }

    public static void TriggerImpact(Impact which, float delay = 0) {
        // Does nothing when haptics are off or no controller instance exists.
        if (!hapticEnabled || iOSHapticController.instance == null) {
            return;
        }

        switch (which) {
        case Impact.Heavy:
            iOSHapticController.instance.TriggerImpactHeavy();
            break;
        case Impact.Medium:
            iOSHapticController.instance.TriggerImpactMedium();
            break;
        case Impact.Light:
            iOSHapticController.instance.TriggerImpactLight();
            break;
        }
    }

    public virtual void StopTrailingSounds() {
        // replace if needed
    }
}
