using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ChefWars
{
    /// <summary>
    /// One of the invention scene's five ingredient slots. Setup shows a picked ingredient (and
    /// shows the slot); a press on the slot gives the ingredient back to the scene.
    /// </summary>
    public class InventionSelectedIcon : MonoBehaviour
    {
        public Image iconImage;
        public TMP_Text nameLabel;

        private InventionScene _inventionScene;
        private SelectedIngredient _selectedIngredient;

        public void Setup(InventionScene inventionScene, SelectedIngredient selectedIngredient)
        {
            _inventionScene = inventionScene;
            _selectedIngredient = selectedIngredient;

            iconImage.sprite = selectedIngredient.inventoryIconData.sprite;
            nameLabel.text = selectedIngredient.ingredient.name;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The slot's press handler.
        /// </summary>
        public void OnClicked()
        {
            if (_selectedIngredient == null)
            {
                return;
            }

            _inventionScene.OnDeselectedIngredient(_selectedIngredient.inventoryIconData);
        }
    }
}
