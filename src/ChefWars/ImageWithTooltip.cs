using UnityEngine;
using UnityEngine.UI;

namespace ChefWars
{
    /// <summary>
    /// An Image that shows its own text in a shared Tooltip when pressed, e.g. the name of a
    /// reward ingredient.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ImageWithTooltip : MonoBehaviour
    {
        public Tooltip tooltip;

        private const float tooltipSeconds = 2f;

        private string _tooltipText;

        public void SetTooltipText(string str)
        {
            _tooltipText = str;
        }

        /// <summary>
        /// The press handler; nothing shows until SetTooltipText has given a text.
        /// </summary>
        public void ShowTooltip()
        {
            if (tooltip == null || _tooltipText == null)
            {
                return;
            }

            tooltip.SetText(_tooltipText);
            tooltip.Show(tooltipSeconds);
        }
    }
}
