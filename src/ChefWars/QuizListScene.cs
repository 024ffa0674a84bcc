/*
 * Loads quiz set records from an asset bundle, localizes their category and name text, and fetches
 * sprites for the current fame level's rewards. It then fills a scroll view with one container per
 * quiz set. Start drives a promise chain in a fixed order: records, then localization, then
 * ingredient sprites, then an optional chef portrait. Only at the end of that chain does it hide
 * the loading overlay, show the fame level and draw the list with the AVAILABLE filter.
 * UpdateShownQuizSets reads the localized list stored by that chain together with the player's
 * fame, purchases and finished sets, and reuses containers by name between redraws. Leaving the
 * scene is blocked until certain tutorials are finished.
 */
using System.Linq;
using Wellador;
using RSG;
using SafetyNet;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using TMPro;
using Debug = Wellador.Debug;

namespace ChefWars
{
    /// <summary>
    /// Scene behaviour whose public fields are assigned in the scene and checked by name when it
    /// starts.
    /// </summary>
    public class QuizListScene : SceneComponent
    {
        public GameObject topUICanvas;
        public Transform scrollContentContainer;
        public GameObject quizSetContainerPrefab;
        public TMP_Text availableButtonText;
        public TMP_Text completedButtonText;

        /// <summary>
        /// Holds the raw records loaded from the bundle, keyed by quiz set id.
        /// </summary>
        private JsonRecord<QuizSet> _quizListJsonRecord;
        /// <summary>
        /// Localized quiz sets that the list is drawn from. It stays empty until the second step of
        /// the Start chain replaces it.
        /// </summary>
        private List<QuizSet> _quizSetList;

        /// <summary>
        /// The scene takes no parameters, so anything passed in is ignored.
        /// </summary>
        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            // Nothing here
        }

        private void Start ()
        {
            Debug.Log("Quiz List Scene started.");

            string[] requiredFields =
            {
                "topUICanvas",
                "scrollContentContainer",
                "quizSetContainerPrefab",
                "availableButtonText",
                "completedButtonText",
            };
            // The names here must match the public field names exactly, since the check looks the
            // fields up by these strings.
            MiscUtils.AssertIfNullFields(this, requiredFields);

            _quizListJsonRecord = new JsonRecord<QuizSet>();
            _quizSetList = new List<QuizSet>();
            Player player = Game.GetComponent<Player>();
            JsonRecord<FameLevel> fameLevelRecords = Game.instance.fameLevelRecords;
            // Resolves the player's fame level number to its record, whose unlock fields pick the
            // reward sprites fetched further down the chain.
            FameLevel currentFameLevel = FameLevel.GetFameLevel(fameLevelRecords, player.currentFameLevel);
            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            _quizListJsonRecord.LoadAllRecordsFromFile("quiz_list_bundle", "quiz", assetManager)
            .Then(() =>
            {
                // Each key is looked up again as an Option. A key with no record logs an error and
                // is left out rather than stopping the chain.
                string[] quizSetIds = _quizListJsonRecord.GetLoadedRecordKeys();
                var quizSetList = new List<QuizSet>();
                foreach (string quizSetId in quizSetIds)
                {
                    Option<QuizSet> quizSetMaybe = _quizListJsonRecord.GetRecordById(quizSetId);
                    quizSetMaybe.Match(tQuizSet =>
                    {
                        quizSetList.Add(tQuizSet);
                    }, () =>
                    {
                        Debug.LogError("Error loading quiz sets");
                    });
                }
                string[] localizedFields = { "category", "quizName" };
                LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();
                // Only the category and quizName fields are replaced with text in the current
                // language. The localized array is what the next step receives.
                return LocalizationManager.LocalizeDataObjects(quizSetList.ToArray(), localizedFields, assetManager, localizationManager.currentLanguage);
            })
            .Then(tQuizSetList =>
            {
                // Replacing the list here is what gives UpdateShownQuizSets something to draw.
                _quizSetList = new List<QuizSet>(tQuizSetList);
                List<string> ingredientRewardIds = new List<string>();
                // Skips null or empty slots. For example, a fame level with only its first two
                // ingredient fields set yields two ids, and only those two sprites are requested.
                System.Action<string> SetIngredientReward = ingredientUnlocked =>
                {
                    if (ingredientUnlocked != null && ingredientUnlocked != string.Empty)
                    {
                        ingredientRewardIds.Add(ingredientUnlocked);
                    }
                };
                SetIngredientReward(currentFameLevel.ingredientUnlocked1);
                SetIngredientReward(currentFameLevel.ingredientUnlocked2);
                SetIngredientReward(currentFameLevel.ingredientUnlocked3);
                SetIngredientReward(currentFameLevel.ingredientUnlocked4);
                SetIngredientReward(currentFameLevel.ingredientUnlocked5);
                string[] bundleNames = {"ingredients_bundle"};
                return assetManager.FetchAssets<Sprite>(bundleNames, ingredientRewardIds.ToArray());
            })
            .Then(tIngredients =>
            {
                // With no chef unlocked at this level there is nothing to fetch.
                if (currentFameLevel.chefUnlocked != null && currentFameLevel.chefUnlocked != string.Empty)
                {
                    return assetManager.FetchAsset<Sprite>("chef_icons_bundle", "chef_" + currentFameLevel.chefUnlocked + "_portrait");
                }
                else
                {
                    // An already resolved promise holding null keeps the chain the same shape, so
                    // the last step runs whether or not a portrait was requested.
                    Promise<Sprite> promise = new Promise<Sprite>();
                    promise.Resolve(null);
                    return promise;
                }
            })
            .Then(tChefSprites =>
            {
                // Runs only after loading, localizing and both fetches have finished. Any failure
                // along the chain goes straight to Catch, which logs it and hides the overlay.
                Game.instance.loadingOverlay.Hide();

                TopUI topUI = topUICanvas.GetComponent<TopUI>();
                topUI.UpdateFameLevel(player.currentFameLevel);
                UpdateShownQuizSets(QuizSetFilter.AVAILABLE);

                TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
                tutorialManager.StartTutorial(TutorialId.QUIZ_FIRST_TIME, null);
            })
            .Catch(exception =>
            {
                Debug.LogError(exception);
                Game.instance.loadingOverlay.Hide();
            });
        }

        void Update ()
        {
            // The scene must be the topmost one, so Escape is not handled here while another scene
            // sits above it.
            if ( Input.GetKeyUp( KeyCode.Escape ) &&
                SceneManager.GetTopmostScene() == "QuizListScene")
            {
                SwitchToBaseScene();
            }
        }

        /// <summary>
        /// Builds the display order and then applies the filter. Sets below the player's fame are
        /// dropped. Free sets and gem sets already bought come first, followed by gem sets not yet
        /// bought, each group in list order. Containers are named "QuizSetContainer 1",
        /// "QuizSetContainer 2" and so on, in the order shown.
        /// </summary>
        private void UpdateShownQuizSets(QuizSetFilter quizSetFilter)
        {
            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            string[] quizSetIds = _quizListJsonRecord.GetLoadedRecordKeys();
            Player player = Game.GetComponent<Player>();
            int index = 1;
            
            // Grabbing a list containing all quizzes you've already purchased or don't need to purchase
            List<QuizSet> unlockedQuizzesAndUnpurchased = new List<QuizSet>();
            
            // Grabbing a list containing all quizzes you haven't purchased
            List<QuizSet> unpurchasedQuizzes = new List<QuizSet>();
            
            // Go through all the quizzes and classify them
            foreach (QuizSet quizSet in _quizSetList)
            
            {
                // Check if player has enough Fame for the quiz
                if (player.currentFameCount < quizSet.pointsUnlock)
                {
                    continue;
                }
                
                // If the quizSet costs gems
                if (quizSet.gemUnlock > 0)
                {
                    // Determine whether player has bought the gem unlock quiz already
                    if (!player.purchasedQuizSets.Contains(quizSet.id))
                    {
                        unpurchasedQuizzes.Add(quizSet);
                    }
                    else
                    {
                        unlockedQuizzesAndUnpurchased.Add(quizSet);
                    }                    
                }
                
                // Else if it's not a gem unlock quiz
                else
                {
                    unlockedQuizzesAndUnpurchased.Add(quizSet);
                }
            }
            
            //Merge the two lists: quizzes you've bought and don't need to buy + quizzes you need to buy
            unlockedQuizzesAndUnpurchased = unlockedQuizzesAndUnpurchased.Concat(unpurchasedQuizzes).ToList();
            
            // Go through the new list one more time and determine on which data field to filter by
            foreach (QuizSet quizSet in unlockedQuizzesAndUnpurchased)
            {
                // AVAILABLE keeps sets the player has not finished, and COMPLETED keeps only
                // finished ones.
                if (quizSetFilter == QuizSetFilter.AVAILABLE &&
                    player.finishedQuizSets.Contains(quizSet.id))
                {
                    continue;
                }
                if (quizSetFilter == QuizSetFilter.COMPLETED &&
                    !player.finishedQuizSets.Contains(quizSet.id))
                {
                    continue;
                }

                if (player.currentFameCount < quizSet.pointsUnlock)
                {
                    return;
                }

                string quizSetContainerName = "QuizSetContainer " + index;
                index++;
                GameObject quizSetContainer = null;
                // Looking a container up by name lets a redraw reuse the children from an earlier
                // pass instead of adding duplicates.
                Transform quizSetContainerT = scrollContentContainer.Find( quizSetContainerName );
                if (quizSetContainerT != null)
                {
                    quizSetContainer = quizSetContainerT.gameObject;
                    quizSetContainer.SetActive(true);
                }
                else
                {
                    quizSetContainer = Instantiate( quizSetContainerPrefab );
                    quizSetContainer.name = quizSetContainerName;
                    quizSetContainer.transform.SetParent(scrollContentContainer);
                    // Resets scale after parenting, because SetParent keeps the world transform by
                    // default and can leave the new child scaled by the canvas.
                    quizSetContainer.transform.localScale = new Vector3(1f, 1f, 1f);
                }

                var quizSetContainerScript = quizSetContainer.GetComponent<QuizSetContainer>();
                
                // Completed sets are drawn with the in-progress count shown.
                bool showCountInProgress = false;
                if (quizSetFilter == QuizSetFilter.COMPLETED)
                    showCountInProgress = true;
                
                quizSetContainerScript.Setup(quizSet, player, assetManager, showCountInProgress);
            }
            
            // Hides containers left over from a longer earlier pass. For example, if five were
            // shown before and three now, index is 4 here, so containers 4 and 5 are hidden and
            // the loop stops at the missing 6. The loop makes at most 100 passes.
            for (int i = 0; i < 100; i++)
            {
                string quizSetContainerName = "QuizSetContainer " + index;
                index++;
                var quizSetContainerT = scrollContentContainer.Find(quizSetContainerName);
                if (quizSetContainerT == null)
                {
                    break;
                }
                quizSetContainerT.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Redraws with the AVAILABLE filter, reusing the same containers.
        /// </summary>
        public void ShowAvailableQuizSets()
        {
            UpdateShownQuizSets(QuizSetFilter.AVAILABLE);
        }

        /// <summary>
        /// Redraws with the COMPLETED filter.
        /// </summary>
        public void ShowCompletedQuizSets()
        {
            UpdateShownQuizSets(QuizSetFilter.COMPLETED);
        }

        public void SwitchToBaseScene()
        {
            TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
            // Leaving is refused only while both tutorials are unfinished. Finishing either one
            // allows the switch.
            if (!tutorialManager.HasFinishedTutorial(TutorialId.FAME2) &&
                !tutorialManager.HasFinishedTutorial(TutorialId.QUIZ_FIRST_TIME_END))
            {
                return;
            }

            SceneSwitcher.SwitchToBaseScene();
        }

        public void SwitchToMainScene()
        {
            TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
            // Uses the same tutorial check as SwitchToBaseScene.
            if (!tutorialManager.HasFinishedTutorial(TutorialId.FAME2) && 
                !tutorialManager.HasFinishedTutorial(TutorialId.QUIZ_FIRST_TIME_END))
            {
                return;
            }
            SceneSwitcher.SwitchToMainScene();
        }

        public void GainGem()
        {
            Player player = Game.GetComponent<Player>();
            // Adds one gem and saves at once. The shown list is not redrawn.
            player.currentGemCount += 1;
            Player.Save(player);
        }

        public void GainFame()
        {
            Player player = Game.GetComponent<Player>();
            // Adds 100 fame and saves. The list is redrawn only on the next filter change, which
            // is when fame thresholds are checked again.
            player.currentFameCount += 100;
            Player.Save(player);
        }
    }
}
