/*
 * Sets the canvas RectTransform insets once in Awake: safe-area offsets for landscape or portrait,
 * or tablet anchors and offsets otherwise. Static helpers read Screen for size, aspect and
 * orientation, and Instance gives other code the last awakened canvas.
 */
using UnityEngine;


public class SmartCanvas : MonoBehaviour
{
    public Vector2 overrideLandscapeSafeMin = new Vector2(30f, 10f);
    public Vector2 overrideLandscapeSafeMax = new Vector2(5f, 5f);
    public Vector2 overridePortraitSafeMin = new Vector2(0f, 35f);
    public Vector2 overridePortraitSafeMax = new Vector2(0f, -50f);
    public Vector2 overridePortraitSafeMinAndroid = new Vector2(0f, 50f);
    public Vector2 overridePortraitSafeMaxAndroid = new Vector2(0f, 0f);


    public Vector2 tabletAnchorsMin = new Vector2(0.1f, 0f);
    public Vector2 tabletAnchorsMax = new Vector2(0.9f, 1f);

    public Vector2 tabletOffsetMin = new Vector2(0f, 0f);
    public Vector2 tabletOffsetMax = new Vector2(0f, 0f);


    private static Vector2 sLandscapeSafeOffsetMin = new Vector2(30f, 10f);
    private static Vector2 sLandscapeSafeOffsetMax = new Vector2(5f, 5f);
    private static Vector2 sPortraitSafeOffsetMin = new Vector2(0f, 35f);
    private static Vector2 sPortraitSafeOffsetMax = new Vector2(0f, -50f);

    public static SmartCanvas Instance;
    private RectTransform mTransform;

    private void Awake()
    {
        Instance = this;
        mTransform = (RectTransform)transform;

        // Inspector values are copied into the statics before adjustCanvas reads them; portrait
        // takes the Android override pair on every platform.
        sLandscapeSafeOffsetMin = overrideLandscapeSafeMin;
        sLandscapeSafeOffsetMax = overrideLandscapeSafeMax;
        sPortraitSafeOffsetMin = overridePortraitSafeMinAndroid; 
        sPortraitSafeOffsetMax = overridePortraitSafeMaxAndroid;
        adjustCanvas();
    }

    private void OnDestroy()
    {
        // Clears Instance only if it still points here, so a newer canvas is not unset.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void adjustCanvas()
    {
        if ( useSafeArea() )
        {
            // Landscape returns early so the portrait offsets below do not overwrite it.
            if ( isLandscape )
            {
                mTransform.offsetMin = sLandscapeSafeOffsetMin;
                mTransform.offsetMax = sLandscapeSafeOffsetMax;
                return;
            }

            mTransform.offsetMin = sPortraitSafeOffsetMin;
            mTransform.offsetMax = sPortraitSafeOffsetMax;
        }
        else
        {
            if (isTablet())
            {
                mTransform.anchorMin = tabletAnchorsMin;
                mTransform.anchorMax = tabletAnchorsMax;

                mTransform.offsetMin = tabletOffsetMin;
                mTransform.offsetMax = tabletOffsetMax;
            }
        }
    }

    /// <summary>
    /// Caps the height at 1080, keeping aspect and full screen: 1242 by 2688 becomes 499 by 1080.
    /// </summary>
    private void limitScreenResolution()
    {
        float maxHeight = 1080f;
        float w = Screen.width;
        float h = Screen.height;

        if ( h <= maxHeight )
        {
        }
        else
        {
            float inv = w / h;
            int newHeight = Mathf.RoundToInt( maxHeight );
            int newWidth = Mathf.RoundToInt( (newHeight * inv) );

            Screen.SetResolution( newWidth, newHeight, true );
        }
    }

    /// <summary>
    /// Any ratio above 1 counts as a tablet, so in landscape every screen reaches the size checks
    /// and only the three listed sizes use the safe area; in portrait those sizes fall below the
    /// tablet ratio and return true earlier.
    /// </summary>
    public static bool useSafeArea()
    {
        if ( !isTablet() )
        {
            return true;
        }

        if ( (Screen.width == 1125 && Screen.height == 2436) || (Screen.height == 1125 && Screen.width == 2436) )
        {
            return true;
        }

        if ((Screen.width == 1242 && Screen.height == 2688) || (Screen.height == 1242 && Screen.width == 2688))
        {
            return true;
        }

        if ( (Screen.width == 828 && Screen.height == 1792) || (Screen.height == 828 && Screen.width == 1792) )
        {
            return true;
        }

        return false;    
    }

    public static bool isTablet()
    {
        // Width over height at or above 0.6566667 counts as a tablet: 1080 by 1920 gives 0.5625
        // and is not one.
        float resFactor = ((float)Screen.width/(float)Screen.height);
        float maxSize = 0.6566667f;
        if (resFactor >= maxSize)
        {
            return true;
        }

        return false;
    }

    public static float height { get { return Screen.height; } }
    public static float width { get { return Screen.width; } }
    public static Vector2 resolution { get { return new Vector2((float)Screen.width, (float)Screen.height); } }
    public static float aspect { get { return width / height; } }
    public static bool isLandscape { get { return (Screen.width > Screen.height); } }
}
