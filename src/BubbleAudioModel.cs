/*
 * Bubble shooter sound set: an AudioModel subclass that holds only data. Its inspector-assigned
 * sources cover cannon loading, firing, wall bounces, drops, pops, power-up effects, combo and
 * streak cues, game-end sounds, power-up music and the pregame intro. Pitch, volume and playback
 * all come from the base class methods that callers pass these sources to.
 */
using UnityEngine;

public class BubbleAudioModel : AudioModel {

    public AudioSource buttonTapped;

    public AudioSource loadCannonHopper;
    public AudioSource loadCannonSmall;

    public AudioSource loadCannonBig;
    public int loadCannonBigNumber;

    public AudioSource fireBubble;
    public AudioSource fireBubbleBomb;
    public AudioSource fireBubbleBonus;
    public AudioSource fireBubbleIce;
    public AudioSource fireBubbleRainbow;

    public AudioSource bubbleBounceSide1;
    public AudioSource bubbleBounceSide2;
    public AudioSource bubbleBounceSide3;

    public AudioSource bubbleBounceTop;
    public AudioSource bubbleDrop;

    public AudioSource bubbleDropBonus;
    public AudioSource bubbleDropBomb;
    public AudioSource bubbleDropIce;
    public AudioSource bubbleDropRainbow;

    public AudioSource bubbleStop;

    /// <summary>
    /// Arrays suit the base class array overloads, which pick a random entry or clamp a given index
    /// into range.
    /// </summary>
    public AudioSource[] bubblePops;
    public AudioSource bubblePopBonus;
    public AudioSource bubblePopBomb;
    public AudioSource bubblePopIce;
    public AudioSource bubblePopRainbow;

    public AudioSource[] bubbleColorCollect;
    public AudioSource clearColor;
    public AudioSource comboMeterPass;
    public AudioSource comboMeterFail;
    public AudioSource streakBroken;
    public AudioSource gridAddRow;
    public AudioSource gridFull;

    public AudioSource powerupBombExplode;
    public AudioSource powerupIceSpread;
    public AudioSource powerupRainbowChange;

    public AudioSource[] scoreStreaks;
    public AudioSource[] scoreBonuses;

    public AudioSource gameDoneTimeout;
    public AudioSource gameDoneNoMoves;
    public AudioSource gameDoneComplete;
    public AudioSource gameDoneManual;
    public AudioSource countdownSeconds;

    public AudioSource musicBomb;
    public float musicBombDelay;
    public AudioSource musicIce;
    public float musicIceDelay;
    public AudioSource musicRainbow;
    public float musicRainbowDelay;

    public AudioSource pregameTitle;
    public AudioSource pregameSpin;
    public float pregameDelayBomb;
    public AudioSource pregameBomb;
    public float pregameDelayIce;
    public AudioSource pregameIce;
    public float pregameDelayRainbow;
    public AudioSource pregameRainbow;
    public AudioSource pregameShow;
    public AudioSource pregameHide;
}
