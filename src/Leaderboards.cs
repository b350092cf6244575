/*
 * Lazily creates one shared instance; recordScore takes a score and checks whether the local
 * platform user is authenticated.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class Leaderboards {

	private static Leaderboards instance;
	public static Leaderboards Instance { 
		get { 
			if ( instance == null){
				instance = new Leaderboards();
			}
			return instance;
		}
	}

	public void recordScore(int score) {

        if (Social.localUser.authenticated) {
		}
	}	

}
