using System;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
    /// <summary>
    /// Asks whether to quit. The confirm button raises confirmed and the cancel button raises
    /// canceled; the owner quits or removes the window.
    /// </summary>
    public class QuitPopupWindow : VisualElement
    {
        public event Action confirmed;
        public event Action canceled;

        public QuitPopupWindow()
        {
            name = "QuitPopupWindow";
            Add(new Label { name = "QuitPopupLabel", text = "Do you want to quit the application?" });

            Button confirmButton = new Button { name = "QuitConfirmButton", text = "Quit" };
            confirmButton.clicked += () => confirmed?.Invoke();
            Add(confirmButton);

            Button cancelButton = new Button { name = "QuitCancelButton", text = "Cancel" };
            cancelButton.clicked += () => canceled?.Invoke();
            Add(cancelButton);
        }
    }
}
