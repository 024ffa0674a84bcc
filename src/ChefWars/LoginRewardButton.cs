using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// One day of the daily login board: the reward's icon (gems or fame) and quantity. Days
    /// already collected are marked; only today's button can be pressed, and the scene wires it to
    /// DailyLoginScene.OnCollectButtonClicked.
    /// </summary>
    public class LoginRewardButton : MonoBehaviour
    {
        public Image rewardImage;
        public TMP_Text quantityLabel;
        public GameObject collectedMark;
        public Button collectButton;

        public void Setup(Sprite rewardTypeSprite, int rewardQuantity, bool canCollect, bool wasCollected)
        {
            rewardImage.sprite = rewardTypeSprite;
            quantityLabel.text = rewardQuantity.ToString();
            collectedMark.SetActive(wasCollected);
            collectButton.interactable = canCollect;
        }

        void Start()
        {
            MiscUtils.AssertIfNullFields(this, "rewardImage", "quantityLabel", "collectedMark", "collectButton");
        }
    }
}
