using UnityEngine;

namespace ChefWars
{
    /// <summary>
    /// What one icon of an InventoryContainer shows: name is the caller's key (an id or a name),
    /// displayName the text of its tooltip, searchTags the texts SearchFilterField matches (may be
    /// null). inventoryIconParent is the icon showing this data, set by UpdateContents.
    /// </summary>
    public class InventoryIconData
    {
        public string name;
        public string displayName;
        public Sprite sprite;
        public string[] searchTags;
        public bool isSelected;
        public bool isDisabled;

        public InventoryIcon inventoryIconParent;

        public InventoryIconData(string name, string displayName, Sprite sprite, string[] searchTags, bool isSelected, bool isDisabled)
        {
            this.name = name;
            this.displayName = displayName;
            this.sprite = sprite;
            this.searchTags = searchTags;
            this.isSelected = isSelected;
            this.isDisabled = isDisabled;
        }
    }
}
