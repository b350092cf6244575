/*
 * Pulls the camera back along Z until a bubble grid fits both across and down. The width comes
 * from the grid's size plus widthOffset, and the height comes from the vertical gap between two
 * marker objects plus heightOffset. The larger of the two distances wins. Awake publishes the
 * component as the static Instance and caches the Camera, so showGrid and the depth helpers work
 * only after Awake.
 */
using UnityEngine;


/// <summary>
/// This class changes camera placement everytime bubble grid is changed
/// </summary>
/// <remarks>
/// widthOffset, heightOffset are the margin between grid top-bottom & left-right
/// This class is a singleton
/// </remarks>
public class BubbleCamera : MonoBehaviour {

	public static BubbleCamera Instance;

	public float widthOffset = 50;
	public float heightOffset = 50;

	private Camera mCam;

	void Awake() {
		Instance = this;
		mCam = GetComponent<Camera>();
	}

	public void showGrid(BubbleGameGrid grid, GameObject topObj, GameObject bottomObj) {
		Vector3 campos = transform.position;

		Vector3 gridPos = grid.transform.position;
		Vector2 gridSize = grid.getGridSize();

		// Calculate required camera distance for frame width
		float depthW = getDepthToFrameWidth(gridSize.x + widthOffset);

		float fieldH = Mathf.Abs(topObj.transform.position.y - bottomObj.transform.position.y);
		// Calculate required camera distance for frame height
		float depthH = getDepthToFrameHeight(fieldH + heightOffset);
        // Taking the larger depth keeps both extents inside the view, because the smaller one
        // would crop the other axis.
        float finalDepth = Mathf.Max(depthW, depthH);

		campos.z = -finalDepth;

		transform.position = campos;
	}

	/// <summary>
	/// Calculates camera depth to bring given width (horizontally)
	/// </summary>
	public float getDepthToFrameWidth(float width) {
		float field_of_view_tan = Mathf.Tan((mCam.fieldOfView/2) * Mathf.Deg2Rad);	
		// Half the width divided by aspect gives the vertical half-extent needed, and dividing
		// that by tan(fov/2) gives the distance. For example, width 100, aspect 2 and fov 60 give
		// 50 / 2 / 0.577 ≈ 43.3.
		return (width / 2) / mCam.aspect / field_of_view_tan;
	}

	/// <summary>
	/// Calculates camera depth to bring given height (vertically)
	/// </summary>
	public float getDepthToFrameHeight(float height) {
		float field_of_view_tan = Mathf.Tan((mCam.fieldOfView/2) * Mathf.Deg2Rad);	
		return (height / 2) / field_of_view_tan;
	}
}
