/*
 * Shows the number passed to SetMoveCount as plain text on a piece's count label, replacing any
 * earlier value.
 */
using TMPro;
using UnityEngine;

public class SelectionCountView : MonoBehaviour
{
  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------
  public TMP_Text CountLabel;

  // ---------------------------------------------------------------------------
  // ACTIONS
  // ---------------------------------------------------------------------------
  public void SetMoveCount(int value)
  {
    CountLabel.text = value.ToString();
  }
}
