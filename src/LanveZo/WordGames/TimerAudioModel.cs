/*
 * Sound sources for timer warnings at several remaining times, plus a score counting loop and
 * bonus-to-score cues.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class TimerAudioModel : AudioModel {
		public AudioSource timeWarnMinutes;
		public AudioSource timeWarnMinute1;
		public AudioSource timeWarn30s;
		public AudioSource timeWarn10s;

		public AudioSource scoreCountingLoop;
		public AudioSource[] scoreBonusToScore;
	}
}
