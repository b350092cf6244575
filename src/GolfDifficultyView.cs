/*
 * Shows a difficulty tier card. A float difficulty is mapped to a tier index, that tier's icon,
 * poster image, tint and rank text are applied, and an intro panel fades in and then fades out
 * after a pause. Awake makes the icon fully transparent, blanks the rank number and hides the
 * intro panel, so nothing is visible until show is called. hide only deactivates the whole view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GolfDifficultyView : MonoBehaviour
{
  public Image tierIcon; // the icon for the difficulty tier
  public Image tierImage; // the image of the tier, like a poster
  public Text rankValue; // the main text to show
  public Text rankNumber; // the number seen on the big card

  public GameObject introPanel;

  public DifficultyTier[] tiers; // the available difficulty tiers, easiest first

  public float fadeInTime = 0.3f;
  public float fadeOutDelay = 2f;
  public float fadeOutTime = 0.4f;
  public float introAlpha = 0.4f;

  public string rankTextDefault = "Difficulty: ";

  void Awake()
  {
    tierIcon.color = Colors.white(0);

    rankNumber.text = string.Empty;

    introPanel.Deactivate();
  }

  public void show(float difficulty, bool animated)
  {
    // The float is shifted down by 0.1, clamped to 0..1, scaled by the tier count and floored.
    // With 4 tiers, difficulty 0.6 gives 0.5 * 4 = 2, so tier 2; any difficulty at or below 0.1
    // gives tier 0.
    show(Mathf.Min(Mathf.FloorToInt(Mathf.Clamp01(difficulty - 0.1f) * tiers.Length), tiers.Length - 1), animated);
  }

  public void show(int which, bool animated)
  {
    // A bad index is logged and the method returns before activating the view or changing any
    // visuals.
    if (which < 0 || which >= tiers.Length)
    {
      Debug.LogFormat("ERROR: Invalid difficulty tier {0}", which);
      return;
    }

    gameObject.Activate();

    DifficultyTier tier = tiers[which];

    tierIcon.sprite = tier.icon;
    tierIcon.color = tier.color;

    tierImage.sprite = tier.image;

    rankValue.text = rankTextDefault + tier.tierRankNumber;

    rankNumber.text = tier.tierRankNumber;

    StopAllCoroutines();

    introPanel.Activate();

    // The fade-out is started from the fade-in's completion callback, so it can only begin once
    // the fade-in has finished. Its own start is then held back by fadeOutDelay, and its callback
    // does nothing.
    StartCoroutine(Anims.fadeIn(introPanel, fadeInTime, 0, Anims.Modes.EaseInOut, () => {
      StartCoroutine(Anims.fadeOut(introPanel, fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, () => {
      }));
    }));
  }

  public void hide()
  {
    gameObject.Deactivate();
  }

  [Serializable]
  public class DifficultyTier
  {
    public Sprite icon; // the image that shows up in the difficulty view; small
    public Sprite image; // the image that shows up on the difficulty tier screen; large
    public Color color; // the tint of the icon

    public string tierName;
    public string tierRank;
    public string tierRankNumber;
  }
}
