/*
 * Runs the marble blocks on one spline. Start builds a ribbon mesh along the path. Each Update
 * moves, settles and merges blocks, and removes the ones that were absorbed. It then reports
 * neighbours with matching end colors and feeds queued marbles into the insert block at the start
 * of the path. Gap queries map a shot segment onto gaps between or inside blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovePath : MonoBehaviour {
    /// <summary>
    /// Speed in distance per second that blocks ease toward; restitution scales how fast
    /// UpdateSpeed closes the difference.
    /// </summary>
    public float targetSpeed = 0.01f;
    public float restitution = 0.01f;

     [HideInInspector]
    public BezierSpline spline;

    /// <summary>
    /// Ordered by distance: index 0 is nearest the start, and new insert blocks go to the front.
    /// Update relies on this order when it compares block i with block i+1.
    /// </summary>
    public List<MarbleBlock> marbleBlocks = new List<MarbleBlock>(20);
    /// <summary>
    /// Merged blocks are collected here during Update and removed after the block loop; the list is
    /// emptied before Update ends.
    /// </summary>
    List<MarbleBlock> disposedBlocks = new List<MarbleBlock>(20);
    
    [HideInInspector]
    public List<NamedColor> pathColorQueue = new List<NamedColor>();
    /// <summary>
    /// The block nearest the start, which receives new marbles; it follows merges.
    /// </summary>
    private MarbleBlock insertBlock;

    public bool isRunning;

    public CanvasMesh canvasMesh;
    Vector3[] uniformPoints;

    MarbleSpawner marbleSpawner;

    void Awake(){
    }

    /// <summary>
    /// Each segment between uniform points becomes a quad: 4 vertices and 6 indices. Example: 11
    /// points give 10 segments, 40 vertices and 60 indices. Each end's path percent comes from the
    /// summed chord length over the sampled length. The ribbon is 70% of a marble wide.
    /// </summary>
    IEnumerator Start () {
        marbleSpawner = MarbleSpawner.instance;
        spline = GetComponent<BezierSpline>();
        uniformPoints = spline.getUniformPoints();
        
        var segmentCount = uniformPoints.Length-1;
        canvasMesh.Verts = new Vector3[segmentCount * 4];
        canvasMesh.Colors = new Color32[segmentCount * 4];
        canvasMesh.UVs = new Vector2[segmentCount * 4];
        canvasMesh.Triangles = new int[segmentCount * 6];
        float dist = 0;
        var totalLength = spline.getSampledLength();
        for(int i = 0; i < segmentCount; i++){
           Vector3 point0 = uniformPoints[i];
           Vector3 point1 = uniformPoints[i+1];
           var segmentLength = (point1 - point0).magnitude;
           var pathPercent = dist/totalLength;
           float pathPercent2 = (dist + segmentLength)/totalLength;
           var direction0 = spline.GetDirection(pathPercent);
           var direction1 = spline.GetDirection(pathPercent2);
           AddPathSegmentToCanvasMesh(i, canvasMesh, point0, direction0, point1, direction1, marbleSpawner.marbleSize * .70f );
           dist += segmentLength;
        }
        yield return 0;
    }

    /// <summary>
    /// Every entry in chainLengths is at least 1, so 60 sets leave marbles queued for the first
    /// block's constructor, which dereferences its marble.
    /// </summary>
    public void Reset(){
        for(int i = 0; i < marbleBlocks.Count; i++){
            marbleBlocks[i].RecyclePathElements();;
        }
        marbleBlocks.Clear();
        if(marbleSpawner == null){
            marbleSpawner = MarbleSpawner.instance;
        }
        marbleSpawner.populatePath(this, 60);
        MarbleElement newMarble = GetNextMarbleInPath();
        insertBlock = new MarbleBlock(this, newMarble);
        marbleBlocks.Add(insertBlock);
    }

    public bool HasMarblesInQueue(){
        return pathColorQueue.Count > 0;
    }

    /// <summary>
    /// Pops the last queued color onto a pooled marble; returns null when the queue is empty.
    /// </summary>
    MarbleElement GetNextMarbleInPath(){
        if(pathColorQueue.Count > 0){
            var marbleInstance = marbleSpawner.SpawnMarble(this);
            marbleInstance.namedColor = pathColorQueue[pathColorQueue.Count-1];
            pathColorQueue.RemoveAt(pathColorQueue.Count-1);
            marbleInstance.movePath = this;
            return marbleInstance;
        }else{
            return null;
        }
    }

    public MarbleBlock GetMarbleBlockFor(PathElement pathElement){
        for(int i = 0; i < marbleBlocks.Count; i++){
            MarbleBlock marbleBlock = marbleBlocks[i];
            if(marbleBlock.blockElements.IndexOf(pathElement) >= 0){
                return marbleBlock;
            }
        }
        return null;
    }


    /// <summary>
    /// The shot is moved into local space because uniformPoints are local. Each path segment it
    /// crosses is refined to a path percent and checked for a gap. Found gaps fill gapDatas from
    /// index 0, and the search stops with an error when the array is full.
    /// </summary>
    public bool TryFindGapsInPath(Vector3 start, Vector3 end, ref GapData[] gapDatas, ref int gapCount){
        var localStart = transform.InverseTransformPoint(start);
        var localEnd = transform.InverseTransformPoint(end);

        gapCount = 0;
        //Find all intersection points, calc path percents
        for(int i = 0; i < this.uniformPoints.Length-1; i++){
            Vector3 p0 = this.uniformPoints[i];
            Vector3 p1 = this.uniformPoints[i+1];
            Vector3 intersection = Vector3.zero;
            if(SegmentUtils.SegmentIntersects(localStart, localEnd, p0, p1, ref intersection)){
                Vector3 worldIntersection = transform.TransformPoint(intersection);
                // A starting guess from the segment index that GetClosestPointOnPath refines.
                float pathPercent = (float)i / (float)this.uniformPoints.Length;
                pathPercent = spline.GetClosestPointOnPath(worldIntersection, pathPercent);
                float gapSize = 0;
                if(TryGetGapSize(pathPercent, out gapSize)){
                    Debug.Log("GapSize:" + gapSize);
                    gapDatas[gapCount] = new GapData{ intersection = worldIntersection, pathPercent = pathPercent, gapLength = gapSize };
                    gapCount ++;
                    if(gapCount >= gapDatas.Length){
                        Debug.LogError("Gap count exceeds the size of the gapDatas array, initialize a larger array to avoid this case");
                        Debug.Break();
                        break;
                    }
                }
            }
        }

        return gapCount > 0;
    }

    /// <summary>
    /// Returns the first match of two kinds. The first is between the last element of block i and
    /// the first of block i+1, measured edge to edge. Example: centres 100 and 250 with radii 25
    /// give 100. The second is inside a block spanning pathPercent: the first run of non-collider
    /// elements, measured outer edge to outer edge.
    /// </summary>
    bool TryGetGapSize(float pathPercent, out float gapSize){
        gapSize = 0;
        for(var i = 0; i < marbleBlocks.Count; i++){
            var marbleBlock = marbleBlocks[i];
            var lastElement = marbleBlock.GetLastElement();
            if(lastElement == null){
                continue;
            }
            if(i < marbleBlocks.Count -1){
                var nextBlock = marbleBlocks[i+1];
                PathElement nextFirst = nextBlock.GetFirstElement();
                if(lastElement.pathPosition < pathPercent && nextFirst.pathPosition > pathPercent){
                    gapSize = nextFirst.distanceAlongPath - lastElement.distanceAlongPath;
                    gapSize = gapSize - (nextFirst.radius + lastElement.radius);
                    return true;
                }
            }
            var firstElement = marbleBlock.GetFirstElement();
            if(firstElement.pathPosition < pathPercent && lastElement.pathPosition  > pathPercent){
                PathElement gapFirstElement = null;
                PathElement gapLastElement = null;
                for(int j = 0; j < marbleBlock.blockElements.Count; j++){
                    var element = marbleBlock.blockElements[j];
                    if(gapFirstElement == null){
                        if(!element.isCollider){
                            gapFirstElement = element;
                        }
                    }else{
                        // Spacers do not end the run; the element before the next collider marble
                        // does.
                        if(element.isCollider && ! (element is SpacerElement)){
                            gapLastElement = marbleBlock.blockElements[j-1];
                            break;
                        }
                    }
                }
                if(gapFirstElement != null){
                    if(gapLastElement == null){
                        gapLastElement = marbleBlock.GetLastElement();
                    }
                    gapSize = gapLastElement.distanceAlongPath - gapFirstElement.distanceAlongPath;
                    gapSize = gapSize + (gapLastElement.radius + gapFirstElement.radius);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Drops trailing queued entries of this color, which are the marbles due to spawn next, and
    /// returns how many were dropped.
    /// </summary>
    public bool TryClearSetFromMarbleQueue(MarbleColor colorName, out int count){
        count = 0;
        while(pathColorQueue.Count > 0 && pathColorQueue[pathColorQueue.Count-1].name == colorName){
            pathColorQueue.RemoveAt(pathColorQueue.Count-1);
            count ++;
        }
        return count > 0;
    }


    /// <summary>
    /// Blocks are walked from front to back, so block i+1 has already moved and settled before
    /// block i is checked against it. Merged blocks stay in the list until after the loop, which
    /// keeps the indices valid.
    /// </summary>
    void Update(){
        if(!isRunning){
            return;
        }

        for(int i = marbleBlocks.Count-1; i >= 0 ; i--){
            var marbleBlock = marbleBlocks[i];
            marbleBlock.UpdateSpeed(Time.deltaTime);
            marbleBlock.startDistance += (marbleBlock.speed*Time.deltaTime);

            marbleBlock.SettleBlockElements();
            if(i < marbleBlocks.Count - 1){
                var firstBlock = marbleBlocks[i];
                var secondBlock = marbleBlocks[i+1];
                if( firstBlock.endDistance > secondBlock.startDistance){
                    firstBlock.MergeBlock(secondBlock);
                    if(secondBlock == insertBlock){
                        insertBlock = firstBlock;
                    }
                    secondBlock.mergedInto = firstBlock;
                    disposedBlocks.Add(secondBlock);
                }
            }
        }


        for(int i = 0; i < disposedBlocks.Count; i++){
            var disposedBlock = disposedBlocks[i];
            marbleBlocks.Remove(disposedBlock);
        }
        for(int i = 0; i < disposedBlocks.Count; i++ ){
            MarbleBlock removedBlock = disposedBlocks[i];
            if(removedBlock.mergedInto != null){
                MarbleGameController.instance.OnBlocksMerged(removedBlock.mergedInto, removedBlock);
                // The handler sees the absorbed block's elements before they are cleared; they now
                // belong to mergedInto.
                removedBlock.blockElements.Clear();
            }
        }
        disposedBlocks.Clear();

        // Reports each pair of neighbouring blocks whose facing ends are marbles of the same
        // color, on every frame the pair qualifies.
        if(marbleBlocks.Count > 1){
            for(int i = 0; i < marbleBlocks.Count-1; i++){
                var block = marbleBlocks[i+1];
                var prevBlock = marbleBlocks[i];
                var prevElement = prevBlock.GetLastElement();
                var element = block.GetFirstElement();
                if(prevElement != null && element != null){
                    if(prevElement.namedColor.name == element.namedColor.name && prevElement is MarbleElement && element is MarbleElement){
                        MarbleGameController.instance.OnMagnetizeBlocks(prevBlock, block);
                    }
                }
            }
        }

        if(insertBlock == null){
            MarbleElement newMarble = GetNextMarbleInPath();
            insertBlock = new MarbleBlock(this, newMarble);
            marbleBlocks.Insert(0, insertBlock);
        }else{
            var marbleSize = MarbleSpawner.instance.marbleSize;
            // While the insert block's rear edge is more than one marble past the start, a new
            // marble is placed touching it from behind. Example: start 120, size 50 and radius 25
            // give a centre of 95 and a new start of 70, then a centre of 45 and a start of 20,
            // and the loop stops.
            while(  insertBlock.startDistance > marbleSize && HasMarblesInQueue()){
                MarbleElement newMarble = GetNextMarbleInPath();
                newMarble.distanceAlongPath = insertBlock.startDistance - newMarble.radius;
                insertBlock.InsertElement(newMarble);
                insertBlock.startDistance = (newMarble.distanceAlongPath-newMarble.radius);
                newMarble.UpdateTransform();
            }
        }

        // With the queue empty, only the first non-empty block is checked. Its fixed flag is
        // cleared unless a back-speed timer is running.
        if(!HasMarblesInQueue()){
            for(int i = 0; i < marbleBlocks.Count; i++){
                MarbleBlock marbleBlock = marbleBlocks[i];
                if(marbleBlock.blockElements.Count > 0){
                    if(marbleBlock.isFixedSpeed){
                        if(marbleBlock.backSpeedSeconds != 0){
                            break;
                        }
                        marbleBlock.isFixedSpeed = false;
                    }
                    return;
                }
            }
        }

    }

    /// <summary>
    /// Clears the caller's list, then adds every element, block by block in order.
    /// </summary>
    public void GetPathElements(List<PathElement> elements){
        elements.Clear();
        for(int j = 0; j < marbleBlocks.Count; j++){
            MarbleBlock marbleBlock = marbleBlocks[j];
            for(int i = 0; i < marbleBlock.blockElements.Count; i++){
                PathElement pathElement = marbleBlock.blockElements[i];
                elements.Add(pathElement);
            }
        }
    }

    /// <summary>
    /// Not clamped. Example: 500 on a path of length 2000 gives 0.25.
    /// </summary>
    public float GetDistanceAsPercent(float distance){
        var totalLength = spline.getSampledLength();
        var percent =  distance/(totalLength);
        return percent;
    }

    /// <summary>
    /// Crossing the direction with forward gives a side offset in the XY plane, half the width each
    /// way. The quad is split into triangles 0-1-2 and 2-3-0, with UVs running 0 to 1 across the
    /// ribbon and along each segment.
    /// </summary>
    void AddPathSegmentToCanvasMesh(int segmentIndex, 
        CanvasMesh canvasMesh, 
        Vector3 startPoint, 
        Vector3 startDirection, 
        Vector3 endPoint, 
        Vector3 endDirection, 
        float size){

        var rt0 = Vector3.Cross(startDirection, Vector3.forward).normalized * (size/2);
        var rt1 = Vector3.Cross(endDirection, Vector3.forward).normalized * (size/2);
        var verts = canvasMesh.Verts;
        var colors = canvasMesh.Colors;
        var triangles = canvasMesh.Triangles;
        var uvs = canvasMesh.UVs;
        var firstVertIndex = segmentIndex * 4;
        var firstTriangleIndex = segmentIndex * 6;
        verts[firstVertIndex+0] = startPoint - rt0;
        verts[firstVertIndex+1] = startPoint + rt0;
        verts[firstVertIndex+2] = endPoint + rt1;
        verts[firstVertIndex+3] = endPoint - rt1;
        colors[firstVertIndex+0] = Color.white;
        colors[firstVertIndex+1] = Color.white;
        colors[firstVertIndex+2] = Color.white;
        colors[firstVertIndex+3] = Color.white;
        uvs[firstVertIndex+0] = new Vector2(0, 0);
        uvs[firstVertIndex+1] = new Vector2(1, 0);
        uvs[firstVertIndex+2] = new Vector2(1, 1);
        uvs[firstVertIndex+3] = new Vector2(0, 1);
        triangles[firstTriangleIndex + 0] = firstVertIndex + 0;
        triangles[firstTriangleIndex + 1] = firstVertIndex + 1;
        triangles[firstTriangleIndex + 2] = firstVertIndex + 2;
        triangles[firstTriangleIndex + 3] = firstVertIndex + 2;
        triangles[firstTriangleIndex + 4] = firstVertIndex + 3;
        triangles[firstTriangleIndex + 5] = firstVertIndex + 0;
    }

    /// <summary>
    /// Outlines each block with a line offset 100 units to the side, sampled every 20 distance
    /// units with caps at both ends, and labels each element with its index and its block index.
    /// </summary>
    void OnDrawGizmos(){
        foreach(var marbleBlock in marbleBlocks){
            var increment = 20;
            var totalLength = marbleBlock.endDistance - marbleBlock.startDistance;
            var remaining = totalLength;
            var start = marbleBlock.startDistance;
            Vector3 lastPoint = Vector3.zero;
            Vector3 lastSide = Vector3.zero;

            while(remaining > 0){
                var currentPathPercent = GetDistanceAsPercent(start + (totalLength-remaining));
                var nextPathPercent = currentPathPercent + GetDistanceAsPercent((increment < remaining ? increment : remaining));

                currentPathPercent = Mathf.Clamp(currentPathPercent, 0, 1);
                nextPathPercent = Mathf.Clamp(nextPathPercent, 0, 1);

                var currentPoint = spline.GetPoint(currentPathPercent);
                lastPoint = spline.GetPoint(nextPathPercent);
                var currentDir = spline.GetDirection(currentPathPercent);
                var nextDir = spline.GetDirection(nextPathPercent);
                var currentSide = new Vector3(-currentDir.y, currentDir.x).normalized * (100);
                lastSide = new Vector3(-nextDir.y, nextDir.x).normalized * (100);

                if(remaining == totalLength){
                   Gizmos.DrawLine(currentPoint, currentPoint + currentSide);
                }

                remaining-=increment;
                Gizmos.DrawLine(currentPoint + currentSide, (lastPoint + lastSide));
            }

            Gizmos.DrawLine(lastPoint, (lastPoint + lastSide));
        }

        foreach(var marbleBlock in marbleBlocks){
            for(int i = 0; i < marbleBlock.blockElements.Count; i++){
                var pathObject = marbleBlock.blockElements[i];
                Vector2 dir = new Vector2(-pathObject.direction.y, pathObject.direction.x).normalized;
                dir*=pathObject.radius;
                drawString(i.ToString(), pathObject.mTransform.position, dir.x, dir.y);
                int blockIndex = marbleBlocks.IndexOf(marbleBlock);
                dir = new Vector2(-pathObject.direction.y, pathObject.direction.x).normalized;
                dir*=-pathObject.radius;
                drawString(blockIndex.ToString(), pathObject.mTransform.position, dir.x, dir.y, (blockIndex < 0 ? Color.red : Color.white));
            }
        }
    }


    public static void drawString(string text, Vector3 worldPos, float oX = 0, float oY = 0, Color? colour = null){
    }

    static Vector3 TransformByPixel(Vector3 position, float x, float y){
        return TransformByPixel(position, new Vector3(x, y));
    }

    static Vector3 TransformByPixel(Vector3 position, Vector3 translateBy){
            return position;
    }

}
