/*
 * Home screen sound set: inspector-assigned sources for reveal and spin effects, button cues,
 * music and time-of-day sounds.
 */
using UnityEngine;

public class HomeAudioModel : AudioModel {

    public AudioSource bubbleReveal;
    public AudioSource cubeSpin;
    public AudioSource cubeSpinDone;

    public AudioSource buttonShow;
    public AudioSource buttonTap;

    public AudioSource music;
    public AudioSource timeOfDay;
    public AudioSource timeOfDayNight;
}
