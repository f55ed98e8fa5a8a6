/*
 * Closes a UI Toolkit help panel: OnEnable finds the button named "CloseButton" and hooks it,
 * OnDisable unhooks it, and a click deactivates the whole object.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner
{
    public class HelpMenu : MonoBehaviour
    {
        VisualElement _rootVisualElement;
        Button _closeButton;

        void OnEnable()
        {
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
            _closeButton = _rootVisualElement.Q<Button>("CloseButton");
            _closeButton.clicked += CloseButtonPressed;
        }

        /// <summary>
        /// Unhooking here keeps a later OnEnable from adding a second handler to the same button.
        /// </summary>
        private void OnDisable()
        {
            _closeButton.clicked -= CloseButtonPressed;
        }

        void CloseButtonPressed()
        {
            gameObject.SetActive(false);
        }
    }
}
