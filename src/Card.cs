/*
 * The model of one playing card: rank, suit and the suit's colour. Ranks run from Ace (1) to King
 * (13) so that CardStack can compare them as integers; hearts and diamonds are red, clubs and spades
 * black. Two cards are equal when rank and suit match.
 */
public class Card
{
    public enum Value { Ace = 1, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King }
    public enum Suit { Clubs, Diamonds, Hearts, Spades }
    public enum SuitColor { Black, Red }

    public Value val;
    public Suit suit;
    public SuitColor suitColor;

    public Card(Value val, Suit suit)
    {
        this.val = val;
        this.suit = suit;
        suitColor = (suit == Suit.Hearts || suit == Suit.Diamonds) ? SuitColor.Red : SuitColor.Black;
    }

    public bool Equals(Card other)
    {
        return other != null && other.val == val && other.suit == suit;
    }
}
