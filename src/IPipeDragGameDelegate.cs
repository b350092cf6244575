/*
 * Drag callbacks for pipe shapes. exitShape returns the next shape and, through out parameters,
 * its grid position and whether filling stops.
 */
using SimpleSignals;
using UnityEngine;

public interface IPipeDragGameDelegate
{
    bool pickupShape(PipeShape shape, bool forced = false);
    void dropShape(PipeShape shape);
    void dragShape(PipeShape shape);
    PipeShape exitShape(PipeShape shape, Vector2 gridPos, Anims.SlideDir exitDir, out Vector2 nextGridPos, out bool stopFill);
}
