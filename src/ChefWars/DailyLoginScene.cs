/*
 * Shows a row of daily login rewards loaded from the daily_login records and lets the player
 * collect today's reward. Start loads the records, then SetupScene configures up to seven buttons
 * and picks _currentReward from the 1-based _currentDayNumber; OnCollectButtonClicked relies on
 * that pick. Collecting grants fame or gems, saves the player, unloads this scene, sends an
 * analytics resource event and shows a notification. Closing that notification opens the rewards
 * scene when the fame grant changed the fame level, and in every case ends by calling the caller's
 * callback if one was given.
 */
using System;
using ChefWars;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars {
    public class DailyLoginScene : SceneComponent {

        public LoginRewardButton[] loginRewardButtons;
        public Sprite eggSprite;
        public Sprite fameSprite;
        public Spine.Unity.SkeletonGraphic confetti;

        /// <summary>
        /// Holds the records loaded in Start; record ids are day numbers as strings.
        /// </summary>
        private JsonRecord<DailyLogin> _dailyLoginRecords;
        private int _currentDayNumber;
        /// <summary>
        /// Set by SetupScene to the record for the current day; read by OnCollectButtonClicked.
        /// </summary>
        private DailyLogin _currentReward;
        private UnityAction _toCallOnSceneClosed;

        public void OnCollectButtonClicked() {
            // Captured by the notification's close callback, which runs after this scene is
            // unloaded.
            var hasLeveledUp = false;
            string rewardQuantityTextReplacement = null;
            Sprite rewardSprite = null;

            var player = Game.GetComponent<Player>();
            // Any reward type other than "fame" is granted as gems.
            if (_currentReward.rewardType == "fame") {
                // The level is read before the count is raised and compared afterwards to detect a
                // level change.
                var fameLevelBeforeRewards = player.currentFameLevel;
                player.currentFameCount += (UInt32)_currentReward.rewardQuantity;
                if (fameLevelBeforeRewards != player.currentFameLevel) {
                    //The user has leveled up
                    hasLeveledUp = true;
                }
                // The sprite tag is passed with the quantity into the localized message.
                rewardQuantityTextReplacement = "<sprite=1>";
                rewardSprite = fameSprite;
            } else {
                player.currentGemCount += (UInt32)_currentReward.rewardQuantity;
                rewardQuantityTextReplacement = "<sprite=0>";
                rewardSprite = eggSprite;
            }
            // The player is saved before the scene is unloaded and before any notification
            // appears.
            Player.Save(player, false);
            // Copied into a local so the close callback does not depend on this component once the
            // scene is unloaded.
            var toCallOnSceneClosed = _toCallOnSceneClosed;
            SceneManager.UnloadScene(nameof(DailyLoginScene));

            var sfxManager = Game.GetComponent<SfxManager>();
            var reelSfx = sfxManager.GetPreloadedSfx(SfxList.TREASURE_MEDIUM);

            // Only "gems" and "fame" send an event; the item id joins the day, so day 3 gives
            // "daily_login3".
            if(_currentReward.rewardType == "gems") {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gems", _currentReward.rewardQuantity,
                    "DailyLogin", ("daily_login" + _currentDayNumber));
            }else if(_currentReward.rewardType == "fame") {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Fame", _currentReward.rewardQuantity,
                    "DailyLogin", ("daily_login" + _currentDayNumber));
            }

            var translationKeys = new string[] { "UI_CONGRATULATIONS", "UI_DAILY_LOGIN_MESSAGE", "UI_OK" };
            // One entry per translation key; only the message key gets the quantity and sprite
            // tag.
            var translationVariables = new LocalizationVariables[] {
                null, new LocalizationVariables(_currentReward.rewardQuantity.ToString(), rewardQuantityTextReplacement, null), null
            };
            // The close callback unloads the notification first, then either opens the rewards
            // scene, which calls the caller's callback when it closes, or calls that callback
            // directly.
            NotificationScene.LocalizeThenCreateAndShow(translationKeys, translationVariables, () => {
                SceneManager.UnloadScene(nameof(NotificationScene));
                if(hasLeveledUp) {
                    RewardsScene.CreateAndShow(() => {
                        if (toCallOnSceneClosed != null) {
                            toCallOnSceneClosed();
                        }
                    });
                } else if(toCallOnSceneClosed != null) {
                    toCallOnSceneClosed();
                }
            }, null, rewardSprite, reelSfx, true, false, true);
        }

        public override void ReceiveSceneParameters(SceneParameters sceneParameters) {
            // 1-based, so day 1 maps to the first button.
            _currentDayNumber = GetSceneParameter<int>("currentDayNumber", sceneParameters, false);
            _toCallOnSceneClosed = GetSceneParameter<UnityAction>("toCallOnSceneClosed", sceneParameters, false);
        }

        private void Start() {
            MiscUtils.AssertIfNullFields(this, new string[] {
                nameof(eggSprite),
                nameof(fameSprite),
                nameof(confetti)
            });

            var assetManager = Game.GetComponent<AssetBundleManager>();
            _dailyLoginRecords = new JsonRecord<DailyLogin>();

            // The scene is set up, the overlay hidden and the confetti and cheer sound played only
            // after the records have loaded.
            _dailyLoginRecords.LoadAllRecordsFromFile("base_scene_bundle", "daily_login", assetManager, true).Then(() => {
                SetupScene();
                Game.instance.loadingOverlay.Hide();
                confetti.gameObject.SetActive(true);
                confetti.AnimationState.SetAnimation(0, "confetti_pop", false);
                var sfxManager = Game.GetComponent<SfxManager>();
                var audioSource = Game.GetComponent<AudioSource>();
                audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.CHEER));
            }).Catch(exception => {
                Debug.LogError(exception);
            });
        }

        /// <summary>
        /// Walks the buttons in order, giving each the sprite and quantity of its day's record and
        /// its collect state.
        /// </summary>
        private void SetupScene() {
            var rewardIndex = 0;
            foreach (var loginRewardButton in loginRewardButtons) {
                // Only seven buttons are ever configured; further buttons in the array are left as
                // they are.
                if (rewardIndex >= 7) {
                    //Only have 7 buttons, no more
                    break;
                }

                DailyLogin loginReward = null;
                // The record id is the button index plus one, so the third button reads record
                // "3"; when the id is missing, loginReward stays null.
                _dailyLoginRecords.GetRecordById((rewardIndex + 1).ToString()).MatchSome(eachRecord => {
                    loginReward = eachRecord;
                });

                Sprite rewardTypeSprite = eggSprite;
                if (loginReward.rewardType == "fame") {
                    rewardTypeSprite = fameSprite;
                }

                bool wasCollected = false;
                bool canCollect = false;

                // For day 3, index 2 can be collected, indexes 0 and 1 show as collected and the
                // rest as neither; a day outside 1 to 7 leaves no button collectable and
                // _currentReward unset.
                if (rewardIndex == _currentDayNumber - 1) {
                    canCollect = true;
                    _currentReward = loginReward;
                } else if (rewardIndex < _currentDayNumber - 1) {
                    wasCollected = true;
                }
                loginRewardButton.Setup(rewardTypeSprite, loginReward.rewardQuantity, canCollect, wasCollected);
                rewardIndex++;
            }
        }
    }
}
