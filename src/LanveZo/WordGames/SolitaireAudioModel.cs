/*
 * Keeps the solitaire game's sound sources in alphabetical order: dealing, drawing, card and stack
 * moves, collisions, help pages and end-of-game states. It declares only fields and no methods.
 */
using UnityEngine;
using Sirenix.OdinInspector;


namespace LanveZo.WordGames {
	public class SolitaireAudioModel : AudioModel {

		public AudioSource deckDealt;
		public AudioSource draw3;
		public AudioSource draw3Undo;
		public AudioSource dropCard;
		public AudioSource dropStack;
		public AudioSource endgameHide;
		public AudioSource endgameShow;
		public AudioSource flipCard;
		public AudioSource gameDoneComplete;
		public AudioSource gameDoneManual;
		public AudioSource gameDoneNoMoves;
		public AudioSource gameDoneTimeout;
		public AudioSource helpHide;
		public AudioSource helpNextPage;
		public AudioSource helpShow;
		public AudioSource highlightCard;
		public AudioSource matchCards;
		public AudioSource moveCard;
		public AudioSource moveCollideStart;
		public AudioSource moveCollideReturn;
		public AudioSource moveCollideHit;
		public AudioSource moveStack;
		public AudioSource moveToFoundation;
		/// <summary>
		/// music is the only array field here, so it is the one cue that can hold several sources,
		/// and choosing an element is left to the caller.
		/// </summary>
		public AudioSource[] music;
		public AudioSource pairCards;
		public AudioSource pickupCard;
		public AudioSource placeCard;
		public AudioSource placeStack;
		public AudioSource redrawWaste;
		public AudioSource rejectMove;
		public AudioSource selectCard;
		public AudioSource shakeCard;
		public AudioSource throwCard;
	}
}
