/*
 * Every frame, centres the camera on the canvas in X and Y and sets Z to the distance at which the
 * canvas's world-space height exactly fills the vertical field of view. Start takes the Camera on
 * this object if none is assigned.
 */
using UnityEngine;

/// <summary>
/// This class is used to frame given canvas to camera view.
/// </summary>
public class CanvasFramer : MonoBehaviour {

    public Canvas canvas;
    public Camera cam;

    void Start() {
        if(cam == null) {
            cam = gameObject.GetComponent<Camera>();
        }
    }

    void Update() {
        frameCanvas();
    }

    private void frameCanvas() {
        Rect worldRect = canvas.transform.worldRect();

        float field_of_view_tan = Mathf.Tan((cam.fieldOfView/2) * Mathf.Deg2Rad);

        float depth = (worldRect.height / 2) / field_of_view_tan;
        transform.position = new Vector3(
            canvas.transform.position.x, canvas.transform.position.y, -depth);
    }

    public void shake() {
        
    }
}
