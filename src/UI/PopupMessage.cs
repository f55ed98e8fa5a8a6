using UnityEngine.UIElements;

namespace Game.UI
{
    /// <summary>
    /// A message with a title and a button; hidden until Show, and its button hides it again.
    /// </summary>
    public class PopupMessage : VisualElement
    {
        private readonly Label _titleLabel = new Label { name = "popup-message-title" };
        private readonly Label _messageLabel = new Label { name = "popup-message-text" };
        private readonly Button _button = new Button { name = "popup-message-button" };

        public PopupMessage()
        {
            visible = false;
            Add(_titleLabel);
            Add(_messageLabel);
            Add(_button);
            _button.clicked += () => visible = false;
        }

        public void Show(string title, string message, string buttonText)
        {
            _titleLabel.text = title;
            _messageLabel.text = message;
            _button.text = buttonText;
            visible = true;
        }
    }
}
