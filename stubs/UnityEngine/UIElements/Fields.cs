// A plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): fields with a label that raise
// ChangeEvent<T> when their value changes.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Keeps a value and runs ChangeEvent callbacks only on a real change; Slider clamps into its
    /// range, DropdownField maps an index onto choices.
    /// </summary>
    public class BaseField<TValueType> : VisualElement
    {
        private TValueType _value;

        public BaseField()
        {
            Add(labelElement);
        }

        public Label labelElement { get; } = new Label();

        public string label
        {
            get { return labelElement.text; }
            set { labelElement.text = value; }
        }

        public virtual TValueType value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(_value, value))
                {
                    return;
                }
                TValueType previous = _value;
                _value = value;
                // The event is sent even when the field is in no panel, unlike Unity, which then
                // changes the value without sending one.
                SendEvent(new ChangeEvent<TValueType> { previousValue = previous, newValue = value });
            }
        }

        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<TValueType>> callback)
        {
            RegisterCallback(callback);
        }
    }

    public class Toggle : BaseField<bool>
    {
    }

    public class Slider : BaseField<float>
    {
        private float _lowValue;
        private float _highValue = 10f;

        public float lowValue
        {
            get { return _lowValue; }
            set { _lowValue = value; this.value = base.value; }
        }

        public float highValue
        {
            get { return _highValue; }
            set { _highValue = value; this.value = base.value; }
        }

        /// <summary>
        /// Clamped to the range between lowValue and highValue.
        /// </summary>
        public override float value
        {
            get { return base.value; }
            set { base.value = Math.Clamp(value, Math.Min(_lowValue, _highValue), Math.Max(_lowValue, _highValue)); }
        }
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();

        /// <summary>
        /// The position of value in choices (-1 if it is not there).
        /// </summary>
        public int index
        {
            get { return choices.IndexOf(value); }
            set { this.value = value >= 0 && value < choices.Count ? choices[value] : null; }
        }
    }
}
