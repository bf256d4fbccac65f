// Stand-in for the Unity engine API: UnityEngine.EventSystems (EventTrigger and the pointer event data the host passes in).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public enum EventTriggerType
    {
        PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Select = 9, Deselect = 10, Move = 11
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}
