// Stand-in for uGUI's Toggle (Unity package, not rebuilt): isOn flips on a left click when active
// and interactable; a change runs onValueChanged and shows or hides the check graphic.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public Graphic graphic;

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (graphic != null)
            {
                graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
            }
            if (notify)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }
    }
}
