// Part of the plain stand-in for the Unity engine (not Unity's code).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    // current is the most recently enabled EventSystem; it stays set while disabled (until destroyed).
    public class EventSystem : MonoBehaviour
    {
        private static EventSystem _current;

        public static EventSystem current
        {
            get
            {
                if (!_current)
                {
                    _current = (EventSystem)Engine.Behaviours.Find(b => b is EventSystem e && e.EnabledState);
                }
                return _current ? _current : null;
            }
            set { _current = value; }
        }

        public bool IsPointerOverGameObject(int pointerId) => false;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        private void OnEnable()
        {
            _current = this;
        }
    }

    public class StandaloneInputModule : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    // The handlers a behaviour implements to take pointer events; none arrive here but a test's own calls.
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    // There is no pointer: nothing calls Raycast but the game's own code.
    public abstract class BaseRaycaster : MonoBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16
    }

    // Keeps its entries; no pointer or selection events arrive to run them.
    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> _triggers = new List<Entry>();

        public List<Entry> triggers
        {
            get { return _triggers; }
            set { _triggers = value; }
        }
    }
}
