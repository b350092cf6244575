using UnityEngine;

public class HomeBubble : MonoBehaviour
{
    public TrailRenderer colorTrail;
    
    // Start is called before the first frame update
    void Start()
    {
        colorTrail.sortingLayerName = "default";
    }
}
