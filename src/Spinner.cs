// System

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

// Sirenix
using Sirenix.OdinInspector;

public class Spinner : MonoBehaviour 
{
    public Vector3 spin;

    // Update is called once per frame
    void Update () {
        Vector3 amt = spin * Time.deltaTime;
        Vector3 val = this.transform.eulerAngles;
        this.transform.eulerAngles = val + amt;
    }
}
