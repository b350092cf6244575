/*
 * Holds the WordMatch game's sound sources for pregame tips and countdown, invalid drops and
 * layouts, word scoring, and end-of-game states. The tile spawn cues are split into one field per
 * spawn kind.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class WordMatchAudioModel : AudioModel {
		public AudioSource buttonTapped;
		public AudioSource[] music;

		//Pregame
		public AudioSource[] pregameTips;
		public AudioSource pregameTimeStart;
		public AudioSource[] pregameTime5s;

		public AudioSource dropTileInvalid;
		public AudioSource startTilePlaced;

		public AudioSource errorInvalidWord;
		public AudioSource errorInvalidLayout;

		public AudioSource[] roundStarting;
		public AudioSource submitWords;

		public AudioSource[] wordScore;
		public AudioSource wordFail;

		/// <summary>
		/// The tile cues here are single sources, unlike the arrays used for pregame, round,
		/// word-score and bonus cues.
		/// </summary>
		public AudioSource tileDropBoard;
		public AudioSource tileHighlight;
		public AudioSource tileSpawnBonus;
		public AudioSource tileSpawnDL;
		public AudioSource tileSpawnDW;
		public AudioSource tileSpawnTL;
		public AudioSource tileSpawnTW;
		public AudioSource tileSpawn;

		public AudioSource[] scoreBonuses;

		//WinUI
		public AudioSource gameDoneTimeout;
		public AudioSource gameDoneNoMoves;
		public AudioSource gameDoneComplete;
		public AudioSource gameDoneManual;
	}
}
