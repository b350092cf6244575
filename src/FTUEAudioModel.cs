/*
 * Tutorial sound set: inspector-assigned sources for page changes, help popups and staged reveals.
 */
using UnityEngine;

public class FTUEAudioModel : AudioModel {

    public AudioSource pageChanged;
    public AudioSource helpShown;
    public AudioSource helpHide;
    public AudioSource revealIcon;
    public AudioSource revealName;
    public AudioSource revealText;
    public AudioSource revealButton;

}
