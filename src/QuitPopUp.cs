/*
 * On start, finds the PopupMessage element named "popup-message" in this object's UIDocument and
 * shows it once with three fixed strings.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Game.UI;

namespace VirtualGreenPlanner
{
    public class QuitPopUp : MonoBehaviour
    {
        void Start()
        {
            VisualElement root = GetComponent<UIDocument>().rootVisualElement;
            PopupMessage popupMessage = root.Q<PopupMessage>("popup-message");
            popupMessage.Show("Lable", "message", "Close");
        }

    }
}
