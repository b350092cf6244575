/*
 * Stores sound sources for the round intro's transitions, score entry and counting, round spin and
 * number, and topic and bonus titles.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class RoundIntroAudioModel : AudioModel {
		public AudioSource transitionFromGame;
		public AudioSource transitionToGame;

		public AudioSource scoreEntry;
		public AudioSource scoreCounting;

		public AudioSource roundSpin;
		public AudioSource roundNumber;

		public AudioSource topicShow;
		public AudioSource topicTitle;
		public AudioSource topicSubtitle;

		public AudioSource bonusTitle;
		public AudioSource bonusSubtitle;
	}
}
