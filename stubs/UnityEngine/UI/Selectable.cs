// Stand-in for uGUI's Selectable (Unity package, not rebuilt): the interactable flag and target
// graphic of a control. It takes the pointer down/up/enter/exit events as uGUI's does (so they stop
// there), keeping only whether it is pressed or hovered; no colour transitions.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private Graphic m_TargetGraphic;

        private bool isPointerDown;
        private bool isPointerInside;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        // Interactable when its own flag and every CanvasGroup above it (up to one that ignores
        // parent groups) allow it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }

        protected bool IsPressed()
        {
            return IsActive() && isPointerDown && isPointerInside;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = true;
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = false;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
        }
    }
}
