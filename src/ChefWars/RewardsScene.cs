/*
 * Grants and then displays the rewards of the player's current fame level. The static
 * CreateAndShow adds that level's ingredients and chef to the player's unlocked lists, then queues
 * this scene with the reward ids and a close callback, which ReceiveSceneParameters reads back
 * under the same names. Start hides every slot, fetches the sprites and reveals each icon with its
 * tooltip and enter animation, and also shows the fame level id and gem icon with an upgrade
 * sound. OnCloseButtonClicked unloads the scene, may prompt a video ad once certain tutorials are
 * done, and then runs the callback.
 */
using System;
using System.Collections.Generic;
using Wellador;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class RewardsScene : SceneComponent
    {
        public Image ingrIcon1;
        public Image ingrIcon2;
        public Image ingrIcon3;
        public Image ingrIcon4;
        public Image ingrIcon5;
        public Image chefIcon;

        public GameObject unlockedChefContainer;

        public GameObject mainLabelSection;
        public GameObject ingredientListSection;

        public Image fameLevelIcon;
        public TMP_Text fameLevelLabel;

        /// <summary>
        /// These values arrive from CreateAndShow through scene parameters; the chef id is null
        /// when the level unlocks no chef.
        /// </summary>
        UnityAction _toCallOnClosed;
        string[] _ingredientRewardIds;
        string _chefRewardId;

        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            // The keys match the anonymous object's property names in CreateAndShow.
            _ingredientRewardIds = GetSceneParameter<string[]>("pIngredientRewardIds", sceneParameters, false);
            _chefRewardId = GetSceneParameter<string>("pChefRewardId", sceneParameters, true);
            _toCallOnClosed = GetSceneParameter<UnityAction>("pToCallOnClosed", sceneParameters, true);
        }

        /// <summary>
        /// The unlocking happens here, before the scene is queued, so the player's lists are
        /// already updated by the time the scene opens.
        /// </summary>
        public static void CreateAndShow(UnityAction toCallOnClosed = null)
        {
            Player player = Game.GetComponent<Player>();

            // Adds a non-empty id only if it is absent, so running this again for the same fame
            // level does not duplicate entries.
            Action<string> unlockIngredient = (ingredientId) =>
            {
                if (ingredientId != null && ingredientId != string.Empty)
                {
                    if (!player.unlockedIngredients.Contains(ingredientId))
                    {
                        player.unlockedIngredients.Add(ingredientId);
                    }
                }
            };
            JsonRecord<FameLevel> fameLevelRecords = Game.instance.fameLevelRecords;
            FameLevel fameLevelDetail = FameLevel.GetFameLevel(fameLevelRecords, player.currentFameLevel);
            unlockIngredient(fameLevelDetail.ingredientUnlocked1);
            unlockIngredient(fameLevelDetail.ingredientUnlocked2);
            unlockIngredient(fameLevelDetail.ingredientUnlocked3);
            unlockIngredient(fameLevelDetail.ingredientUnlocked4);
            unlockIngredient(fameLevelDetail.ingredientUnlocked5);
            if (fameLevelDetail.chefUnlocked != null && fameLevelDetail.chefUnlocked != string.Empty)
            {
                string chefUnlocked = fameLevelDetail.chefUnlocked;
                if (!player.unlockedChefs.Contains(chefUnlocked))
                {
                    player.unlockedChefs.Add(chefUnlocked);
                }
            }

            string rewardChefId = null;
            if (fameLevelDetail.chefUnlocked != null && fameLevelDetail.chefUnlocked != string.Empty)
            {
                rewardChefId = fameLevelDetail.chefUnlocked;
            }

            // Reward ids keep the slot order 1 to 5 and skip empty ones; for example, slots 1 and
            // 3 filled give a two-item list that Start shows in ingrIcon1 and ingrIcon2.
            List<string> ingredientRewardIds = new List<string>();
            Action<string> addIngredientRewardToList = (ingredientUnlocked) =>
            {
                if (ingredientUnlocked != null && ingredientUnlocked != string.Empty)
                {
                    ingredientRewardIds.Add(ingredientUnlocked);
                }
            };
            addIngredientRewardToList(fameLevelDetail.ingredientUnlocked1);
            addIngredientRewardToList(fameLevelDetail.ingredientUnlocked2);
            addIngredientRewardToList(fameLevelDetail.ingredientUnlocked3);
            addIngredientRewardToList(fameLevelDetail.ingredientUnlocked4);
            addIngredientRewardToList(fameLevelDetail.ingredientUnlocked5);

            // Pass it to Rewards scene so that the icons display
            SceneParameters rewardSceneParameters = new SceneParameters
            (
                new
                {
                    pIngredientRewardIds = ingredientRewardIds.ToArray(),
                    pChefRewardId = rewardChefId,
                    pToCallOnClosed = toCallOnClosed
                }
            );
            SceneManager.QueueScene("RewardsScene", rewardSceneParameters);
        }

        // Start is called before the first frame update
        void Start()
        {
            string[] fieldsToCheck = {
                "ingrIcon1",
                "ingrIcon2",
                "ingrIcon3",
                "ingrIcon4",
                "ingrIcon5",
                "chefIcon",
                "unlockedChefContainer",
                "mainLabelSection",
                "ingredientListSection",
                "fameLevelIcon",
                "fameLevelLabel",
            };
            MiscUtils.AssertIfNullFields(this, fieldsToCheck);

            // Every slot starts hidden, and each one is revealed only when its sprite arrives.
            ingrIcon1.gameObject.SetActive(false);
            ingrIcon2.gameObject.SetActive(false);
            ingrIcon3.gameObject.SetActive(false);
            ingrIcon4.gameObject.SetActive(false);
            ingrIcon5.gameObject.SetActive(false);
            chefIcon.transform.parent.gameObject.SetActive(false);
            unlockedChefContainer.SetActive(false);

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            string[] bundlesToCheck = {
                "ingredients_bundle"
            };

            int counter = 0;
            // counter maps a list position to a slot, the first id to ingrIcon1 and so on;
            // CreateAndShow draws from five fields, so its lists never exceed the five slots.
            if (_ingredientRewardIds != null && _ingredientRewardIds.Length > 0)
            {
                foreach (string ingredientRewardId in _ingredientRewardIds)
                {
                    // Declared inside the loop so that each async callback captures its own slot
                    // and not the last one assigned.
                    Image ingredientIcon = null;
                    switch (counter)
                    {
                        case 0:
                            ingredientIcon = ingrIcon1;
                            break;
                        case 1:
                            ingredientIcon = ingrIcon2;
                            break;
                        case 2:
                            ingredientIcon = ingrIcon3;
                            break;
                        case 3:
                            ingredientIcon = ingrIcon4;
                            break;
                        case 4:
                            ingredientIcon = ingrIcon5;
                            break;
                    }

                    assetManager.FetchAsset<Sprite>(bundlesToCheck, ingredientRewardId, true)
                    .Then(
                        (tSprite) =>
                        {
                            // The tooltip is the id itself with its first letters capitalized; no
                            // ingredient record is looked up here.
                            ingredientIcon.GetComponent<ImageWithTooltip>().SetTooltipText(MiscUtils.CapitalizeFirstLetters(ingredientRewardId));
                            ingredientIcon.gameObject.SetActive(true);
                            ingredientIcon.sprite = tSprite;
                            ingredientIcon.GetComponent<Animator>().SetTrigger("EnterTrigger");
                        }
                    )
                    .Catch(
                        (exception) =>
                        {
                            Debug.LogError("Could not fetch asset for " + ingredientRewardId + ": " + exception.ToString());
                        }
                    );
                    // counter advances whether or not the fetch succeeds, so a failed sprite
                    // leaves its own slot hidden instead of shifting later icons.
                    counter++;
                }
            }
            else
            {
                // With no ingredient rewards, both the list and its heading section are hidden.
                ingredientListSection.SetActive(false);
                mainLabelSection.SetActive(false);
            }

            if (_chefRewardId != null && _chefRewardId != string.Empty)
            {
                unlockedChefContainer.SetActive(true);
                // Example: chef id "x" loads the sprite named chef_x_portrait; the icon is
                // revealed only when both the sprite and the chef record are found.
                assetManager.FetchAsset<Sprite>("chef_icons_bundle", "chef_" + _chefRewardId + "_portrait", true)
                .Then(
                    (tSprite) =>
                    {
                        Game.instance.chefRecords.GetRecordById(_chefRewardId).Match(
                            (chefRecord) =>
                            {
                                chefIcon.GetComponent<ImageWithTooltip>().SetTooltipText(chefRecord.name);
                                chefIcon.transform.parent.gameObject.SetActive(true);
                                chefIcon.GetComponent<Animator>().SetTrigger("EnterTrigger");
                                chefIcon.sprite = tSprite;
                            },
                            () =>
                            {
                                Debug.Log("Cannot fetch " + _chefRewardId + " from Chef Records");
                            }
                        );
                    }
                )
                .Catch(
                    (exception) =>
                    {
                        Debug.LogError("Could not fetch asset for " + _chefRewardId + ": " + exception);
                    }
                );
            }


            // Evaluate the Fame Gem
            Player player = Game.GetComponent<Player>();
            JsonRecord<FameLevel> fameLevelJsonRecords = Game.instance.fameLevelRecords;
            FameLevel fameLevel = FameLevel.GetFameLevel(fameLevelJsonRecords, player.currentFameLevel);
            // The label shows the level's id, and the gem image is named cardicon_ plus the
            // level's fameGem value; the upgrade sound plays only once that sprite has loaded.
            fameLevelLabel.text = fameLevel.id;
            string cardAssetName = "cardicon_" + fameLevel.fameGem;
            assetManager.FetchAsset<Sprite>("common_bundle", cardAssetName, true)
                .Then((sprite) =>
                {
                    fameLevelIcon.sprite = sprite;
                    SfxManager sfxManager = Game.GetComponent<SfxManager>();
                    AudioSource audioSource = Game.GetComponent<AudioSource>();
                    audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.UPGRADE));
                })
                .Catch((exception) =>
                {
                    Debug.LogError("Could not get the cardAsset " + cardAssetName + " from common_bundle.");
                });
        }

        public void OnCloseButtonClicked()
        {
            // The scene is unloaded before the ad prompt and the callback run.
            SceneManager.UnloadScene("RewardsScene");

            string[] tutorialIdsToCheck = {
                "fame2",
                "fame3",
                "fame5",
                "fame9",
                "fame10"
            };
            TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
            // The ad prompt depends on the tutorial manager's answer for these five ids; the close
            // callback runs either way.
            if (tutorialManager.HasFinishedTutorials(tutorialIdsToCheck))
            {
                AdsManager adsManager = Game.GetComponent<AdsManager>();
                adsManager.PromptVideoAd(false);
            }

            if (_toCallOnClosed != null)
            {
                _toCallOnClosed();
            }
        }
    }
}
