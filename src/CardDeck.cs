/*
 * A deck order: the cards in the order they were dealt, which CardStack.sortToDeck puts a pile
 * back into. cardAt gives null past either end.
 */
using System.Collections.Generic;

public class CardDeck
{
    private List<Card> cards;

    public CardDeck(params Card[] cards)
    {
        this.cards = new List<Card>(cards);
    }

    public int numCards()
    {
        return cards.Count;
    }

    public Card cardAt(int index)
    {
        return (index >= 0 && index < cards.Count) ? cards[index] : null;
    }
}
