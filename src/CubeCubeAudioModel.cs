/*
 * Block puzzle sound set with a stored three-way music choice: 0 shuffle, 1 legacy track, 2
 * pregame and game tracks. The pregame hook picks a track by that choice, alternating between two
 * tracks in shuffle mode. swapMusic crossfades by fading the old active track out and the new one
 * in. A request that arrives mid-swap is queued and replayed when the swap timer ends.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class CubeCubeAudioModel : AudioModel {

    public AudioSource buttonTapped;
    public AudioSource pregameMusic;
    public AudioSource gameMusic;
    public AudioSource legacyMusic;
    public AudioSource cantPlace;
    public AudioSource[] lineCleared;
    public AudioSource[] shapeAppear;
    public AudioSource[] shapeDropped;
    public AudioSource[] shapePlaced;
    public AudioSource shapePickup;

    public AudioSource[] scoreStreaks;
    public AudioSource[] scoreBonuses;
    public AudioSource timesUp;
    public AudioSource gameDoneTimeout;
    public AudioSource gameDoneNoMoves;
    public AudioSource gameDoneComplete;
    public AudioSource gameDoneManual;

    [
        FoldoutGroup("Settings"),
    ] public float musicCrossFade     = 1.0f;
    [
        FoldoutGroup("Settings"),
    ] public float musicCrossFadeFast = 0.3f;

    public int musicTrackIndex;
    public int shuffleTrackIndex;

    /// <summary>
    /// True for both shuffle and the legacy choice.
    /// </summary>
    public bool useLegacyMusic() {
        return musicTrackIndex != 2;
    }

    public void PlayMusicPregame() {
        if (musicTrackIndex == 2) {
            // force play the preggame track
            PlayMusic(pregameMusic, true, true);
        } else if (musicTrackIndex == 1) {
            // Legacy is a shorter track that swaps
            PlayMusic(legacyMusic, true, true);
        } else {
            // Read fresh on every call and saved afterwards, so successive pregames alternate
            // across sessions: 0 plays the pregame track and stores 1, and 1 plays legacy and
            // stores 0.
            shuffleTrackIndex = PlayerPrefs.GetInt("MusicTrackShuffle", shuffleTrackIndex);

            if (shuffleTrackIndex == 0) {
                shuffleTrackIndex = 1;
                PlayMusic(pregameMusic, true, true);
            } else {
                shuffleTrackIndex = 0;
                PlayMusic(legacyMusic, true, true);
            }

            PlayerPrefs.SetInt("MusicTrackShuffle", shuffleTrackIndex);
        }
    }

    public void swapToGameMusic() {
        // Swaps only from the pregame track; legacy music keeps playing into the game.
        if (AudioModel.activeMusic == pregameMusic) {
            swapMusic(gameMusic);
        }
    }

    public override string getTrackName() {
        switch (musicTrackIndex) {
        default: return "Music: Shuffle";
        case 1:  return "Music: Classic Cube";
        case 2:  return "Music: Club Club";
        }
    }

    /// <summary>
    /// Cycles 0→1→2→0 with fast swaps; choosing 0 leaves the current music as it is.
    /// </summary>
    public override void toggleMusicTrack() {
        musicTrackIndex++;
        if (musicTrackIndex > 2) {
            musicTrackIndex = 0;
        }

        switch (musicTrackIndex) {
        case 1:
            swapMusic(legacyMusic, true);
            break;
        case 2:
            swapMusic(gameMusic, true);
            break;
        default: break;
        // Shuffle Mode swaps tracks on Menus/Game
        }

        PlayerPrefs.SetInt("MusicTrack", musicTrackIndex);
    }

    public override void initMusicTrack() {
        musicTrackIndex = PlayerPrefs.GetInt("MusicTrack", 0);
    }

    public void swapMusic(AudioSource src, bool swapFast = false) {
        if (src == null || src == AudioModel.activeMusic) {
            return;
        }

        // Only the latest request made during a swap is kept, overwriting any earlier one.
        if (swapActive > 0) {
            nextTrack = src;
            return;
        }

        float SwapTime = swapFast ? musicCrossFadeFast : musicCrossFade;

        if (AudioModel.activeMusic != null && AudioModel.activeMusic != src) {
            FadeOutAnimated(AudioModel.activeMusic, SwapTime);
        }

        AudioModel.activeMusic = src;
        // The base volume is captured before the zeroing below, so the zero never becomes the
        // stored base.
        applyBaseVolume(AudioModel.activeMusic, AudioModel.musicVolume);

        // Needed to avoid istantaneous volume changes for low volumes!
        AudioModel.activeMusic.volume = 0;

        // With music off or at zero volume, the source becomes active without playing and no swap
        // is counted.
        if (AudioModel.musicEnabled && AudioModel.musicVolume > 0.0f) {
            if (debugSounds) {
                Debug.LogFormat("Swapping to Music Clip: {0}", src);
            }

            FadeInAnimated(AudioModel.activeMusic, SwapTime);
            AudioModel.activeMusic.Play();

            swapActive++;
            // Waits the swap time plus 0.05 s before releasing the swap.
            StartCoroutine(Anims.delay(SwapTime + 0.05f, finishSwap));
        }
    }

    private int swapActive;
    private AudioSource nextTrack;

    private void finishSwap() {
        swapActive--;

        if (debugSounds) {
            Debug.LogFormat("Finish Swap {0}, next {1}", swapActive, nextTrack);
        }

        // Replays the queued track as a fast swap only after every running swap has finished.
        if (swapActive <= 0 && nextTrack != null) {
            var track = nextTrack;
            nextTrack = null;
            swapMusic(track, true);
        }
    }
}
