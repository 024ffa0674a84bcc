using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;
using GameAnalyticsSDK;
using Debug = Wellador.Debug;

namespace ChefWars
{
    /// <summary>
    /// One entry of the quiz list. It shows a set's name, category and icon (and, in the completed
    /// view, how many of its ten questions are finished) and opens the set when pressed. A set
    /// priced in gems that the player hasn't bought is bought first.
    /// </summary>
    public class QuizSetContainer : MonoBehaviour
    {
        public TMP_Text quizNameLabel;
        public TMP_Text categoryLabel;
        public TMP_Text countLabel;
        public Image quizIconImage;
        public TMP_Text gemCostLabel;

        private QuizSet _quizSet;

        /// <summary>
        /// Fills the entry for quizSet. Containers are reused when the list is rebuilt, so every
        /// part is set again here, including the press handler.
        /// </summary>
        public void Setup(QuizSet quizSet, Player player, AssetBundleManager assetManager, bool showCountInProgress)
        {
            string[] requiredFields = { "quizNameLabel", "categoryLabel", "countLabel", "quizIconImage", "gemCostLabel" };
            MiscUtils.AssertIfNullFields(this, requiredFields);

            _quizSet = quizSet;

            quizNameLabel.SetText(quizSet.quizName);
            categoryLabel.SetText(quizSet.category);

            // Question ids are built the way QuizScene builds them, e.g. quizId "001" gives
            // "001_01" through "001_10".
            int finishedCount = 0;
            for (int i = 0; i < 10; i++)
            {
                if (player.HasFinishedQuizQuestion(quizSet.quizId + "_" + (i + 1).ToString("D2")))
                {
                    finishedCount++;
                }
            }
            countLabel.SetText(finishedCount.ToString() + " / 10");
            countLabel.gameObject.SetActive(showCountInProgress);

            // The price shows only until the set is bought.
            gemCostLabel.SetText("<sprite=0> " + quizSet.gemUnlock.ToString());
            gemCostLabel.gameObject.SetActive(!IsPurchased(player));

            // The icon comes from one of the bundles the quiz list loads, picked by quizIconType.
            string iconBundle = null;
            switch (quizSet.quizIconType)
            {
                case "ingredient": iconBundle = BundleType.INGREDIENTS_BUNDLE; break;
                case "chef": iconBundle = BundleType.CHEF_ICONS_BUNDLE; break;
                case "recipe": iconBundle = BundleType.RECIPES_BUNDLE; break;
            }

            quizIconImage.sprite = null;
            if (iconBundle != null && !string.IsNullOrEmpty(quizSet.quizIcon))
            {
                assetManager.FetchAsset<Sprite>(iconBundle, quizSet.quizIcon, true, true)
                    .Then(tSprite =>
                    {
                        quizIconImage.sprite = tSprite;
                    })
                    .Catch(exception =>
                    {
                        Debug.LogError("Could not get the icon of quiz set " + quizSet.id + ": " + exception);
                    });
            }
            else
            {
                Debug.LogError("Quiz set " + quizSet.id + " has no icon of a known type: " + quizSet.quizIconType);
            }

            Button button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClicked);
        }

        /// <summary>
        /// Opens the set. A gem-priced set not yet bought asks to be bought first, or shows the
        /// not-enough-gems notice (which offers the store) when the gems don't cover the price.
        /// </summary>
        public void OnClicked()
        {
            Player player = Game.GetComponent<Player>();

            if (IsPurchased(player))
            {
                OpenQuizSet();
                return;
            }

            string[] localizationLabels = null;
            if (player.currentGemCount < _quizSet.gemUnlock)
            {
                localizationLabels = new string[] { "UI_NOTIF_NOT_ENOUGH_GEMS_HEADER", "UI_NOTIF_NOT_ENOUGH_GEMS_MESSAGE", "UI_OK", "UI_CANCEL" };
                NotificationScene.LocalizeThenCreateAndShow(localizationLabels, null, () =>
                {
                    SceneManager.UnloadScene("NotificationScene");
                    SceneSwitcher.SwitchToItemStoreScene();
                }, null, null, null, false, false, true);
                return;
            }

            // The message gets the price and the set's name.
            var localizationLabelVariables = new LocalizationVariables[] { null, new LocalizationVariables(_quizSet.gemUnlock.ToString(), _quizSet.quizName), null, null };
            localizationLabels = new string[] { "UI_PURCHASE_QUIZ_SET_HEADER", "UI_PURCHASE_QUIZ_SET_MESSAGE", "UI_YES", "UI_NO" };
            NotificationScene.LocalizeThenCreateAndShow(localizationLabels, localizationLabelVariables, () =>
            {
                SceneManager.UnloadScene("NotificationScene");
                OnContinuedQuizSetPurchase(player);
            }, null, null, null, false, false, true);
        }

        private bool IsPurchased(Player player)
        {
            return _quizSet.gemUnlock <= 0 || player.purchasedQuizSets.Contains(_quizSet.id);
        }

        /// <summary>
        /// Runs when the purchase is confirmed. The balance is checked again, since it is unsigned
        /// and would wrap below zero.
        /// </summary>
        private void OnContinuedQuizSetPurchase(Player player)
        {
            uint gemCost = (uint)_quizSet.gemUnlock;
            if (player.currentGemCount < gemCost)
            {
                return;
            }

            player.currentGemCount -= gemCost;
            player.AddPurchasedQuizSets(_quizSet.id);
            Player.Save(player);

            GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Gems", gemCost, "QuizSet", _quizSet.id);

            OpenQuizSet();
        }

        private void OpenQuizSet()
        {
            Debug.Log("Opening quiz set " + _quizSet.id);
            SceneSwitcher.SwitchToQuizScene(_quizSet, _quizSet.quizId, _quizSet.quizType);
        }
    }
}
