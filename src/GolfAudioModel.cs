/*
 * Mini golf sound set: inspector-assigned sources for club handling, shots, bounces in three
 * sizes, flight and rolling, hole and level events, streak variants and game-end cues, all played
 * through the base AudioModel methods.
 */
using UnityEngine;

public class GolfAudioModel : AudioModel {

    public AudioSource buttonTapped;

    public AudioSource[] scoreStreaks;
    public AudioSource[] scoreBonuses;

    public AudioSource[] ballBouncedSM;
    public AudioSource[] ballBouncedMD;
    public AudioSource[] ballBouncedLG;
    public AudioSource ballShotStreak;
    public AudioSource[] ballShot;

    /// <summary>
    /// PlayMusic with an array picks a random entry when it has several and plays the only entry
    /// otherwise.
    /// </summary>
    public AudioSource[] music;

    public AudioSource clubPull;
    public AudioSource clubAdjust;
    public AudioSource clubRelease;
    public AudioSource clubAimTightened;
    public AudioSource clubAimLoosened;

    public AudioSource tooCloseGroan;
    public AudioSource ballReadyFirst;
    public AudioSource ballReady;
    public AudioSource outOfBounds;

    public AudioSource ballInHoleOne;
    public AudioSource ballInHole;

    public AudioSource ballInFlight;
    public AudioSource ballRolling;

    public AudioSource ballInFlightStreak;

    public AudioSource ballRollingStreak;

    public AudioSource levelTransitionStreak;
    public AudioSource levelTransition;
    public AudioSource lowerFlag;
    public AudioSource raiseTee;

    public AudioSource gameDoneTimeout;
    public AudioSource gameDoneNoMoves;
    public AudioSource gameDoneComplete;
    public AudioSource gameDoneManual;
}
