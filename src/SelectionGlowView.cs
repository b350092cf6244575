/*
 * Switches a piece's selection marker between a piece icon and a no-move image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionGlowView : MonoBehaviour
{
  // ---------------------------------------------------------------------------
  // PROPERTIES
  // ---------------------------------------------------------------------------
  public bool IsValidMove
  {
    // The state lives only in which image is active, so the value is read back from NoMoveImage
    // and never stored.
    get { return !NoMoveImage.gameObject.activeSelf; }
    set
    {
      NoMoveImage.gameObject.SetActive(!value);
      IconImage.gameObject.SetActive(value);
    }
  }

  // ---------------------------------------------------------------------------
  // VARIABLES
  // ---------------------------------------------------------------------------
  public Sprite[] Icons;

  public Image NoMoveImage;
  public Image IconImage;

  // ---------------------------------------------------------------------------
  // LIFECYCLE
  // ---------------------------------------------------------------------------
  public void SetIconType(ChessPieceEnum type)
  {
    IconImage.gameObject.Activate();
    // Icons is indexed by the enum's integer value, so its order must follow ChessPieceEnum.
    IconImage.sprite = Icons[(int)type];
  }
}
