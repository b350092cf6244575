/*
 * Numbered tile for the sliding merge puzzle. Static helpers map a value to its step in the value
 * series and back, and the series depends on SlidingShapeSpawnerView.instance.useTripleStyle:
 * either 1, 2, 3, 6, 12… or 2, 4, 8…. spawnShape builds a tile from a step, and setColorByValue
 * colours it from the same step. canMerge and mergeShape keep merged sums inside the series.
 * Position follows either a spring run in Update after drop() or a timed move in place(), and
 * pickup and place cancel the spring.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlidingShape : MonoBehaviour
{
	public bool moveable=true;
	
	/// <summary>
	/// Spring constants: with stiffness 12 and damping -0.8, each frame's velocity becomes 0.2
	/// times the old velocity plus 12 times the remaining offset, and motion ends once speed falls
	/// under springRestVel.
	/// </summary>
	private static float springStiffness = 12f;
	private static float springDamping = -0.8f;
	private static float springRestVel = 3f;
	private static float indicatorScaleSpeed = 1.5f;
	
	public int faceValue;
	public Text faceLabel;
	public Image background;
	public Image indicatorL;
	public Image indicatorR;
	public Image indicatorU;
	public Image indicatorD;
	
	private Vector3 startPos;

	public bool dropping;
	private Vector3 dropPos;
	private Vector3 dropVel;
	private Vector3 dropTarget;
	private float dropDelay;
	
	/****************************************************************
	 * STATIC FUNCTIONS
	 ***************************************************************/
	public static int GetValueForStep(int step)
	{
		// Reads the singleton with no null check, so the spawner view must exist before this is
		// called.
		if ( SlidingShapeSpawnerView.instance.useTripleStyle )
		{
			switch(step)
			{
				case -2:
					return 1;
				case -1:
					return 2;
				default:
					// step 0 -> 3
					// step 1 -> 6
					// step 2 -> 12
					// step 3 -> 24
					return 3*(1<<step);
			}
		}
		else
		{
			switch(step)
			{
				case -1:
					return 2;
				default:
					// step 0 -> 2
					// step 1 -> 4  
					// step 2 -> 8  
					return 1<<(step+1);
			}
		}
	}

	public static int GetStepForValue(int val)
	{
		// Unlike GetValueForStep, a missing spawner view falls back to the triple series here.
		if ( null == SlidingShapeSpawnerView.instance || SlidingShapeSpawnerView.instance.useTripleStyle )
		{
			switch(val)
			{
				case 1:
					return -2;
				case 2:
					return -1;
				default:
					// val = 3*(2^step)
					int step = 0;
					// Counts halvings of val/3 down to 1: 24 gives div 8, then 4, 2, 1, so step 3.
					int div = val/3;
					while( div > 1 )
					{
						div >>= 1;
						step++;
					}
					return step;
			}
		}
		else
		{
			// Counts halvings of val/2: 8 gives div 4, then 2, 1, so step 2; 2 gives div 1 and
			// step 0.
			int step = 0;
			int div = val >> 1;
			while( div > 1 )
			{
				div >>= 1;
				step++;
			}
			return step;
		}
	}
	/****************************************************************
	 * INSTANCE FUNCTIONS
	 ***************************************************************/
	
	/**
	 * set the background, label and indicator colors of the shape
	 * based on its current face value
	 */
	public void setColorByValue(bool isMax=false, bool animated=false)
	{
		// Steps -2 and -1 (values 1 and 2) get fixed blue and orange backings. Every other step
		// takes its backing from ColorController.instance.hueStep, with a green label when isMax
		// and gray otherwise.
		int step = GetStepForValue(faceValue);
		Color bgColor = Color.white;
		Color faceColor = Color.white;
		switch( step )
		{
			case -2: // 1
				bgColor = Colors.lighter(Colors.blue(), 1);
				faceColor = Colors.white();
				break;
			case -1: // 2
				bgColor = Colors.lighter(Colors.orange(), 1);
				faceColor = Colors.white();
				break;
			default:
				bgColor = ColorController.instance.hueStep(step);
				if ( isMax )
				{
					faceColor = Colors.green();
				}
				else
				{
					faceColor = Colors.gray();
				}
				break;
		}
		
		// update backing color
		this.background.color = bgColor;
		this.faceLabel.color = faceColor;
		Color direcColor = Colors.alpha(faceColor, 0.5f);
		this.indicatorL.color = direcColor;
		this.indicatorR.color = direcColor;
		this.indicatorU.color = direcColor;
		this.indicatorD.color = direcColor;
	}
	
	
	public void setIndicators(bool left, bool right, bool up, bool down)
	{
		// Records the earlier visibility so only indicators switched on by this call play the
		// pop-in from scale 0.01 to 1.
		bool wasLeft = indicatorL.gameObject.activeSelf;
		bool wasRight = indicatorR.gameObject.activeSelf;
		bool wasUp = indicatorU.gameObject.activeSelf;
		bool wasDown = indicatorD.gameObject.activeSelf;
		
		indicatorL.gameObject.SetActive(left);
		indicatorR.gameObject.SetActive(right);
		indicatorU.gameObject.SetActive(up);
		indicatorD.gameObject.SetActive(down);
		if ( left && !wasLeft )
		{
			StartCoroutine(Anims.scale(indicatorL.transform, 0.01f, 1f, indicatorScaleSpeed, 0.0f, Anims.Modes.SpringLoose));
		}
		if ( right && !wasRight )
		{
			StartCoroutine(Anims.scale(indicatorR.transform, 0.01f, 1f, indicatorScaleSpeed, 0.0f, Anims.Modes.SpringLoose));
		}
		if ( up && !wasUp )
		{
			StartCoroutine(Anims.scale(indicatorU.transform, 0.01f, 1f, indicatorScaleSpeed, 0.0f, Anims.Modes.SpringLoose));
		}
		if ( down && !wasDown )
		{
			StartCoroutine(Anims.scale(indicatorD.transform, 0.01f, 1f, indicatorScaleSpeed, 0.0f, Anims.Modes.SpringLoose));
		}
	}
	/**
	 * [STATIC FUNCTION]
	 * spawns a new game shape 
	 */
	public static SlidingShape spawnShape(Vector2 cellSize, Vector2 cellSpacing, int step)
	{
		SlidingShape shape = GameObject.Instantiate<GameObject>(SlidingShapeSpawnerView.instance.gameShapePrefab).GetComponent<SlidingShape>();
		shape.scaleToSize(cellSize);
		int faceValue = GetValueForStep(step);
		shape.faceValue = faceValue;
		// step size for this shape
		shape.faceLabel.text = faceValue.ToString();
		shape.setColorByValue(false);
		return shape;
	}
	
	void Awake()
	{
		dropVel = Vector3.zero;
	}
	
	public void scaleToSize(Vector3 size, bool saveTarget=true)
	{
		// Leaves a 2-unit gap, so a 100 x 100 cell gives a 98 x 98 tile.
		this.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x-2f, size.y-2f);
	}
	
	public void updateRootPosition(Vector3 pos)
	{
		startPos = pos;
	}
	
	/// <summary>
	/// Cancels any spring drop so Update stops pulling the tile. It then reparents while keeping
	/// the world position; a null or unchanged parent leaves the hierarchy as it is.
	/// </summary>
	public void pickup(Transform newParent)
	{
		DeviceMonitor.highFPS();
		if ( dropping )
		{
			dropping = false;
		}
		if ( newParent != this.transform.parent && null != newParent)
		{
			this.transform.SetParent(newParent, true);
		}
	}

	public void drop(bool animated=true, float delay=0f)
	{
		DeviceMonitor.highFPS();
		if ( animated )
		{
			dropping = true;
			dropVel = Vector3.zero;
			dropTarget = startPos;
			dropDelay = delay;
		}
		else
		{
			dropping = false;
			this.transform.position = startPos;
		}
	}

	/// <summary>
	/// Cancels the spring first so it can't fight the 0.1 s linear coroutine, which calls onDone at
	/// its end; without animation onDone runs at once.
	/// </summary>
	public void place(Vector3 pos, bool animated=true, float delay=0f, System.Action onDone=null)
	{
		DeviceMonitor.highFPS();
		dropping = false;
		dropTarget = pos;
		if ( animated )
		{
			StartCoroutine(Anims.move(this.transform, this.transform.position, dropTarget, 0.1f, delay, Anims.Modes.Linear, onDone));
		}
		else
		{
			this.transform.position = dropTarget;
			if ( null != onDone )
			{
				onDone();
			}
		}
	}

	private void updateDropTransition()
	{
		DeviceMonitor.highFPS();
		if ( dropDelay > 0f )
		{
			dropDelay -= Time.deltaTime;
			return;
		}
		
		if ( Time.deltaTime <= 0f )
		{
			return;
		}
		// Dividing by deltaTime and then multiplying by it cancel out. Starting from rest with an
		// offset of 1 unit, velocity jumps to 12.
		Vector3 stiffForce = (dropTarget-this.transform.position)*springStiffness/Time.deltaTime;
		Vector3 dampForce = dropVel*springDamping/Time.deltaTime;
		Vector3 resultForce = stiffForce + dampForce;
		// a = du/dt
		dropVel += resultForce*Time.deltaTime;
		// move = v * time
		this.transform.position += dropVel*Time.deltaTime;
		// The rest test looks at speed only, and the first frame's speed is 12 times the offset,
		// so a tile less than 0.25 units from its target snaps there at once.
		if ( dropVel.magnitude < springRestVel )
		{
			this.transform.position = dropTarget;
			dropping = false;
		}
	}
	
	void Update()
	{
		if ( dropping )
		{
			updateDropTransition();
		}
	}
	
	/***
	 * can this game shape be combined with the
	 * other game shape
	 */
	public bool canMerge(SlidingShape other, bool onNoShape=true)
	{
		if ( null == other )
		{
			return onNoShape;
		}
		else if ( SlidingShapeSpawnerView.instance.useTripleStyle )
		{
			// In the triple style 1 and 2 pair only with each other, and 3 and above need an equal
			// value, so every sum (3, 6, 12…) stays in the series.
			switch(this.faceValue)
			{
				case 1:
					return other.faceValue == 2;
				case 2:
					return other.faceValue == 1;
				default:
					return other.faceValue == this.faceValue;
			}
		}
		else
		{
			return other.faceValue == this.faceValue;
		}
	}
	
	public void mergeShape(SlidingShape other, bool animated)
	{
		if ( null != other )
		{
			// Sums the values and recolours; other is neither moved nor destroyed here. For
			// example, 6 + 6 gives 12, step 2.
			this.faceValue += other.faceValue;
			this.faceLabel.text = faceValue.ToString();
			this.setColorByValue(false);
		}
	}
}
