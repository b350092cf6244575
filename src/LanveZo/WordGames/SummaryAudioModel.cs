/*
 * Holds sound sources for each kind of row on the score summary, the cleared and not-cleared
 * bubble cues, the old and new high-score rows, and score submission.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class SummaryAudioModel : AudioModel {
		public AudioSource titleRow;

		public AudioSource baseScoreRow;
		public AudioSource bonusRow;
		public AudioSource timeRow;
		public AudioSource bubbleCleared;
		public AudioSource bubbleNotCleared;
		public AudioSource finalScoreRow;
		public AudioSource separatorRow;

		public AudioSource highScoreRowOld;
		public AudioSource highScoreRowNew;

		public AudioSource topWordRow;

		public AudioSource scoreSubmit;
	}
}
