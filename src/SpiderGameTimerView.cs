/*
 * Extends the game timer panel with a "done / max" stack counter, which shows "-" until
 * setMaxStacks runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpiderGameTimerView : GameTimerView 
{
	public Text stackLabel;
	public Image stackIcon;
	public int stacksDone;
	public int stacksMax;

	void Start () {
		displayScore = 0;
		currentScore = 0;
		this.score.text = "0";
		stackLabel.text = "-";
	}
	
	void Update () 
	{
		if ( collecting ) 
		{
			updateScoreCollection();
		}
	}
	
	public void setStacks(int newStacks, bool animated, Vector3 atPos)
	{
		// Moving from 2 to 3 stacks gives a delta of 1, shown as a green "+1" effect at atPos.
		int delta = (newStacks-stacksDone);
		this.stacksDone = newStacks;
		this.stackLabel.text = newStacks + " / " + stacksMax;
		if ( animated )
		{
			spawnStackDeltaEffect(delta, atPos);
		}
	}
	
	public void setMaxStacks(int stacks)
	{
		this.stacksMax = stacks;
		setStacks(0, false, Vector3.zero);
	}
	
	private void spawnStackDeltaEffect(float delta, Vector3 fromPos)
	{
		string txt = "+" + Formatter.commaSep(Mathf.RoundToInt(delta));
		Color color = Colors.green();
		spawnDeltaEffect(txt, color, fromPos);
	}
}
