/*
 * Marble view on a path. Setting namedColor also tints the image, Awake takes the radius from the
 * rect, and Recycle resets the scale, position and animator, deactivates the marble and makes it a
 * collider again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarbleElement : PathElement{
    public Image marbleImage;
    public Animator animator;

    NamedColor _namedColor;
    public override NamedColor namedColor{
        get{ return _namedColor; }
        set{ _namedColor = value; ;marbleImage.color = value.color;}
    }

    public ShootBehavior shootBehavior;

    public override void Awake(){
        base.Awake();
        // Half of the larger side. Example: a 50x40 rect gives radius 25.
        radius = Mathf.Max( mTransform.sizeDelta.x, mTransform.sizeDelta.y) / 2;
    }

    public void PlayRemove(){
        animator.SetTrigger("removeTrigger");
    }

    public override void Recycle(){
        this.mTransform.localPosition = Vector3.zero;
        this.mTransform.localScale = Vector3.one;
        animator.SetTrigger("resetTrigger");
        this.gameObject.Deactivate();
        isCollider = true;
    }
}
