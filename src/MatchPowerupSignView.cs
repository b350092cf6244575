/*
 * Holds spin timing, mode and curve plus left and right child objects for a powerup sign, with
 * showSide taking the side and whether to animate.
 */
using UnityEngine;
using UnityEngine.UI;


public class MatchPowerupSignView : MonoBehaviour
{
    //-----------------------
    // Fields
    //-----------------------
    public float spinTime = 0.5f;
    public Anims.Modes spinMode = Anims.Modes.Spring;
    public GameObject parentLeft;
    public GameObject parentRight;
    public AnimationCurve spinCurve;

    //-----------------------
    // MonoBehaviour Funcs
    //-----------------------
    public void showSide( bool right, bool animated )
    {
    }
    
}
