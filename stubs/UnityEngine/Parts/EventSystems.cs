// Stand-in for Unity's engine (UnityEngine.EventSystems): EventTrigger, event data, and a pointer click for the host.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select,
        Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public class EventTrigger : Behaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        /// <summary>Invokes the callbacks of the entries for that event (the host's way to fire them).</summary>
        public void Fire(EventTriggerType type, BaseEventData eventData = null)
        {
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == type)
                {
                    entry.callback.Invoke(eventData ?? new PointerEventData());
                }
            }
        }
    }

    /// <summary>The host's tap on a UI object, as Unity's event system delivers it.</summary>
    public static class PointerInput
    {
        /// <summary>
        /// PointerDown, PointerUp, then PointerClick, each to the nearest object from target up its parents that
        /// handles it (EventTrigger, Selectable, click handlers such as Button, Toggle, IAPButton); only enabled
        /// components of an active target. Returns whether anything handled the click.
        /// </summary>
        public static bool Click(GameObject target, Vector2 position = default)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            var data = new PointerEventData { position = position };
            Send(target, EventTriggerType.PointerDown, data);
            Send(target, EventTriggerType.PointerUp, data);
            return Send(target, EventTriggerType.PointerClick, data);
        }

        private static bool Send(GameObject target, EventTriggerType type, PointerEventData data)
        {
            bool click = type == EventTriggerType.PointerClick;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = new List<Component>();
                foreach (var c in t.gameObject.GetComponents<Component>())
                {
                    if ((c is EventTrigger || c is Selectable || click && c is IPointerClickHandler) && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    {
                        handlers.Add(c);
                    }
                }
                if (handlers.Count == 0)
                {
                    continue;
                }
                foreach (var c in handlers)
                {
                    (c as EventTrigger)?.Fire(type, data);
                    if (click)
                    {
                        (c as IPointerClickHandler)?.OnPointerClick(data);
                    }
                }
                return true;
            }
            return false;
        }
    }
}
