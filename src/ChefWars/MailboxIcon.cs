using UnityEngine;
using UnityEngine.UI;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// The base's mailbox button: it shows a full mailbox while arrived postcards wait to be
    /// opened, and an empty one after.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class MailboxIcon : MonoBehaviour
    {
        public Sprite fullSprite;
        public Sprite emptySprite;

        public void SetToFull()
        {
            GetComponent<Image>().sprite = fullSprite;
        }

        public void SetToEmpty()
        {
            GetComponent<Image>().sprite = emptySprite;
        }

        void Start()
        {
            MiscUtils.AssertIfNullFields(this, "fullSprite", "emptySprite");
        }
    }
}
