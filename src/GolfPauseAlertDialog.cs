/*
 * Pause dialog whose skip option is shown only while at least one skip remains.
 */
using UnityEngine;

public class GolfPauseAlertDialog : AlertDialog
{
  public GameObject skipOption;

  // only call this when the dialog is being shown
  public void setSkips(int skips)
  {
    if (skips > 0)
      skipOption.Activate();
    else 
      skipOption.Deactivate();
  }
}
