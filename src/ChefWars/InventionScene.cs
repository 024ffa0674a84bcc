/*
 * Runs an invention screen where the player picks up to five unlocked ingredients and unlocks
 * every not-yet-owned recipe that contains all of them. Start wires the inventory icon callbacks
 * and a level-up handler, then FetchAndShowIngredients loads sprites, ingredient records and
 * recipe records asynchronously and finishes in SetupScene. Each pick or removal runs the same
 * refresh chain over the shared selection list: redraw the five slots, rebuild the icon list with
 * enabled and disabled states, update the possible-recipe counter and rebuild the invent list. The
 * recipe records that ReceiveSceneParameters stores on Game.instance are what the fetch reads, so
 * they must be in place before Start runs. OnInventButtonClicked either unlocks the pending
 * recipes with fame, a notification and a save, or flashes an X mark for one second.
 */
using SafetyNet;

namespace ChefWars
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using TMPro;
    using RSG;
    using Wellador;
    using GameAnalyticsSDK;
    using Debug = Wellador.Debug;

    public class InventionScene : SceneComponent
    {
        /// <summary>
        /// Maps a localization key such as INGREDIENT_TYPE_FRUIT to its localized text; it is
        /// rebuilt on every fetch and read when building search tags.
        /// </summary>
        [DontAssertOnFieldsNull]
        private Dictionary<string, string> ingredientTypeMap;

        /// <summary>
        /// maxPossibleCountLimit is passed as the cap to every recipe search and also decides when
        /// the counter switches to its capped form.
        /// </summary>
        [Header("Attributes")]

        const int maxPossibleCountLimit = 100;

        public TMP_Text possibleCountLabel;

        public Transform ingredientsContainer;

        public InventoryIcon inventionIngredientIconPrefab;

        /// <summary>
        /// The five slots are filled in selection order by UpdateShownSelectedIngredients, matching
        /// the cap of five picks in OnSelectedIngredient.
        /// </summary>
        public InventionSelectedIcon selectedIngredient1;
        public InventionSelectedIcon selectedIngredient2;
        public InventionSelectedIcon selectedIngredient3;
        public InventionSelectedIcon selectedIngredient4;
        public InventionSelectedIcon selectedIngredient5;

        public SearchFilterField searchFilterField;

        public CategoryFilter categoryFilter;

        /// <summary>
        /// Shown for one second when invent is pressed with nothing to invent.
        /// </summary>
        public TMP_Text xMark;

        public Tooltip tooltip;

        public InventoryContainer inventoryContainer;

        /// <summary>
        /// Unlocked ingredient records in the order the records lookup returned them; every lookup
        /// by name or the full icon list goes through this array.
        /// </summary>
        [HideInInspector]
        private Ingredient[] _availableIngredients;
        /// <summary>
        /// Current picks in the order made, at most five; the order decides which slot each one is
        /// shown in.
        /// </summary>
        private List<SelectedIngredient> _selectedIngredients;
        /// <summary>
        /// Recipes containing all picked ingredients that the player has not unlocked yet; kept
        /// empty while fewer than three ingredients are picked.
        /// </summary>
        private List<Recipe> _recipesToInvent;
        /// <summary>
        /// Every recipe record, the search space for both the possible count and the invent list.
        /// </summary>
        private Recipe[] _recipesArray;

        /// <summary>
        /// Optional callback run from OnDestroy.
        /// </summary>
        UnityAction _toCallOnSceneClosed;

        /// <summary>
        /// This timer has no clock of its own; Update advances it, so without Update its waits
        /// would never complete.
        /// </summary>
        private PromiseTimer _promiseTimer;
        /// <summary>
        /// The pending wait that hides the X mark; it is cancelled on a new failed press so an
        /// older wait cannot hide the mark early.
        /// </summary>
        private IPromise _currentTimer;

        /// <summary>
        /// Ingredient names to pick automatically at setup; matched names are removed, so only
        /// unmatched names stay behind.
        /// </summary>
        private List<string> _preselectedIngredients;

        /// <summary>
        /// A sixth pick is ignored; otherwise the icon is marked, the pick is appended and the
        /// whole refresh chain runs.
        /// </summary>
        public void OnSelectedIngredient(InventoryIconData inventoryIconData)
        {
            if (_selectedIngredients.Count >= 5)
            {
                return;
            }

            inventoryIconData.inventoryIconParent.Select();

            Ingredient ingredient = GetIngredientByName(inventoryIconData.name);

            _selectedIngredients.Add(new SelectedIngredient(ingredient, inventoryIconData));

            // The list is rebuilt from all available ingredients, not from the last search result,
            // so the enabled state of every icon follows the new selection.
            UpdateShownSelectedIngredients();
            UpdateIngredientsList(_availableIngredients);

            // The counter shows how many recipes are still possible with the picked ids, searched
            // up to the limit.
            UpdatePossibleCount(InventionManager.GetPossibleRecipes(_recipesArray, ConvertSelectedIngredientsToIds(_selectedIngredients), maxPossibleCountLimit).Length);
            GetRecipesToInvent();
        }

        /// <summary>
        /// Names not found among the available ingredients leave the selection untouched.
        /// </summary>
        public void OnDeselectedIngredient(InventoryIconData inventoryIconData)
        {
            string name = inventoryIconData.name;

            Ingredient ingredient = GetIngredientByName(name);
            if (ingredient == null)
            {
                return;
            }

            InventoryIcon inventoryIcon = GetInventoryIconByName(name);
            if (inventoryIcon != null)
            {
                inventoryIcon.Deselect();
            }

            int i = 0;
            // Only the first entry with a matching id is removed; the break is required because
            // changing the list inside the foreach would make the next iteration throw.
            foreach (SelectedIngredient selectedIngredient in _selectedIngredients)
            {
                if (selectedIngredient.ingredient.id == ingredient.id)
                {
                    _selectedIngredients.RemoveAt(i);
                    break;
                }
                ++i;
            }
            // The same refresh chain as a pick runs, so slots shift left and previously disabled
            // icons can become enabled again.
            UpdateShownSelectedIngredients();
            UpdateIngredientsList(_availableIngredients);
            UpdatePossibleCount(InventionManager.GetPossibleRecipes(_recipesArray, ConvertSelectedIngredientsToIds(_selectedIngredients), maxPossibleCountLimit).Length);
            GetRecipesToInvent();
        }

        /// <summary>
        /// Deselects the icons of all current picks, then empties the invent list and the selection
        /// before running the refresh chain; OnInventButtonClicked calls this after each successful
        /// invention.
        /// </summary>
        public void ClearAllSelected()
        {
            foreach (SelectedIngredient selectedIngredient in _selectedIngredients)
            {
                InventoryIcon inventoryIcon = GetInventoryIconByName(selectedIngredient.inventoryIconData.name);
                if (inventoryIcon != null)
                {
                    inventoryIcon.Deselect();
                }
            }
            _recipesToInvent.Clear();
            // Replaced only after the loop above, which still enumerates the old list.
            _selectedIngredients = new List<SelectedIngredient>();
            UpdateShownSelectedIngredients();
            UpdateIngredientsList(_availableIngredients);
            UpdatePossibleCount(InventionManager.GetPossibleRecipes(_recipesArray, ConvertSelectedIngredientsToIds(_selectedIngredients), maxPossibleCountLimit).Length);
            GetRecipesToInvent();
        }

        /// <summary>
        /// The recipe records are stored globally for the fetch; the two later parameters pass an
        /// extra true argument and are null-checked where they are used.
        /// </summary>
        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            Game.instance.recipeJsonRecords = GetSceneParameter<JsonRecord<Recipe>>("recipeJsonRecords", sceneParameters);
            _toCallOnSceneClosed = GetSceneParameter<UnityAction>("toCallOnSceneClosed", sceneParameters, true);
            _preselectedIngredients = GetSceneParameter<List<string>>("preselectedIngredients", sceneParameters, true);
        }

        private void Start()
        {
            string[] requiredFields =
            {
                "possibleCountLabel",
                "ingredientsContainer",
                "selectedIngredient1",
                "selectedIngredient2",
                "selectedIngredient3",
                "selectedIngredient4",
                "selectedIngredient5",
                "searchFilterField",
                "categoryFilter",
                "inventoryContainer",
                "xMark",
                "tooltip"
            };

            // Stops on any of the listed inspector references left unassigned.
            MiscUtils.AssertIfNullFields(this, requiredFields);

            _promiseTimer = new PromiseTimer();

            // Icon presses in the container are routed to OnSelectedIngredient and
            // OnDeselectedIngredient.
            inventoryContainer.Setup(tooltip, OnSelectedIngredient, OnDeselectedIngredient);

            // Both lists are created before the fetch because the refresh methods and SetupScene
            // read them.
            _selectedIngredients = new List<SelectedIngredient>();
            _recipesToInvent = new List<Recipe>();

            Player player = Game.GetComponent<Player>();
            // Unsubscribed again in OnDestroy.
            player.onLeveledUp += ShowRewardsScene;

            FetchAndShowIngredients();
        }

        private void Update()
        {
            if (_promiseTimer != null)
            {
                _promiseTimer.Update(Time.deltaTime);
            }
        }

        /// <summary>
        /// Runs only from the fetch callback, once ingredients and recipes are loaded; initial
        /// setup also hands the icon data to the search field, and preselection runs last because
        /// OnSelectedIngredient needs the container's icon data.
        /// </summary>
        private void SetupScene()
        {
            Game.instance.loadingOverlay.Hide();

            UpdatePossibleCount(InventionManager.GetPossibleRecipes(_recipesArray, ConvertSelectedIngredientsToIds(_selectedIngredients), maxPossibleCountLimit).Length);

            UpdateIngredientsList(_availableIngredients, true);

            HandleTutorial();

            if (_preselectedIngredients != null)
            {
                PreSelectIngredients();
            }
        }

        private void HandleTutorial()
        {
            TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
            // The first-time invention tutorial starts only once; after it is finished this does
            // nothing.
            if (!tutorialManager.HasFinishedTutorial(TutorialId.INVENT_FIRST_TIME))
            {
                tutorialManager.StartTutorial(TutorialId.INVENT_FIRST_TIME, null);
            }
        }

        /// <summary>
        /// Linear search over the container's icon data by name; returns null when no icon has that
        /// name.
        /// </summary>
        private InventoryIcon GetInventoryIconByName(string name)
        {
            foreach (InventoryIconData inventoryIconData in inventoryContainer.inventoryIconDataArray)
            {
                if (inventoryIconData.name == name)
                {
                    return inventoryIconData.inventoryIconParent;
                }
            }
            return null;
        }

        /// <summary>
        /// Each icon is compared with the remaining preselected names; removing the match and
        /// breaking at once avoids enumerating a changed list and keeps one name from selecting a
        /// second icon.
        /// </summary>
        private void PreSelectIngredients()
        {
            if (inventoryContainer.inventoryIconDataArray != null && _preselectedIngredients != null)
            {
                foreach (InventoryIconData inventoryIconData in inventoryContainer.inventoryIconDataArray)
                {
                    foreach (string preselectedIngredient in _preselectedIngredients)
                    {
                        if (inventoryIconData.name == preselectedIngredient)
                        {
                            OnSelectedIngredient(inventoryIconData);

                            _preselectedIngredients.Remove(preselectedIngredient);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also runs again after the rewards scene closes, so ingredients unlocked by a level-up
        /// appear; with no unlocked ingredients it only hides the loading overlay and never reaches
        /// SetupScene.
        /// </summary>
        private void FetchAndShowIngredients()
        {
            ingredientTypeMap = new Dictionary<string, string>();
            Player player = Game.GetComponent<Player>();
            string[] availableIngredientIds = player.unlockedIngredients.ToArray();

            if (availableIngredientIds == null || availableIngredientIds.Length <= 0)
            {
                Game.instance.loadingOverlay.Hide();
                return;
            }

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            string[] bundle = { "ingredients_bundle" };

            assetManager.FetchAssets<Sprite>(bundle, availableIngredientIds).Then(sprites =>
            {
                List<string> ingredientTypes = new List<string>();
                Option<List<Ingredient>> ingredientJsonRecords = Game.instance.ingredientJsonRecords.GetRecordsByIds(availableIngredientIds);
                ingredientJsonRecords.Match
                (
                    tIngredientsArray =>
                    {
                        // Set before the type loop so later name lookups work even if a
                        // localization request fails.
                        _availableIngredients = tIngredientsArray.ToArray();

                        foreach (Ingredient ingredient in tIngredientsArray)
                        {
                            // ingredientType holds comma-separated types; each is trimmed and
                            // upper-cased into a key, for example " fruit" becomes
                            // INGREDIENT_TYPE_FRUIT.
                            string[] ingredientTypeArray = ingredient.ingredientType.Split(',');
                            foreach (string ingredientType in ingredientTypeArray)
                            {
                                string trimmedType = ingredientType.Trim();
                                string localizationTypeId = "INGREDIENT_TYPE_" + trimmedType.ToUpper();

                                localizationManager.GetLocalizedText(localizationTypeId, assetManager).Then(text =>
                                {
                                    // Localized texts are collected without duplicates so each
                                    // category appears once in the filter, and the key-to-text
                                    // pair is stored for the search tags.
                                    if (!ingredientTypes.Contains(text))
                                    {
                                        ingredientTypes.Add(text);

                                        if (!ingredientTypeMap.ContainsKey(localizationTypeId))
                                        {
                                            ingredientTypeMap.Add(localizationTypeId, text);
                                        }
                                    }
                                }).Catch(exception =>
                                        {
                                            Debug.LogError("Cannot get localized for \"" + localizationTypeId + "\"" + exception);
                                        });
                            }
                        }
                    },
                    () =>
                    {
                        Debug.LogError("Error getting the ingredientJsonRecords.");
                    }
                );

                Option<List<Recipe>> recipeJsonRecords = Game.instance.recipeJsonRecords.GetAllRecords();
                recipeJsonRecords.Match
                (
                    records =>
                    {
                        _recipesArray = records.ToArray();
                    },
                    () =>
                    {
                        Debug.LogError("Error getting the recipeJsonRecords.");
                    }
                );

                // Category buttons are built from the collected localized texts; clicking one runs
                // a search for that text.
                categoryFilter.Setup(ingredientTypes.ToArray(), OnCategoryFilterButtonClicked);

                SetupScene();

            }).Catch(exception => {
                // The overlay is hidden on failure too, so the screen does not stay covered.
                Debug.LogError("Cannot load ingredients." + exception);
                Game.instance.loadingOverlay.Hide();
            });
        }

        private void OnCategoryFilterButtonClicked(string ingredientType)
        {
            searchFilterField.ManualSearch(ingredientType, 1f);
        }

        /// <summary>
        /// Returns the picked ids in selection order; an empty selection yields an empty list.
        /// </summary>
        private List<string> ConvertSelectedIngredientsToIds(List<SelectedIngredient> selectedIngredients)
        {
            List<string> convertedIds = new List<string>();
            foreach (SelectedIngredient selectedIngredient in selectedIngredients)
            {
                convertedIds.Add(selectedIngredient.ingredient.id);
            }
            return convertedIds;
        }

        /// <summary>
        /// On a level-up the rewards scene opens, and when it closes the overlay is shown and the
        /// ingredients are loaded again.
        /// </summary>
        private void ShowRewardsScene(uint currentLevel)
        {
            UnityAction onSceneClosed = new UnityAction(
                () =>
            {
                Game.instance.loadingOverlay.Show();
                FetchAndShowIngredients();
            }
            );

            RewardsScene.CreateAndShow(onSceneClosed);
        }

        /// <summary>
        /// Returns the first available ingredient with that exact name, or null.
        /// </summary>
        private Ingredient GetIngredientByName(string name)
        {
            foreach (Ingredient ingredient in _availableIngredients)
            {
                if (name == ingredient.name)
                {
                    return ingredient;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by id, which is how icons get their selected state during a rebuild.
        /// </summary>
        private bool IsSelectedIngredient(string ingredientId)
        {
            foreach (SelectedIngredient selectedIngredient in _selectedIngredients)
            {
                if (selectedIngredient.ingredient.id == ingredientId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds icon data for the given ingredients; an ingredient stays enabled only if its id
        /// appears in some recipe still possible with the current picks.
        /// </summary>
        private void UpdateIngredientsList(Ingredient[] currentIngredients, bool initialSetup = false)
        {
            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            string[] bundle = { "ingredients_bundle" };

            List<InventoryIconData> inventoryIconDataList = new List<InventoryIconData>();
            Recipe[] possibleRecipes = InventionManager.GetPossibleRecipes(_recipesArray, ConvertSelectedIngredientsToIds(_selectedIngredients), maxPossibleCountLimit);
            List<string> possibleIngredients = new List<string>();
            foreach (Recipe possibleRecipe in possibleRecipes)
            {
                // Ingredient ids of all possible recipes are concatenated with duplicates kept;
                // for example, recipes using a, b, c and a, d give a, b, c, a, d, so ingredient e
                // would be disabled.
                possibleIngredients = possibleIngredients.Concat(possibleRecipe.GetIngredientsArray()).ToList();
            }

            for (int i = 0; i < currentIngredients.Length; ++i)
            {
                Ingredient ingredient = currentIngredients[i];

                string ingredientId = ingredient.id;
                // Each sprite is fetched separately, and the record lookup confirms the id before
                // any icon data is added.
                assetManager.FetchAsset<Sprite>(bundle, ingredientId, true).Then(sprite =>
                {
                    Game.instance.ingredientJsonRecords.GetRecordById(ingredientId).Match(
                        tIngredient =>
                        {
                            // Tags start with the name and add each localized type already in the
                            // map; these tags are what the search field matches against.
                            List<string> tags = new List<string>() { ingredient.name };

                            string[] ingredientTypeArray = ingredient.ingredientType.Split(',');
                            foreach (string ingredientType in ingredientTypeArray)
                            {
                                string trimmedType = ingredientType.Trim();
                                string localizationTypeId = "INGREDIENT_TYPE_" + trimmedType.ToUpper();
                                string tagText = ingredientTypeMap.ContainsKey(localizationTypeId) ? ingredientTypeMap[localizationTypeId] : null;

                                if (tagText != null)
                                {
                                    tags.Add(tagText);
                                }
                            }

                            bool isDisabled = true;
                            if (possibleIngredients.Contains(ingredient.id))
                            {
                                isDisabled = false;
                            }

                            // The selected state comes from the current picks and the disabled
                            // state from the possible-ingredient list above.
                            inventoryIconDataList.Add(new InventoryIconData(ingredient.name, ingredient.name, sprite, tags.ToArray(), IsSelectedIngredient(ingredientId), isDisabled));
                        },
                        () =>
                        {
                            Debug.LogError("Cannot get record: " + ingredientId);
                        }
                    );
                }).Catch(exception => {
                    Debug.LogError(exception);
                });
            }

            // The container receives the list and redraws with it.
            inventoryContainer.SetInventoryIcons(inventoryIconDataList.ToArray());
            inventoryContainer.UpdateContents();

            // Only the initial build gives the search field its data; later rebuilds leave the
            // search data as it was first set.
            if (initialSetup)
            {
                searchFilterField.Setup(inventoryIconDataList.ToArray(), OnFinishedSearching);
            }
        }

        /// <summary>
        /// A null result restores the full list, an empty result shows no ingredients, and
        /// otherwise each result is mapped back to its ingredient by name.
        /// </summary>
        private void OnFinishedSearching(InventoryIconData[] results)
        {
            if (results == null)
            {
                UpdateIngredientsList(_availableIngredients);
            }
            else if (results.Length <= 0)
            {
                UpdateIngredientsList(new Ingredient[] { });
            }
            else
            {
                Debug.LogError("GOT RESULTS!");
                Ingredient[] ingredientArray = new Ingredient[results.Length];
                int i = 0;
                foreach (InventoryIconData inventoryIconData in results)
                {
                    ingredientArray[i] = GetIngredientByName(inventoryIconData.name);
                    ++i;
                    Debug.LogError("ADDED");
                }

                UpdateIngredientsList(ingredientArray);
            }
        }

        /// <summary>
        /// Slot i shows pick i or is hidden; with two picks, slots one and two are set up and slots
        /// three to five are hidden.
        /// </summary>
        private void UpdateShownSelectedIngredients()
        {
            for (int i = 0; i < 5; ++i)
            {
                InventionSelectedIcon inventionSelectedIcon = null;
                switch (i)
                {
                    case 0:
                        inventionSelectedIcon = selectedIngredient1;
                        break;
                    case 1:
                        inventionSelectedIcon = selectedIngredient2;
                        break;
                    case 2:
                        inventionSelectedIcon = selectedIngredient3;
                        break;
                    case 3:
                        inventionSelectedIcon = selectedIngredient4;
                        break;
                    case 4:
                        inventionSelectedIcon = selectedIngredient5;
                        break;
                }

                if (i < _selectedIngredients.Count)
                {
                    SelectedIngredient selectedIngredient = _selectedIngredients[i];
                    inventionSelectedIcon.Setup(this, selectedIngredient);
                }
                else
                {
                    inventionSelectedIcon.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fewer than three picks leave the list empty, so the invent button fails; otherwise the
        /// matching recipes are shuffled, logged and filtered to those not yet unlocked.
        /// </summary>
        private void GetRecipesToInvent()
        {
            _recipesToInvent.Clear();

            if (_selectedIngredients.Count < 3)
            {
                return;
            }

            Recipe[] arrayFound = InventionManager.GetRecipesWithAllIngredients(_recipesArray, _selectedIngredients).ToArray();

            if (arrayFound.Length <= 0)
            {
                return;
            }

            // The shuffle decides the order in which pending recipes are processed on invent.
            MiscUtils.ShuffleArray(arrayFound);
            string logText = string.Empty;
            foreach (Recipe recipe in arrayFound)
            {
                logText += recipe.id + "; ";
            }
            Debug.Log(logText);

            Player player = Game.GetComponent<Player>();
            foreach (Recipe recipeFound in arrayFound)
            {
                if (!player.unlockedRecipes.Contains(recipeFound.id))
                {
                    _recipesToInvent.Add(recipeFound);
                }
            }
        }

        /// <summary>
        /// Counts at or above the limit are shown as one less with a plus, so 150 shows 99+ while
        /// 42 shows 42.
        /// </summary>
        private void UpdatePossibleCount(int count)
        {
            if (count >= maxPossibleCountLimit)
            {
                Debug.Log("Limiting count " + count + " to " + maxPossibleCountLimit);
                possibleCountLabel.text = maxPossibleCountLimit - 1 + "+";
            }
            else
            {
                possibleCountLabel.text = count.ToString();
            }
        }

        /// <summary>
        /// Each pending recipe loads its picture, then awards fame, reports the quest, shows a
        /// notification, unlocks the recipe, saves the player and clears the selection.
        /// </summary>
        public void OnInventButtonClicked()
        {
            if (_recipesToInvent != null && _recipesToInvent.Count > 0)
            {
                AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
                QuestManager questManager = Game.GetComponent<QuestManager>();
                string[] bundle = { "recipes_bundle" };
                // Iterating a copy keeps the loop valid when ClearAllSelected empties the pending
                // list from inside a callback.
                foreach (Recipe recipeToInvent in _recipesToInvent.ToArray())
                {
                    List<Recipe> inventedRecipes = new List<Recipe> { recipeToInvent };
                    assetManager.FetchAsset<Sprite>(bundle, recipeToInvent.id, true).Then(asset =>
                    {
                        // A recipe unlocked since the press (a second press before its picture
                        // loaded) is not invented again.
                        if (Game.GetComponent<Player>().unlockedRecipes.Contains(recipeToInvent.id))
                        {
                            return;
                        }

                        uint gainedFame = Game.instance.globalConfig.inventFame;
                        // The texts use TextMesh Pro rich-text size and sprite tags; the
                        // descriptive name line is added only when it is not empty.
                        string gainedFameString = "<size=32>" + gainedFame + " <size=36><sprite=1>";
                        string notifString = "<size=24>" + recipeToInvent.recipeName + "<size=18>";
                        if (recipeToInvent.descriptiveName != string.Empty)
                        {
                            notifString += "\n" + recipeToInvent.descriptiveName;
                        }
                        notifString += "\n\n" + gainedFameString;

                        questManager.HandleInventQuest(inventedRecipes.ToArray());

                        SfxManager sfxManager = Game.GetComponent<SfxManager>();
                        AudioClip audioClip = sfxManager.GetPreloadedSfx(SfxList.UPGRADE);

                        string[] texts = { "UI_INVENT_SUCCESS_HEADER", "UI_OK" };
                        LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();
                        localizationManager.GetLocalizedTexts(texts, assetManager).Then(localized =>
                        {
                            NotificationScene.CreateAndShow("<color=#008912FF>" + localized[0], notifString, localized[1], OnInventionSuccessEnded, null, null, asset, audioClip);
                        });

                        Player player = Game.GetComponent<Player>();
                        player.currentFameCount += gainedFame;

                        // The analytics resource event is sent only for a positive fame gain.
                        if (gainedFame > 0)
                        {
                            GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Fame", gainedFame, "Invention", recipeToInvent.id);
                        }

                        // The id is checked for null and empty, and duplicates are skipped before
                        // the unlock is added.
                        if (recipeToInvent != null && recipeToInvent.id != null && recipeToInvent.id != string.Empty)
                        {
                            if (!player.unlockedRecipes.Contains(recipeToInvent.id))
                            {
                                player.unlockedRecipes.Add(recipeToInvent.id);
                            }
                        }

                        Player.Save(player);

                        // Clearing empties the pending list, so a later press fails until a new
                        // set of ingredients is picked.
                        ClearAllSelected();
                    }).Catch(exception => {
                        Debug.LogError("Error loading the recipeToInvent asset. Exception: " + exception);
                    });
                }
            }
            else
            {
                // With nothing to invent, a wrong sound plays and the X mark shows.
                SfxManager sfxManager = Game.GetComponent<SfxManager>();
                AudioSource audioSource = Game.GetComponent<AudioSource>();
                audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.WRONG));

                xMark.gameObject.SetActive(true);

                if (_currentTimer != null)
                {
                    _promiseTimer.Cancel(_currentTimer);
                }

                // A new one-second wait replaces any earlier one and hides the mark when it
                // completes.
                _currentTimer = _promiseTimer.WaitFor(1f);
                _currentTimer.Then(() =>
                {
                    xMark.gameObject.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Closes the notification, shows an interstitial when the ads manager allows one, then
        /// runs an empty search.
        /// </summary>
        private void OnInventionSuccessEnded()
        {
            SceneManager.UnloadScene("NotificationScene");

            AdsManager adsManager = Game.GetComponent<AdsManager>();
            if (adsManager.CanShowInterstitial())
            {
                adsManager.ShowInterstitial();
            }

            searchFilterField.ManualSearch(string.Empty, 1f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The optional closing callback runs on destroy, after the base cleanup.
            if (_toCallOnSceneClosed != null)
            {
                _toCallOnSceneClosed();
            }
            Player player = Game.GetComponent<Player>();
            // The level-up handler is removed only when a player component is still found.
            if (player != null)
            {
                player.onLeveledUp -= ShowRewardsScene;
            }
        }
    }
}
