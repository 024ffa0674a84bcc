/*
 * Besides the counters, it shows the id of the player's fame level record and loads that level's
 * icon from the common bundle. It also offers scene switches to the item store, options and base
 * scenes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;
using RSG;

namespace ChefWars
{
    /// <summary>
    /// Keeps the fame, gem and fame-level display in step with Player events; everything is read
    /// once in Start and then updated through subscriptions, which OnDestroy removes.
    /// </summary>
    public class TopUI : MonoBehaviour
    {
        public TMP_Text fameCountLabel;
        public TMP_Text gemCountLabel;
        public TMP_Text fameLevelLabel;
        public Image fameLevelIcon;

        public void UpdateFameLevel(uint fameLevel)
        {
            JsonRecord<FameLevel> fameLevelRecords = Game.instance.fameLevelRecords;
            // Maps the numeric level to its FameLevel record; the label shows the record's id and
            // the icon name comes from its fameGem.
            FameLevel currentFameLevel = FameLevel.GetFameLevel(fameLevelRecords, fameLevel);

            fameLevelLabel.text = currentFameLevel.id;


            AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();

            string cardAssetName = "cardicon_" + currentFameLevel.fameGem;
            // Skips the load when the icon already shows this sprite name; this reads
            // fameLevelIcon.sprite, so a sprite must be assigned beforehand.
            if (fameLevelIcon.sprite.name != cardAssetName)
            {
                // The icon changes only when the asynchronous fetch resolves; on failure the old
                // sprite stays and an error is logged.
                assetBundleManager.FetchAsset<Sprite>("common_bundle", cardAssetName, true, true)
                    .Then(delegate (Sprite sprite)
                    {
                        fameLevelIcon.sprite = sprite;
                    })
                    .Catch(delegate (Exception exception)
                    {
                        Wellador.Debug.LogError("Could not get the cardAsset " + cardAssetName + " from common_bundle.");
                    });
            }
        }

        void Start()
        {
            string[] requiredFields = {
                "fameCountLabel",
                "gemCountLabel",
                "fameLevelLabel",
                "fameLevelIcon"
            };
            MiscUtils.AssertIfNullFields(this, requiredFields);

            Player player = Game.GetComponent<Player>();

            fameCountLabel.text = player.currentFameCount.ToString();
            gemCountLabel.text = player.currentGemCount.ToString();

            player.currentFameCountChanged += OnFameCountChanged;
            player.currentGemCountChanged += OnGemCountChanged;
            // onLeveledUp feeds the new level straight into UpdateFameLevel.
            player.onLeveledUp += UpdateFameLevel;
            // Called directly once, since the level-up event only covers later changes.
            UpdateFameLevel(player.currentFameLevel);
        }

        void OnDestroy()
        {
            Player player = Game.GetComponent<Player>();
            // Player may already be gone when this object is destroyed, and in that case the
            // unsubscriptions are skipped.
            if (player != null)
            {
                player.currentFameCountChanged -= OnFameCountChanged;
                player.currentGemCountChanged -= OnGemCountChanged;
                player.onLeveledUp -= UpdateFameLevel;
            }
        }

        private void OnFameCountChanged(uint amount)
        {
            fameCountLabel.text = amount.ToString();
        }

        private void OnGemCountChanged(uint amount)
        {
            gemCountLabel.text = amount.ToString();
        }

        public void OnGemClicked()
        {
            SceneSwitcher.SwitchToItemStoreScene();
        }

        public void OpenOptionsScene()
        {
            SceneSwitcher.SwitchToOptionsScene();
        }

        public void ReturnToBase()
        {
            SceneSwitcher.SwitchToBaseScene(null, true);
        }
    }
}
