// A plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the element tree and its
// simple elements. Nothing is drawn; the host reads the tree and sends it clicks and events.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode
    {
        Position,
        Ignore
    }

    public class VisualElement
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<Action<EventBase>> _callbacks = new List<Action<EventBase>>();

        public string name;
        public string tooltip;
        public PickingMode pickingMode = PickingMode.Position;
        /// <summary>
        /// Shown or hidden (stands in for style.display). A hidden element hides its children too.
        /// </summary>
        public bool visible = true;

        public VisualElement parent { get; private set; }

        public IEnumerable<VisualElement> Children()
        {
            return _children;
        }

        public void Add(VisualElement child)
        {
            child.parent?.Remove(child);
            child.parent = this;
            _children.Add(child);
        }

        public void Remove(VisualElement child)
        {
            if (!_children.Remove(child))
            {
                throw new ArgumentException("The element is not a child of this element.");
            }
            child.parent = null;
        }

        /// <summary>
        /// The first element of type T (with that name, if given) in this element and its
        /// descendants, depth first; null if there is none.
        /// </summary>
        public T Q<T>(string name = null) where T : VisualElement
        {
            if (this is T match && (name == null || this.name == name))
            {
                return match;
            }
            foreach (VisualElement child in _children)
            {
                T found = child.Q<T>(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            _callbacks.Add(evt =>
            {
                if (evt is TEventType typed)
                {
                    callback(typed);
                }
            });
        }

        /// <summary>
        /// Runs this element's callbacks for the event (the host sends pointer enter and leave
        /// this way).
        /// </summary>
        public void SendEvent(EventBase evt)
        {
            foreach (Action<EventBase> callback in _callbacks.ToArray())
            {
                callback(evt);
            }
        }
    }

    public class TemplateContainer : VisualElement
    {
    }

    public class TextElement : VisualElement
    {
        public string text;
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
        public event Action clicked;

        /// <summary>
        /// A click on the button (called by the host).
        /// </summary>
        public void Click()
        {
            clicked?.Invoke();
        }
    }

    public class Foldout : VisualElement
    {
        public string text;
    }
}
