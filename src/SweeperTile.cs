/*
 * Drives one minesweeper tile's state and visuals. Reset binds the signal manager and clears the
 * tile; the spawner calls it for every tile it hands out. SetPressed records the state at press
 * time, and DoAction then flags the tile, reveals it or dismisses its flag, using that record and
 * the grid's flag toggle. Reveal shows the hint number or the bomb and reports the outcome through
 * signals. A bomb count of 9 marks a bomb throughout.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SweeperTile : MonoBehaviour
{
	public Sprite defaultImage;
	public Sprite pressedImage;

	public TMP_Text numberLabel;
	public Image tileImage;
	public Image bombImage;
	public Image flagImage;

	public int col;
	public int row;

	public Color bombTintColor;
	/// <summary>
	/// Indexed by bomb count 0 to 8, so it needs at least nine entries.
	/// </summary>
	public Color[] hintColors;

	public RectTransform mTransform;

	EnumTileState state;

	public EnumTileState State	{ get { return state; }	}
	public bool IsPressed		{ get { return isPressed; } }
	public bool IsFlagged		{ get { return state == EnumTileState.Flagged; } }
	public bool IsRevealed		{ get { return state == EnumTileState.Revealed || state == EnumTileState.Bombed; } }

	public int bombCount;

	private bool isPressed;
	private bool isFlagMode = false;

	private SimpleSignals.SignalManager signalManager;

	/// <summary>
	/// Set to red at 0.15 alpha in Awake; it tints number tiles that a bomb uncovered rather than
	/// the player.
	/// </summary>
	Color bombedTintColor;
	/// <summary>
	/// Captured by SetPressed(true). A flag is dismissed only if the tile was already flagged when
	/// pressed, so the press that places a flag cannot also remove it.
	/// </summary>
	EnumTileState stateWhenPressed;

	private void Awake()
	{
		bombedTintColor = Color.red;
		bombedTintColor.a = 0.15f;
		mTransform = (RectTransform)transform;
		isFlagMode = false;
	}

	public void SetPressed(bool value = true)
	{
		isPressed = value;
		// Releasing resets the record to Default, so SetPressed(false) before DoAction prevents a
		// flag dismissal.
		stateWhenPressed = isPressed ? state : EnumTileState.Default;
		tileImage.sprite = isPressed ? pressedImage : defaultImage;
	}

	public void SetFlagged(bool value = true)
	{
		if(value)
		{
			if(state == EnumTileState.Default)
			{
				SetState(EnumTileState.Flagged);
				flagImage.CrossFadeAlpha(1f, 0f, true);
				signalManager.Invoke<FlagPlacedSignal>(this);
			}
		}
		else
		{
			if(state == EnumTileState.Flagged)
			{
				SetState(EnumTileState.Default);
			}
		}
	}

	public void ShowFlagMode(bool value)
	{
		isFlagMode = value;
		if(isFlagMode)
		{
			if(state == EnumTileState.Default)
			{
				flagImage.gameObject.Activate();
				// A zero-duration fade applies at once, giving unflagged tiles a faint flag
				// preview; only Default tiles change.
				flagImage.CrossFadeAlpha(0.2f, 0f, true);
			}
		}
		else
		{
			if(state == EnumTileState.Default)
			{
				flagImage.gameObject.Deactivate();
				flagImage.CrossFadeAlpha(1f, 0f, true);
			}
		}
	}
	

	public void DoAction()
	{
		// Bombed tiles pass this check but match no case below, so they ignore the action as well.
		if(state == EnumTileState.Revealed)
		{
			return;
		}

		switch(state)
		{
			case EnumTileState.Default:
			{
				if(SweeperGameGrid.Instance.isFlagPressed)
				{
					SetFlagged();
				}
				else
				{
					SetState(EnumTileState.Revealed);
					Reveal(EnumRevealedBy.Player);
				}
				break;
			}

			case EnumTileState.Flagged:
			{
				// Dismiss flag on the same flag tile.
				if(stateWhenPressed == EnumTileState.Flagged)
				{
					SetState(EnumTileState.Default);
					SetFlagged(false);
					signalManager.Invoke<FlagDismissedSignal>(this);
				}
				break;
			}
		}
	}

	private void SetState(EnumTileState state)
	{
		this.state = state;
		switch(this.state)
		{
			case EnumTileState.Default:
			{
				bombImage.gameObject.Deactivate();
				numberLabel.gameObject.Deactivate();
				flagImage.gameObject.Deactivate();
				tileImage.gameObject.Activate();

				tileImage.sprite = defaultImage;

				// Reapplies the flag-mode preview, because the lines above hid the flag image.
				ShowFlagMode(isFlagMode);

				break;
			}

			case EnumTileState.Flagged:
			{
				flagImage.gameObject.Activate();
				tileImage.sprite = defaultImage;
				break;
			}

			case EnumTileState.Revealed:
			{
				// Bomb tiles keep their tile image so that Reveal's bomb tint stays visible.
				if(bombCount != 9)
					tileImage.gameObject.Deactivate();
				break;				
			}

			default:
			{
				break;
			}
		}
	}

	public void SetBombCount(int count)
	{
		bombCount = count;
		// Check whether not a bomb
		if(count<9)
		{
			numberLabel.color = hintColors[count];
			numberLabel.text = count.ToString();
		}
		else
		{
			numberLabel.text = "";
		}
	}

	public void Reveal(EnumRevealedBy revealedBy)
	{
		if(State == EnumTileState.Bombed)
		{
			return;
		}

		// Signals the flag's removal before the state is overwritten below.
		if(IsFlagged) {
			signalManager.Invoke<FlagDismissedSignal>(this);
		}

		if(revealedBy == EnumRevealedBy.Bomb)
		{
			SetState(EnumTileState.Bombed);
		}
		else
		{
			SetState(EnumTileState.Revealed);
		}

		

		if(bombCount<9)
		{
			numberLabel.gameObject.Activate();
			bombImage.gameObject.Deactivate();
			flagImage.gameObject.Deactivate();

			if(revealedBy == EnumRevealedBy.Bomb) {
				tileImage.color = bombedTintColor;
			}
				
			signalManager.Invoke<TileRevealedSignal>(this, revealedBy);
		}
		else
		{
			bombImage.gameObject.Activate();
			numberLabel.text = "";
			tileImage.color = bombTintColor;
			signalManager.Invoke<BombRevealedSignal>(this);
		}
	}

	public void Reset()
	{
		state = EnumTileState.Default;
		// Must run before any flag or reveal call, since those invoke signals through this field.
		signalManager = SweeperGameController.SignalManager;
		isPressed = false;
		tileImage.color = Color.white;
		// The state was assigned directly above, so this call still refreshes the Default visuals
		// when the tile was already Default.
		SetState(state);
		// Leaves the label text as "0" in hintColors[0]; the label stays hidden until Reveal
		// activates it.
		SetBombCount(0);
	}

	
	void OnDrawGizmos()
	{
		if(bombCount == 9)
		{
			Gizmos.color = new Color32(255, 0, 0, 100);
			Gizmos.DrawCube(transform.position, ((RectTransform)transform).sizeDelta);
		}
	}
}
