using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// A bonus pop-up ("+1500"): shows the points, then after a delay moves from atPos along dir by
/// moveDist over animTime, fading out at the end, and deactivates back into its pool.
/// </summary>
public class MatchBonusView : MonoBehaviour
{
    public TMP_Text    labelAmount;
    public CanvasGroup canvasGroup;

    public float moveDist = 100;
    public float animTime = 1;
    public float fadeTime = 0.3f;

    public void show(float amount)
    {
        labelAmount.text = "+" + Formatter.commaSep(amount);
    }

    public void animate(Vector3 atPos, Vector3 dir, float delay)
    {
        transform.position = atPos;
        StartCoroutine(animateBonus(atPos, atPos + dir.normalized * moveDist, delay));
    }

    private IEnumerator animateBonus(Vector3 from, Vector3 to, float delay)
    {
        canvasGroup.alpha = 0;
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        float t = 0;
        while (t < animTime)
        {
            t += Time.deltaTime;
            transform.position = Vector3.Lerp(from, to, Mathf.Clamp01(t / animTime));
            canvasGroup.alpha = Mathf.Clamp01(Mathf.Min(t, animTime - t) / fadeTime);
            yield return null;
        }
        gameObject.Deactivate();
    }
}
