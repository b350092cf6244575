/*
 * Picks the ball color index, stores it in PlayerPrefs and passes it to the golf shooter. Awake
 * and Start both load the stored index, move the selection icon onto that slot and update the
 * shooter. Showing the panel slows Time.timeScale to panelTimeScale; hiding it, directly or by
 * choosing a ball, restores normal speed. With startedAwake set, Awake hides the panel at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeGolfBallSelector : MonoBehaviour
{
    public int ballIndexMax = 6;

    public GolfHomeShooter shooter;
    public Transform[] ballSelections;
    int selectedBall;
    bool shown;
    public float panelTimeScale = 0.25f;

    public bool startedAwake;
    public Transform selectIcon;

    void Awake()
    {
        updateFromModel();

        if (startedAwake)
        {
            gameObject.Deactivate();
        }
    }

    // Start is called right after Awake
    void Start()
    {
        updateFromModel();
    }

    void updateFromModel()
    {
        // A missing key returns -1, which maps to ball 0; a stored value is used as is.
        int index = PlayerPrefs.GetInt("GOLF_custom_ball_index", -1);
        if (index < 0)
        {
            selectedBall = 0;
        }
        else
        {
            selectedBall = index;
        }

        setSelectedIcon();
        shooter.setColorIndex(selectedBall);
    }

    public void selectBall(int index)
    {
        // Accepts 0 through ballIndexMax inclusive (seven balls by default), so ballSelections
        // needs at least ballIndexMax + 1 entries.
        if(index < 0 || index > ballIndexMax)
        {
            return;
        }

        selectedBall = index;
        setSelectedIcon();
        PlayerPrefs.SetInt("GOLF_custom_ball_index", selectedBall);

        shooter.setColorIndex(selectedBall);
        hidePanel(true);
    }

    void setSelectedIcon()
    {
        Vector3 oldPos = selectIcon.transform.localPosition;
        // Parented without keeping world position, then given back its old local offset, so it
        // sits the same way on each slot.
        selectIcon.transform.SetParent(ballSelections[selectedBall], false);
        selectIcon.transform.localPosition = oldPos;
    }

    public void togglePanel(bool animated)
    {
        if (shown)
        {
            hidePanel(animated);
        }
        else
        {
            showPanel(animated);
        }
    }
    public void showPanel(bool animated)
    {
        // Gameplay runs at a quarter speed by default while the panel is open.
        Time.timeScale = panelTimeScale;
        shown = true;
        gameObject.Activate();
    }
    public void hidePanel(bool animated)
    {
        Time.timeScale = 1;
        shown = false;
        gameObject.Deactivate();
    }
}
