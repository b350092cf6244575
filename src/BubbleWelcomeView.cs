/*
 * Steps through a tutorial animation. Each Next click fires the animator parameter at triggerIndex
 * and moves to the next one, so the controller's parameters must be triggers in step order, and a
 * click past the last one throws. Hide rebinds the animator to reset it, restarts from the first
 * step and deactivates the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleWelcomeView : MonoBehaviour
{
    public Animator animator;
    public int triggerIndex;

    void Start ()
    {
        triggerIndex = 0;
	}
	
	void Update () {
		
	}

    public void Hide()
    {
        this.triggerIndex = 0;
        this.animator.Rebind();

        this.gameObject.Deactivate();
    }

    public void NextButtonClicked()
    {
        this.animator.SetTrigger(animator.parameters[triggerIndex].nameHash);

        ++triggerIndex;
    }
}
