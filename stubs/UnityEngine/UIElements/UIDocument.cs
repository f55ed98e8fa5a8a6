// A plain stand-in for Unity's UI Toolkit (UnityEngine.UIElements): UIDocument, the component that
// shows a VisualTreeAsset.
using System;

namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        public VisualTreeAsset visualTreeAsset;
        [NonSerialized] private VisualElement _rootVisualElement;

        /// <summary>
        /// A copy of visualTreeAsset's elements while this component is enabled and its object
        /// active, else null. Built on first use, so it is ready in the other components' OnEnable;
        /// each enable gives a fresh copy.
        /// </summary>
        public VisualElement rootVisualElement
        {
            get
            {
                if (_rootVisualElement == null && isActiveAndEnabled && visualTreeAsset != null)
                {
                    _rootVisualElement = visualTreeAsset.Instantiate();
                }
                return _rootVisualElement;
            }
        }

        private void OnDisable()
        {
            _rootVisualElement = null;
        }
    }
}
