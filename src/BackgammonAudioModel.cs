/*
 * Backgammon sound set: inspector-assigned sources for board, dice, scoring and game-end events,
 * plus slider feedback that previews the tap sound at the chosen volume while the audio panel is
 * active, throttled in real time.
 */
using UnityEngine;

public class BackgammonAudioModel : AudioModel {

    public AudioPanel audioPanel;
    public AudioSource buttonTapped;

    public AudioSource[] music;
    public AudioSource stackSelect;
    public AudioSource stackDeselect;
    public AudioSource goalOpen;
    public AudioSource goalClose;
    public AudioSource moveChecker;
    public AudioSource noMove;

    public AudioSource[] playerCaptured;
    public AudioSource[] checkMoved;

    public AudioSource[] playerCheckPlaced;
    public AudioSource playerCheckPlacedInBar;
    public AudioSource[] cpuCheckPlaced;
    public AudioSource[] blockCombo;

    public AudioSource[] captureStreak;
    public AudioSource streakBroken;
    public AudioSource bonusNoCap;
    public AudioSource bonusOneCap;
    public AudioSource[] checkScored;

    public AudioSource[] dieRolled;
    public AudioSource[] dieRolledCPU;
    public AudioSource dieRolledDouble;
    public float checkScoredDelay     = 0.2f;
    public float secondsBetweenDings  = 0.2f;

    public AudioSource timesUp;
    public AudioSource gameDoneTimeout;
    public AudioSource gameDoneNoMoves;
    public AudioSource gameDoneComplete;
    public AudioSource gameDoneManual;

    /// <summary>
    /// Shared by both slider dings, so dragging one slider also throttles the other.
    /// </summary>
    float lastPlayedDing = 0.0f;

    public void PlayAudioSliderDing() {
        if (!audioPanel.isActiveAndEnabled) {
            return;
        }

        // realtimeSinceStartup is unaffected by time scale; with a 0.2 s gap, a one-second drag
        // plays at most about five dings.
        if (Time.realtimeSinceStartup - lastPlayedDing > secondsBetweenDings) {
            applyBaseVolume(buttonTapped, AudioModel.audioVolume);

            buttonTapped.Play();
            lastPlayedDing = Time.realtimeSinceStartup;
        }
    }

    public void PlayMusicSliderDing() {
        if (!audioPanel.isActiveAndEnabled) {
            return;
        }

        if (Time.realtimeSinceStartup - lastPlayedDing > secondsBetweenDings) {
            // Previews at the music volume and calls Play directly, so the enabled flags are not
            // consulted.
            applyBaseVolume(buttonTapped, AudioModel.musicVolume);

            buttonTapped.Play();
            lastPlayedDing = Time.realtimeSinceStartup;
        }
    }

}
