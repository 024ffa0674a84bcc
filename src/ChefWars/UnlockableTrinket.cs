/*
 * Controls a covered trinket slot. SetAsUnlocked marks it openable and shows the sunburst and
 * arrow cues. Open, allowed only after that, removes the cover and cues, adds the trinket id to
 * the player's unlockedTrinkets, and looks up the trinket record to fetch its image and show a
 * notification. UnlockAndOpen makes the same visual reveal without checking isUnlocked, touching
 * the player or notifying. Setup only stores the id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Wellador;
using RSG;

namespace ChefWars
{
    public class UnlockableTrinket : MonoBehaviour
    {
        public bool isUnlocked = false;

        public Image imageCover;

        public GameObject sunburst;
        public GameObject arrow;

        public string _trinketId;

        public void Setup(string trinketId)
        {
            _trinketId = trinketId;
        }

        public void SetAsUnlocked()
        {
            isUnlocked = true;
            sunburst.SetActive(true);
            arrow.SetActive(true);
        }

        public void UnlockAndOpen()
        {
            sunburst.SetActive(false);
            arrow.SetActive(false);
            imageCover.gameObject.SetActive(false);
        }

        public void Open()
        {
            // Before SetAsUnlocked, Open only posts a debug overlay message and changes nothing.
            if (!isUnlocked)
            {
                DebugOverlay.Log("Trinket is not yet unlocked!", true, 1);
                return;
            }

            sunburst.SetActive(false);
            arrow.SetActive(false);
            imageCover.gameObject.SetActive(false);

            // Without a stored id the cover is still removed, but nothing is recorded or shown.
            if (_trinketId != null)
            {
                Player player = Game.GetComponent<Player>();

                // The Contains check keeps the list free of duplicates, so reopening an already
                // recorded trinket neither adds it again nor saves.
                if (!player.unlockedTrinkets.Contains(_trinketId))
                {
                    player.unlockedTrinkets.Add(_trinketId);
                    Player.Save(player, false);
                }

                AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();

                // Match runs the first delegate with the record when the id is found, and runs the
                // second, which logs an error, when it is not.
                Game.instance.trinketRecords.GetRecordById(_trinketId).Match(
                    delegate (Trinket trinket)
                    {
                        assetManager.FetchAsset<Sprite>(BundleType.TRINKETS_BUNDLE, trinket.image, false, true)
                            .Then(delegate (Sprite tSprite)
                            {
                                NotificationScene.CreateAndShow(
                                    "You unlocked a trinket!",
                                    trinket.description,
                                    "OK",
                                    null,
                                    null,
                                    null,
                                    tSprite,
                                    null,
                                    false,
                                    true,
                                    true
                                );
                            })
                            .Catch(delegate (Exception exception)
                            {
                                Wellador.Debug.LogError(exception);
                            });
                    },
                    delegate ()
                    {
                        Wellador.Debug.LogError("Could not get trinket " + _trinketId);
                    }
                 );
            }
        }

        private void Start()
        {
            string[] requiredFields = {
                "imageCover",
                "sunburst",
                "arrow"
            };
            MiscUtils.AssertIfNullFields(this, requiredFields);
        }
    }
}
