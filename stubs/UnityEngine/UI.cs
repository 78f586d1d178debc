// Part of the Unity engine stand-in: the UI components (UnityEngine.UI) and pointer events (UnityEngine.EventSystems).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public float fillAmount { get; set; } = 1;
    }

    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.black;
        public int fontSize { get; set; } = 14;
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent
        {
            event Action m_calls;
            public void AddListener(Action call) => m_calls += call;
            public void RemoveListener(Action call) => m_calls -= call;
            /// <summary>
            /// Removes every call in this stub; Unity's RemoveAllListeners removes only the
            /// listeners added from script and keeps the persistent calls set in the Inspector.
            /// </summary>
            public void RemoveAllListeners() => m_calls = null;
            public void Invoke() => m_calls?.Invoke();

            // A clone's calls: those to an object of the cloned hierarchy go to its clone, as Unity's persistent calls do.
            internal ButtonClickedEvent Remapped(Func<object, object> map)
            {
                var copy = new ButtonClickedEvent();
                foreach (Action call in m_calls?.GetInvocationList() ?? new Delegate[0])
                    copy.m_calls += call.Target != null && map(call.Target) != null ? (Action)Delegate.CreateDelegate(typeof(Action), map(call.Target), call.Method) : call;
                return copy;
            }
        }

        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && enabled && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class ScrollRect : Behaviour
    {
        /// <summary>
        /// Only stores the value here; Unity's ScrollRect works out normalizedPosition from its
        /// content and viewport bounds and moves the content when it is set.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set => normalizedPosition = new Vector2(normalizedPosition.x, value);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
