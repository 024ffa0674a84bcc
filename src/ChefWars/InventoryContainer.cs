using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ChefWars
{
    /// <summary>
    /// A scrolling grid of InventoryIcons. SetInventoryIcons gives the data to show and
    /// UpdateContents shows it, reusing the icons made before. A press on an icon shows its name
    /// in the tooltip and calls back; the scene decides what is selected (InventoryIcon.Select).
    /// </summary>
    public class InventoryContainer : MonoBehaviour
    {
        public InventoryIcon inventoryIconPrefab;

        private const float tooltipSeconds = 2f;

        private Tooltip _tooltip;
        private UnityAction<InventoryIconData> _onSelected;
        private UnityAction<InventoryIconData> _onDeselected;
        private bool _allowDeselect;

        private List<InventoryIcon> _inventoryIcons = new List<InventoryIcon>();

        /// <summary>
        /// The data last given to SetInventoryIcons; null before the first call.
        /// </summary>
        public InventoryIconData[] inventoryIconDataArray { get; private set; }

        /// <summary>
        /// With allowDeselect, a press on a selected icon calls onDeselected (nothing if it is null);
        /// otherwise every press calls onSelected.
        /// </summary>
        public void Setup(Tooltip tooltip, UnityAction<InventoryIconData> onSelected, UnityAction<InventoryIconData> onDeselected, bool allowDeselect = true)
        {
            _tooltip = tooltip;
            _onSelected = onSelected;
            _onDeselected = onDeselected;
            _allowDeselect = allowDeselect;
        }

        public void SetInventoryIcons(InventoryIconData[] iconDataArray)
        {
            inventoryIconDataArray = iconDataArray;
        }

        /// <summary>
        /// One icon per data, in order; icons left over from a longer list are hidden.
        /// </summary>
        public void UpdateContents()
        {
            int count = inventoryIconDataArray == null ? 0 : inventoryIconDataArray.Length;
            for (int i = 0; i < count; i++)
            {
                if (i >= _inventoryIcons.Count)
                {
                    InventoryIcon newIcon = Instantiate(inventoryIconPrefab);
                    newIcon.transform.SetParent(transform);
                    newIcon.transform.localScale = new Vector3(1f, 1f, 1f);
                    _inventoryIcons.Add(newIcon);
                }

                InventoryIcon inventoryIcon = _inventoryIcons[i];
                inventoryIcon.gameObject.SetActive(true);
                inventoryIcon.Setup(inventoryIconDataArray[i], this);
            }

            for (int i = count; i < _inventoryIcons.Count; i++)
            {
                _inventoryIcons[i].gameObject.SetActive(false);
            }
        }

        internal void OnIconClicked(InventoryIcon inventoryIcon)
        {
            InventoryIconData iconData = inventoryIcon.inventoryIconData;

            if (_tooltip != null)
            {
                _tooltip.SetText(iconData.displayName);
                _tooltip.Show(tooltipSeconds);
            }

            if (iconData.isSelected && _allowDeselect)
            {
                if (_onDeselected != null)
                {
                    _onDeselected(iconData);
                }
            }
            else if (_onSelected != null)
            {
                _onSelected(iconData);
            }
        }
    }
}
