using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
    /// <summary>
    /// Shows one text; hidden until asked.
    /// </summary>
    public class Tooltip : Label
    {
        public Tooltip()
        {
            visible = false;
        }

        public void Show(string tooltipText)
        {
            text = tooltipText;
            visible = true;
        }

        public void Hide()
        {
            visible = false;
        }
    }
}
