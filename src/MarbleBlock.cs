/*
 * Tracks a run of touching path elements that travel as one unit along a MovePath. The block keeps
 * a start and end distance and a shared speed for the whole run. Each frame MovePath advances
 * startDistance, then SettleBlockElements grows spacers and lays the elements end to end from that
 * start, which also recomputes endDistance. Blocks that overlap are joined with MergeBlock, and
 * UpdateSpeed eases the speed toward the path's target, a magnet speed or a stop. The color-run
 * queries read the list in order, so blockElements has to stay sorted from the rear of the block
 * to its front.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System;

[System.Serializable]
public class MarbleBlock {
    public MovePath movePath{ get; private set; }
    /// <summary>
    /// Leading edge of the last element, in the same distance units as element radius; it is
    /// recomputed by every PackElements call.
    /// </summary>
    public float endDistance;
    /// <summary>
    /// Trailing edge of the first element. MovePath adds speed*deltaTime to it each frame, and
    /// PackElements places every element from this value.
    /// </summary>
    public float startDistance;
    public float speed;
    /// <summary>
    /// When it is nonzero, UpdateSpeed pulls speed toward it and never lets speed fall below it.
    /// </summary>
    public float magnetSpeed;
    /// <summary>
    /// While set, UpdateSpeed leaves speed unchanged unless a back-speed timer or a magnet speed
    /// takes priority.
    /// </summary>
    public bool isFixedSpeed;
    public List<PathElement> blockElements;
    public bool isMagnetized;
    public int comboSetLength;

    /// <summary>
    /// Set by MovePath when this block is absorbed into another one, so the merge can be reported
    /// after the block is removed from the list.
    /// </summary>
    public MarbleBlock mergedInto;
    /// <summary>
    /// Countdown in seconds. While it is positive, speed is held, and when it runs out speed is set
    /// to 0.
    /// </summary>
    public float backSpeedSeconds;

    /// <summary>
    /// Returns null for an empty block; TryGetGapSize uses that null to skip the block.
    /// </summary>
    public PathElement GetLastElement(){
        int count = blockElements.Count;
        if(count > 0){
            return blockElements[count-1];
        }
        return null;
    }

    public PathElement GetFirstElement(){
        if(blockElements.Count > 0){
            return blockElements[0];
        }
        return null;
    }

    public void RecyclePathElements(){
        for(int i = 0; i < blockElements.Count; i++){
            blockElements[i].Recycle();
        }
        blockElements.Clear();
    }

    /// <summary>
    /// Copies only speed and the fixed flag to the other block. A null target is ignored.
    /// </summary>
    public void ImpartMotion(MarbleBlock other){
        if(other == null){
            return;
        }
        other.isFixedSpeed = isFixedSpeed;
        other.speed = speed;
    }

    /// <summary>
    /// firstElement is dereferenced, so it must not be null. Example: an element centred at 100
    /// with radius 25 gives startDistance 75 and endDistance 125.
    /// </summary>
    public  MarbleBlock(MovePath movePath, PathElement firstElement){
        endDistance = 0;
        startDistance = firstElement.distanceAlongPath - firstElement.radius;
        this.movePath = movePath;
        speed = movePath.targetSpeed;
        isFixedSpeed = false;
        blockElements = new List<PathElement>(5);
        blockElements.Add(firstElement);
        endDistance =  startDistance + firstElement.radius*2;
    }

    /// <summary>
    /// Appends the other block's elements after this block's own, then repacks them from this
    /// block's startDistance, which closes any gap between the two. The other block's list is left
    /// as is; MovePath clears it later.
    /// </summary>
    public void MergeBlock(MarbleBlock otherBlock){
        for(int i = 0; i < otherBlock.blockElements.Count; i++){
            PathElement element = otherBlock.blockElements[i];
            blockElements.Add(element);
        }
        PackElements();
    }

    /// <summary>
    /// Counts same-color runs into a dictionary the caller supplies, so totals add up across calls.
    /// Example: red, red, blue, red gives red numSets 2 with maxSetLength 2, and blue numSets 1
    /// with maxSetLength 1.
    /// </summary>
    public void GetColorSetInfo(Dictionary<MarbleColor, SetInfo> setInfo){
        MarbleColor prevColor = MarbleColor.white;
        int streak = 0;

        for(int i = 0; i < blockElements.Count; i++){
            PathElement element = blockElements[i];
            // The i == 0 test makes the first element start a run even when its color matches the
            // white seed value.
            if(i == 0 || element.namedColor.name != prevColor){
                prevColor = element.namedColor.name;
                streak = 1;
                if(setInfo.ContainsKey(prevColor)){
                    setInfo[prevColor].numSets++;
                }else{
                    setInfo[prevColor] = new SetInfo{ numSets = 1, maxSetLength = 1 };
                }
            }else{
                streak++;
                if(streak > setInfo[prevColor].maxSetLength){
                    setInfo[prevColor].maxSetLength = streak;
                }
            }
        }
    }
    /// <summary>
    /// Picks an insert index from distanceAlongPath. An element at or past endDistance is appended,
    /// one at or before startDistance goes to the front. Otherwise the scan keeps the last index
    /// whose previous element lies behind it. Example: centres 25, 75 and 125 with an insert at 90
    /// gives index 2, between 75 and 125. Neither positions nor the block's edges are updated here.
    /// </summary>
    public void InsertElement(PathElement pathElement){
        int containingElementIndex = -1;

        float elementDistance = pathElement.distanceAlongPath;
        if (elementDistance >= endDistance || Mathf.Approximately(elementDistance, endDistance)){
            containingElementIndex = blockElements.Count;
        }else if (elementDistance <= startDistance || Mathf.Approximately(startDistance, elementDistance)){
            containingElementIndex = 0;
        }else{
            for (int i = 1; i < blockElements.Count; i++){
                var currentElement = blockElements[i];
                var prevElement = blockElements[i-1];
                if (prevElement.distanceAlongPath < elementDistance){
                    containingElementIndex = i;
                }
                if (currentElement.distanceAlongPath > elementDistance || Mathf.Approximately(currentElement.distanceAlongPath, elementDistance)){
                    break;
                }
            }
        }
        // The scan set no index, so the element goes before the last one. For a single-element
        // block this gives index 0.
        if(containingElementIndex < 0){
            containingElementIndex = (blockElements.Count -1);
        }

        // An empty block that is not first in the path's list is forced to index 0 and an error is
        // logged.
        if(blockElements.Count == 0 && movePath.marbleBlocks.IndexOf(this) > 0){
            containingElementIndex = 0;
            Debug.LogError("How'd you get a block with zero elements?", pathElement.gameObject);
        }

        blockElements.Insert(containingElementIndex, pathElement);
    }

    /// <summary>
    /// Finds the run of same-colored collider elements that contains setElement. It walks backward
    /// to find startIndex and forward to find the last index, and returns the length of the run.
    /// Example: b, r, r, r, g with setElement at index 2 gives startIndex 1 and a return value of
    /// 3. isWaitingForSpacer becomes true if any element in the run is a spacer. A non-collider
    /// setElement yields 1.
    /// </summary>
    public int GetSetLength(PathElement setElement, ref int startIndex, ref bool isWaitingForSpacer){
        int setElementIndex = blockElements.IndexOf(setElement);
        startIndex = setElementIndex;
        int setLength = setElementIndex;
        isWaitingForSpacer = false;

        // An element that is not in the block leaves startIndex at -1 and returns 1.
        if(setElementIndex < 0){
            Debug.LogError("Attempted to get setLength of elmenent not in block, startIndex:" + setElementIndex, setElement.gameObject);
            return 1;
        }

        for(int i = setElementIndex; i >= 0; i--){
            PathElement element = blockElements[i];
            if(element.namedColor.name != setElement.namedColor.name || !element.isCollider){
                break;
            }
            startIndex = i;
        }

        for(int i = startIndex; i < blockElements.Count; i++){
            PathElement element = blockElements[i];
            if(element.namedColor.name != setElement.namedColor.name || !element.isCollider){
                break;
            }
            setLength = i;
            if(element is SpacerElement){
                isWaitingForSpacer = true;
            }
        }

        return setLength - startIndex + 1;
    }

    /// <summary>
    /// Returns the path fraction of endDistance, the leading edge. endPathPercent below gives the
    /// fraction of startDistance.
    /// </summary>
    public float startPathPercent{
        get{return movePath.GetDistanceAsPercent(endDistance);}
    }

    public float endPathPercent{
        get{return movePath.GetDistanceAsPercent(startDistance);}
    }

    /// <summary>
    /// target must be in this block; otherwise IndexOf returns -1 and the list indexer throws. The
    /// replacement takes over the target's pathPosition and path.
    /// </summary>
    public void ReplaceElement(PathElement target, PathElement replaceWith){
        var index = blockElements.IndexOf(target);
        replaceWith.pathPosition = target.pathPosition;
        replaceWith.movePath = movePath;
        blockElements[index] = replaceWith;
    }

    /// <summary>
    /// Spacers are resized first so that PackElements spaces the elements with their new radius.
    /// </summary>
    public void SettleBlockElements(){
        UpdateSpacers();
        PackElements();
    }

    /// <summary>
    /// Sizes are diameters, so the result is halved into a radius. Example: initial 0, expandToSize
    /// 50, elapsed 0.1 and expandDuration 0.2 give 25, so radius 12.5. The clamp stops growth once
    /// elapsed passes expandDuration. elapsed is read here, not advanced. At duration, the spacer's
    /// target element takes its slot and the spacer is recycled.
    /// </summary>
    private void UpdateSpacers(){
        for(int i = 0; i < blockElements.Count; i++){
            var element = blockElements[i];
            if(element is SpacerElement){
                var spacer = (SpacerElement)element;

                var expandRange = spacer.expandToSize - spacer.initialSize;
                var expandSize = spacer.initialSize + (expandRange*(spacer.elapsed/spacer.expandDuration));
                spacer.radius = Mathf.Clamp(expandSize, 0, spacer.expandToSize) / 2;
                if(spacer.elapsed < spacer.duration){
                    spacer.StepTargetTowardsSpacer();
                }else{
                    spacer.targetElement.pathPosition = spacer.pathPosition;
                    this.ReplaceElement(spacer, spacer.targetElement);
                    if(spacer.targetElement is MarbleElement){
                        MarbleElement newMarble = (MarbleElement)spacer.targetElement;
                        MarbleGameController.instance.OnMarbleInserted(this.movePath, newMarble);
                    }
                     spacer.Recycle(true);
                }
            }
        }
    }

    /// <summary>
    /// Lays elements so they touch, starting from startDistance. Each centre is the previous centre
    /// plus both radii. Example: start 100 and radii 25, 25 give centres 125 and 175 and
    /// endDistance 200.
    /// </summary>
    private void PackElements(){
        if(blockElements.Count == 0){
            return;
        }

        float prevElementSize = 0;
        float prevDistance = this.startDistance;
        for(int i = 0; i < blockElements.Count; i++){
            var element = blockElements[i];
            //Update block position in path
            var size = prevElementSize + element.radius;

            // The error is only logged; the element is still given this block's path and placed.
            if(element.movePath == null){
                Debug.LogError("attempting to settle an element with a null movePath, index: " + i, element.gameObject);
            }
            element.movePath = this.movePath;
            element.distanceAlongPath = prevDistance + size;
            prevDistance += size;

            prevElementSize = element.radius;
            element.UpdateTransform();
        }

        var lastElement = blockElements[blockElements.Count-1];
        endDistance = lastElement.distanceAlongPath + lastElement.radius;

        // The controller is told again on every pack while the last element stays at or beyond the
        // end.
        if(lastElement.pathPosition >= 1){
            MarbleGameController.instance.OnElementReachedEndOfPath(movePath, lastElement);
        }
    }

    /// <summary>
    /// Priority order is the back-speed timer, then the magnet speed, then fixed speed, then easing
    /// toward targetSpeed. Example with restitution 0.5 and dt 0.1: speed 2 against target 1
    /// becomes 1.9; speed 0 becomes 0.05. Both are clamped so they never overshoot the target.
    /// Below magnetSpeed, speed snaps straight to it.
    /// </summary>
    public void UpdateSpeed(float deltaTime){
        if(backSpeedSeconds > 0){
            backSpeedSeconds -= deltaTime;
            // After the timer ends the block is stopped; on later calls it eases back unless it is
            // fixed or magnetized.
            if(backSpeedSeconds <= 0){
                backSpeedSeconds = 0;
                speed = 0;
            }
            return;
        }else if(magnetSpeed != 0){
            var speedDifference = magnetSpeed - speed;
            speed += speedDifference * movePath.restitution * 3 * deltaTime;
            if(speed < magnetSpeed){
                speed = magnetSpeed;
            }
            return;
        }else if(isFixedSpeed){
        }else if(speed > movePath.targetSpeed){
            speed -= (speed*movePath.restitution*deltaTime);
            if(speed < movePath.targetSpeed){
                speed = movePath.targetSpeed;
            }
        }else if(speed < movePath.targetSpeed){
            var speedDifference = movePath.targetSpeed - speed;
            speed += speedDifference * movePath.restitution * deltaTime;
            if(speed > movePath.targetSpeed){
                speed = movePath.targetSpeed;
            }
        }
    }

}
