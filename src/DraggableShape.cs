/*
 * Makes a block piece touch-draggable. Pointer and drag events go to gameDelegate, whose
 * pickupShape answer sets dragging, while the public pickup, drag, drop and place methods do the
 * actual moving. While dragging, Update grows the piece from resting size to full size and lifts
 * it above the finger over dragVertTime. After an animated drop it springs toward its saved slot
 * and snaps there once it slows down. SetRootPosition must record the slot parent and position
 * before any drop, because drop and finishDrop return the piece there.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableShape : GameShape, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public bool moveable = true;
	/// <summary>
	/// Stays -1 until a drag starts with touches present; getDragInputPos falls back to the newest
	/// touch when this finger is gone.
	/// </summary>
	int dragFinger = -1;

	public UnityEngine.UI.Image pickupHelper;

	/// <summary>
	/// Static tuning shared by every shape: lift and grow time, spring stiffness and damping, and
	/// the speed below which a drop counts as settled.
	/// </summary>
	private static float dragVertTime = 0.1f;
	private static float springStiffness = 12f;
	private static float springDamping = -0.8f;
	private static float springRestVel = 3f;

	private static float inputAccelX = 1.2f;
	private static float inputAccelY = 1.5f;

	private Transform startParent;
	private Vector3 startPos;
	public bool dragging = false;
	private Vector2 dragOffset;
	private Vector3 dragVel;
	private Vector3 lastDragPos;
	private Vector2 lastDragInput;
	private float pickupTime;

	public bool dropping = false;
	private Vector3 dropPos;
	private Vector3 dropVel;
	private Vector3 dropTarget;
	private float dropDelay;
	private float dropTime;

	/// <summary>
	/// A piece sits in its slot at half its target size and grows to full size while held.
	/// </summary>
	private float restingScale = 0.5f;

	public IDragGameDelegate gameDelegate;

	private Vector2 baseSize;

	private Vector2 targetSize;
	private float dragOffsetYMax = 150f; 
	private float dragOffsetY = 0f;

	/// <summary>
	/// The pickup helper's anchors reach beyond the shape to widen its touch area. For width 1 they
	/// span -2 to 3 parent widths, for width 2 they span -1.5 to 3.5, and widths above 2 use -1 to
	/// width + 1; heights follow the mirrored pattern.
	/// </summary>
	public static DraggableShape randomShape(GameObject obj, int difficulty, Vector2 size, Vector2 spacing)
	{
		DraggableShape gameShape = obj.GetComponent<DraggableShape>();

		int mask = GameShape.randomShapePreset(difficulty);
		gameShape.setShapeMasks(GameShape.getShapeMasks(mask), size, spacing);

		gameShape.setColor(Colors.random (1f));

		if (gameShape.pickupHelper != null) {
			gameShape.pickupHelper.color = Colors.black (0.003921569f);
			RectTransform rt1 = (RectTransform)gameShape.pickupHelper.transform;

			float r1, r2;
			if (gameShape.width > 2) {
				r1 = -1f;
				r2 = 1f + gameShape.width;
			} else {
				r1 = -2f + 0.5f * (gameShape.width-1);
				r2 = 3f + 0.5f * (gameShape.width-1);
			}
			float r3, r4;
			if (gameShape.height > 2) {
				r3 = -gameShape.height;
				r4 = 2f;
			} else {
				r3 = -2f - 0.5f * (gameShape.height-1);
				r4 = 3f - 0.5f * (gameShape.height-1);
			}
			rt1.anchorMin = new Vector2(r1, r3);
			rt1.anchorMax = new Vector2(r2, r4);
		}

		return gameShape;
	}

	void Awake()
	{
		dragVel = Vector3.zero;
		dropVel = Vector3.zero;

		setBaseSize (Vector3.one);
	}

	public void setBaseSize(Vector3 size)
	{
		baseSize = size;
		targetSize = size;
	}

	public void scaleToSize(Vector2 size, bool saveTarget = true)
	{
		scaleToSize (new Vector3 (size.x, size.y, 1f), saveTarget);
	}

	/// <summary>
	/// localScale is the ratio of the requested size to baseSize; for example, a base of 100 and a
	/// size of 50 give 0.5. saveTarget false applies a temporary size without changing targetSize.
	/// </summary>
	public void scaleToSize(Vector3 size, bool saveTarget = true)
	{
		if (saveTarget)
			targetSize = size;
		transform.localScale = new Vector3 (size.x / baseSize.x, size.y / baseSize.y, 1f);
	}

	/// <summary>
	/// Shrinks the piece to resting size and saves the parent and world position that drops return
	/// to.
	/// </summary>
	public void SetRootPosition()
	{
		scaleToSize (targetSize * restingScale, false);
		startParent = transform.parent;
		startPos = transform.position;
	}

	public void UpdateRootPosition()
	{
		startPos = transform.position;
	}

	/// <summary>
	/// Converts screen pixels through the parent's world-size-to-screen ratio, divided by its
	/// anchor span and then multiplied by inputAccelX and inputAccelY. pickup stores the difference
	/// between the piece and this value, so only input changes matter, and the factors make the
	/// piece travel 1.2 and 1.5 times the mapped distance.
	/// </summary>
	private Vector2 getLocalInputPos(Vector2 inputPos)
	{
		// find current screen to device resolution ratio
		// parent of the drag shape dimension
		RectTransform rt = (RectTransform)transform.parent;
		Rect pr = rt.worldRect ();
		Vector2 vecRes = new Vector2 (pr.width / Screen.width, pr.height / Screen.height);

		float r = rt.anchorMax.x - rt.anchorMin.x;
		if (r > 0f) {
			vecRes.x = vecRes.x / r;
		}

		r = rt.anchorMax.y - rt.anchorMin.y;
		if (r > 0f) {
			vecRes.y = vecRes.y / r;
		}

		vecRes.x *= inputAccelX;
		vecRes.y *= inputAccelY;

		// apply drag offset
		Vector2 result = new Vector2 (inputPos.x - 0.5f * pr.width, inputPos.y - 0.5f * pr.height);
		result.x = result.x * vecRes.x;
		result.y = result.y * vecRes.y;
		return result;
	}

	private Vector2 getDragInputPos()
	{
		if (Input.touchCount > 0) {
			Touch touch;
			for (int i = 0; i < Input.touchCount; i++) {
				touch = Input.touches[i];
				if (touch.fingerId == dragFinger) {
					return touch.position;
				}
			}

			touch = Input.touches[Input.touchCount-1];
			return touch.position;
		} else {
			return Input.mousePosition;
		}
	}

	/// <summary>
	/// Turning raycasts off while the piece is held lets pointer hits reach what lies beneath it;
	/// without a CanvasGroup this does nothing.
	/// </summary>
	private void allowRaycasts(bool enabled)
	{
		CanvasGroup cg = GetComponent<CanvasGroup> ();
		if (cg == null)
			return;
		
		cg.blocksRaycasts = enabled;
	}

	/// <summary>
	/// Asks for pickup as soon as the finger touches down, before any drag begins.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		if (!dragging) {
			DeviceMonitor.highFPS ();

			if (gameDelegate != null) {
				dragging = gameDelegate.pickupShape (this, false);
			}
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (dragging) {
			DeviceMonitor.highFPS ();

			if (gameDelegate != null) {
				gameDelegate.dropShape (this, false);
			}
		}
	}

	/// <summary>
	/// Records the newest touch as the drag finger. dragging is set and then replaced by the
	/// delegate's answer, so without a delegate it stays true.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData)
	{
		if (Input.touchCount > 0) {
			dragFinger = Input.touches [Input.touchCount-1].fingerId;
		}

		if (!dragging) {
			dragging = true;

			if (dragging && gameDelegate != null) {
				dragging = gameDelegate.pickupShape (this, false);
			}
		}
	}


	/// <summary>
	/// Cancels any drop in flight, restarts the lift timer and reparents the piece while keeping
	/// its world position. dragOffset keeps the grab point under the finger, and ignoreLayout stops
	/// a layout group from pulling the piece back.
	/// </summary>
	public void pickup(Transform newParent)
	{
		DeviceMonitor.highFPS ();

		if (dropping) {
			dropping = false;
		}

		pickupTime = Time.timeSinceLevelLoad;

		Vector2 ip = getDragInputPos ();

		if (newParent != transform.parent) {
			if (newParent != null)
				transform.SetParent (newParent, true); // update the parent
		}

		Vector2 localInput = getLocalInputPos (ip);
		lastDragInput = localInput;

		dragOffset = new Vector2 (transform.position.x - localInput.x, transform.position.y - localInput.y);

		lastDragPos = transform.position;

		LayoutElement le = GetComponent<LayoutElement> ();
		if (le != null) {
			le.ignoreLayout = true;
		}

		allowRaycasts (false);
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (!dragging) {
			return;
		}

		if (gameDelegate != null) {
			gameDelegate.dragShape (this);
		}
	}

	/// <summary>
	/// Clamping deltaTime to between 0.01667 and 0.5 keeps a very short frame from inflating the
	/// speed and a long one from flattening it; the result seeds the drop spring.
	/// </summary>
	private void computeDragVel()
	{
		Vector3 deltaPos = transform.position - lastDragPos;
		lastDragPos = transform.position;

		float dt = Mathf.Clamp (Time.deltaTime, 0.01667f, 0.5f);
		dragVel = deltaPos / dt;
	}


	/// <summary>
	/// Position is input plus grab offset plus the current lift.
	/// </summary>
	public void drag()
	{
		DeviceMonitor.highFPS ();

		Vector2 ip = getDragInputPos ();
		Vector2 localInput = getLocalInputPos (ip);

		lastDragInput = localInput;
		Vector2 localPos = localInput + dragOffset + Vector2.up * dragOffsetY;

		Vector3 dragPos = new Vector3 (localPos.x, localPos.y, transform.position.z);
		transform.position = dragPos;

		computeDragVel ();
	}

	/// <summary>
	/// Runs every frame while dragging, so the lift and growth continue even without drag events.
	/// For example, 0.05 s after pickup with dragVertTime 0.1 gives progress 0.5, a lift of 75 and
	/// a scale of lerp(0.5, 1, 0.5) = 0.75 of the target size.
	/// </summary>
	private void updateDragOffsets()
	{
		DeviceMonitor.highFPS ();

		float dt = Time.timeSinceLevelLoad - this.pickupTime;
		if (dragVertTime <= 0f || dt > dragVertTime) {
			dragOffsetY = dragOffsetYMax;
			scaleToSize (targetSize, false);
		} else {
			float prog = Mathf.Clamp01 (dt / dragVertTime);
			dragOffsetY = dragOffsetYMax * prog;
			float offsetScale = Mathf.Lerp (restingScale, 1f, prog);
			scaleToSize (targetSize * offsetScale, false);
		}

		Vector2 localPos = lastDragInput + dragOffset + Vector2.up * dragOffsetY;
		Vector3 dragPos = new Vector3 (localPos.x, localPos.y, transform.position.z);
		transform.position = dragPos;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (!dragging)
			return;

		if (gameDelegate != null) {
			gameDelegate.dropShape (this, false);
		}
	}

	/// <summary>
	/// An animated drop hands the return trip to the spring in Update, optionally reparenting to
	/// travelTransform as the last sibling so the piece draws on top during the flight; otherwise
	/// the piece returns to its slot parent and position at once.
	/// </summary>
	public void drop(bool animated = true, float delay = 0f, Transform travelTransform = null)
	{
		DeviceMonitor.highFPS ();

		dragging = false;

		if (animated) {
			dropping = true;
			dropVel = dragVel;
			dropTarget = startPos;
			dropDelay = delay;
			dropTime = Time.timeSinceLevelLoad;
			if (travelTransform != null && travelTransform != transform.parent) {
				transform.SetParent (travelTransform, true);
				transform.SetAsLastSibling ();
			}
		} else {
			dropping = false;

			// clear parentId and reset local position
			if (transform.parent != startParent) {
				transform.SetParent (startParent, true);
			}
			transform.position = startPos;

			scaleToSize (targetSize * restingScale, false);

			LayoutElement le = GetComponent<LayoutElement> ();
			if (le != null) {
				le.ignoreLayout = false;
			}
		}

		allowRaycasts (true);
	}

	/// <summary>
	/// Clears both flags so Update stops moving the piece, then moves it to the grid cell's world
	/// position over 0.1 s.
	/// </summary>
	public void place(GameGrid gameGrid, Vector2 gridPos, bool animated = true, float delay = 0f, System.Action onDone = null)
	{
		DeviceMonitor.highFPS ();

		dragging = false;
		dropping = false;
		dropTarget = gameGrid.getWorldPos (gridPos);

		if (animated) {
			StartCoroutine (Anims.move (transform, transform.position, dropTarget, 0.1f, delay, Anims.Modes.Linear, onDone));
		} else {
			if (onDone != null) {
				onDone ();
			}
		}
	}

	/// <summary>
	/// While the delay counts down, dropTime keeps being pushed forward so the shrink starts only
	/// after the delay. deltaTime cancels in the spring, so each frame the velocity keeps 20% of
	/// itself and gains 12 times the remaining distance; for example, 10 units away at rest the
	/// velocity becomes 120. The drop ends once the speed falls below springRestVel.
	/// </summary>
	private void updateDropTransition()
	{
		DeviceMonitor.highFPS ();
		if (dropDelay > 0f) {
			dropDelay = dropDelay - Time.deltaTime;
			dropTime = Time.timeSinceLevelLoad;
			return;
		}
		float dt = Time.timeSinceLevelLoad - this.dropTime;
		if (dragVertTime <= 0f || dt > dragVertTime) {
			dragOffsetY = 0f;
			scaleToSize (targetSize * restingScale, false);
		} else {
			float prog = Mathf.Clamp01 (dt / dragVertTime);
			float offsetScale = Mathf.Lerp (1f, restingScale, prog);
			scaleToSize (targetSize * offsetScale, false);
		}

		// update localPosition with spring toward target while decelerating
		Vector3 accel = (dropTarget - transform.position) * springStiffness / Time.deltaTime;
		Vector3 dampingAccel = dropVel * springDamping / Time.deltaTime;
		Vector3 netAccel = accel + dampingAccel;
		dropVel = dropVel + netAccel * Time.deltaTime;

		transform.position = transform.position + dropVel * Time.deltaTime;

		// stop interpolation after close to target
		if (dropVel.magnitude < springRestVel) {
			finishDrop ();
		}
	}

	/// <summary>
	/// SetParent keeps the world position by default, and the piece is then set to startPos, so it
	/// always ends in its slot at resting size with layout and raycasts restored.
	/// </summary>
	private void finishDrop()
	{
		transform.position = dropTarget;
		dropping = false;

		scaleToSize (targetSize * restingScale, false);

		LayoutElement le = GetComponent<LayoutElement> ();
		if (le != null) {
			le.ignoreLayout = false;
		}

		allowRaycasts (true);
		transform.SetParent (startParent);
		transform.position = startPos;
	}

	/// <summary>
	/// An active drop takes precedence over the drag lift.
	/// </summary>
	private void Update()
	{
		if (dropping) {
			updateDropTransition ();
		} else {
			if (dragging) {
				updateDragOffsets ();
			}
		}
	}
}
