// Stand-in for uGUI's CanvasScaler and GraphicRaycaster (Unity package, not rebuilt): the scene's canvases
// carry them; the canvas is not rescaled and hit tests go through RectTransformUtility.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
