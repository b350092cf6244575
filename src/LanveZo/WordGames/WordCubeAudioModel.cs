/*
 * Stores the WordCube game's sound sources for pregame tips and countdown, rack and board tile
 * handling, blank-tile and swap dialogs, word scoring and errors, and end-of-game states. It
 * shares the pregame, error, round, word-score, bonus and end-of-game field names with
 * WordMatchAudioModel, but the two are separate classes, so a change to one does not reach the
 * other.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class WordCubeAudioModel : AudioModel {
		public AudioSource buttonTapped;
		public AudioSource[] music;

		//Pregame
		public AudioSource[] pregameTips;
		public AudioSource pregameTimeStart;
		public AudioSource[] pregameTime5s;

		//Rack & Board
		public AudioSource dropTileInvalid;
		public AudioSource startTilePlaced;

		public AudioSource errorInvalidWord;
		public AudioSource errorInvalidLayout;

		public AudioSource[] roundStarting;
		public AudioSource submitWords;

		public AudioSource[] wordScore;
		public AudioSource wordFail;

		public AudioSource tileSpawnRack;
		public AudioSource tileSpawnRackBonus;
		public AudioSource tilePickup;
		public AudioSource tileDropRack;
		public AudioSource tileDropBoard;
		public AudioSource tileDropSwapper;
		public AudioSource tileSlideOnRack;
		public AudioSource tileDropSwapBoard;
		public AudioSource tileDropSwapRackToBoard;
		/// <summary>
		/// tileRecall is an array, unlike the other tile cues, so several sources can back the
		/// recall action.
		/// </summary>
		public AudioSource[] tileRecall;

		public AudioSource blankTileOpen;
		public AudioSource blankTileKeyboardTap;
		public AudioSource blankTileDone;
		public AudioSource blankTileCancel;

		public AudioSource tileShuffle;
		public AudioSource tileSwapOpen;
		public AudioSource tileSwapDone;
		public AudioSource tileSwapCancel;

		public AudioSource[] scoreBonuses;

		//WinUI
		public AudioSource gameDoneTimeout;
		public AudioSource gameDoneNoMoves;
		public AudioSource gameDoneComplete;
		public AudioSource gameDoneManual;
	}
}
