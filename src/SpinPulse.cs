/*
 * Each frame sets the local scale between scaleMin and scaleMax on a period driven by time since
 * level load, and adds spinSpeed times frame time to the Euler angles.
 */
using UnityEngine;

/// <summary>
/// Pulses a scale between 2 values, with a specified period and Ease:
/// </summary>
public class SpinPulse : MonoBehaviour
{
    public bool scaleActive=true;
    public bool scaleReflected = true;
    public Anims.Modes scaleMode = Anims.Modes.Linear;
    public Vector3 scaleMin;
    public Vector3 scaleMax;    
    public float scalePeriod=1;

    public bool spinActive=true;
    public Vector3 spinSpeed;

    void Update()
    {
        if (scaleActive)
        {
            float val = Time.timeSinceLevelLoad%scalePeriod;
            float pct;
            if (scaleReflected)
            {
                // Reflected mode runs odd periods backwards so the scale goes min to max and back:
                // with period 1 at 1.25 s the period index is odd and pct comes from 0.75.
                if ((Mathf.FloorToInt(Time.timeSinceLevelLoad/scalePeriod) & 1) == 1)
                    pct = Anims.getPct(scalePeriod - val, scalePeriod, scaleMode);
                else
                    pct = Anims.getPct(val, scalePeriod, scaleMode);
            }
            else
                pct = Anims.getPct(val, scalePeriod, scaleMode);                
            transform.localScale = Vector3.LerpUnclamped(scaleMin, scaleMax, pct);
        }

        if (spinActive)
            transform.localEulerAngles += spinSpeed * Time.deltaTime;


    }
}
