/*
 * Fills a tip panel with a goal icon, a title and a description. The main show overload looks up
 * the subgoal at index which in goalInst.model.subgoals and picks fixed text by the subgoal's
 * type, refining it by the tile model's flags for tile goals and by powerupType for powerup goals;
 * the other overload just writes given strings. Any combination the switches don't cover leaves
 * both strings empty, so the labels are cleared rather than keeping old text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MatchSubgoalTipView : MonoBehaviour
{
	public Image goalIcon;
	public TMP_Text labelGoal;
	public TMP_Text labelDesc;
	
	public void hide()
	{
		gameObject.Deactivate();
	}
	
	/// <summary>
	/// which must be a valid index into the goal model's subgoals. tileModel may be null;
	/// powerupType is only read for the two powerup goal types.
	/// </summary>
	public void show(MatchGoalInstance goalInst, int which, MatchShapeModel tileModel, MatchShapeModel.PowerupType powerupType, Sprite goalSprite)
	{
		gameObject.Activate();
		goalIcon.sprite = goalSprite;
		MatchGoalModel.SubGoal sgm = goalInst.model.subgoals[which];
		string title = string.Empty;
		string desc = string.Empty;
		switch (sgm.type)
		{
			case MatchGoalModel.Type.CollectRandomTile:
			case MatchGoalModel.Type.CollectSpecificTile:
			{
				// Flags are tested in order and the first match wins: popAtBottom, willCreep,
				// powerupDamageOnly, a non-null spawnOnDamage, then damage-only tiles that cannot
				// merge. A tile with both willCreep and powerupDamageOnly gets the spread text.
				if (tileModel != null)
				{
					title = tileModel.title;
					if (tileModel.popAtBottom)
					{
						// pop
						desc = "Get to the bottom of the board to collect.";
					}
					else if (tileModel.willCreep)
					{
						desc = "Match tiles next to these before they spread.";
					}
					else if (tileModel.powerupDamageOnly)
					{
						if (tileModel.swapOnDamage)
						{
							desc = "Hit with powerups to open, then match tiles next to them.";
						}
						else
						{
							desc = "Hit these with powerups to damage them.";
						}
					}
					else if (tileModel.spawnOnDamage != null)
					{
						desc = "Activate these by matching other tiles next to them.";
					}
					else if (tileModel.canDamage == true && tileModel.canMerge == false)
					{
						desc = "Collect tiles by matching other tiles next to them.";
					}
					else
					{
						desc = "Collect the tiles by matching them together.";
					}
				}
				else
				{
					// With no tile model the goal is treated as plain matching.
					title = "Match 3";
					desc = "Collect the tiles by matching them together.";
				}
				break;
			}
			case MatchGoalModel.Type.PowerupClass:
			{
				// Only Bomb, RocketX and Spinner have text here; any other powerup type leaves
				// title and description empty.
				switch (powerupType)
				{
					case MatchShapeModel.PowerupType.Bomb:
					{
						title = "Bombs";
						desc = "Collect any Bomb powerups.";
						break;
					}
					case MatchShapeModel.PowerupType.RocketX:
					{
						title = "Rockets";
						desc = "Collect any Rocket powerups.";
						break;
					}
					case MatchShapeModel.PowerupType.Spinner:
					{
						title = "Spinners";
						desc = "Collect any Spinner powerups.";
						break;
					}
				}
				break;
			}
			case MatchGoalModel.Type.Powerup:
			{
				switch (powerupType)
				{
					case MatchShapeModel.PowerupType.Bomb:
					{
						title = "Bomb";
						desc = "Combine 2 runs to make a Bomb.";
						break;
					}
					case MatchShapeModel.PowerupType.DoubleBomb:
					{
						title = "Double Bomb";
						desc = "Combine 2 Bomb powerups.";
						break;
					}
					// Both rocket directions share the Bolt text.
					case MatchShapeModel.PowerupType.RocketX:
					case MatchShapeModel.PowerupType.RocketY:
					{
						title = "Bolt";
						desc = "Combine 4 tiles to make a Lightning Bolt.";
						break;
					}
					case MatchShapeModel.PowerupType.RocketDouble:
					{
						title = "Double Bolt";
						desc = "Combine 2 Lightning Bolts.";
						break;
					}
					case MatchShapeModel.PowerupType.RocketTriple:
					{
						title = "Triple Bolt";
						desc = "Combine a Lightning Bolt with a Bomb.";
						break;
					}
					case MatchShapeModel.PowerupType.Spinner:
					{
						title = "Atom";
						desc = "Combine 5 tiles in a row to make an Atom.";
						break;
					}
					case MatchShapeModel.PowerupType.SpinnerRocket:
					{
						title = "Atom + Lightning";
						desc = "Combine an Atom with a Lightning Bolt.";
						break;
					}
					case MatchShapeModel.PowerupType.SpinnerBomb:
					{
						title = "Atom + Bomb";
						desc = "Combine an Atom with a Bomb.";
						break;
					}
					case MatchShapeModel.PowerupType.DoubleSpinner:
					{
						title = "Double Atom";
						desc = "Combine 2 Atom powerups.";
						break;
					}
				}
				break;
			}
			case MatchGoalModel.Type.BreakAny:
			{
				// The tile's own title when given, otherwise a fixed default; the description is
				// the same either way.
				if (tileModel != null)
				{
					title = tileModel.title;
				}
				else
				{
					title = "Pop";
				}
				desc = "Collect tiles by matching other tiles next to them.";
				break;
			}
			case MatchGoalModel.Type.BreakOverlay:
			{
				if (tileModel != null)
				{
					title = tileModel.title;
				}
				else
				{
					title = "Bubbles";
				}
				desc = "Collect these by matching tiles inside of them.";
				break;
			}
			case MatchGoalModel.Type.SpawnTile:
			{
				// Fixed text; tileModel and powerupType are not read for this type.
				title = "Coin Purse";
				desc = "Match tiles next to these to spawn a coin";
				break;
			}
		}
		
		labelGoal.text = title;
		labelDesc.text = desc;
	}	
	
	/// <summary>
	/// Shows the panel with caller-supplied text, bypassing the subgoal lookup.
	/// </summary>
	public void show(Sprite goalSprite, string title, string text)
	{
		gameObject.Activate();
		goalIcon.sprite = goalSprite;
		labelGoal.text = title;
		labelDesc.text = text;
	}
}
