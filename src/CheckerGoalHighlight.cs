/*
 * Points a goal stack's highlight, single and double move bubbles, and move label at either the
 * top or the bottom group of objects, chosen by the board layout. Left layouts mirror the chosen
 * group by setting its x scale to -1, and right layouts set it back to 1. Both groups start
 * hidden, and applyBoardLayout does not show them. After the call, the goal stack holds the chosen
 * references.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

public class CheckerGoalHighlight : MonoBehaviour
{
    public CheckerStack goalCheckerStack;

    public GameObject topParent;
    public GameObject topMoveBubble;
    public GameObject topMoveBubbleSingle;
    public TMP_Text topLabel;
    public GameObject bottomParent;
    public GameObject bottomMoveBubble;
    public GameObject bottomMoveBubbleSingle;
    public TMP_Text bottomLabel;

	// Use this for initialization
	void Awake()
	{
        // Hides both groups at start; nothing in this script shows them again.
        bottomParent.Deactivate();
        topParent.Deactivate();
	}

    public void applyBoardLayout(BackgammonBoard.BoardLayout layout)
    {
        switch (layout)
        {
            // Each case writes all four references on goalCheckerStack, so a later call fully
            // replaces the previous layout's choice. A layout value not listed leaves the
            // references unchanged.
            case BackgammonBoard.BoardLayout.TopRight:
                topParent.transform.localScale = Vector3.one;
                topLabel.transform.localScale = Vector3.one;
                goalCheckerStack.stackHighlight = topParent;
                goalCheckerStack.stackMoveBubbleSingle = topMoveBubbleSingle;
                goalCheckerStack.stackMoveBubbleDouble = topMoveBubble;
                goalCheckerStack.stackMoveLabel = topLabel;
                break;

            case BackgammonBoard.BoardLayout.TopLeft:
                // Left layouts mirror the top group horizontally, and the label gets the same x
                // scale of -1.
                topParent.transform.localScale = new Vector3(-1, 1, 1);
                topLabel.transform.localScale = new Vector3(-1, 1, 1);
                goalCheckerStack.stackHighlight = topParent;
                goalCheckerStack.stackMoveBubbleSingle = topMoveBubbleSingle;
                goalCheckerStack.stackMoveBubbleDouble = topMoveBubble;
                goalCheckerStack.stackMoveLabel = topLabel;
                break;

            case BackgammonBoard.BoardLayout.BottomLeft:
                // The bottom group is mirrored the same way for the bottom-left layout.
                bottomParent.transform.localScale = new Vector3(-1, 1, 1);
                bottomLabel.transform.localScale = new Vector3(-1, 1, 1);
                goalCheckerStack.stackHighlight = bottomParent;
                goalCheckerStack.stackMoveBubbleSingle = bottomMoveBubbleSingle;
                goalCheckerStack.stackMoveBubbleDouble = bottomMoveBubble;
                goalCheckerStack.stackMoveLabel = bottomLabel;
                break;

            case BackgammonBoard.BoardLayout.BottomRight:
                // Right layouts set the scale back to one, which undoes the mirror after a left
                // layout. The other group's scale is not touched.
                bottomParent.transform.localScale = Vector3.one;
                bottomLabel.transform.localScale = Vector3.one;
                goalCheckerStack.stackHighlight = bottomParent;
                goalCheckerStack.stackMoveBubbleSingle = bottomMoveBubbleSingle;
                goalCheckerStack.stackMoveBubbleDouble = bottomMoveBubble;
                goalCheckerStack.stackMoveLabel = bottomLabel;
                break;
        }
    }
}
