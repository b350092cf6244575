/*
 * Frames golf holes by moving the camera sideways to a hole and back along Z until a given width
 * fills the view. It either jumps there or eases over transitionTime through Anims.move. Awake
 * stores the component as the static instance and caches the Camera, and Start frames the optional
 * start tee and hole without animation. showHole takes its X and width from GolfTerrainSpawner.
 * The two showHoleObjects overloads take them from a tee and hole pair, and they differ only in
 * how Y is chosen.
 */
using UnityEngine;

/// <summary>
/// Controls the golf camera.
/// It's a singleton class instanced via the inspector.
/// </summary>
public class GolfCamera : MonoBehaviour {

    public static GolfCamera instance;

    public float transitionTime = 1.0f;
    public float holeObjectBorder = 50;
    public float heightOffset = 10;

    private Camera mCam;

    public Transform startTee;
    public Transform startHole;

    void Awake() {
        instance = this;
        mCam = GetComponent<Camera>();
    }

    void Start() {
        if(startTee != null && startHole != null) {
            showHoleObjects(startTee, startHole, false);
        }
    }

    public void showHole(int index, bool animated) {
        // This stops any running move so that two eased moves don't fight over the transform.
        StopAllCoroutines();

        Vector3 campos = transform.position;

        Vector3 v = GolfTerrainSpawner.instance.getPosForIndex(index);
        Vector3 toPos = campos;
        // Only X follows the spawn position; Y keeps the current camera height.
        toPos.x = v.x;

        float depth = getDepthToFrameHole(GolfTerrainSpawner.instance.spawnSize);
        toPos.z = -depth;

        if(animated == true) {
            StartCoroutine(Anims.move(transform, campos, toPos, transitionTime, 0, Anims.Modes.EaseInOut));
        }
        else {
            transform.position = toPos;
        }
    }

    public void showHoleObjects(Transform tee, Transform hole, bool animated, Vector3 holeMin, Vector3 holeMax) {
        Vector3 campos = transform.position;

        Vector3 teePos = tee.position;
        Vector3 holePos = hole.position;

        // Calculate center of hole objects to get middle point of camera in X axis.
        Vector3 center = (teePos + holePos) * 0.5f;

        Vector3 toPos = campos;
        toPos.x = center.x;
        // Y sits heightOffset above the lower of the tee and holeMin. For example, tee y 5,
        // holeMin y 2 and offset 10 give 12.
        toPos.y = Mathf.Min(holeMin.y, teePos.y) + heightOffset;

        // Calculate required camera distance for the width, that is length of hole.
        // Use it for Z.
        float hole_width = holeObjectBorder + Mathf.Abs(holePos.x - teePos.x);
        // Only the tee-to-hole X distance plus holeObjectBorder is framed, so height differences
        // never change the depth.
        float depth = getDepthToFrameHole(hole_width);
        toPos.z = -depth;
        StopAllCoroutines();

        if(animated == true) {
            StartCoroutine(Anims.move(transform, campos, toPos, transitionTime, 0, Anims.Modes.EaseInOut));
        }
        else {
            transform.position = toPos;
        }
    }

    public void showHoleObjects(Transform tee, Transform hole, bool animated) {
        Vector3 campos = transform.position;

        Vector3 teePos = tee.position;
        Vector3 holePos = hole.position;

        // Calculate center of hole objects to get middle point of camera in X axis.
        Vector3 center = (teePos + holePos) * 0.5f;

        Vector3 toPos = campos;
        toPos.x = center.x;
        // Here Y is heightOffset above the midpoint of tee and hole.
        toPos.y = center.y + heightOffset;

        // Calculate required camera distance for the width, that is length of hole.
        // Use it for Z.
        float hole_width = holeObjectBorder + Mathf.Abs(holePos.x - teePos.x);
        float depth = getDepthToFrameHole(hole_width);
        toPos.z = -depth;
        StopAllCoroutines();

        if(animated == true) {
            StartCoroutine(Anims.move(transform, campos, toPos, transitionTime, 0, Anims.Modes.EaseInOut));
        }
        else {
            transform.position = toPos;
        }
    }

    /// <summary>
    /// Calculates camera depth to bring hole object into 2d width.
    /// </summary>
    public float getDepthToFrameHole(float holeWidth) {
        float field_of_view_tan = Mathf.Tan((mCam.fieldOfView/2) * Mathf.Deg2Rad);	
        // For example, width 60, aspect 1.5 and fov 60 give 30 / 1.5 / 0.577 ≈ 34.6 units back.
        return (holeWidth / 2) / mCam.aspect / field_of_view_tan;
    }

    public Vector3 worldPosToScreen(Vector3 pos) {
        // Returns pixel coordinates for this camera, with Z as the distance from the camera.
        return mCam.WorldToScreenPoint(pos);
    }
}
