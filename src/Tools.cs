// Default
using System;
using System.Collections.Generic;
using System.Collections;

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

public static class Tools
{
    #region Parse

    /// <summary>
    /// Returns the value cast to T, or def when the key is missing, the value is null or the cast
    /// throws; only a cast is done, so a boxed long read as int falls back to def.
    /// </summary>
    public static T parseJson<T>(string label, Dictionary<string,object> data, T def) {
        if(data.ContainsKey(label)) {
            try {
                T result = (T)data[label];
                if(result!=null) { return result; }
            } catch {}
        }
        return def;
    }

    public static int getInt(string label, Hashtable data, int def) {
        if(data.ContainsKey(label)) {
            try {
                // Hashtable values must be strings; a boxed number fails this cast and falls back
                // to def.
                string value = (string)data[label];
                int result;
                if(value!=null && int.TryParse(value,out result)) { return result; }
            } catch {}
        }
        return def;
    }

    public static float getFloat(string label, Hashtable data, float def) {
        if(data.ContainsKey(label)) {
            try {
                string value = (string)data[label];
                float result;
                // float.TryParse uses the current culture, so a "1.5" text can fail where a comma
                // is the decimal separator.
                if(value!=null && float.TryParse(value,out result)) { return result; }
            } catch {}
        }
        return def;
    }

    /// <summary>
    /// Same as the Hashtable overload, but values are already strings, so only null or unparseable
    /// text falls back.
    /// </summary>
    public static int getInt(string label, Dictionary<string,string> data, int def) {
        if(data.ContainsKey(label)) {
            try {
                string value = data[label];
                int result;
                if(value!=null && int.TryParse(value,out result)) { return result; }
            } catch {}
        }
        return def;
    }

    public static float getFloat(string label, Dictionary<string,string> data, float def) {
        if(data.ContainsKey(label)) {
            try {
                string value = data[label];
                float result;
                if(value!=null && float.TryParse(value,out result)) { return result; }
            } catch {}
        }
        return def;
    }

    #endregion

    // Extension method to shuffle list elements
    public static void ShuffleList<T>(this List<T> list)
    {
        // Fisher–Yates shuffle: each position i swaps with one chosen from i onward, so fixed
        // entries are never touched again; the exact pick range depends on
        // MultiplayerModel.Random.Range.
        int n = list.Count;
        if(n<2) { return; }
        
        // Swap based on shuffle key
        for(int i=0; i<n-1; ++i)
        {
            // Our shuffle key
            int k = i + MultiplayerModel.Random.Range(0, n - i);

            // Don't swap if we're already the same spot
            if(i!=k)
            {
                T tmp = list[i];
                list[i] = list[k];
                list[k] = tmp;
            }
        }
    }

    //UnityEngine.Random
    public static void ShuffleListSolo<T>(this List<T> list)
    {
        // UnityEngine.Random.Range with ints excludes the max, so k runs from i to n-1; e.g. n=4,
        // i=1 picks among 1, 2 and 3.
        int n = list.Count;
        if(n<2) { return; }
        
        // Swap based on shuffle key
        for(int i=0; i<n-1; ++i)
        {
            // Our shuffle key
            int k = i + UnityEngine.Random.Range(0, n - i);

            // Don't swap if we're already the same spot
            if(i!=k)
            {
                T tmp = list[i];
                list[i] = list[k];
                list[k] = tmp;
            }
        }
    }

    //NOT UnityEngine.Random
    public static void ShuffleListSeeded<T>(this List<T> list)
    {
        // Draws from the seeded generator, so the same seed state gives the same order.
        int n = list.Count;
        if(n<2) { return; }
        
        // Swap based on shuffle key
        for(int i=0; i<n-1; ++i)
        {
            // Our shuffle key
            int k = i + MultiplayerModel.Random.SeededRange(0, n - i);

            // Don't swap if we're already the same spot
            if(i!=k)
            {
                T tmp = list[i];
                list[i] = list[k];
                list[k] = tmp;
            }
        }
    }

    // Extension method to swap two list elements
    public static void Swap<T>(this List<T> list,int i, int j)
    {
        // Indices are not checked; the list indexer throws on out-of-range values.
        if(i!=j)
        {
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    /// <summary>
    /// Projects p onto segment v1–v2, clamping the parameter to 0..1 to stay on the segment; e.g.
    /// v1=(0,0,0), v2=(2,0,0), p=(3,1,0) gives 1.5, clamped to 1, returning v2.
    /// </summary>
    public static Vector3 ClosestPoint(Vector3 v1, Vector3 v2, Vector3 p)
    {
        Vector3 v = v2-v1;
        float vmagSqr = v.sqrMagnitude;
        // A zero-length segment has only one point to return.
        if(vmagSqr <= 0.0f) { return v1; }
        Vector3 v0 = p-v1;
        float dot = Mathf.Clamp01( Vector3.Dot(v,v0)/vmagSqr );
        return v1 + (dot*v);
    }

    public static float MinDist(Vector3 v1, Vector3 v2, Vector3 p) {
        Vector3 v3 = ClosestPoint(v1,v2,p);
        return (p - v3).magnitude;
    }

    /// <summary>
    /// Returns -1 when the rects are apart, otherwise the distance between centers; touching edges
    /// count as overlap and concentric rects give 0, so callers should test for a negative result.
    /// </summary>
    public static float RectOverlap(Rect rect1, Rect rect2) {
        if (
            rect2.xMin > rect1.xMax || 
            rect2.xMax < rect1.xMin || 
            rect2.yMin > rect1.yMax || 
            rect2.yMax < rect1.yMin
            )
            return -1f;
        else {
            return (rect1.center - rect2.center).magnitude;
        }
    }

    public static float RectOverlap(RectTransform trans1, RectTransform trans2) {
        // Compares the rects that the worldRect extension returns.
        Rect rect1 = trans1.worldRect();
        Rect rect2 = trans2.worldRect();
        return RectOverlap(rect1,rect2);
    }

    public static float RectOverlap2(RectTransform trans1, RectTransform trans2) {
        Rect rect1 = trans1.worldRect();
        Rect rect2 = trans2.worldRect();

        // Adds each transform's position to its rect's corners and center before comparing.
        Vector2 trans1Vec = new Vector2(trans1.position.x,trans1.position.y);
        Vector2 rect1Min = trans1Vec + rect1.min;
        Vector2 rect1Max = trans1Vec + rect1.max;

        Vector2 trans2Vec = new Vector2(trans2.position.x,trans2.position.y);
        Vector2 rect2Min = trans2Vec + rect2.min;
        Vector2 rect2Max = trans2Vec + rect2.max;

        if (
            rect2Min.x > rect1Max.x || 
            rect2Max.x < rect1Min.x || 
            rect2Min.y > rect1Max.y || 
            rect2Max.y < rect1Min.y
            ) {
            return -1f;
        }

        Vector2 rect1World = trans1Vec+rect1.center;
        Vector2 rect2World = trans2Vec+rect2.center;

        return (rect1World - rect2World).magnitude;
    }

    #region Show and Hide GameObject
    public static void Show(GameObject obj) {
        if (obj == null) { return; }

        // A CanvasGroup takes priority; the Graphic is used only when there is none, and objects
        // with neither are left alone.
        CanvasGroup cg = obj.GetComponent<CanvasGroup>();
        if (cg != null) {
            cg.alpha = 1;
        } else {
            UnityEngine.UI.Graphic graphic = obj.GetComponent<UnityEngine.UI.Graphic>();
            if (graphic != null) {
                Show(graphic);
            }
        }
    }

    public static void Show(CanvasGroup item) {
        if (item != null) {
            item.alpha = 1;
        }
    }

    public static void Show(UnityEngine.UI.Graphic item) {
        if (item != null) {
            // Color is a struct, so the changed copy must be assigned back to take effect.
            item.color = item.color.alpha(1);
        }
    }

    public static void Show(SpriteRenderer item) {
        if (item != null) {
            item.color = item.color.alpha(1);
        }
    }

    public static void Hide(GameObject obj) {
        if (obj == null) { return; }

        CanvasGroup cg = obj.GetComponent<CanvasGroup>();
        if (cg != null) {
            cg.alpha = 0;
        } else {
            UnityEngine.UI.Graphic graphic = obj.GetComponent<UnityEngine.UI.Graphic>();
            if (graphic != null) {
                Hide(graphic);
            }
        }
    }

    public static void Hide(CanvasGroup item) {
        if (item != null) {
            item.alpha = 0;
        }
    }

    public static void Hide(UnityEngine.UI.Graphic item) {
        if (item != null) {
            item.color = item.color.alpha(0);
        }
    }

    public static void Hide(SpriteRenderer item) {
        if (item != null) {
            item.color = item.color.alpha(0);
        }
    }
    #endregion

    /// <summary>
    /// With touches, a dragFinger of -1 takes the first touch, otherwise the matching finger or
    /// else the last touch; without touches it returns the mouse position.
    /// </summary>
    public static Vector2 getDragInputPos(int dragFinger=-1) {
        if(UnityEngine.Input.touchCount>0) {
            // Find the right one
            for(int i=0; i<Input.touchCount; ++i) {
                Touch touch = Input.touches[i];
                if(dragFinger<0 || touch.fingerId==dragFinger) {
                    return touch.position;
                }
            }

            // The drag press may have stopped so use last one if no id matches
            // We don't want to accidently use it if the id doesn't match
            Touch swipeTouch = Input.touches[Input.touchCount-1];
            return swipeTouch.position;
        }

        return Input.mousePosition;
    }

    /// <summary>
    /// The parent must be a RectTransform, or the cast below throws.
    /// </summary>
    public static Vector2 getLocalInputPos(Transform xform, Vector2 inputPos, float accelX=1.0f, float accelY=1.0f) {
        // Get our scale relative to screen to handle multiple devices
        RectTransform parentRect = (RectTransform)xform.parent;
        Rect parentWorldRect = parentRect.worldRect();

        // Scale converts screen pixels into the parent's world units on each axis.
        Vector2 scale = new Vector2(parentWorldRect.width/Screen.width,parentWorldRect.height/Screen.height);

        //fix anchor stretched
        float anchorDiffX = parentRect.anchorMax.x - parentRect.anchorMin.x;
        // Stretched anchors divide by the anchor span; e.g. anchors 0.25 to 0.75 give a span of
        // 0.5, doubling the scale.
        if(anchorDiffX > 0) {
            scale.x = scale.x/anchorDiffX;
        }

        float anchorDiffY = parentRect.anchorMax.y - parentRect.anchorMin.y;
        if(anchorDiffY > 0) {
            scale.y = scale.y/anchorDiffY;
        }

        // Convert to world space anchored to center
        scale.x *= accelX;
        scale.y *= accelY;

        // Moving the origin to screen center first makes the screen center map to (0,0).
        Vector2 pos = new Vector2(inputPos.x-0.5f*Screen.width,inputPos.y-0.5f*Screen.height);
        pos.x = pos.x*scale.x;
        pos.y = pos.y*scale.y;

        return pos;
    }

    #region Alpha
    public static void setAlpha (UnityEngine.UI.Graphic item, float alpha) {
        if (item == null) { return; }
        item.color = item.color.alpha (alpha);
    }

    public static void setAlpha (GameObject obj, float alpha) {
        if (obj == null) { return; }

        // A CanvasGroup takes priority; otherwise the Graphic overload is used, which ignores a
        // null Graphic.
        CanvasGroup cg = obj.GetComponent<CanvasGroup> ();
        if (cg != null) {
            cg.alpha = alpha;
        } else {
            setAlpha (obj.GetComponent<UnityEngine.UI.Graphic> (), alpha);
        }
    }

    public static void setAlpha (Transform xform, float alpha) {
        if (xform == null) { return; }
        setAlpha (xform.gameObject, alpha);
    }
    #endregion

    /// <summary>
    /// Returns how long to wait so calls stay at least minDelay apart, moving lastTime to the
    /// scheduled moment; e.g. lastTime 10, now 10.3 and minDelay 0.5 return 0.2 and set lastTime to
    /// 10.5, while a long enough gap returns 0 and sets lastTime to now.
    /// </summary>
    public static float getDelayTime(ref float lastTime, float minDelay)
    {
        float result = 0.0f;
        float dt = Time.timeSinceLevelLoad-lastTime;
        lastTime = Time.timeSinceLevelLoad;
        if(minDelay>dt) {
            result = minDelay-dt;
            lastTime += result;
        }
        return result;
    }
}
