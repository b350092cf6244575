/*
 * Turns drags on content into paged scrolling. While dragging, the content follows the pointer,
 * offset by the point where it was grabbed. On release, the flick velocity projects a landing
 * point, and the nearest page becomes a spring target that Update advances each frame, starting
 * from the drag velocity. Update also refreshes the page width, reports the current page to the
 * delegate and the dots, and, when autoTime is positive and nothing is moving, steps pages back
 * and forth between the two ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PagedScrollView : MonoBehaviour,
		IBeginDragHandler, IDragHandler, IEndDragHandler {

	public RectTransform content;
	public PageControl pageControl;
	/// <summary>
	/// pageUpdated fires only when the computed page changes.
	/// </summary>
	public IPagedScrollDelegate pageDelegate;

	/// <summary>
	/// Release speed is divided by this to get the slide distance; larger values shorten flicks.
	/// </summary>
	public float slideFriction = 500f;
	public float springStiffness = 333f;
	/// <summary>
	/// Negative so the damper term opposes velocity.
	/// </summary>
	public float springDamping = -25f;
	/// <summary>
	/// The spring snaps to its target once speed drops below this.
	/// </summary>
	public float springRestVel = 1f;

	public bool scrollHorizontal = true;
	public int maxPages = 5;

	/// <summary>
	/// -1 until a touch begins a drag; when no touch matches it, the newest touch or the mouse is
	/// used.
	/// </summary>
	int dragFinger = -1;

	Vector2 dragOffset;
	Vector3 dragVel;
	Vector3 lastDragPos;

	Vector2 targetPos;
	public bool dragging;

	public bool transActive;
	float transTime;
	float transTimeMax;
	Vector3 transPosStart;
	Vector3 transPosTgt;
	public Vector3 transVel;

	public bool scrollVertical;
	public bool clampHorizontal;
	public bool clampVertical;

	public float rectWidth;
	public float parentWidth;
	public float worldWidth;
	public Vector3 vectorSz;
	public float pageWidth;
	int curPage;
	public float timeNow;
	public float autoTime;
	public bool autoDir = true;

	/// <summary>
	/// Shifts the screen point by half the parent rect and scales it by the parent-to-screen ratio;
	/// the constant shift cancels against dragOffset, so only the scale changes drag motion.
	/// </summary>
	Vector2 getLocalInputPos(Vector2 inputPos) {
		var rect = ((RectTransform)transform.parent).worldRect();

		var ratio = new Vector2(rect.width / Screen.width, rect.height / Screen.height);

		var p = new Vector2(inputPos.x - 0.5f * rect.width, inputPos.y - 0.5f * rect.height);
		p.x = p.x * ratio.x;
		p.y = p.y * ratio.y;

		return p;
	}

	Vector2 getDragInputPos() {
		if (Input.touchCount > 0) {
			for (var i=0; i < Input.touchCount; i++) {
				var touch = Input.touches[i];
				if (touch.fingerId == dragFinger) {
					return touch.position;
				}
			}
			// The tracked finger has lifted, so the newest touch stands in.
			var touch_ = Input.touches[Input.touchCount-1];
			return touch_.position;
		}
		return Input.mousePosition;
	}

	void computeDragVel () {
		var dragPos = content.position;
		var dragVec = dragPos - lastDragPos;
		lastDragPos = dragPos;

		// The lower bound of roughly one 60 fps frame keeps very short frames from inflating
		// velocity, and 0.5 caps the opposite case.
		var dt = Mathf.Clamp(Time.deltaTime, 0.01667f, 0.5f);

		dragVel = new Vector3(
			scrollHorizontal ? dragVec.x / dt : 0f,
			scrollVertical ? dragVec.y / dt : 0f,
			0);
	}

	public void OnBeginDrag(PointerEventData eventData) {
		if (content == null) {
			return;
		}

		DeviceMonitor.highFPS();
		dragging = true;

		if (Input.touchCount > 0) {
			dragFinger = Input.touches[Input.touchCount-1].fingerId;
		}

		var inputPos = getDragInputPos();
		var input = getLocalInputPos(inputPos);
		// Keeps the grab offset so the content does not jump under the pointer.
		dragOffset = new Vector3(content.position.x - input.x, content.position.y - input.y);
		lastDragPos = content.position;
	}

	public void OnDrag(PointerEventData eventData) {
		if (content == null) {
			return;
		}

		DeviceMonitor.highFPS();

		var inputPos = getDragInputPos();
		var input = getLocalInputPos(inputPos);

		var tgtPos = input + dragOffset;

		moveContent(tgtPos);
		computeDragVel();
		// Cancels any spring so it does not fight the finger.
		stopTransition();
	}

	public void OnEndDrag(PointerEventData eventData) {
		dragging = false;
		dropContent();
	}

	void moveContent(Vector2 targetPos) {
		var contentSz = content.worldRect();
		// When clamped, position stays between minus the content width and 0.
		var x = clampHorizontal ? Mathf.Clamp(targetPos.x, -contentSz.width, 0) : targetPos.x;
		var y = clampVertical ? Mathf.Clamp(targetPos.y, -contentSz.height, 0) : targetPos.y;
		content.position = new Vector3(scrollHorizontal ? x : content.position.x, scrollVertical ? y : content.position.y, content.position.z);
	}

	void dropContent () {
		var finalPos = content.position;
		var initSpd = dragVel.magnitude;
		var dropDistance = initSpd / slideFriction;
		// Example: speed 1000 with friction 500 gives dropDistance 2 and length 1000·0.5·2 = 1000,
		// which is capped at 540 on a 1080-wide screen; only the sign of x picks the direction.
		var dropLength = Mathf.Min(initSpd * 0.5f * dropDistance, Screen.width * 0.5f);
		if (dragVel.x > 0) {
			finalPos.x += dropLength;
		}
		else {
			finalPos.x -= dropLength;
		}
		var page = getPageForPosition(finalPos);
		setPage(page, true);
		dragVel = Vector3.zero;
	}

	int getPageForPosition(Vector3 pos) {
		// Example: local x of -1400 with pageWidth 1000 gives 1.4, which rounds to page 1, then
		// clamps to 0..maxPages-1.
		if (!scrollHorizontal && scrollVertical) {
			return Mathf.Clamp(Mathf.RoundToInt(-transform.InverseTransformPoint(pos).y / transform.worldRect().height), 0, maxPages-1);
		}
		return Mathf.Clamp(Mathf.RoundToInt(-transform.InverseTransformPoint(pos).x / pageWidth), 0, maxPages-1);
	}

	Vector3 getPagePosition(int page) {
		var scrollRect = transform.worldRect();
		var maxPage = maxPages;
		// Keeps the upper clamp bound at 0 rather than -1 when maxPages is 0.
		if (maxPage > 0) {
			maxPage -= 1;
		}
		var clampedPage = Mathf.Clamp(page, 0, maxPage);
		if (scrollHorizontal) {
			// Returned in the content parent's local space; beginTransition converts it to world
			// space.
			return new Vector3(clampedPage * (-pageWidth), 0, 0);
		}
		else if (scrollVertical) {
			return new Vector3(0, clampedPage * (-scrollRect.height), 0);
		}
		else {
			return new Vector3(clampedPage * (-pageWidth), clampedPage * (-scrollRect.height), 0);
		}
	}

	void updateScrollPage () {
		var pot = getPageForPosition(content.position);
		if (curPage != pot) {
			curPage = pot;
			if (pageDelegate != null) {
				pageDelegate.pageUpdated(curPage);
			}
		}
		if (pageControl != null && pageControl.page != curPage) {
			pageControl.setPage(curPage);
		}
	}

	void beginTransition(Vector3 tgtPos, bool animated=true) {
		if (animated) {
			transActive = true;
			transTime = 0f;
			transTimeMax = 0.25f;
			transPosStart = content.position;
			// content.position is in world space, so the local target is transformed through the
			// parent.
			transPosTgt = content.parent.TransformPoint(tgtPos);
			// Starts the spring with the release velocity so motion continues without a jolt.
			transVel = dragVel;
		} else {
            stopTransition();
            content.position = content.parent.TransformPoint(tgtPos);
		}
	}

	void stopTransition () {
		transActive = false;
	}

	void updateTimedTransition () {
		transTime += Time.deltaTime;
		var animPct = Anims.getPct(transTime, transTimeMax, Anims.Modes.EaseOut);
		Vector3 pos;
		if (animPct >= 1) {
			transActive = false;
			pos = transPosTgt;
		}
		else {
			var posVec = transPosTgt - transPosStart;
			pos = transPosStart + (animPct * posVec);
		}
		content.position = pos;
	}

	void updateSpringTransition () {
		Vector3 deltaPos = transPosTgt - content.position;
		// Acceleration is stiffness times remaining offset plus damping times velocity, integrated
		// with one Euler step per frame; with an offset of 100, zero velocity and dt 0.016, speed
		// becomes about 533.
		Vector3 spring = deltaPos * springStiffness;
		Vector3 damper = transVel * springDamping;
		Vector3 transAccel = spring + damper;
		transVel += transAccel * Time.deltaTime;
		content.position = content.position + transVel * Time.deltaTime;
		// Only speed is tested, so a slow pass through a far point would also snap.
		if (transVel.magnitude < springRestVel) {
			content.position = transPosTgt;
			transActive = false;
		}
	}

	void updateTransition () {
		updateSpringTransition();
	}

	void updatePageSize () {
		var rect = ((RectTransform)transform).rect;
		pageWidth = rect.width;
	}

	void Start () {
		updatePageSize();
		if (pageControl != null) {
			pageControl.setPageCount(maxPages);
			pageControl.setPage(0);
		}
	}

	void Update () {
		var doAuto = false;
		if (transActive) {
			updateTransition();
		}
		else if (!dragging) {
			// The auto timer runs only when there is no spring and no drag.
			if (autoTime > 0) {
				doAuto = true;
			}
		}
		if (doAuto) {
			timeNow += Time.deltaTime;
			if (timeNow > autoTime) {
				timeNow = 0;
				if (autoDir) {
					// Hitting an end only flips the direction, so the turn costs one extra
					// autoTime interval.
					if (curPage >= (maxPages-1)) {
						autoDir = false;
					}
					else {
						nextPage(true);
					}
				}
				else {
					if (curPage <= 0) {
						autoDir = true;
					}
					else {
						prevPage(true);
					}
				}
			}
		}
		else {
			timeNow = 0;
		}
		// Refreshed every frame so layout resizes change the page width.
		updatePageSize();
		updateScrollPage();
	}

	public void setPage(int page, bool animated=true) {
		var pagePos = getPagePosition(page);
		beginTransition(pagePos, animated);
	}

	public void nextPage(bool animated=true) {
		if (curPage < maxPages-1) {
			setPage(curPage + 1, animated);
		}
	}

	public void prevPage(bool animated=true) {
		if (curPage > 0) {
			setPage(curPage - 1, animated);
		}
	}
}
