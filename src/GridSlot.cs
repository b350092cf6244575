/*
 * Drives one grid cell: it keeps the cell's state, its background color with a temporary hover
 * tint, and the pooled overlay image that shows a placed piece. setFilled takes an overlay, can
 * fly it onto the cell in two eased steps, then parents it to the cell. setOpenClear and
 * setOpenScaleDown both return the cell to Open. The first releases the overlay to
 * ShapeSpawnerView's pool at once; the second keeps it as prevOverlay while it pulses, splashes
 * and shrinks to zero before release. setFilled and setOpenScaleDown first release any leftover
 * prevOverlay and stop running coroutines.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridSlot : MonoBehaviour {
	public GameGrid.GridState state;
	public Image image;
	public SpriteRenderer sprite;
	public GameObject overlay, prevOverlay;
	public int row, col;
	/// <summary>
	/// Base color that clearHoverColor restores; only setColor and setOpenClear assign it.
	/// </summary>
	private Color colorClear;
		
	public void setColor(Color color) {
		colorClear = color;
		if(image != null) image.color = color;
		if(sprite != null) sprite.color = color;
	}
	/// <summary>
	/// Tints without touching colorClear, so clearHoverColor can undo it.
	/// </summary>
	public void setHoverColor(Color color) {
		if(image != null) image.color = color;
		if(sprite != null) sprite.color = color;
	}
	public void clearHoverColor() {
		if(image != null) image.color = colorClear;
		if(sprite != null) sprite.color = colorClear;
	}
	/// <summary>
	/// Hands an overlay that is still finishing a clear animation back to the pool; nulling the
	/// field makes a second call do nothing.
	/// </summary>
	private void releasePrevOverlay() {
		if(prevOverlay != null) {
			ShapeSpawnerView.instance.releaseImageObject(prevOverlay);
			prevOverlay = null;
		}
	}
		
//==============================================================================
// FILLED
//==============================================================================
	
	private static float	speedArriveBefore	= 0.1f,
							speedArriveAfter	= 0.1f,
							maxSizeArrive		= 0.8f;
	private static Anims.Modes	modeArriveIn	= Anims.Modes.EaseIn,
								modeArriveOut	= Anims.Modes.EaseOut;
		
	public void setFilled(Color color, bool animated, float delay=0, GameObject overlayObj=null) {
		// A slot already Filled ignores the call, so the incoming overlayObj is not taken.
		if(state != GameGrid.GridState.Filled) {
			state = GameGrid.GridState.Filled;
			
			// An earlier setOpenScaleDown may still be animating prevOverlay, so it is released
			// and its coroutines are stopped before they can keep moving a pooled object.
			releasePrevOverlay();
			StopAllCoroutines();
				
			overlay = overlayObj;
			Image overlayImg = null;
			Transform xform = null;
			if(overlay!=null) {
				overlayImg = overlay.GetComponent<Image>();
				xform = overlay.transform;
			}
			
//------------------------------------------------------------------------------
// FILLED - animated (arrive)
//------------------------------------------------------------------------------
			
			if(animated && overlay!=null) {
						// Records the overlay's starting uniform scale in the field baseSize,
						// which setOpenScaleDown later restores before it shrinks the overlay.
						baseSize		= xform.localScale.x;
				Vector3	startScale		= xform.localScale;
				// With maxSizeArrive 0.8, an overlay at scale 1 dips to 0.8 while travelling, then
				// grows back to 1.
				Vector3	midScale		= startScale * maxSizeArrive;
				Vector3	startPos		= xform.position;
				Vector3	endPos			= transform.position;
				Color	startColor		= overlayImg.color;
			
				// The first phase waits delay, then eases in over speedArriveBefore while moving
				// from its current world position to the slot's; its onComplete starts the second
				// phase.
				StartCoroutine(Anims.interp(speedArriveBefore, delay, modeArriveIn,
					(pct) => {
						xform.localScale = Vector3.Lerp(startScale, midScale, pct);
						xform.position   = Vector3.Lerp(startPos, endPos, pct);
						// ^ scale to middle and move towards target position
					},
					null,
					/*onComplete:*/ () => {
						StartCoroutine(Anims.interp(speedArriveAfter, 0, modeArriveOut,
							(pct) => {
								xform.localScale = Vector3.Lerp(midScale, startScale, pct);
								if(overlayImg != null) overlayImg.color = Color.Lerp(startColor, color, pct);
								// ^ scale to target (full) size and lerp to final color
							},
							null, () => {
								// Parenting with worldPositionStays true keeps the overlay where
								// it landed, and zeroing localPosition then snaps it exactly onto
								// the slot.
								xform.SetParent(transform, true);
								xform.localPosition = Vector3.zero;
							}
						));
					}
				));
			}
			
//------------------------------------------------------------------------------
// FILLED - NOT ANIMATED
//------------------------------------------------------------------------------
				
			else {
				// Without animation the overlay snaps on and takes the fill color at once.
				if(xform != null) {
					xform.SetParent(transform, true);
					xform.localPosition = Vector3.zero;
				}
				
				if(overlayImg != null) overlayImg.color = color;
			}
		}
	}
			
//==============================================================================
// OPEN
//==============================================================================
		
	public void setOpenClear(Color newColor) {
		// Both open methods leave Undefined slots untouched.
		if(state==GameGrid.GridState.Undefined) return;
		
		state = GameGrid.GridState.Open;
		
		colorClear = newColor;
		if(image != null) image.color = colorClear;
		if(sprite != null) sprite.color = colorClear;
		
		if(overlay != null) {
			ShapeSpawnerView.instance.releaseImageObject(overlay);
			overlay = null;
		}
		
		releasePrevOverlay();
	}
		
	/// <summary>
	/// Overlay scale to restore before a clear animation; it stays at 1 until an animated setFilled
	/// records the real one.
	/// </summary>
	public float baseSize=1;
	
//------------------------------------------------------------------------------
// OPEN - animated (scale down)
//------------------------------------------------------------------------------
		
	public void setOpenScaleDown(Color color, bool animated=false, float delay=0, Anims.SlideDir dir=Anims.SlideDir.None) {
		if(state==GameGrid.GridState.Undefined) return;
		
		state = GameGrid.GridState.Open;
			
		releasePrevOverlay();
		StopAllCoroutines();
		
		// Only the displayed color changes here, and colorClear keeps its earlier value.
		if(image!=null)  image.color  = color;
		if(sprite!=null) sprite.color = color;
	
		// The overlay moves to prevOverlay, so a later fill can take a new overlay while this one
		// finishes animating; the next transition releases it if it is still pending.
		prevOverlay = overlay;
		Transform xform = (overlay != null) ? overlay.transform : null;
		if(xform != null) {
			xform.SetParent(transform, true);
			xform.localPosition = Vector3.zero;
			xform.localScale = Vector3.one * baseSize;	// clears any overshoot of previous animation (scale from 0)
		}
		overlay = null;
		
		if(prevOverlay != null) {
			Anims.Modes modeScaleUp		= GameGrid.Instance.modeScaleUp,
						modeScaleDown	= GameGrid.Instance.modeScaleDown,
						modeScaleOut	= GameGrid.Instance.modeScaleOut,
						modeColorBack	= GameGrid.Instance.modeColorBack,
						modeColorFade	= GameGrid.Instance.modeColorFade,
						modeColorFlash	= GameGrid.Instance.modeColorFlash;
			float   speedScaleUp	= GameGrid.Instance.speedScaleUp,
					speedScaleDown	= GameGrid.Instance.speedScaleDown,
					speedScaleOut	= GameGrid.Instance.speedScaleOut,
					delayScaleOut	= GameGrid.Instance.delayScaleOut,
					scaleMid		= GameGrid.Instance.scaleMid,
					speedColorFlash	= GameGrid.Instance.speedColorFlash,
					speedColorBack	= GameGrid.Instance.speedColorBack,
					speedColorFade	= GameGrid.Instance.speedColorFade;
			// After the reset above this equals baseSize; for example, baseSize 1 and scaleMid 1.2
			// give midScale 1.2.
			float startScale	= xform.localScale.x;
			float midScale		= startScale * scaleMid,
				  endScale		= 0;
			Image  overlayImg	= prevOverlay.GetComponent<Image>();
			Color  startColor	= overlayImg.color,
				   lightColor	= startColor.lighter(3),
				   fadeColor	= startColor.alpha(0);
			// The splash angle is 90 for vertical clears and 0 for any other direction.
			float   splashAng	= (dir == Anims.SlideDir.Vertical) ? 90 : 0;
			
//- animated: scale down shape overlay --//
			
			xform.SetParent(transform.parent.parent, true);
			// The overlay is reparented to the slot's grandparent and made the last sibling, so it
			// is drawn on top of its new siblings while it animates.
			xform.SetAsLastSibling();
			// Scale chain: after delay it grows to midScale, returns to startScale and spawns a
			// splash, then waits delayScaleOut and shrinks to zero. The last callback releases
			// prevOverlay and stops all coroutines, including any color step still running.
			StartCoroutine(Anims.scale(xform, startScale, midScale, speedScaleUp, delay, modeScaleUp, () => {
				StartCoroutine(Anims.scale(xform, midScale, startScale, speedScaleDown, 0, modeScaleDown, () => {
					ShapeSpawnerView.instance.spawnSplash(xform.position, startColor, splashAng);
					
					StartCoroutine(Anims.scale(xform, startScale, endScale, speedScaleOut, delayScaleOut, modeScaleOut, () => {
						releasePrevOverlay();
						StopAllCoroutines();
					}));
				}));
			}));
			
//- animated: color flash --//
			float startDelay = Mathf.Max(0, delay - GameGrid.Instance.cellClearDelay);
			// The color chain starts cellClearDelay earlier than the scale chain, clamped at zero:
			// delay 0.3 with cellClearDelay 0.1 starts at 0.2, and delay 0.05 starts at 0. It
			// flashes lighter, returns to startColor, then fades alpha to 0.
			StartCoroutine(Anims.color(overlayImg, lightColor, speedColorFlash, startDelay, modeColorFlash, () => {
				StartCoroutine(Anims.color(overlayImg, startColor, speedColorBack, 0, modeColorBack, () => {
					StartCoroutine(Anims.color(overlayImg, fadeColor, speedColorFade, 0, modeColorFade));
				}));
			}));
			
			// Requests high frame rate for delay plus the larger of the two chains' summed
			// timings; for example, 0.4 for scale against 0.5 for color with delay 0.3 gives 0.8.
			DeviceMonitor.highFPS(delay + Mathf.Max((speedScaleUp + speedScaleDown + speedScaleOut),
											speedColorFlash + speedColorBack + speedColorFade));
		}
	}
}
