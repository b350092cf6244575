/*
 * Stores the Threesq game's sound sources for buttons, music, tile spawning and merging, board
 * slides, failed placement and end-of-game states. The spawn, merge and music cues are arrays, so
 * several sources can back one event.
 */
using UnityEngine;


namespace LanveZo.WordGames {
	public class ThreesqAudioModel : AudioModel {
		public AudioSource buttonTapped;
		public AudioSource[] music;

		public AudioSource[] tileSpawnedSide;
		public AudioSource[] tileSpawnedBoard;
		public AudioSource[] tileMerged;

		public AudioSource boardSlideStart;
		public AudioSource boardSlideDrop;
		public AudioSource boardSlideEnd;

		public AudioSource cantPlace;

		public AudioSource gameDoneTimeout;
		public AudioSource gameDoneNoMoves;
		public AudioSource gameDoneComplete;
		public AudioSource gameDoneManual;
	}
}
