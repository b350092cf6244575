using UnityEngine;
using Sirenix.OdinInspector;

public class GolfBallDecoy : MonoBehaviour
{
    public Color[] colors;
    public GameObject[] trails;
    [TabGroup("Hidden")]
    private int activeIndex = 0;
    public SpriteRenderer sprite;

    public void enteredKillZone()
    {
        gameObject.Deactivate();
    }

    public void setColorIndex(int colorIndex)
    {
        // Out-of-range indexes are ignored. The new trail is cleared so it starts with no old
        // points.
        if(colorIndex < 0 || colorIndex >= colors.Length) return;

        trails[activeIndex].Deactivate();
        activeIndex = colorIndex;
        sprite.color = colors[activeIndex];
        trails[activeIndex].Activate();
        var tr = trails[activeIndex].GetComponent<TrailRenderer>();
        if(tr != null)
        {
            tr.Clear();
        }
    }
}
