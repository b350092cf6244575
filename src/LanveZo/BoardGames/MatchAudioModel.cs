/*
 * Holds the match-board game's sound sources in Odin Inspector foldouts and adds playback helpers
 * on top of AudioModel. PlayButNotTooMuch limits how often each AudioSource can play, using the
 * timestamps kept in lastPlayed, and resetTileLandTime clears those timestamps. getSampleForTile
 * maps a tile model to a sound through two parallel arrays. swapMusic replaces the inherited
 * activeMusic track, calling StopMusic on the old track and Anims.fadeIn on the new one.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;


namespace LanveZo.BoardGames {
	public class MatchAudioModel : AudioModel {
		public AudioSource buttonTapped;


		[FoldoutGroup( "Music" )]
		public AudioSource pregameMusic;
		[FoldoutGroup( "Music" )]
		public AudioSource music;


		/// <summary>
		/// Minimum gap, in Time.timeSinceLevelLoad seconds, that PlayButNotTooMuch needs between
		/// two plays of the same source; 0.05 allows about 20 plays a second per source.
		/// </summary>
		[FoldoutGroup( "Tiles" )]
		public float notTooMuchTime = 0.05f;

		[FoldoutGroup( "Tiles" )]
		public AudioSource tileLanded;
		[FoldoutGroup( "Tiles" )]
		public AudioSource tileSwap;
		[FoldoutGroup( "Tiles" )]
		public AudioSource tileSwapFail;
		[FoldoutGroup( "Tiles" )]
		public AudioSource match3;
		[FoldoutGroup( "Tiles" )]
		public AudioSource match3Cascade;
		/// <summary>
		/// Paired with tileSpecificSounds by index: getSampleForTile returns tileSpecificSounds[i]
		/// for the model found at index i, so the sounds array must be at least as long as this
		/// one.
		/// </summary>
		[HorizontalGroup( "Tiles/TileSounds", 0.5f )]
		public MatchShapeModel[] tileSpecificModels;
		[HorizontalGroup( "Tiles/TileSounds", 0.5f )]
		public AudioSource[] tileSpecificSounds;


		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupCreateRocket;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupCreateBomb;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupCreateSpin;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerRocket;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupStartBomb;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerBomb;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerSpin;
		//combos
		[FoldoutGroup( "Powerups" ), Title( "Combos" )]
		public AudioSource comboScoreRocketDouble;
		[FoldoutGroup( "Powerups" )]
		public AudioSource comboScoreRocketTriple;
		[FoldoutGroup( "Powerups" )]
		public AudioSource comboScoreBombDouble;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerRocketDouble;
		[FoldoutGroup( "Powerups" )]
		public AudioSource poweruStartRocketTriple;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerRocketTriple;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupStartBombDouble;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerBombDouble;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerSpinRocket;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerSpinBomb;
		[FoldoutGroup( "Powerups" )]
		public AudioSource powerupTriggerSpinSpin;


		[FoldoutGroup( "Objectives" )]
		public AudioSource objectiveOverlayPop;
		[FoldoutGroup( "Objectives" )]
		public AudioSource objectiveTileSpawned;
		[FoldoutGroup( "Objectives" )]
		public AudioSource objectiveCreeperCreep;
		[FoldoutGroup( "Objectives" )]
		public AudioSource objectiveIceCrack;
		[FoldoutGroup( "Objectives" )]
		public AudioSource objectivePowerupDamageHit;


		[FoldoutGroup( "Goals" )]
		public AudioSource goalAdvance;
		[FoldoutGroup( "Goals" )]
		public AudioSource goalComplete;
		[FoldoutGroup( "Goals" )]
		public AudioSource goalCompleteAll;
		[FoldoutGroup( "Goals" )]
		public AudioSource moveBonus;
		
		[FoldoutGroup( "Goals" ), Title( "End Conditions" )]
		public AudioSource timesUp;
		[FoldoutGroup( "Goals" )]
		public AudioSource gameDoneTimeout;
		[FoldoutGroup( "Goals" )]
		public AudioSource gameDoneNoMoves;
		[FoldoutGroup( "Goals" )]
		public AudioSource gameDoneComplete;
		[FoldoutGroup( "Goals" )]
		public AudioSource gameDoneManual;
		[FoldoutGroup( "Warnings" )]
		public AudioSource warnMoves10;
		[FoldoutGroup( "Warnings" )]
		public AudioSource warnMoves5;
		[FoldoutGroup( "Warnings" )]
		public AudioSource warnMoves3;
		[FoldoutGroup( "Warnings" )]
		public AudioSource warnMoves2;
		[FoldoutGroup( "Warnings" )]
		public AudioSource warnMoves1;




		/// <summary>
		/// Last accepted play time for each source; rejected calls leave it unchanged, so the gap
		/// is counted from the last sound that actually played.
		/// </summary>
		Dictionary<AudioSource, float> lastPlayed = new Dictionary<AudioSource, float>();


		/// <summary>
		/// Empties the record for every source, not only tile landings, so each throttled sound can
		/// play on its next call.
		/// </summary>
		public void resetTileLandTime(){
			lastPlayed.Clear();
		}


		/// <summary>
		/// With a 0.05 gap: if a source played at 1.00, a call at 1.03 is dropped, and a call at
		/// 1.06 plays and stores 1.06. A source seen for the first time starts at 0f. src must not
		/// be null, because Dictionary rejects null keys. randomize chooses PlayRandomPitch over
		/// Play.
		/// </summary>
		public void PlayButNotTooMuch( AudioSource src, bool randomize = true ) {
			if(!lastPlayed.ContainsKey( src )) {
				lastPlayed.Add( src, 0f );
			}

			float current = Time.timeSinceLevelLoad;
			float last = lastPlayed[src];
			if( current - last >= notTooMuchTime ) {
				lastPlayed[src] = current;
				if( randomize ) {
					PlayRandomPitch( src );
				}
				else {
					Play( src );
				}
			}
		}


		/// <summary>
		/// Linear search with == over tileSpecificModels; returns null when the tile has no entry,
		/// so callers must handle a missing sound.
		/// </summary>
		public AudioSource getSampleForTile( MatchShapeModel tile ) {
			int n = tileSpecificModels.Length;
			for(int i = 0; i < n; i++) {
				if(tileSpecificModels[i] == tile) {
					return tileSpecificSounds[i];
				}
			}
			return null;
		}


		public void swapMusic( AudioSource src ) {
			// A null request, or a request for the track that is already active, does nothing, so
			// the current music is never restarted.
			if(src == null || src == activeMusic) { return; }

			if(activeMusic != null && activeMusic != src) {
				StopMusic( activeMusic );
			}
			// The new track is recorded and its base volume applied even when music is disabled or
			// musicVolume is zero; in that case it is just not started.
			activeMusic = src;
			applyBaseVolume( activeMusic, musicVolume );
			if( musicEnabled && musicVolume > 0 ) {
				if(debugSounds) { Debug.LogFormat( "Swapping to Music Clip: {0}", src ); }
				StartCoroutine( Anims.fadeIn( activeMusic, musicVolume, musicFadeIn ) );
				activeMusic.Play();
			}
		}
	}
}
