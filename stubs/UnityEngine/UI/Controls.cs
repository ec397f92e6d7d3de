// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, Toggle, ScrollRect; engine not available
// here). No event system: a press is what Unity's does when the control is active, enabled and
// IsInteractable(): Button.onClick.Invoke(), or Toggle.isOn = !isOn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public virtual bool IsInteractable() { return m_Interactable; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] bool m_IsOn;

        /// <summary>Setting a different value fires onValueChanged; setting the same value does nothing.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [SerializeField] MovementType m_MovementType = MovementType.Elastic;

        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }

        /// <summary>Scroll position from 0 (left end) to 1 (right end); kept as set, nothing moves.</summary>
        public float horizontalNormalizedPosition { get; set; }
    }
}
