// Card pieces as a card game would use them: stacks built in code, cards dragged and tapped with the
// player's commands through a caller's ICardGameDelegate (the README's example), and the Spider timer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CardTests : EngineTest
{
    // The caller's part: a table that moves cards between stacks under the stacks' rules.
    class Table : ICardGameDelegate
    {
        /// <summary>
        /// Every stack that dropCard tries, in the order Stack created them; the first one that
        /// accepts the card wins.
        /// </summary>
        public List<CardStack> stacks = new List<CardStack>();
        /// <summary>
        /// Each delegate callback appends its name so a test can check which callbacks a gesture
        /// reached; a drag can add several "drag" entries, hence Distinct in the first test.
        /// </summary>
        public List<string> calls = new List<string>();

        public bool pickupCard(PlayingCard card, bool forced = false)
        {
            calls.Add("pickup");
            // card.transform.parent.parent is the table root, because Deal parents the card to its
            // stack and Stack parents the stack to root; that root is passed as the pickup target.
            return card.pickup(card.transform.parent.parent);
        }

        public void dragCard(PlayingCard card)
        {
            calls.Add("drag");
            card.drag();
        }

        public void dropCard(PlayingCard card, bool onlyToParent = false)
        {
            calls.Add("drop");
            foreach (CardStack stack in stacks)
            {
                // The card's own stack is skipped, so a drop over it never counts as a new add;
                // addCard runs last, so a stack's rule is checked only when the card's position
                // lies inside that stack's world rect.
                if (stack != card.parentStack && stack.worldRect().Contains(card.transform.position) && stack.addCard(card))
                {
                    card.drop(stack);
                    return;
                }
            }
            // No other stack under the card took it, so it is dropped without a target; in the
            // tests it goes back to its own stack (the Two of Clubs returns to 740, 1260).
            card.drop();
        }

        public bool tapCard(PlayingCard card)
        {
            calls.Add("tap");
            card.setHighlight();
            return false;
        }
    }

    Table table = new Table();
    Transform root;

    // A full-screen table (world units are screen pixels), the camera and the highlight prefab.
    void Setup()
    {
        // Camera.main finds the camera by this tag, so the tag must be set before the next line
        // reads it.
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        Camera.main.transform.position = new Vector3(0, 0, -10);
        VisibleCards visible = new GameObject("VisibleCards").AddComponent<VisibleCards>();
        // Kept inactive; the tap test finds a clone of it, named Highlight(Clone), under the
        // tapped card.
        visible.cardHighlight = new GameObject("Highlight", typeof(RectTransform), typeof(Image));
        visible.cardHighlight.SetActive(false);
        RectTransform rt = new GameObject("Table", typeof(RectTransform)).GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        root = rt;
    }

    // A Vertical stack of 100 x 140 cards at x, 300 px above the screen's centre.
    CardStack Stack(string name, float x, CardStack.Rule rule = CardStack.Rule.AlternatingColors)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // SetParent with false keeps local layout values, so anchoredPosition is measured from the
        // table's centre; with the 1080 x 1920 screen the tests' numbers show, x = -200 puts the
        // stack at 540 - 200 = 340 and y at 960 + 300 = 1260.
        go.transform.SetParent(root, false);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, 300);
        ((RectTransform)go.transform).sizeDelta = new Vector2(100, 140);
        CardStack stack = go.AddComponent<CardStack>();
        stack.style = CardStack.StackStyle.Vertical;
        stack.rule = rule;
        stack.moveable = true;
        // Cards are 100 x 140 and the stack spreads within a 1080 x 1000 area; the split test
        // shows the face-up gap tightening once many cards no longer fit at 56 px each.
        stack.updateCardSize(new Vector2(100, 140), new Rect(0, 0, 1080, 1000), true);
        table.stacks.Add(stack);
        return stack;
    }

    // A card dealt onto the top of a stack, face up or down.
    PlayingCard Deal(Card.Value val, Card.Suit suit, CardStack stack, bool faceUp = true)
    {
        // The object name is also the last part of the command path, for example
        // "Table/Hearts/Queen Hearts".
        GameObject go = new GameObject(val + " " + suit, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(stack.transform, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(100, 140);
        PlayingCard card = go.AddComponent<PlayingCard>();
        card.front = new GameObject("Front", typeof(RectTransform)).AddComponent<Image>();
        card.front.transform.SetParent(go.transform, false);
        card.frontText = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
        card.frontText.transform.SetParent(card.front.transform, false);
        card.back = new GameObject("Back", typeof(RectTransform)).AddComponent<Image>();
        card.back.transform.SetParent(go.transform, false);
        card.model = new Card(val, suit);
        card.gameDelegate = table;
        card.parentStack = stack;
        // faceUp is preset to the opposite of the wanted side, so the showFace or hideFace call
        // below starts from the other state.
        card.faceUp = !faceUp;
        if (faceUp)
        {
            card.showFace(false);
        }
        else
        {
            card.hideFace(false);
        }
        stack.addCard(card, true);
        stack.updateCards(0, false);
        return card;
    }

    static string Screen(Transform t)
    {
        // Truncates the world position to whole pixels and formats it as "x y", the form the drag
        // and click commands take for their start point.
        return (int)t.position.x + " " + (int)t.position.y;
    }

    [Fact]
    public void DraggingACardOntoAStackReachesTheDelegateAndFlipsTheCardLeftBehindATapHighlights()
    {
        Setup();
        CardStack spades = Stack("Spades", -200);
        CardStack hearts = Stack("Hearts", 200);
        PlayingCard king = Deal(Card.Value.King, Card.Suit.Spades, spades);
        PlayingCard hidden = Deal(Card.Value.Two, Card.Suit.Clubs, hearts, false);
        PlayingCard queen = Deal(Card.Value.Queen, Card.Suit.Hearts, hearts);
        Assert.False(hidden.front.gameObject.activeSelf);

        // Drags the queen to 300, 1240, inside Spades' 100 x 140 rect centred on 340, 1260 (x 290
        // to 390, y 1190 to 1330), so dropCard adds it there; Hearts is skipped as the card's own
        // stack.
        Commands.Run("drag Table/Hearts/Queen Hearts " + Screen(queen.transform) + " 300 1240");
        // Distinct collapses the repeated drag callbacks, leaving the order pickup, drag, drop.
        Assert.Equal(new[] { "pickup", "drag", "drop" }, table.calls.Distinct());
        Assert.Equal(new[] { king, queen }, spades.cards);
        Assert.Equal(new[] { hidden }, hearts.cards);
        Engine.RunSeconds(1f);
        Assert.Same(spades.transform, queen.transform.parent);
        // The queen settles one face-up step of 56 px below the king, which sits at 340, 1260.
        Assert.Equal(new Vector3(340, 1260 - 56, 0), queen.transform.position);
        // With the queen gone, the face-down Two of Clubs left on top of Hearts is turned face up
        // by the end of the second.
        Assert.True(hidden.faceUp);
        Assert.True(hidden.front.gameObject.activeSelf);

        // 540, 500 is over no stack, so the fallback drop returns the card to the top of Hearts at
        // 740, 1260.
        Commands.Run("drag Table/Hearts/Two Clubs " + Screen(hidden.transform) + " 540 500");
        Engine.RunSeconds(1f);
        Assert.Same(hearts.transform, hidden.transform.parent);
        Assert.Equal(new Vector3(740, 1260, 0), hidden.transform.position);

        table.calls.Clear();
        // Clicks where the queen settled (340, 1204); a click reaches tapCard only, which sets the
        // highlight.
        Commands.Run("click Table/Spades/Queen Hearts 340 1204");
        Assert.Equal(new[] { "tap" }, table.calls);
        Assert.True(queen.highlightActive);
        Assert.Equal("Highlight(Clone)", queen.transform.GetChild(0).name);
        // After 2.5 s the highlight is off and its clone is no longer a child of the card.
        Engine.RunSeconds(2.5f);
        Assert.False(queen.highlightActive);
        Assert.DoesNotContain(queen.transform.Cast<Transform>(), t => t.name.StartsWith("Highlight"));

        // undoFlipTop turns Spades' top card, the queen, back face down; half a second lets the
        // flip finish and show the back.
        Assert.True(spades.undoFlipTop());
        Engine.RunSeconds(0.5f);
        Assert.False(queen.faceUp);
        Assert.True(queen.back.gameObject.activeSelf);
    }

    [Fact]
    public void EachRuleDecidesWhatAStackTakesAndALockedStackTakesNothing()
    {
        Setup();
        CardStack up = Stack("Up", 0, CardStack.Rule.SuitInOrderAK);
        CardStack down = Stack("Down", 0, CardStack.Rule.SuitInOrderKA);
        CardStack alt = Stack("Alt", 0, CardStack.Rule.AlternatingColors);
        CardStack one = Stack("One", 0, CardStack.Rule.OnlyOne);
        CardStack any = Stack("Any", 0, CardStack.Rule.Random);
        CardStack pile = Stack("Pile", 0, CardStack.Rule.Random);
        // Each check uses a fresh card dealt to a Random pile, so the stack under test holds only
        // what addCard put there.
        System.Func<Card.Value, Card.Suit, PlayingCard> loose = (v, s) => Deal(v, s, pile);

        // An empty ace-up stack refuses a Two and takes the Ace; after that only the next value in
        // the same suit is allowed.
        Assert.False(up.addCard(loose(Card.Value.Two, Card.Suit.Hearts)));
        Assert.True(up.addCard(loose(Card.Value.Ace, Card.Suit.Hearts)));
        Assert.False(up.canAdd(loose(Card.Value.Two, Card.Suit.Spades)));
        Assert.False(up.canAdd(loose(Card.Value.Three, Card.Suit.Hearts)));
        Assert.True(up.canAdd(loose(Card.Value.Two, Card.Suit.Hearts)));

        // The king-down stack mirrors it: only a King starts it, and the Queen must follow in the
        // same suit.
        Assert.False(down.canAdd(loose(Card.Value.Ace, Card.Suit.Spades)));
        Assert.True(down.addCard(loose(Card.Value.King, Card.Suit.Spades)));
        Assert.False(down.canAdd(loose(Card.Value.Queen, Card.Suit.Clubs)));
        Assert.True(down.canAdd(loose(Card.Value.Queen, Card.Suit.Spades)));

        // Alternating colours: an empty stack takes a King, then a card one lower in the other
        // colour; the Queen of Clubs is black like the King of Spades.
        Assert.False(alt.canAdd(loose(Card.Value.Queen, Card.Suit.Hearts)));
        Assert.True(alt.addCard(loose(Card.Value.King, Card.Suit.Spades)));
        Assert.False(alt.canAdd(loose(Card.Value.Queen, Card.Suit.Clubs)));
        Assert.True(alt.canAdd(loose(Card.Value.Queen, Card.Suit.Diamonds)));
        // A face-down top card takes nothing, not even the Queen of Diamonds accepted a moment
        // before.
        alt.topCard().hideFace(false);
        Assert.False(alt.canAdd(loose(Card.Value.Queen, Card.Suit.Diamonds)));
        alt.removeAll();
        Assert.False(alt.canAdd(loose(Card.Value.Five, Card.Suit.Clubs)));
        // allowAnyRoot lets an emptied stack start with a card other than a King.
        alt.allowAnyRoot = true;
        Assert.True(alt.canAdd(loose(Card.Value.Five, Card.Suit.Clubs)));

        Assert.True(one.addCard(loose(Card.Value.Five, Card.Suit.Clubs)));
        // OnlyOne takes no second card, whatever it is.
        Assert.False(one.canAdd(loose(Card.Value.Six, Card.Suit.Clubs)));
        Assert.True(any.addCard(loose(Card.Value.Nine, Card.Suit.Clubs)));
        Assert.True(any.addCard(loose(Card.Value.Two, Card.Suit.Hearts)));
        // Random takes any card in any order until locked; unlocking restores that.
        any.setLocked();
        Assert.False(any.canAdd(loose(Card.Value.Three, Card.Suit.Hearts)));
        any.setUnlocked();
        Assert.True(any.canAdd(loose(Card.Value.Three, Card.Suit.Hearts)));
    }

    [Fact]
    public void PickupLiftsUnbrokenRunsUnderTheRunRulesTheTopCardOtherwiseAndNothingFromAFixedStack()
    {
        Setup();
        CardStack alt = Stack("Alt", 0, CardStack.Rule.AlternatingColors);
        PlayingCard nine = Deal(Card.Value.Nine, Card.Suit.Spades, alt);
        PlayingCard eight = Deal(Card.Value.Eight, Card.Suit.Hearts, alt);
        PlayingCard seven = Deal(Card.Value.Seven, Card.Suit.Clubs, alt);
        // Nine of Spades, Eight of Hearts and Seven of Clubs alternate colours and fall by one, so
        // the run from the nine can be lifted.
        Assert.True(alt.canPickup(nine));
        Deal(Card.Value.Six, Card.Suit.Spades, alt);
        // The Six of Spades is black on the black Seven, which breaks the run below the nine; the
        // top card alone can still be lifted.
        Assert.False(alt.canPickup(nine));
        Assert.True(alt.canPickup(alt.topCard()));

        CardStack down = Stack("Down", 0, CardStack.Rule.SuitInOrderKA);
        PlayingCard ten = Deal(Card.Value.Ten, Card.Suit.Hearts, down);
        Deal(Card.Value.Nine, Card.Suit.Hearts, down);
        // Ten and Nine of Hearts are a same-suit run; the Eight of Diamonds breaks it.
        Assert.True(down.canPickup(ten));
        Deal(Card.Value.Eight, Card.Suit.Diamonds, down);
        Assert.False(down.canPickup(ten));

        CardStack up = Stack("Up", 0, CardStack.Rule.SuitInOrderAK);
        PlayingCard ace = Deal(Card.Value.Ace, Card.Suit.Clubs, up);
        Deal(Card.Value.Two, Card.Suit.Clubs, up);
        // On an ace-up stack no run is lifted, only the top card, and nothing at all once moveable
        // is false.
        Assert.False(up.canPickup(ace));
        Assert.True(up.canPickup(up.topCard()));
        up.moveable = false;
        Assert.False(up.canPickup(up.topCard()));

        // A stack refuses to lift a card that lies in a different stack.
        Assert.False(alt.canPickup(Deal(Card.Value.Five, Card.Suit.Hearts, up)));
    }

    [Fact]
    public void SplitRemoveAndSortRecomputeTheFaceUpSpread()
    {
        Setup();
        CardStack stack = Stack("Stack", 0, CardStack.Rule.Random);
        var dealt = new List<PlayingCard>();
        dealt.Add(Deal(Card.Value.Ace, Card.Suit.Clubs, stack, false));
        // One face-down Ace of Clubs, then 19 face-up cards: values 1 to 13 in Hearts while i is
        // below 13, then 1 to 6 in Spades.
        for (int i = 0; i < 19; i++)
        {
            dealt.Add(Deal((Card.Value)(1 + i % 13), i < 13 ? Card.Suit.Hearts : Card.Suit.Spades, stack));
        }
        Vector3 pos, rot;
        stack.nthPosition(1, out pos, out Vector3 _);
        stack.nthPosition(2, out Vector3 next, out rot);
        // The stack top is at 960 + 300 = 1260; the first face-up card sits 14 px below it, the
        // face-down step.
        Assert.Equal(14f, 960 + 300 - pos.y, 3);
        // Nineteen face-up cards no longer fit at 56 px, so the gap shrinks to (860 - 14) / 19,
        // about 44.5 px.
        Assert.Equal((860f - 14f) / 19f, pos.y - next.y, 3);

        CardStack other = Stack("Other", 300, CardStack.Rule.Random);
        // Split at dealt[10] moves that card and every card above it, ten in all, to Other in
        // order, leaving ten behind.
        Assert.True(stack.split(dealt[10], other));
        Assert.Equal(10, stack.numCards());
        Assert.Equal(dealt.Skip(10), other.cards);
        stack.nthPosition(2, out next, out rot);
        // With ten cards the full 56 px step is used again; after a second of animation the third
        // card has reached its new spot.
        Assert.Equal(56f, pos.y - next.y, 3);
        Engine.RunSeconds(1f);
        Assert.Equal(next.y, dealt[2].transform.position.y, 1);

        // removeCard succeeds once and returns false for a card no longer in the stack.
        Assert.True(stack.removeCard(dealt[1]));
        Assert.False(stack.removeCard(dealt[1]));
        Assert.False(stack.removeStack(other));
        // Index 0 with no target empties Other.
        Assert.True(other.split(0, null));
        Assert.Equal(0, other.numCards());

        // The deck records the current order; two swaps scramble the stack and sortToDeck brings
        // it back to the deck's order.
        CardDeck deck = new CardDeck(stack.cards.Select(c => c.model).ToArray());
        Tools.Swap(stack.cards, 0, 5);
        Tools.Swap(stack.cards, 2, 8);
        stack.sortToDeck(deck);
        for (int i = 0; i < deck.numCards(); i++)
        {
            Assert.True(deck.cardAt(i).Equals(stack.cards[i].model));
        }
    }

    [Fact]
    public void SpiderTimerShowsStacksDoneOfMaxWithADeltaAndCountsTheScoreUp()
    {
        GameObject go = new GameObject("Timer", typeof(RectTransform));
        SpiderGameTimerView view = go.AddComponent<SpiderGameTimerView>();
        view.score = new GameObject("Score", typeof(RectTransform)).AddComponent<Text>();
        view.stackLabel = new GameObject("Stacks", typeof(RectTransform)).AddComponent<Text>();
        view.fxParent = go.transform;
        view.scoreAddPrefab = new GameObject("ScoreAdd", typeof(RectTransform), typeof(Text));
        view.scoreAddPrefab.SetActive(false);
        // warmup and one engine step leave the label as a dash until a maximum is set.
        view.warmup();
        Engine.Step();
        Assert.Equal("-", view.stackLabel.text);

        view.setMaxStacks(8);
        Assert.Equal("0 / 8", view.stackLabel.text);
        // Adding a stack with the effect flag spawns a "+1" Text under fxParent from
        // scoreAddPrefab.
        view.setStacks(1, true, new Vector3(100, 100, 0));
        Assert.Equal("1 / 8", view.stackLabel.text);
        Assert.Contains(go.GetComponentsInChildren<Text>(), t => t.text == "+1");

        // The score counts up rather than jumping: after 0.25 s the shown value, commas stripped,
        // lies strictly between 0 and 500, and by 1.25 s it reads 500.
        view.setScore(500, true, Vector3.zero);
        Engine.RunSeconds(0.25f);
        Assert.InRange(int.Parse(view.score.text.Replace(",", "")), 1, 499);
        Engine.RunSeconds(1f);
        Assert.Equal("500", view.score.text);
    }
}
