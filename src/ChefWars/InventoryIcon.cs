using UnityEngine;
using UnityEngine.UI;

namespace ChefWars
{
    /// <summary>
    /// One icon of an InventoryContainer (its prefab). It shows an InventoryIconData's sprite,
    /// selected mark and disabled state; a press goes to the container, and a disabled icon ignores
    /// presses.
    /// </summary>
    public class InventoryIcon : MonoBehaviour
    {
        public Image iconImage;
        public GameObject selectedMark;
        public GameObject disabledMark;

        public InventoryIconData inventoryIconData;

        private InventoryContainer _inventoryContainer;

        /// <summary>
        /// Shows the data and links it back to this icon. The object is named after the data, so a
        /// reused icon carries the name of what it shows.
        /// </summary>
        public void Setup(InventoryIconData iconData, InventoryContainer inventoryContainer)
        {
            inventoryIconData = iconData;
            inventoryIconData.inventoryIconParent = this;
            _inventoryContainer = inventoryContainer;

            name = iconData.name;
            iconImage.sprite = iconData.sprite;
            selectedMark.SetActive(iconData.isSelected);
            disabledMark.SetActive(iconData.isDisabled);

            Button button = GetComponent<Button>();
            button.interactable = !iconData.isDisabled;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClicked);
        }

        public void Select()
        {
            inventoryIconData.isSelected = true;
            selectedMark.SetActive(true);
        }

        public void Deselect()
        {
            inventoryIconData.isSelected = false;
            selectedMark.SetActive(false);
        }

        /// <summary>
        /// The button's press handler.
        /// </summary>
        public void OnClicked()
        {
            if (inventoryIconData == null || inventoryIconData.isDisabled)
            {
                return;
            }

            _inventoryContainer.OnIconClicked(this);
        }
    }
}
