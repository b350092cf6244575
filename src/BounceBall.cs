/*
 * MonoBehaviour with empty Start and Update, so it adds no per-frame behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BounceBall : MonoBehaviour {

    void Start () {
        
    }
    
    void Update () {
        
    }
}
