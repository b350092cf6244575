/*
 * Holds trivia sound sources for topic and question reveals, answer picks, the three music tracks,
 * and the combo and strike panels.
 */
using UnityEngine;
using Sirenix.OdinInspector;


namespace LanveZo.WordGames {
	public class TriviaAudioModel : AudioModel {
		public AudioSource topicReveal;

		public AudioSource questionReveal;
		/// <summary>
		/// optionReveal1 to optionReveal5 are five separate fields rather than an array, so the
		/// caller must pick the field for each option slot itself.
		/// </summary>
		public AudioSource optionReveal1;
		public AudioSource optionReveal2;
		public AudioSource optionReveal3;
		public AudioSource optionReveal4;
		public AudioSource optionReveal5;
		public AudioSource pickRight;
		public AudioSource pickWrong;
		public AudioSource pickReveal;

		public AudioSource musicDefault;
		public AudioSource musicBlitz;
		public AudioSource musicBonus;

		public AudioSource comboPanel;
		public AudioSource comboTime;
		public AudioSource comboMultiplier;
		public AudioSource comboScore;
		public AudioSource strikePanel;
		public AudioSource strikeAppear;
	}
}
