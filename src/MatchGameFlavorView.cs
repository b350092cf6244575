using System.Collections;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

/// <summary>
/// The flavour of a match round: a short callout of the moments the game calls out (matches, cascades,
/// goals, powerups, the end). The scene holds one, with a text and colour per Event and per powerup
/// type; a moment shows its text at its position (where the scene put the view when it has none) and
/// fades. A moment whose text is empty shows nothing; a restart hides the callout.
/// </summary>
public class MatchGameFlavorView : MonoBehaviour
{
    public enum Event
    {
        OutOfTime,
        GoalCompleted,
        GoalAdvanced,
        CascadeMatch,
        Match3,
        GameCompleted,
        OutOfMoves,
        BoardLocked,
        PowerupCreatedRocket,
        PowerupCreatedBomb,
        PowerupCreatedSpin,
        SpinComboCompleted,
        PregameTipsShow,
        PregameTipsHide
    }

    public TMP_Text FlavorLabel;
    public CanvasGroup CanvasGroup;

    // By Event and by MatchShapeModel.PowerupType; past the end of a colour list its last colour.
    [FoldoutGroup("Callouts")] public Color[] EventTextColors;
    [FoldoutGroup("Callouts")] public string[] EventTextStrings;
    [FoldoutGroup("Callouts")] public Color[] PowerupTextColors;
    [FoldoutGroup("Callouts")] public string[] PowerupTextStrings;

    static MatchGameFlavorView instance;
    Vector3 startPos;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        CanvasGroup.alpha = 0;
        startPos = transform.position;
    }

    public static void Restart()
    {
        if (instance != null)
        {
            instance.StopAllCoroutines();
            instance.CanvasGroup.alpha = 0;
        }
    }

    public static void triggerEvent(Event evt, Vector3 pos = default)
    {
        if (instance != null)
        {
            instance.show(instance.EventTextStrings, instance.EventTextColors, (int)evt, pos);
        }
    }

    public static void powerupTriggered(MatchShapeModel.PowerupType powerupType, Vector3 pos)
    {
        if (instance != null)
        {
            instance.show(instance.PowerupTextStrings, instance.PowerupTextColors, (int)powerupType, pos);
        }
    }

    void show(string[] strings, Color[] colors, int index, Vector3 pos)
    {
        if (index >= strings.Length || string.IsNullOrEmpty(strings[index]))
        {
            return;
        }
        StopAllCoroutines();
        transform.position = pos == Vector3.zero ? startPos : pos;
        FlavorLabel.text = strings[index];
        FlavorLabel.color = colors[Mathf.Clamp(index, 0, colors.Length - 1)];
        CanvasGroup.alpha = 1;
        StartCoroutine(FadeOut(0.8f));
    }

    IEnumerator FadeOut(float delay)
    {
        yield return StartCoroutine(Anims.interp(0.3f, delay, Anims.Modes.Linear, delegate(float v) {
            CanvasGroup.alpha = 1f - v;
        }));
    }
}
