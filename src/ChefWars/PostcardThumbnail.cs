using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ChefWars
{
    /// <summary>
    /// A postcard in the album's grid (its prefab): the postcard's picture inside a border, normal
    /// or gold. A press runs the listener given last; with none, a press does nothing.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class PostcardThumbnail : MonoBehaviour
    {
        public Image postcardImage;
        public Image borderImage;

        public PostcardType postcardType;

        public void SetupSprites(PostcardType type, Sprite postcard, Sprite border)
        {
            postcardType = type;
            postcardImage.sprite = postcard;
            borderImage.sprite = border;
        }

        /// <summary>
        /// Replaces the press listener; null clears it.
        /// </summary>
        public void SetOnClickListener(UnityAction toCallOnClick)
        {
            Button button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            if (toCallOnClick != null)
            {
                button.onClick.AddListener(toCallOnClick);
            }
        }
    }
}
