// A plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the events that src/ and the
// host use.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
    }

    public class ChangeEvent<T> : EventBase
    {
        public T previousValue { get; internal set; }
        public T newValue { get; internal set; }
    }

    public class PointerEnterEvent : EventBase
    {
    }

    public class PointerLeaveEvent : EventBase
    {
    }

    public class DropEvent : EventBase
    {
    }
}
