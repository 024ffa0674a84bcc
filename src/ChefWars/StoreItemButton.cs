using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// One entry of the item store: the item's art and name, and an action button that shows the
    /// cost or the item's state. ItemStoreScene reuses these buttons across tabs, so Setup resets
    /// everything the previous item left: art, texts, the button's state and its click handler.
    /// </summary>
    public class StoreItemButton : MonoBehaviour
    {
        public Image itemImage;
        public TMP_Text itemNameLabel;
        public Button buyButton;
        public TMP_Text buyButtonLabel;

        private StoreItem _storeItem;

        public StoreItem storeItem
        {
            get { return _storeItem; }
        }

        /// <summary>
        /// Gem packs show itemCostLabel as given (a price, or the ad entry's number); items of the
        /// other tabs are paid in gems, so the gem sprite follows their cost.
        /// </summary>
        public void Setup(StoreItem item, string itemCostLabel, Sprite itemSprite, StoreCategory shownStoreCategory, UnityAction<StoreItemButton> buyButtonEventHandler)
        {
            string[] fields = { "itemImage", "itemNameLabel", "buyButton", "buyButtonLabel" };
            MiscUtils.AssertIfNullFields(this, fields);

            _storeItem = item;

            itemImage.sprite = itemSprite;
            itemImage.preserveAspect = true;
            itemNameLabel.text = item.name;

            if (shownStoreCategory == StoreCategory.GEMS)
            {
                buyButtonLabel.text = itemCostLabel;
            }
            else
            {
                buyButtonLabel.text = itemCostLabel + "<sprite=0>";
            }

            buyButton.interactable = true;
            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(() =>
            {
                buyButtonEventHandler(this);
            });
        }

        /// <summary>
        /// Replaces the cost with a state label. With addExclamation the label calls for an action
        /// ("Equip!", "Watch!") and the button can be pressed; without it the label only reports a
        /// state (bought, equipped, loading) and the button is disabled.
        /// </summary>
        public void SetButtonLabel(string label, bool addExclamation)
        {
            if (addExclamation)
            {
                buyButtonLabel.text = label + "!";
            }
            else
            {
                buyButtonLabel.text = label;
            }

            buyButton.interactable = addExclamation;
        }
    }
}
