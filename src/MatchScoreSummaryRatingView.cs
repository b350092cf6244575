/*
 * Runs the feedback panel on the match score summary. show() resets every rating flag and button
 * tint, collapses the window to its first row, and hides the detail group. It also snapshots
 * player, board, goal, score, moves and goal progress into private fields. The first thumbs press
 * expands the window and calls stopFuses on summaryParent; the feel, category and note handlers
 * only change private state and tints through setButtonColor. submitRatings sends that snapshot
 * plus whatever was chosen to Analytics and as a form POST, so show must run first or the snapshot
 * strings stay null.
 */
using Sirenix.OdinInspector;
using SkillzSDK;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MatchScoreSummaryRatingView : MonoBehaviour
{
    #region Public properties

    /// <summary>
    /// Tint for an unselected button; setButtonColor picks between this and colorOn.
    /// </summary>
    [FoldoutGroup("Settings")]
    public Color colorOff = Colors.white(); // White-ish

    [FoldoutGroup("Settings")]
    public Color colorOn = Colors.green();      // Green-ish

    /// <summary>
    /// Both components are used as heights: show collapses the window to x and showDetails grows it
    /// to y, leaving the width unchanged.
    /// </summary>
    [FoldoutGroup("Settings")]
    public Vector2 panelSize = new Vector2(170, 420);

    /// <summary>
    /// Receives stopFuses() on the first thumbs press after each show.
    /// </summary>
    [FoldoutGroup("Refs")]
    public MatchScoreSummaryView summaryParent;

    [FoldoutGroup("Refs")]
    public TMP_Text boardName;
    [FoldoutGroup("Refs")]
    public TMP_Text goalName;

    // Notes to collect and send
    [FoldoutGroup("Refs")]
    public TMP_InputField noteField;


    // Thumbs up/down
    [FoldoutGroup("Refs")]
    public Graphic[] graphicThumbUp;
    /// <summary>
    /// Each rating button can tint several graphics; every entry in an array gets the same colour.
    /// </summary>
    [FoldoutGroup("Refs")]
    public Graphic[] graphicThumbDown;

    // Rate feel values
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnRate1;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnRate2;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnRate3;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnRate4;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnRate5;

    // Rate categories
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnBug;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnHard;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnEasy;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnNotFun;
    [FoldoutGroup("Refs")]
    public Graphic[] graphicBtnVeryFun;

    [FoldoutGroup("Refs")]
    public RectTransform windowTransform;

    [FoldoutGroup("Refs")]
    public GameObject parentDetail;

    /// <summary>
    /// True once the window has started expanding during the current show, so later thumbs presses
    /// neither restart the grow animation nor call stopFuses again.
    /// </summary>
    private bool detailShown = false;

    // Rating values
    private bool ratingUp = false;
    private bool ratingDown = false;
    /// <summary>
    /// 0 means no feel rating; 1 to 5 light the matching button.
    /// </summary>
    private int ratingFeelValue = 0;
    private bool ratingBug = false;
    private bool ratingTooHard = false;
    private bool ratingTooEasy = false;
    private bool ratingNotFun = false;
    private bool ratingVeryFun = false;
    /// <summary>
    /// Mirrors the note field through notesUpdated; show clears both the field and this copy.
    /// </summary>
    private string ratingNotes = string.Empty;
    // Analytics
    int gameScore = 0;
    /// <summary>
    /// Snapshot written by collectInfo during show and sent unchanged by submitRatings, even if the
    /// match state changes afterwards.
    /// </summary>
    int gameMoves = 0;
    int gameGoals = 0;
    string strPlayerName = null;
    string strGoalName = null;
    string strBoardName = null;
    #endregion

    #region Public methods

    public void hide()
    {
        this.gameObject.Deactivate();
    }

    public void show()
    {
        this.gameObject.Activate();

        // Reset the sizing to just the first row
        windowTransform.sizeDelta = new Vector2(windowTransform.sizeDelta.x, panelSize.x);

        // Text fields
        this.noteField.text = string.Empty;

        // Set global state
        this.ratingUp = false;
        this.ratingDown = false;
        this.ratingFeelValue = 0;
        this.ratingBug = false;
        this.ratingTooHard = false;
        this.ratingTooEasy = false;
        this.ratingNotFun = false;
        this.ratingVeryFun = false;
        this.ratingNotes = string.Empty;

        // Make sure all buttons are off
        setButtonColor(false, graphicThumbUp);
        // Only the tints are reset here; the flags above already hold false, so the buttons and
        // the state start out matching.
        setButtonColor(false, graphicThumbDown);
        setButtonColor(false, graphicBtnRate1);
        setButtonColor(false, graphicBtnRate2);
        setButtonColor(false, graphicBtnRate3);
        setButtonColor(false, graphicBtnRate4);
        setButtonColor(false, graphicBtnRate5);
        setButtonColor(false, graphicBtnBug);
        setButtonColor(false, graphicBtnHard);
        setButtonColor(false, graphicBtnEasy);
        setButtonColor(false, graphicBtnNotFun);
        setButtonColor(false, graphicBtnVeryFun);

        // Hide the collection part of the UI
        this.detailShown = false;
        // Cleared so the next thumbs press expands the window again; the detail group stays hidden
        // until that animation ends.
        this.parentDetail.Deactivate();

        // Save details to sendoff with the form
        collectInfo();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Player name, board name, goal name and scores come from singletons; each missing singleton
    /// falls back to "unknown" or zero. Besides storing the snapshot, this also writes the board
    /// and goal labels.
    /// </summary>
    private void collectInfo()
    {
        // Player
        Player skillzPlayer = MultiplayerModel.GetPlayer();
        if (skillzPlayer != null)
        {
            strPlayerName = skillzPlayer.DisplayName;
        }
        else
        {
            strPlayerName = "unknown";
        }
        // Board and Goal names
        MatchGameGrid board = MatchGameGrid.Instance;
        if (board != null)
        {
            strBoardName = board.boardLayout.name;
        }
        else
        {
            strBoardName = "unknown";
        }
        MatchGameController game = MatchGameController.instance;
        if (game != null)
        {
            // Only the controller itself is null-checked; its currentGoal, that goal's model and
            // its game session are read directly.
            strGoalName = game.currentGoal.model.name;
            // Score and moves
            MatchGameSession session = game.game;
            gameScore = Mathf.RoundToInt(session.score);
            // Moves used, e.g. a stage of 30 moves with 12 left records 18.
            gameMoves = session.stageMax - session.movesRemain;

            int subGoals = 0;
            //	Goal successes
            if (session.goalScored1)
            {
                subGoals++;
            }
            if (session.goalScored2)
            {
                subGoals++;
            }
            if (session.goalScored3)
            {
                subGoals++;
            }
            // Packs goals into one number, tens for goalCount and units for scored sub-goals:
            // goalCount 2 with goalScored1 and goalScored3 set gives 22.
            gameGoals = (session.goalCount * 10) + subGoals;
        }
        else
        {
            strGoalName = "unknown";
            // Score and moves
            gameScore = 0;
            gameMoves = 0;
            gameGoals = 0;
        }
        // Display
        this.boardName.text = strBoardName;
        this.goalName.text = strGoalName;
    }

    /// <summary>
    /// Null graphics inside the array are skipped, but the array itself must be assigned, since
    /// foreach over a null array throws.
    /// </summary>
    private void setButtonColor(bool isOn, Graphic[] images)
    {
        Color theColor = isOn ? colorOn : colorOff;
        foreach (Graphic image in images)
        {
            if (image != null)
            {
                image.color = theColor;
            }
        }
    }

    /// <summary>
    /// Thumbs up and down exclude each other, and pressing the lit one again turns it off. For
    /// example, up then up leaves both false, while up then down leaves only down set. The first
    /// press after show also starts the window expansion and stops the parent's fuses.
    /// </summary>
    public void rateUpDown(bool isUp)
    {
        if (!this.detailShown)
        {
            this.detailShown = true;
            StartCoroutine(this.showDetails());
            this.summaryParent.stopFuses();
        }
        if (isUp)
        {
            this.ratingUp = !this.ratingUp;
            this.ratingDown = false;
            setButtonColor(this.ratingUp, graphicThumbUp);
            setButtonColor(false, graphicThumbDown);
        }
        else
        {
            this.ratingDown = !this.ratingDown;
            this.ratingUp = false;
            setButtonColor(this.ratingDown, graphicThumbDown);
            setButtonColor(false, graphicThumbUp);
        }

    }

    /// <summary>
    /// Grows only the height, from its current value to panelSize.y, over 0.25 seconds with
    /// ease-out. The detail group is activated only after the animation finishes, so its rows
    /// appear once the window is at full height.
    /// </summary>
    IEnumerator showDetails()
    {
        Vector2 sizeStart = windowTransform.sizeDelta;
        Vector2 sizeEnd = sizeStart;
        sizeEnd.y = this.panelSize.y;
        yield return Anims.interp(0.25f, 0.0f, Anims.Modes.EaseOut, pct => {
            windowTransform.sizeDelta = Vector2.Lerp(sizeStart, sizeEnd, pct);
        });
        this.parentDetail.Activate();
    }

    /// <summary>
    /// All five buttons are cleared first, then the chosen one is lit. Choosing the current value
    /// again resets it to 0 and leaves all five unlit: 3 then 3 gives 0. A value outside 1 to 5 is
    /// stored and sent but lights nothing.
    /// </summary>
    public void setFeelRating(int rating)
    {
        setButtonColor(false, graphicBtnRate1);
        setButtonColor(false, graphicBtnRate2);
        setButtonColor(false, graphicBtnRate3);
        setButtonColor(false, graphicBtnRate4);
        setButtonColor(false, graphicBtnRate5);
        if (this.ratingFeelValue != rating)
        {
            this.ratingFeelValue = rating;
            switch (rating)
            {
                case 1:
                    setButtonColor(true, graphicBtnRate1);
                    break;
                case 2:
                    setButtonColor(true, graphicBtnRate2);
                    break;
                case 3:
                    setButtonColor(true, graphicBtnRate3);
                    break;
                case 4:
                    setButtonColor(true, graphicBtnRate4);
                    break;
                case 5:
                    setButtonColor(true, graphicBtnRate5);
                    break;
            }
        }
        else
        {
            this.ratingFeelValue = 0;
        }
    }

    /// <summary>
    /// Indices 0 to 4 map to bug, too hard, too easy, not fun and very fun; each toggles
    /// independently, and any other index is ignored.
    /// </summary>
    public void toggleNoteBtn(int which)
    {
        switch (which)
        {
            case 0:
                this.ratingBug = !this.ratingBug;
                setButtonColor(this.ratingBug, graphicBtnBug);
                break;
            case 1:
                this.ratingTooHard = !this.ratingTooHard;
                setButtonColor(this.ratingTooHard, graphicBtnHard);
                break;
            case 2:
                this.ratingTooEasy = !this.ratingTooEasy;
                setButtonColor(this.ratingTooEasy, graphicBtnEasy);
                break;
            case 3:
                this.ratingNotFun = !this.ratingNotFun;
                setButtonColor(this.ratingNotFun, graphicBtnNotFun);
                break;
            case 4:
                this.ratingVeryFun = !this.ratingVeryFun;
                setButtonColor(this.ratingVeryFun, graphicBtnVeryFun);
                break;
        }
    }

    public void notesUpdated(string newNotes)
    {
        this.ratingNotes = newNotes;
    }

    /// <summary>
    /// Returns without sending when nothing is selected and the notes are empty. Any single flag,
    /// feel value or note text is enough to send the whole snapshot.
    /// </summary>
    public void submitRatings()
    {
        // Only if there's actual feedback
        if (!this.ratingUp && !this.ratingDown &&
            !this.ratingBug && !this.ratingTooHard &&
            !this.ratingTooEasy && !this.ratingNotFun &&
            !this.ratingVeryFun && this.ratingFeelValue == 0 &&
            this.ratingNotes == string.Empty)
        {
            return;
        }

        // Dictionary! Analytics
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // Analytics keys use spaces, while the server form below uses camel case for the same
        // values.
        dict.Add("board", strBoardName);
        dict.Add("goal", strGoalName);

        dict.Add("score", gameScore);
        dict.Add("moves", gameMoves);
        dict.Add("goal complete", gameGoals);

        // Optionals
        if (this.ratingUp) dict.Add("thumbs up", 1);
        if (this.ratingDown) dict.Add("thumbs down", 1);
        if (this.ratingFeelValue > 0) dict.Add("feel", this.ratingFeelValue);

        if (this.ratingBug) dict.Add("bug", 1);
        if (this.ratingTooHard) dict.Add("too hard", 1);
        if (this.ratingTooEasy) dict.Add("too easy", 1);
        if (this.ratingNotFun) dict.Add("not fun", 1);
        if (this.ratingVeryFun) dict.Add("very fun", 1);

        // Log it.
        Analytics.track("Ratings", dict);

        // Server portion
        WWWForm form = new WWWForm();
        form.AddField("json", "1");
        form.AddField("game", "match");
        form.AddField("player", this.strPlayerName);
        // x and y form the version string and z is sent as the build, so version (1, 2, 45) sends
        // "1.02" with build 45.
        Vector3Int version = TetherBuildConfig.Instance.getVersion(AppModel.ActiveConfig);
        // To avoid interpretting version as text, e.g. "1.02" as "1.2"
        form.AddField("version", string.Format("{0}.{1:00}", version.x, version.y));
        form.AddField("build", version.z);
        form.AddField("notes", this.ratingNotes);

        form.AddField("board", this.strBoardName);
        form.AddField("goal", this.strGoalName);

        form.AddField("score", this.gameScore);
        form.AddField("moves", this.gameMoves);
        form.AddField("goalComplete", this.gameGoals);

        // Optionals
        if (this.ratingUp) form.AddField("thumbsUp", 1);
        if (this.ratingDown) form.AddField("thumbsDown", 1);
        if (this.ratingFeelValue > 0) form.AddField("feel", this.ratingFeelValue);
        
        if (this.ratingBug) form.AddField("bug", 1);
        if (this.ratingTooHard) form.AddField("tooHard", 1);
        if (this.ratingTooEasy) form.AddField("tooEasy", 1);
        if (this.ratingNotFun) form.AddField("notFun", 1);
        if (this.ratingVeryFun) form.AddField("veryFun", 1);

        // Runs as a coroutine on this component, and both callbacks only log; the response data is
        // not read. Rating state is left as it is after submitting, so a second call sends the
        // same feedback again.
        StartCoroutine(EasyRequest.Post("trivia/reportMatchRating", form,
           (Dictionary<string, object> data) => {
               Debug.Log("Recorded feedback, good");
           }, errorReq => {
               Debug.Log("Error with req " + errorReq.error);
           }));
    }
    #endregion

    #region Commands

    void showComplete()
    {

    }



    #endregion
}
