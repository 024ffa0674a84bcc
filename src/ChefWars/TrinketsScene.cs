using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// The trinket shelf, opened from the base: one item per trinket the player has unlocked, with
    /// its art from trinkets_bundle and its description. SceneSwitcher loads trinkets_bundle first.
    /// </summary>
    public class TrinketsScene : MonoBehaviour
    {
        public Transform trinketsContainer;
        // Each item is a copy: its Image shows the art, its child label the description.
        public Image trinketPrefab;

        private void Start()
        {
            MiscUtils.AssertIfNullFields(this, "trinketsContainer", "trinketPrefab");

            Player player = Game.GetComponent<Player>();

            // Ids without a record are logged and left out.
            List<Trinket> trinkets = new List<Trinket>();
            foreach (string trinketId in player.unlockedTrinkets)
            {
                Game.instance.trinketRecords.GetRecordById(trinketId).Match(
                    (Trinket trinket) => {
                        trinkets.Add(trinket);
                    },
                    () => {
                        Wellador.Debug.LogError("TrinketsScene: Cannot get trinket " + trinketId);
                    }
                );
            }

            List<string> imageIds = new List<string>();
            foreach (Trinket trinket in trinkets)
            {
                imageIds.Add(trinket.image);
            }

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            assetManager.FetchAssets<Sprite>(BundleType.TRINKETS_BUNDLE, imageIds.ToArray(), false, true).Then((sprites) =>
                {
                    Dictionary<string, Sprite> spriteDictionary = MiscUtils.CreateSpriteDictionary(sprites);

                    foreach (Trinket trinket in trinkets)
                    {
                        Image trinketImage = Instantiate(trinketPrefab);
                        trinketImage.name = trinket.id;
                        trinketImage.transform.SetParent(trinketsContainer);
                        trinketImage.transform.localScale = new Vector3(1, 1, 1);

                        // A trinket whose art is not in the bundle keeps the prefab's picture.
                        if (spriteDictionary.ContainsKey(trinket.image))
                        {
                            trinketImage.sprite = spriteDictionary[trinket.image];
                        }
                        trinketImage.GetComponentInChildren<TMP_Text>().text = trinket.description;
                    }

                    Game.instance.loadingOverlay.Hide();
                }).Catch((Exception exception) => {
                    Wellador.Debug.LogError(exception);
                    Game.instance.loadingOverlay.Hide();
                });
        }
    }
}
