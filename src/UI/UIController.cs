using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;

namespace VirtualGreenPlanner.UI
{
    /// <summary>
    /// Base of the UI controllers.
    /// </summary>
    public class UIController : MonoBehaviour
    {
        /// <summary>
        /// While the pointer is over one of the elements, the tooltip shows that element's tooltip
        /// text; leaving the element hides it.
        /// </summary>
        protected void AddTooltipManipulators(Tooltip tooltip, List<VisualElement> elements)
        {
            foreach (VisualElement element in elements)
            {
                element.RegisterCallback<PointerEnterEvent>(evt => tooltip.Show(element.tooltip));
                element.RegisterCallback<PointerLeaveEvent>(evt => tooltip.Hide());
            }
        }
    }
}
