/*
 * Picks a goal from a list of goal assets, either the first one or a random one filtered by each
 * goal's multi-entry and easy-mode flags; an empty list yields null.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "Match Goal Model Set", menuName = "Tether/Match/New Goal Set")]
public class MatchGoalModelSet : ScriptableObject
{
	[HorizontalGroup("Goals", 0.75f)]
	public MatchGoalModel[] goals;

	public MatchGoalModel firstGoal()
	{
		if( goals.Length == 0 ) return null;
		return goals[0];
	}

	bool isValidBoard( MatchGoalModel goal, bool isMultiEntry, bool isEasyMode )
	{
		// Multi-entry takes precedence, so when both flags are set only allowMultiEntry is
		// checked.
		if( isMultiEntry ) return goal.allowMultiEntry;
		if( isEasyMode ) return goal.allowEasyMode;
		return true;
	}

	public MatchGoalModel randomGoal( bool isMultiEntry, bool isEasyMode )
	{
		int ri = 0;
		int count = goals.Length;

		if( isMultiEntry || isEasyMode )
		{
			int validBoards = 0;
			for( int i=0; i<count; i++ )
			{
				if( isValidBoard( goals[i], isMultiEntry, isEasyMode ) ) validBoards++;
			}
			if( validBoards > 0 )
			{
                //random number based on size of validboards
				ri = MultiplayerModel.Random.Range( 0, validBoards );
				// The second pass walks to the ri-th valid goal; e.g. with valid, invalid, valid
				// goals and ri 1, the third goal is returned.
				validBoards = 0;
				for( int i=0; i<count; i++ )
				{
					if( isValidBoard( goals[i], isMultiEntry, isEasyMode ) )
					{
						if( validBoards == ri ) return goals[i];
						else validBoards++;
					}
				}
			}
		}
		// Reached when no goal qualifies or neither flag is set, and picks among all goals.
		if( count == 0 ) return null;
		ri = MultiplayerModel.Random.Range( 0, count );
		return goals[ri];
	}
}
