/*
 * Shows a moves-left warning: a count of 1 switches to the final-move object, and any other count
 * shows the moves object with the number in its label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MatchMoveWarningView : MonoBehaviour
{
    //-----------------------
    // Prefab Refs
    //-----------------------
    public TMP_Text labelCount;

    public GameObject parentFinal;
    public GameObject parentMoves;

    //-----------------------
    // MonoBehaviour Funcs
    //-----------------------
    public void show( int num )
    {
        if ( num == 1 )
        {
            parentMoves.Deactivate();
            parentFinal.Activate();
        }
        else
        {
            parentMoves.Activate();
            parentFinal.Deactivate();
            labelCount.text = num.ToString();
        }
    }
    
}
