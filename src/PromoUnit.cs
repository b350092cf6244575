/*
 * One promo tile. It hides itself for the running game when deactivateOnCurrent is set, and on tap
 * it logs an analytics event with its slot and opens the game's tracking link.
 */
using System;
using UnityEngine;

public class PromoUnit : MonoBehaviour {

    public bool deactivateOnCurrent;
    [Tooltip("This must match the internal name for the game, like <b>Klondike</b> for Solitaire Cube")]
    public string appTitle;
    public float weight = 0f;

    void Start()
    {
        if(AppModel.AppTitle(AppModel.ActiveConfig).Equals(appTitle) && deactivateOnCurrent)
        {
            gameObject.Deactivate();
        }
    }

    public void loadApp()
    {
        RectTransform me = (RectTransform)transform;
        // The slot number comes from the left anchor: anchorMin.x 0.3 gives 1 + 3 = 4, and a tile
        // at the left edge is slot 1.
        int location = 1+ Mathf.RoundToInt(me.anchorMin.x * 10f);

        if (AppModel.AppTitle(AppModel.ActiveConfig).Equals(this.appTitle))
        {
	        Analytics.track("view Ratings", "App", appTitle, "slot", location);
        }
        else
        {
	        Analytics.track("view App", "App", appTitle, "slot", location);
        }
        
        // Any exception from building or opening the link is caught and dropped, after the event
        // has already been tracked.
        try
        {
            Application.OpenURL(AppModel.AppTrackingLink(AppModel.GetGameConfigForAppTitle(appTitle),false));
        }
        catch(Exception)
        {
        }

    }
}
