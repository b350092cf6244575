/*
 * Holds an ordered pile of playing cards, with the bottom at index 0 and the top at the end, and
 * decides which cards may be added or picked up from the pile's rule, lock state and moveable
 * flag. Each add, remove or split changes the list, then recomputes the vertical face-up spacing
 * with updateStackOffsets and pushes new targets to each card through updateCards, which asks
 * nthPosition for a per-index position and rotation. updateCardSize must run first so the private
 * spacing fields match the current card size and orientation. Callers can instead set dirty flags,
 * which LateUpdate handles once per frame to restack siblings and reposition cards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardStack : MonoBehaviour {
	public enum StackStyle
	{
		Flat,
		Horizontal,
		Vertical,
		Fan
	}
	public enum StackType
	{
		Unknown,
		Hand,
		Waste,
		Foundation,
		Table,
		Free
	}
	public enum Rule
	{
		SuitInOrderAK, 
		SuitInOrderKA, 
		AlternatingColors, 
		OnlyOne,
		Random
	}

	/// <summary>
	/// Chooses the nthPosition layout: Horizontal and Vertical spread cards out, while Flat, Fan
	/// and unknown styles place every card at the base point.
	/// </summary>
	public StackStyle style = StackStyle.Flat;
	/// <summary>
	/// Spreads the pile left instead of right, or up instead of down.
	/// </summary>
	public bool stackReverse = false;
	public StackType type = StackType.Unknown;
	public Rule rule = Rule.SuitInOrderAK;
	/// <summary>
	/// Lets an empty pile take any card instead of only the ace or king its rule requires.
	/// </summary>
	public bool allowAnyRoot = false;

	// spacing offsets
	public Vector3 baseOffsetH = Vector3.zero;
	public Vector3 baseOffsetV = Vector3.zero;
	public Vector3 baseOffset = Vector3.zero;
	/// <summary>
	/// Percentages of card width (H) or height (V) used in the tall layout, with the Wide fields
	/// used otherwise; updateCardSize turns them into the private world-unit gaps below, so values
	/// above 100 act as 100.
	/// </summary>
	public float offsetUpH = 30f;
	public float offsetDownH = 10f;
	public float offsetUpV = 40f;
	public float offsetDownV = 10f;
	public float offsetUpWideH = 10f;
	public float offsetDownWideH = 10f;
	public float offsetUpWideV = 60f;
	public float offsetDownWideV = 10f;
	/// <summary>
	/// World-unit gaps derived by updateCardSize; cardOffsetUpVCur is the face-up vertical gap
	/// after any squeeze, and stackSizeMax caps the total vertical spread.
	/// </summary>
	private float cardOffsetUpH = 10f;
	private float cardOffsetUpV = 30f;
	private float cardOffsetUpVCur = 30f;
	private float stackSizeMax = 500f;
	private float cardOffsetDownH = 5f;
	private float cardOffsetDownV = 5f;
	public UnityEngine.UI.Image backgroundH;
	public UnityEngine.UI.Image backgroundV;

	/// <summary>
	/// Number of face-up cards a Vertical pile can hold before updateStackOffsets starts squeezing
	/// their gap.
	/// </summary>
	public int freeStackCards = 6;
	public int maxStackCards = 20;

	// cards in stack, by drawing index
	public List<PlayingCard> cards;

	public bool moveable = false;
	/// <summary>
	/// Zero lets every card add to the spread; a positive value lets only that many top cards
	/// spread, so the rest sit at the base point.
	/// </summary>
	public int maxVisibleCards = 0;
	public float stackAngle = 0f;
	public bool locked;

	/// <summary>
	/// Gaps scale with the card, for example a 100x140 card in the tall layout with offsetUpV 40
	/// and offsetDownV 10 gives 56 and 14 vertical units. Both branches reset cardOffsetUpVCur to
	/// the unsqueezed gap until the next offset update.
	/// </summary>
	public void updateCardSize(Vector2 cardSize, bool layoutTall)
	{
		if (layoutTall) {
			cardOffsetUpH = cardSize.x * Mathf.Clamp01 (offsetUpH / 100f);
			cardOffsetDownH = cardSize.x * Mathf.Clamp01 (offsetDownH / 100);
			cardOffsetUpV = cardSize.y * Mathf.Clamp01 (offsetUpV / 100);
			cardOffsetDownV = cardSize.y * Mathf.Clamp01 (offsetDownV / 100);
			cardOffsetUpVCur = cardOffsetUpV;
			baseOffset = baseOffsetV;
		} else {
			cardOffsetUpH = cardSize.x * Mathf.Clamp01 (offsetUpWideH / 100f);
			cardOffsetDownH = cardSize.x * Mathf.Clamp01 (offsetDownWideH / 100f);
			cardOffsetUpV = cardSize.y * Mathf.Clamp01 (offsetUpWideV / 100f);
			cardOffsetDownV = cardSize.y * Mathf.Clamp01 (offsetDownWideV / 100f);
			cardOffsetUpVCur = cardOffsetUpV;
			baseOffset = baseOffsetH;
		}
	}

	/// <summary>
	/// For example, a table 1000 high with 140-high cards allows an 860-unit vertical spread.
	/// </summary>
	public void updateCardSize(Vector2 cardSize, Rect tableRect, bool layoutTall)
	{
		updateCardSize (cardSize, layoutTall);

		// allow a clear card sized leeway on the table
		stackSizeMax = tableRect.height - cardSize.y;
	}

	public int numCards()
	{
		return cards.Count;
	}

	public int numCardsUp()
	{
		int result = 0;
		foreach (PlayingCard c in cards) {
			if (c.faceUp)
				result++;
		}
		return result;
	}

	public int numCardsDown()
	{
		int result = 0;
		foreach (PlayingCard c in cards) {
			if (!c.faceUp)
				result++;
		}
		return result;
	}

	public void setLocked()
	{
		locked = true;
	}

	public void setUnlocked()
	{
		locked = false;
	}

	/// <summary>
	/// A locked pile refuses everything. Ranks are compared as the integer values of Card.Value, so
	/// a rank step of one means the enum values differ by one; for example, a 5 of hearts on top
	/// under SuitInOrderAK accepts only the 6 of hearts.
	/// </summary>
	public bool canAdd(PlayingCard card)
	{
		if (locked) {
			return false;
		}

		PlayingCard topCard = this.topCard ();
		switch (rule) {
		case Rule.SuitInOrderAK:
			{
				if (topCard == null) {
					if (allowAnyRoot || card.model.val == Card.Value.Ace)
						return true;
				} else {
					if (topCard.model.suit != card.model.suit)
						return false;
					int topValue = (int)topCard.model.val;
					int cardValue = (int)card.model.val;
					if (cardValue == topValue + 1)
						return true;
				}
			}
			break;
		case Rule.SuitInOrderKA:
			{
				if (topCard == null) {
					if (allowAnyRoot || card.model.val == Card.Value.King)
						return true;
				} else {
					if (topCard.model.suit != card.model.suit)
						return false;
					int topValue = (int)topCard.model.val;
					int cardValue = (int)card.model.val;
					if (cardValue == topValue - 1)
						return true;
				}
			}
			break;
		// Descending ranks in alternating colours; an empty pile takes a king unless allowAnyRoot
		// is set, and a face-down top card refuses every card.
		case Rule.AlternatingColors:
			{
				if (topCard == null) {
					if (allowAnyRoot || card.model.val == Card.Value.King)
						return true;
				} else {
					if (!topCard.faceUp) {
						Debug.Log ("BADBAD FACEDOWN!!! ");
						return false;
					}
					if (topCard.model.suitColor == card.model.suitColor)
						return false;
					int topValue = (int)topCard.model.val;
					int cardValue = (int)card.model.val;
					if (cardValue == topValue - 1)
						return true;
				}
			}
			break;
		// Accepts a card only while the pile is empty.
		case Rule.OnlyOne:
			return topCard == null;
		case Rule.Random:
			{
				return true;
			}
		}
		// Any rule branch that did not approve the card ends here as a refusal.
		return false;
	}

	/// <summary>
	/// A pile that is not moveable refuses every pickup. Under SuitInOrderKA and AlternatingColors
	/// a lower card can be lifted with everything above it when those cards form an unbroken
	/// descending run; for example, 9 of spades, 8 of hearts, 7 of clubs lets the 9 be lifted,
	/// because each next card differs in colour and is one rank lower. A card not in the pile falls
	/// through to false.
	/// </summary>
	public bool canPickup(PlayingCard card)
	{
		if (!moveable) {
			return false;
		}
		switch (rule) {
		case Rule.SuitInOrderKA:
			{
				if (isTop (card)) {
					return true;
				}
				int index = cards.IndexOf (card);
				if (index >= 0) {
					int cardValue = (int)card.model.val;
					Card.Suit cardSuit = card.model.suit;
					for (int ci = index + 1; ci < cards.Count; ci++) {
						Card nextCard = cards [ci].model;
						int nextValue = (int)nextCard.val;
						if (nextCard.suit != cardSuit || nextValue != cardValue - 1) {
							return false;
						}
						cardValue = (int)nextCard.val;
					}
					return true;
				}
			}
			break;
		case Rule.AlternatingColors:
			{
				if (isTop (card)) {
					return true;
				}
				int index = cards.IndexOf (card);
				if (index >= 0) {
					int cardValue = (int)card.model.val;
					Card.SuitColor cardSuitColor = card.model.suitColor;
					for (int ci = index + 1; ci < cards.Count; ci++) {
						Card nextCard = cards [ci].model;
						int nextValue = (int)nextCard.val;
						if (nextCard.suitColor == cardSuitColor || nextValue != cardValue - 1) {
							return false;
						}
						cardValue = (int)nextCard.val;
						cardSuitColor = nextCard.suitColor;
					}
					return true;
				}
			}
			break;
		case Rule.SuitInOrderAK:
		case Rule.Random:
		// Every other rule allows lifting only the top card.
		default:
			{
				return isTop (card);
			}
		}
		return false;
	}

	/// <summary>
	/// forced skips the rule check. A card already in the pile is not added again, yet the call
	/// still returns true. updateCards(1) moves every card except the new top one.
	/// </summary>
	public bool addCard(PlayingCard newCard, bool forced = false, bool ignoreUpdate = false)
	{
		if (!forced && !canAdd (newCard)) {
			return false;
		}

		if (!cards.Contains (newCard)) {
			cards.Add (newCard);
			if (!ignoreUpdate) {
				updateStackOffsets ();
				updateCards (1);
			}
		}

		return true;
	}

	/// <summary>
	/// Only the first card of the other pile is checked for membership before all its cards are
	/// appended in order; the other pile's list is left unchanged. Cards are repositioned only when
	/// the vertical gap changed or forceUpdate is set.
	/// </summary>
	public bool addStack(CardStack stack, bool forceUpdate = false)
	{
		// cannot add an empty stack
		if (stack.numCards () <= 0) {
			return false;
		}

		if (!cards.Contains (stack.cards [0])) {
			for (int i = 0; i < stack.numCards (); i++) {
				cards.Add (stack.cards [i]);
			}
			if (updateStackOffsets () || forceUpdate) {
				updateCards ();
			}
		}

		return true;
	}

	public bool removeCard(PlayingCard card, bool ignoreUpdate = false)
	{
		int index = cards.IndexOf (card);
		if (index >= 0) {
			cards.RemoveAt (index);
			if (!ignoreUpdate) {
				updateStackOffsets ();
				updateCards ();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Cards are not repositioned, since none remain; the offset recompute only resets the vertical
	/// gap.
	/// </summary>
	public void removeAll()
	{
		cards.Clear ();
		updateStackOffsets ();
	}

	/// <summary>
	/// Removes each card of the other pile that is found here and skips the others; it returns true
	/// and repositions only when at least one card was removed.
	/// </summary>
	public bool removeStack(CardStack stack)
	{
		int numRemoved = 0;
		for (int i = 0; i < stack.cards.Count; i++) {
			int index = cards.IndexOf (stack.cards[i]);
			if (index >= 0) {
				cards.RemoveAt (index);
				numRemoved++;
			}
		}

		if (numRemoved > 0) {
			updateStackOffsets ();
			updateCards ();
			return true;
		}
		return false;
	}

	public PlayingCard findCard(Card.Suit suit, Card.Value val)
	{
		foreach (PlayingCard c in cards) {
			if (c.model.val == val && c.model.suit == suit) {
				return c;
			}
		}

		return null;
	}

	/// <summary>
	/// ignoreEnd leaves that many top cards where they are.
	/// </summary>
	public void updateCards(int ignoreEnd = 0, bool animated = true)
	{
		for (int i = 0; i < cards.Count - ignoreEnd; i++) {
			Vector3 pos = Vector3.zero;
			Vector3 rot = Vector3.zero;
			nthPosition (i, out pos, out rot);

			cards [i].updateStackPosition(this, pos, rot, animated);
		}
	}

	/// <summary>
	/// Dirty flags set by the request methods and cleared in LateUpdate, so several requests in one
	/// frame cost one update.
	/// </summary>
	private bool needsReorder = false;
	private bool needsReposition = false;

	/// <summary>
	/// First finishes drops for cards whose drop is done and that have no unfinished drop beneath
	/// them. Then, in list order, each card parented directly to this pile is moved to the last
	/// sibling, so higher indices draw on top. After a card parented elsewhere has been seen, any
	/// later direct child also triggers reportMovements.
	/// </summary>
	public void updateCardLayering()
	{
		bool firstSibling = true;

		foreach (PlayingCard c in cards) {
			if (c.dropping && c.dropDone && canTransition (c)) {
				c.finishDrop ();
			}
		}

		foreach (PlayingCard c in cards) {
			if (c.transform.parent == transform) {
				if (!firstSibling) {
					PlayingCard.reportMovements ();
				}
				c.transform.SetAsLastSibling ();
			} else {
				firstSibling = false;
			}
		}
	}

	/// <summary>
	/// Moves the cards from index to the top onto the other pile with forced, non-updating adds,
	/// then recomputes that pile's gap once without repositioning its cards. With removeCards false
	/// they stay here as well. index must not exceed the card count, since RemoveRange would get a
	/// negative count.
	/// </summary>
	public bool split(int index, CardStack stack, bool removeCards = true)
	{
		if (index < 0) {
			return false;
		}
		if (stack != null) {
			for (int i = index; i < cards.Count; i++) {
				stack.addCard (cards[i], true, true);
			}
			stack.updateStackOffsets ();
		}
		if (removeCards) {
			cards.RemoveRange (index, cards.Count - index);
			if (updateStackOffsets ()) {
				updateCards (0, true);
			}
		}
		return true;
	}

	/// <summary>
	/// A card that is not in the pile gives index -1, so the split returns false.
	/// </summary>
	public bool split(PlayingCard onCard, CardStack stack, bool removeCards = true)
	{
		int index = cards.IndexOf (onCard);
		return split (index, stack, removeCards);
	}

	/// <summary>
	/// With rem set the top card is popped, and the remaining cards move only if the vertical gap
	/// changed.
	/// </summary>
	public PlayingCard topCard(bool rem = false)
	{
		int index = cards.Count - 1;
		if (index < 0) {
			return null;
		}
		PlayingCard result = cards [index];
		if (rem) {
			cards.RemoveAt (index);
			if (updateStackOffsets ()) {
				updateCards (0, true);
			}
		}
		return result;
	}

	public bool isBot(PlayingCard card)
	{
		return cards.Count > 0 && card == cards [0];
	}

	public bool isTop(PlayingCard card)
	{
		return cards.Count > 0 && card == cards[cards.Count-1];
	}

	public bool flipTop()
	{
		PlayingCard c = topCard ();
		if (c != null && !c.faceUp) {
			c.showFace (true, style == StackStyle.Vertical);
			return true;
		}
		return false;
	}

	public bool undoFlipTop()
	{
		PlayingCard c = topCard ();
		if (c != null && c.faceUp) {
			c.hideFace (true, style == StackStyle.Vertical, true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reports whether the card below the given one is face down and would be exposed by moving it;
	/// for a card not in the pile the current top card is checked, and the bottom card always gives
	/// false.
	/// </summary>
	public bool willFlipAfter(PlayingCard card)
	{
		PlayingCard next = null;
		int index = cards.IndexOf (card);
		if (index < 0) {
			next = topCard ();
		} else if (index > 0) {
			next = cards [index - 1];
		}
		return next != null && !next.faceUp;
	}

	/// <summary>
	/// The bottom card, or a card not in the pile, can always finish; otherwise the card itself and
	/// every card beneath it must have no drop in progress.
	/// </summary>
	public bool canTransition(PlayingCard card)
	{
		int index = cards.IndexOf (card);
		if (index <= 0)
			return true;

		for (int i = index; i >= 0; i--) {
			// don't transition cards until cards beneath you are completed
			if (cards [i].dropping && !cards [i].dropDone) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A card not in the pile gets its current transform values and false.
	/// </summary>
	public bool cardPosition(PlayingCard card, out Vector3 pos, out Vector3 rot)
	{
		int index = cards.IndexOf (card);
		if (index >= 0) {
			return nthPosition (index, out pos, out rot);
		}

		pos = card.transform.position;
		rot = card.transform.eulerAngles;
		return false;
	}

	/// <summary>
	/// An empty pile passes -1, which yields the bare base point.
	/// </summary>
	public bool topPosition(out Vector3 pos, out Vector3 rot)
	{
		int index = cards.Count - 1;

		return nthPosition (index, out pos, out rot);
	}

	/// <summary>
	/// Squeezes face-up gaps in Vertical piles so the spread fits stackSizeMax once more than
	/// freeStackCards are face up. For example, with stackSizeMax 860, cardOffsetDownV 14, 4
	/// face-down and 20 face-up cards, (860 - 56) / 20 = 40.2, so the gap becomes min(56, 40.2). It
	/// returns whether the gap changed, which lets callers skip redundant repositioning.
	/// </summary>
	private bool updateStackOffsets()
	{
		// only modify cardOffsetUpV when for Vertical stacks
		if (style == StackStyle.Vertical) {
			int origFreeStackCards = freeStackCards;
			float oldOffsetVCur = cardOffsetUpVCur;

			int numUp = numCardsUp ();
			if (numUp > 0 && numUp > origFreeStackCards) {
				// shift up cards to fit in stackSizeMax
				int numDown = cards.Count - numUp;
				// shifted down spread
				float downStackSpread = cardOffsetDownV * numDown;
				// each new offset to fit within stackSizeMax
				float newOffsetUp = (stackSizeMax - downStackSpread) / numUp;

				cardOffsetUpVCur = Mathf.Min (cardOffsetUpV, newOffsetUp);
			} else {
				// reset to default offset
				cardOffsetUpVCur = cardOffsetUpV;
			}
			return Mathf.Abs (cardOffsetUpVCur - oldOffsetVCur) > Mathf.Epsilon;
		}
		else {
			// no need to change offsets of horizontal stacks
			return false;
		}
	}

	public void copyStackOffsets(CardStack other)
	{
		cardOffsetUpVCur = other.cardOffsetUpVCur;
		cardOffsetUpH = other.cardOffsetUpH;
		cardOffsetUpV = other.cardOffsetUpV;
		cardOffsetUpVCur = other.cardOffsetUpVCur;
		stackSizeMax = other.stackSizeMax;
		cardOffsetDownH = other.cardOffsetDownH;
		cardOffsetDownV = other.cardOffsetDownV;
		freeStackCards = other.freeStackCards;
		style = other.style;
		stackAngle = other.stackAngle;
		maxVisibleCards = other.maxVisibleCards;
	}

	/// <summary>
	/// The gap before each card depends on whether the card beneath it is face up. For example, in
	/// a Horizontal pile of down, down, up, up with gaps up 30 and down 5, index 3 lies 5 + 5 + 30
	/// = 40 units from the base. Cards below minShownCards add no gap, so hidden lower cards gather
	/// at the base.
	/// </summary>
	public bool nthPosition(int posIndex, out Vector3 pos, out Vector3 rot)
	{
		bool prevUp = false;
		bool first = true;

		int minShownCards = 0;
		if (maxVisibleCards > 0 && maxVisibleCards < cards.Count) {
			minShownCards = cards.Count - maxVisibleCards;
		}

		// Only the base offset goes through the pile's transform; the spread below is added along
		// world axes, so rotating the pile does not turn its spread.
		pos = transform.TransformPoint (baseOffset);

		// special case first card
		if (posIndex < 0) {
			rot = Vector3.zero;
			return true;
		}

		float offset = 0f;
		switch (style) {
		case StackStyle.Horizontal:
			{ 
				rot = Vector3.zero;
				for (int i = 0; i <= posIndex; i++) {
					if (i >= minShownCards) {
						if (first) {
							first = false;
						} else {
							offset += prevUp ? cardOffsetUpH : cardOffsetDownH;
						}
						prevUp = cards [i].faceUp;
					}
				}

				if (cards [posIndex].faceUp) {
					rot = new Vector3 (0f, -stackAngle, 0f);
				} else {
					rot = Vector3.zero;
				}

				if (stackReverse) {
					pos -= Vector3.right * offset;
				} else {
					pos += Vector3.right * offset;
				}
			}
			break;
		case StackStyle.Vertical:
			{
				for (int i = 0; i <= posIndex; i++) {
					if (i >= minShownCards) {
						if (first) {
							first = false;
						} else {
							offset += prevUp ? cardOffsetUpVCur : cardOffsetDownV;
						}
						prevUp = cards [i].faceUp;
					}
				}

				if (stackReverse) {
					// Vector3.down makes a positive offset move cards down the screen, and
					// stackReverse moves them up.
					pos -= Vector3.down * offset;
				} else {
					pos += Vector3.down * offset;
				}

				if (cards [posIndex].faceUp) {
					rot = new Vector3 (-stackAngle, 0f, 0f);
				} else {
					rot = Vector3.zero;
				}
			}
			break;
		case StackStyle.Flat:
		case StackStyle.Fan:
		default:
			{
				rot = Vector3.zero;
			}
			break;
		}
		return true;
	}

	/// <summary>
	/// Puts the cards in the deck's order one slot at a time: for deck index ci it finds the
	/// matching card at or after ci and swaps it into ci. The pile must hold at least as many cards
	/// as the deck, or cards[oi] goes out of range.
	/// </summary>
	public void sortToDeck(CardDeck deck)
	{
		for (int i = deck.numCards(), ci = 0; ci < i; ci++) {
			Card card = deck.cardAt (ci);
			if (card != null) {
				for (int oi = ci; oi < i; oi++) {
					if (card.Equals (cards[oi].model)) {
						Tools.Swap <PlayingCard> (cards, ci, oi);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Joins the world corners of the bottom and top cards only, since the cards between them lie
	/// along the spread between those two; an empty pile falls back to the rect of its own
	/// transform.
	/// </summary>
	public Rect worldRect()
	{
		if (cards.Count > 0) {
			PlayingCard c = cards [0];
			Vector3[] wp = new Vector3[4];
			((RectTransform)c.transform).GetWorldCorners (wp);

			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			foreach (Vector3 p in wp) {
				minX = Mathf.Min (minX, p.x);
				maxX = Mathf.Max (maxX, p.x);
				minY = Mathf.Min (minY, p.y);
				maxY = Mathf.Max (maxY, p.y);
			}

			// additional top card
			if (cards.Count > 1) {
				c = cards [cards.Count - 1];
				wp = new Vector3[4];
				((RectTransform)c.transform).GetWorldCorners (wp);

				foreach (Vector3 p in wp) {
					minX = Mathf.Min (minX, p.x);
					maxX = Mathf.Max (maxX, p.x);
					minY = Mathf.Min (minY, p.y);
					maxY = Mathf.Max (maxY, p.y);
				}
			}

			return new Rect (minX, minY, maxX - minX, maxY - minY);
		}
		else {
			return transform.worldRect();
		}
	}

	public void requestPositionUpdate()
	{
		needsReposition = true;
	}

	public void requestReorder(int source = 0)
	{
		needsReorder = true;
	}

	/// <summary>
	/// Restacking runs before repositioning. Each flag is cleared before its work runs, so a
	/// request raised during that work stays set for the next frame.
	/// </summary>
	private void LateUpdate()
	{
		if (needsReorder) {
			needsReorder = false;
			updateCardLayering ();
		}
		if (needsReposition) {
			needsReposition = false;
			updateStackOffsets ();
			updateCards ();
		}
	}
}
