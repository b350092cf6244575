/*
 * Card input callbacks for pickup, drag, drop and tap. Pickup and tap return a bool.
 */
using SimpleSignals;
using UnityEngine;

public interface ICardGameDelegate
{
    bool pickupCard(PlayingCard card, bool forced = false);
    void dropCard(PlayingCard card, bool onlyToParent = false);
    void dragCard(PlayingCard card);
    bool tapCard(PlayingCard card);
}
