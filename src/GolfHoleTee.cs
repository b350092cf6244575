/*
 * Moves the tee between its lowered and raised local positions, either at once or through an
 * Anims.localMove coroutine.
 */
using UnityEngine;

public class GolfHoleTee : MonoBehaviour
{
    [SerializeField]
    public Vector3 positionLowered = new Vector3(0.0f, -0.5f, -0.01f);

    [SerializeField]
    public Vector3 positionRaised = new Vector3(0.0f, 0.5f, -0.01f);

    [SerializeField]
    public float animTimeLower = 0.5f;

    [SerializeField]
    public Anims.Modes animModeLower = Anims.Modes.EaseInOut;

    [SerializeField]
    public float animTimeRaise = 0.5f;

    [SerializeField]
    public Anims.Modes animModeRaise = Anims.Modes.EaseInOut;

    [SerializeField]
    public Transform ballSpawnTransform;

    public void lowerTee(bool animated)
    {
        // animate
        if(animated){
            // Moves from the current local position, so the animation starts from wherever an
            // earlier move left the tee.
            StartCoroutine( Anims.localMove(transform, transform.localPosition, positionLowered, animTimeLower, 0f, animModeLower, null) );
            return;
        }

        // The non-animated path sets the position directly and starts no coroutine.
        transform.localPosition = positionLowered;
    }

    public void raiseTee(bool animated)
    {
        // animate
        if(animated){
            // Mirrors lowerTee, using the raised position and the raise timing and easing.
            StartCoroutine( Anims.localMove(transform, transform.localPosition, positionRaised, animTimeRaise, 0f, animModeRaise, null) );
            return;
        }

        transform.localPosition = positionRaised;
    }
}
