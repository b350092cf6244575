/*
 * Holds the Pipe game's sound sources for buttons, flow, shape placement and filling, scoring,
 * goal bonuses, round intros and end-of-game states. It declares fields only and inherits all
 * playback from AudioModel.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class PipeAudioModel : AudioModel {
		public AudioSource buttonTapped;
		public AudioSource buttonTappedFFWDGo;
		public AudioSource buttonTappedFFWDStop;
		public AudioSource[] music;
		public AudioSource flowBegins;
		public AudioSource flowPathClosed;
		public AudioSource cantPlace;

		/// <summary>
		/// Array fields such as shapeAppear, shapeFill and shapeExplode hold several sources for
		/// one cue. This class has no selection logic, so the caller picks the element.
		/// </summary>
		public AudioSource[] shapeAppear;
		public AudioSource shapeFillGoal;
		public AudioSource[] shapeFill;
		public AudioSource enterBonusShape;
		public AudioSource[] shapeBonus;
		public AudioSource[] shapeSpill;
		public AudioSource[] shapeExplode;
		public AudioSource shapeDropped;
		public AudioSource shapePlaced;
		public AudioSource shapePlacedStart;
		public AudioSource shapePlacedEnd;
		public AudioSource shapePickup;
		public AudioSource shapeFillLoop;

		public AudioSource[] scoreStreaks;
		public AudioSource[] scoreBonuses;

		public AudioSource goalBonus;
		public AudioSource goalBonusFlipToCounter;
		public AudioSource goalBonusCashIn;
		public AudioSource goalBonusPerfectFit;
		public float goalBonusCounterDelay = 1;

		public AudioSource roundIntroShow;
		public AudioSource[] roundIntroLine;
		public AudioSource roundIntroHide;

		public AudioSource timesUp;
		public AudioSource gameDoneTimeout;
		public AudioSource gameDoneNoMoves;
		public AudioSource gameDoneComplete;
		public AudioSource gameDoneManual;

		public AudioSource[] timeStartingIn;
	}
}
