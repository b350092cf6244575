/*
 * Drifts a cloud along local x at a speed picked once in Start from windRange. Every updateDelay
 * seconds the coroutine adds windValue times the delay, so the cloud moves windValue units per
 * second whatever the step length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CloudMover : MonoBehaviour {

    public float        updateDelay = 0.03f;
    public Vector2      windRange = new Vector2(0.1f, 1.0f);
    private bool        isAlive = true;
    public float        windValue;

    private Transform   mTransform;

    void Start() {
        isAlive = true;

        mTransform = transform;

        windValue = Mathf.Lerp(windRange.x, windRange.y, Random.value); 

        StartCoroutine(movePosition());
    }

    private IEnumerator movePosition() {
        while(isAlive) {
            Vector3 localPos = mTransform.localPosition;
            localPos.x += windValue * updateDelay;
            mTransform.localPosition = localPos;

            yield return new WaitForSeconds(updateDelay);
        }
    }
}
