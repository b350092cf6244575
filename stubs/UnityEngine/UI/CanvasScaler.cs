// Stand-in for uGUI's CanvasScaler and GraphicRaycaster (Unity package, not rebuilt): they hold their
// settings; the canvas is not rescaled and hit tests go through RectTransformUtility.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
        public float referencePixelsPerUnit = 100f;
    }

    public class GraphicRaycaster : UIBehaviour
    {
        public bool ignoreReversedGraphics = true;
    }
}
