using UnityEngine;
using UnityEngine.UI;

namespace ChefWars
{
    /// <summary>
    /// One of the packing scene's slots (a recipe or the chef): it shows the packed item's sprite,
    /// or nothing while the slot is empty.
    /// </summary>
    public class PackedItemButton : MonoBehaviour
    {
        public Image recipeImage;

        public void Setup(Sprite sprite)
        {
            recipeImage.sprite = sprite;
            recipeImage.gameObject.SetActive(true);
        }

        public void HideRecipeSprite()
        {
            recipeImage.sprite = null;
            recipeImage.gameObject.SetActive(false);
        }
    }
}
