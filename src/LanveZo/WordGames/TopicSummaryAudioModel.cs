/*
 * Sound sources for moving default, blitz, bonus and ban topics to the summary, showing topic
 * names, and animating topics out.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class TopicSummaryAudioModel : AudioModel {
		public AudioSource topicDefaultMoveToSummary;
		public AudioSource topicBlitzMoveToSummary;
		public AudioSource topicBonusMoveToSummary;
		public AudioSource topicDefaultShowName;

		public AudioSource topicBanMoveToSummary;
		public AudioSource topicBanShowName;

		public AudioSource topicAnimateOut;
	}
}
