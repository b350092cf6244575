/*
 * Holds the marble about to be fired and a second marble waiting in a side slot, drawing their
 * colours from a hopper queue that MarbleSpawner refills. LoadMarbles fills both places.
 * TryShootMarble fires the active marble, turns the barrel toward the target and calls
 * LoadNextMarble, which slides the waiting marble into the barrel and draws a new one. Each drawn
 * colour is checked against MarbleGameController's set info and replaced if it fails the filter. A
 * click on the cannon swaps the two colours.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class Cannon : MonoBehaviour, IPointerClickHandler
{
    public MarbleElement activeMarble;
    public MarbleElement nextMarble;
    public RectTransform nextMarbleSlot;
    public float nextMarbleScale = 0.4f;
    public float shotSpeed = 100f;
    [HideInInspector]
    public Queue<NamedColor> hopperColorQueue = new Queue<NamedColor>();

    private MarbleSpawner marbleSpawner;
    public BackgammonAudioModel audioModel;

    void Awake() {
    }

    /// <summary>
    /// Refills the hopper and recycles both marbles, leaving the cannon empty with zero rotation
    /// until LoadMarbles runs.
    /// </summary>
    public void Reset()
    {
        marbleSpawner = MarbleSpawner.instance;
        marbleSpawner.populateHopper(this);
        if(activeMarble != null)
        {
            activeMarble.Recycle();
            activeMarble = null;
        }
        if(nextMarble != null)
        {
            nextMarble.Recycle();
            nextMarble = null;
        }

        this.transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Dequeues one colour and spawns a marble. A colour counts as valid when its set info has
    /// maxSetLength of at least 2 and more than one set; the dequeued colour is kept if it is
    /// valid, and a random valid one replaces it otherwise.
    /// </summary>
    MarbleElement GetNextMarbleInHopper(NamedColor? currentColor = null) {
        if(hopperColorQueue.Count > 0) {
            Dictionary<MarbleColor, SetInfo> colorMap = MarbleGameController.instance.GetColorSetInfo();
            NamedColor color = hopperColorQueue.Dequeue();
            var marble = marbleSpawner.SpawnMarble(null);

            var validColorSets = colorMap.Where(p => p.Value.maxSetLength >= 2 && p.Value.numSets > 1).ToDictionary(p => p.Key, p => p.Value);

            if(validColorSets != null && validColorSets.Count > 0) {
                if(validColorSets.ContainsKey(color.name)) {
                    marble.namedColor = color;
                } else {
                    // Value() is scaled by the count and truncated to an index; e.g. 0.7 with 3
                    // entries gives 2.
                    var index = (int)(MultiplayerModel.Random.Value()*validColorSets.Count);
                    marble.namedColor = marbleSpawner.GetNamedColor(validColorSets.Keys.ToList()[index]);
                }
            } else if(currentColor != null) {
                //Exclude the current color used by the cannon
                var nonCurrentColorSets = colorMap.Where(p => p.Key != currentColor.Value.name).ToDictionary(p => p.Key, p => p.Value);
                // When no colour is valid, the draw avoids repeating currentColor; if currentColor
                // is the only colour left, it is kept.
                if(nonCurrentColorSets != null && nonCurrentColorSets.Count > 0) {
                    var index = (int)(MultiplayerModel.Random.Value()*nonCurrentColorSets.Count);
                    marble.namedColor = marbleSpawner.GetNamedColor(nonCurrentColorSets.Keys.ToList()[index]);
                } else {
                    marble.namedColor = currentColor.Value;
                }
            } else {
                marble.namedColor = color;
            }

            return marble;

        } else {
            // With the queue empty, the hopper is refilled and the draw retried, which needs
            // populateHopper to enqueue at least one colour.
            marbleSpawner.populateHopper(this);
            return GetNextMarbleInHopper(currentColor);
        }
    }

    /// <summary>
    /// Brings the loaded marbles in line with a new list of allowed colours. The active marble
    /// changes only if its colour is not allowed, while the next marble is always redrawn at
    /// random. An empty list changes nothing.
    /// </summary>
    public void OverrideColor(List<MarbleColor> validColors)
    {
        if(validColors.Count == 0) {
            return;
        }

        if(activeMarble != null && !validColors.Contains(activeMarble.namedColor.name)) {
            var index = (int)(MultiplayerModel.Random.Value()*validColors.Count);
            activeMarble.namedColor = marbleSpawner.GetNamedColor(validColors[index]);
        }

        if(nextMarble != null) {
            var index = (int)(MultiplayerModel.Random.Value()*validColors.Count);
            nextMarble.namedColor = marbleSpawner.GetNamedColor(validColors[index]);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        SwapMarbles();

    }


    /// <summary>
    /// Recycles whatever was loaded and draws two fresh marbles; the active colour is passed when
    /// drawing the second so its fallback avoids a duplicate.
    /// </summary>
    public void LoadMarbles()
    {
        if(activeMarble != null) {
            activeMarble.Recycle();
        }
        if(nextMarble != null) {
            nextMarble.Recycle();
        }

        var tempActiveMarble = GetNextMarbleInHopper();
        tempActiveMarble.transform.position = transform.position;
        tempActiveMarble.shootBehavior.speed = shotSpeed;
        activeMarble = tempActiveMarble;

        var tempNextMarble = GetNextMarbleInHopper(tempActiveMarble.namedColor);
        tempNextMarble.transform.position = nextMarbleSlot.position;
        tempNextMarble.shootBehavior.speed = shotSpeed;

        // Shrunk to nextMarbleScale while it waits in the slot; LoadNextMarble scales it back to
        // 1.
        tempNextMarble.mTransform.localScale = new Vector3(nextMarbleScale, nextMarbleScale, 1f);
        tempNextMarble.animator.SetTrigger("inHopperTrigger");

        nextMarble = tempNextMarble;
    }

    /// <summary>
    /// Over shotDelay the waiting marble moves from the slot to the barrel and grows from
    /// nextMarbleScale to 1. When the move ends, it becomes the active marble and a new marble,
    /// drawn to avoid currentColor, fills the slot.
    /// </summary>
    public void LoadNextMarble(float shotDelay = 0.2f, NamedColor? currentColor = null)
    {
        StartCoroutine(Anims.move(nextMarble.mTransform, nextMarble.mTransform.position, this.transform.position, shotDelay, 0f, Anims.Modes.Linear, ()=>{
            activeMarble = nextMarble;
            var temp = GetNextMarbleInHopper(currentColor);
            temp.transform.position = nextMarbleSlot.position;
            temp.shootBehavior.speed = shotSpeed;

            temp.mTransform.localScale = new Vector3(nextMarbleScale, nextMarbleScale, 1f);
            temp.animator.SetTrigger("inHopperTrigger");
            nextMarble = temp;
        }));
        nextMarble.animator.SetTrigger("resetTrigger");
        StartCoroutine(Anims.scale(nextMarble.mTransform, nextMarbleScale, 1f, shotDelay, 0f, Anims.Modes.Exp));
    }

    /// <summary>
    /// Only the colours trade places; both marbles keep their objects and positions.
    /// </summary>
    public void SwapMarbles()
    {
        if(activeMarble != null && nextMarble != null)
        {
            NamedColor temp = activeMarble.namedColor;
            activeMarble.namedColor = nextMarble.namedColor;
            nextMarble.namedColor = temp;
        }
    }

    public bool TryShootMarble(Vector3 targetWorldPos, float reloadTime = 0.2f)
	{
        if(activeMarble != null)
        {
            activeMarble.GetComponent<ShootBehavior>().ShootAt(targetWorldPos, shotSpeed);

            // Barrel angle is measured from down when the target is to the right and from up
            // otherwise, then shifted by -180 on the right; e.g. a target straight right gives
            // 90-180 = -90, straight left gives +90, and straight up gives 0.
            var rot = Vector3.Angle((targetWorldPos.x > this.transform.position.x) ? Vector3.down : Vector3.up, targetWorldPos - this.transform.position);
            if(targetWorldPos.x > this.transform.position.x){
                rot -= 180f;
            }
			this.transform.localEulerAngles = new Vector3(0f, 0f, rot);
			// Snaps the waiting marble to its slot so the reload move starts from there.
			nextMarble.mTransform.position = nextMarbleSlot.position;
            LoadNextMarble(reloadTime, activeMarble.namedColor);
            // Cleared after LoadNextMarble starts, so further calls return false until the reload
            // move assigns a new active marble.
            activeMarble = null;
            audioModel.Play(audioModel.checkMoved);
            return true;
        }
        return false;
	}
}
