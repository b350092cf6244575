using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An image with AspectFill lets a background image fill a wide aspect device, without stretching it
/// A holder with a masking rect and the image on top is recommended
/// </summary>
public class AspectFill:MonoBehaviour
{
    private Image img;

    public void SetScaleToFill()
    {
        if (img == null)
        {
            img = gameObject.GetComponent<Image>();
        }

        if (img == null) return;

        RectTransform myRT = (RectTransform)transform;
        Rect myRect = transform.worldRect();
        Rect parentRect = transform.parent.worldRect();
        float fwidth = img.sprite.rect.width;
        float fheight = img.sprite.rect.height;
        float aspect = fwidth / fheight;

        // myRect scaled to image aspect
        if (myRect.height * aspect < parentRect.width)
        {
            // disable aspect ratio fitter on image if it is there
            AspectRatioFitter arf = gameObject.GetComponent<AspectRatioFitter>();
            if (arf)
            {
                arf.enabled = false;
            }

            // now resize item to parent

            // adjust width to cover parent
            // in terms of height:diff 
            // parentwidth = (parentheight+diff)*aspect
            // diff = parentwidth/aspecct - existingheight

            Rect parentSize = ((RectTransform)transform.parent).rect;
            float adjust = (parentSize.width / aspect) - parentSize.height;
            myRT.offsetMin = new Vector2(0, -adjust);
            myRT.offsetMax = new Vector2(0, 0);
        }
    }

}
