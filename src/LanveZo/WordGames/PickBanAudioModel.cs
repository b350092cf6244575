/*
 * Stores the PickBan screen's sound sources for help pages, music tracks, topic handling and the
 * play button, together with a topicShowDelay number.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class PickBanAudioModel : AudioModel {
		public AudioSource helpShow;
		public AudioSource helpHide;
		public AudioSource helpPageChanged;
		public AudioSource[] music;


		public float topicShowDelay = 0;
		public AudioSource topicShow;
		public AudioSource topicPickup;
		public AudioSource topicDrop;
		public AudioSource topicPlace;

		public AudioSource playBtn;
	}
}
