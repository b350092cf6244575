/*
 * Builds and plays the pre-match explainer cards for a level's goals. registerGoal maps each goal
 * to one prefab and label, spawns that card hidden under this object, and records it in allViews.
 * The card also goes into activeViews while the label's PlayerPrefs seen count is below
 * timesToShow. shouldShow and showNext then walk one of the two lists through the shared
 * currentView cursor: each card fades in, holds, then fades out. skip cuts the hold short, and
 * clearViews empties both lists before a new set is registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class MatchPregameMechanicExplainerView : MonoBehaviour
{
	[FoldoutGroup("Refs")]
	public Button closeButton;
	
	[FoldoutGroup("Prefabs")]
	public GameObject prefabMatch3;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabPop1;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabPop2;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabCrate;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabCreeper;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabDigger;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabSpawner;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabPupop;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabPupd;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabBubble;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabBolt;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabBoltDouble;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabBoltBomb;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabBomb;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabBombDouble;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabAtom;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabAtomBolt;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabAtomBomb;
	[FoldoutGroup("Prefabs")]
	public GameObject prefabAtomAtom;

	[FoldoutGroup("Animation")]
	public float fadeInTime = 0.333f;
	[FoldoutGroup("Animation")]
	public float fadeOutTime = 0.2f;
	[FoldoutGroup("Animation")]
	public float showDelay = 10f;
	[FoldoutGroup("Animation")]
	public string animStartState = String.Empty;
	[FoldoutGroup("Animation")]
	public string animEndTrigger = String.Empty;
		
	private GameObject activeMechanicView;
	private string activeMechanicLabel = String.Empty;
	/// <summary>
	/// Per-label cap: with 1, a card joins activeViews only on the first registration ever counted
	/// for its label.
	/// </summary>
	private int timesToShow = 1;
	private bool skipRequested;
	private float showDelayRemain = 1f;
	
	/// <summary>
	/// Subset of allViews in registration order, holding only cards whose label is under
	/// timesToShow; the Match3 card is never added.
	/// </summary>
	private List<GameObject> activeViews = new List<GameObject>();
	private List<GameObject> allViews = new List<GameObject>();

	private bool hasMatch3;
	/// <summary>
	/// Cursor into whichever list showNext plays; it moves forward after each finished card and is
	/// rewound by resetViews and clearViews.
	/// </summary>
	private int currentView;
	
	public void clearViews()
	{
		// Calls Deactivate on each spawned card before forgetting it, and clears hasMatch3 so a
		// later registration can add the Match3 card again.
		for (int i = 0; i < allViews.Count; i++)
		{
			allViews[i].Deactivate();
		}

		allViews.Clear();
		activeViews.Clear();
		currentView = 0;
		hasMatch3 = false;
	}

	public void resetViews()
	{
		// Rewinds only the cursor and keeps the registered cards, so the same sequence can play
		// again.
		currentView = 0;
	}
	
	public void registerGoal(MatchGoalModel.Type type, MatchShapeModel.PowerupType powerupType, MatchShapeModel tileModel)
	{
		GameObject prefabView = null;
		bool isMatch3 = false;
		// Goal types or powerups not listed here leave prefabView null, so no card is spawned for
		// them.
		switch (type)
		{
			case MatchGoalModel.Type.BreakOverlay:
				prefabView = prefabBubble;
				activeMechanicLabel = "Bubble";
				break;
			case MatchGoalModel.Type.PowerupClass:
			{
				// Collapses the specific powerup to its class, so both RocketX and RocketY show
				// the Bolt card.
				MatchShapeModel.PowerupClassType powerupClass = (MatchShapeModel.PowerupClassType)MatchShapeModel.PowerupClass(powerupType, false);
				switch (powerupClass)
				{
					case MatchShapeModel.PowerupClassType.Rocket:
						prefabView = prefabBolt;
						activeMechanicLabel = "Bolt";
						break;
					case MatchShapeModel.PowerupClassType.Bomb:
						prefabView = prefabBomb;
						activeMechanicLabel = "Bomb";
						break;
					case MatchShapeModel.PowerupClassType.Spinner:
						prefabView = prefabAtom;
						activeMechanicLabel = "Atom";
						break;
				}
				break;
			}
			case MatchGoalModel.Type.Powerup:
				switch (powerupType)
				{
					case MatchShapeModel.PowerupType.RocketX:
						prefabView = prefabBolt;
						activeMechanicLabel = "Bolt";
						break;
					case MatchShapeModel.PowerupType.RocketY:
						prefabView = prefabBolt;
						activeMechanicLabel = "Bolt";
						break;
					case MatchShapeModel.PowerupType.Bomb:
						prefabView = prefabBomb;
						activeMechanicLabel = "Bomb";
						break;
					case MatchShapeModel.PowerupType.Spinner:
						prefabView = prefabAtom;
						activeMechanicLabel = "Atom";
						break;
						
					case MatchShapeModel.PowerupType.RocketDouble:
						prefabView = prefabBoltDouble;
						activeMechanicLabel = "BoltDouble";
						break;
					case MatchShapeModel.PowerupType.RocketTriple:
						prefabView = prefabBoltBomb;
						activeMechanicLabel = "BoltBomb";
						break;
					case MatchShapeModel.PowerupType.DoubleBomb:
						prefabView = prefabBombDouble;
						activeMechanicLabel = "BombDouble";
						break;
					case MatchShapeModel.PowerupType.SpinnerRocket:
						prefabView = prefabAtomBolt;
						activeMechanicLabel = "AtomBolt";
						break;
					case MatchShapeModel.PowerupType.SpinnerBomb:
						prefabView = prefabAtomBomb;
						activeMechanicLabel = "AtomBomb";
						break;
					case MatchShapeModel.PowerupType.DoubleSpinner:
						prefabView = prefabAtomAtom;
						activeMechanicLabel = "AtomDouble";
						break;
				}
				break;
			case MatchGoalModel.Type.SpawnTile:
				prefabView = prefabSpawner;
				activeMechanicLabel = "Spawn";
				break;
			// Tile properties are tested in a fixed priority, so a tile that both pops at the
			// bottom and creeps gets only the Digger card.
			default:
				if (tileModel.popAtBottom)
				{
					prefabView = prefabDigger;
					activeMechanicLabel = "MicDrop";
				}
				else if (tileModel.willCreep)
				{
					prefabView = prefabCreeper;
					activeMechanicLabel = "Fire";
				}
				else if (tileModel.powerupDamageOnly)
				{
					if (tileModel.swapOnDamage != null)
					{
						prefabView = prefabPupop;
						activeMechanicLabel = "Pupop";
					}
					else
					{
						prefabView = prefabPupd;
						activeMechanicLabel = "Pupd";
					}
				}
				else if (tileModel.spawnOnDamage != null)
				{
					prefabView = prefabSpawner;
					activeMechanicLabel = "Spawn";
				}
				else if (tileModel.canDamage && !tileModel.canMerge)
				{
					// Among damageable tiles that cannot merge, one hit to break gives Pop2,
					// immovable tiles give the crate card, and the rest give Pop1.
					if (tileModel.hitsToBreak == 1)
					{
						prefabView = prefabPop2;
						activeMechanicLabel = "Pop2";
					}
					else if (tileModel.canMove == false)
					{
						prefabView = prefabCrate;
						activeMechanicLabel = "Ghost";
					}
					else
					{
						prefabView = prefabPop1;
						activeMechanicLabel = "Pop1";
					}
				}
				else if (!hasMatch3 && allViews.Count < 1)
				{
					hasMatch3 = true;
					prefabView = prefabMatch3;
					activeMechanicLabel = "Match3";
					isMatch3 = true;
				}
				break;
		}

		if (prefabView != null)
		{
			GameObject viewObject = MatchTileSpawner.instance.spawnEffect(prefabView);
			viewObject.transform.SetParent(transform);
			allViews.Add(viewObject);
			viewObject.Deactivate();
			// isMatch3 is tested first, so the Match3 card never reaches shouldShowTimes and never
			// bumps a seen counter.
			if (!isMatch3 && shouldShowTimes(activeMechanicLabel))
			{
				activeViews.Add(viewObject);
			}
		}
	}

	private bool shouldShowTimes(string suffix)
	{
		// Reads and increments this label's PlayerPrefs counter on every call, so a registration
		// counts as seen even if the card is never played. With timesToShow 1, the first call
		// reads 0 and returns true, and the second reads 1 and returns false.
		string key = "MIX_MEX_SEEN_" + suffix;
		int timesSeen = PlayerPrefs.GetInt(key, 0);
		PlayerPrefs.SetInt(key, timesSeen + 1);
		return timesSeen < timesToShow;
	}

	public bool shouldShow(bool activeOnly)
	{
		// True while the chosen list still has a card at currentView; pass the same activeOnly to
		// showNext, since both index currentView.
		if (activeOnly)
		{
			if (activeViews.Count > currentView)
			{
				return true;
			}
		}
		else if (allViews.Count > currentView)
		{
			return true;
		}

		return false;
	}
	
	public IEnumerator showNext(bool activeOnly)
	{
		skipRequested = false;
		// Needs shouldShow(activeOnly) to be true, otherwise the list indexer throws
		// ArgumentOutOfRangeException.
		GameObject go = activeOnly ? activeViews[currentView] : allViews[currentView];
		go.Activate();
		Button[] buttons = go.GetComponentsInChildren<Button>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			// Assigns the close button's event object itself, so every button in the card fires
			// the close button's listeners.
			buttons[i].onClick = closeButton.onClick;
		}

		Animator anim = go.GetComponent<Animator>();
		if (anim != null && animStartState != string.Empty)
		{
			if (animEndTrigger != string.Empty)
			{
				// Clears an end trigger left set from an earlier play, so the animator does not
				// leave the start state at once.
				anim.ResetTrigger(animEndTrigger);
			}
			anim.Play(animStartState);
		}
		yield return Anims.fadeIn(go, fadeInTime);

		// A skip during fade-in leaves showDelayRemain at 0, so the hold is skipped entirely.
		if (!skipRequested)
		{
			showDelayRemain = showDelay;
		}
		while (showDelayRemain > 0f)
		{
			// Only the active list counts the hold down; when playing allViews the card stays
			// until skip is called.
			if (activeOnly)
			{
				showDelayRemain -= Time.deltaTime;
			}
			yield return null;
		}
		
		if (anim != null && animEndTrigger != string.Empty)
		{
			anim.SetTrigger(animEndTrigger);
		}

		yield return Anims.fadeOut(go, fadeOutTime);
		go.Deactivate();
		currentView++;
	}

	public void skip()
	{
		// Ends the current hold on the next frame; if this runs during fade-in, skipRequested
		// keeps showNext from restarting the hold.
		showDelayRemain = 0f;
		skipRequested = true;
	}
}
