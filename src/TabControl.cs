/*
 * Shows one page per tab: pickTab compares the given object with btnParents, activates the
 * matching entry of tabParents, deactivates the rest, and shows or tints the highlights.
 * btnHighlights and tabParents must have at least as many entries as tabButtons.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class TabControl : MonoBehaviour
{
    [HorizontalGroup("Colors", 0.5f)]
    [LabelWidth(100)]
    public Color tabColorOn = Colors.blue(1);
    [HorizontalGroup("Colors", 0.5f)]
    [LabelWidth(100)]
    public Color tabColorOff = Colors.blue(0);

    GameObject[] btnParents;

    [HorizontalGroup("Buttons", 0.3f)]
    public Button[] tabButtons;
    [HorizontalGroup("Buttons", 0.3f)]
    public Image[] btnHighlights;
    [HorizontalGroup("Buttons", 0.3f)]
    public GameObject[] tabParents;
    public bool colorTabs;


    /// <summary>
    /// Caches each button's GameObject, keeping null for empty slots, so pickTab can compare by
    /// object; Start then opens the first tab.
    /// </summary>
    void Awake()
    {
        int cBtns = tabButtons.Length;
        btnParents = new GameObject[cBtns];
        for (int i=0; i<cBtns; i++)
            if (tabButtons[i]!=null)
                btnParents[i] = tabButtons[i].gameObject;
            else
                btnParents[i] = null;
    }

    void Start()
    {
        pickTab(btnParents[0]);
    }

    public void pickTab(GameObject whichButton)
    {
        int cBtns = tabButtons.Length;
        // With colorTabs every highlight stays visible and only its color marks the chosen tab;
        // otherwise only the chosen highlight shows. An object not in the list deactivates every
        // page.
        if (colorTabs) // color highlight btns
        {
            for (int i=0; i<cBtns; i++)
            {
                btnHighlights[i].gameObject.Activate(); // just in case....

                if (whichButton == btnParents[i])
                {
                    btnHighlights[i].color = tabColorOn;
                    tabParents[i].Activate();
                }
                else
                {
                    tabParents[i].Deactivate();
                    btnHighlights[i].color = tabColorOff;
                }
            }

        }
        else
        {
            for (int i=0; i<cBtns; i++)
            {
                if (whichButton == btnParents[i])
                {
                    tabParents[i].Activate();
                    btnHighlights[i].gameObject.Activate();
                }
                else
                {
                    tabParents[i].Deactivate();
                    btnHighlights[i].gameObject.Deactivate();
                }
            }

        }


    }
}
