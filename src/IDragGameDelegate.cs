/*
 * Shape input callbacks for pickup, drag, drop and tap. Pickup and tap return a bool.
 */
using SimpleSignals;
using UnityEngine;

public interface IDragGameDelegate
{
    bool pickupShape(DraggableShape card, bool forced = false);
    void dropShape(DraggableShape card, bool onlyToParent = false);
    void dragShape(DraggableShape card);
    bool tapShape(DraggableShape card);
}
