/*
 * Shows the player's unlocked recipes as a searchable icon grid with category filters and a detail
 * panel. In travel mode it also lets up to three recipes be picked and handed back.
 * ReceiveSceneParameters stores the mode, the close callback and any preselected items. Start then
 * builds the grid through a promise chain: localized header, recipe sprites, icon data with search
 * terms, then ingredient sprites. Icon clicks arrive in OnSelectedRecipe and OnDeselectedRecipe,
 * which edit _selectedRecipes and refresh the panel through UpdateShownDetails; search results
 * come back through OnFinishedSearching, and OnPackButtonClicked returns the selection and unloads
 * the scene.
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
    /// <summary>
    /// Start asserts that the listed public references are set; tooltip is not in that list and is
    /// passed to the container as it is.
    /// </summary>
    public class RecipesScene : SceneComponent
    {
        public InventoryContainer inventoryContainer;
        public SearchFilterField searchFilterField;
        public CategoryFilter categoryFilter;
        public TMP_Text sceneTitle;
        public TMP_Text nameLabel;
        public TMP_Text detailsLabel;
        public TMP_Text descriptionLabel;
        public Image iconImage;

        public Tooltip tooltip;

        public Image ingredient1;
        public Image ingredient2;
        public Image ingredient3;
        public Image ingredient4;
        public Image ingredient5;

        public Button packButton;

        /// <summary>
        /// Full, unfiltered icon list built in Start; OnFinishedSearching restores it when a search
        /// returns null, and its first entry supplies the sprite for the first recipe shown in the
        /// panel.
        /// </summary>
        private InventoryIconData[] _completeInventoryIconDataArray;
        /// <summary>
        /// Ingredient sprites keyed by sprite name, filled in the last step of Start;
        /// UpdateShownDetails indexes it with ingredient ids, so a recipe's details are shown only
        /// after this exists.
        /// </summary>
        private Dictionary<string, Sprite> _ingredientSprites;
        /// <summary>
        /// Set from the scene parameter; it turns on selection tracking, deselection in the
        /// container and the pack button area.
        /// </summary>
        private bool _isFromTravelModule;
        private UnityAction<PackedItem[]> _toCallOnSceneClosed;

        /// <summary>
        /// Recipes picked for packing, capped at three by OnSelectedRecipe; seeded from the
        /// selectedRecipes parameter when that is non-empty, otherwise created empty in Start.
        /// </summary>
        private List<PackedItem> _selectedRecipes;

        void OnSelectedRecipe(InventoryIconData inventoryIconData)
        {
            // Once three are held, further clicks are ignored, including the detail refresh: with
            // A, B and C selected, clicking D returns here and the panel keeps showing the
            // previous recipe.
            if (_selectedRecipes.Count >= 3)
            {
                return;
            }

            // Outside travel mode the icon is not marked and nothing is recorded, so the click
            // only updates the detail panel.
            if (_isFromTravelModule)
            {
                inventoryIconData.inventoryIconParent.Select();
            }
            if (_isFromTravelModule)
            {
                _selectedRecipes.Add(new PackedItem(inventoryIconData.name, inventoryIconData.sprite));
            }
            UpdateShownDetailWithId(inventoryIconData.inventoryIconParent);
        }

        void OnDeselectedRecipe(InventoryIconData inventoryIconData)
        {
            if (!_isFromTravelModule)
            {
                return;
            }
            inventoryIconData.inventoryIconParent.Deselect();
            // Only the first entry with a matching id is removed; the break right after Remove is
            // needed because enumerating a List<T> further after changing it throws.
            foreach (PackedItem recipeToGo in _selectedRecipes)
            {
                if (recipeToGo.id == inventoryIconData.name)
                {
                    _selectedRecipes.Remove(recipeToGo);
                    break;
                }
            }
            UpdateShownDetailWithId(inventoryIconData.inventoryIconParent);
        }

        /// <summary>
        /// The icon's data name is used as the recipe id; if the record lookup fails, the error is
        /// logged and the panel keeps its earlier content.
        /// </summary>
        void UpdateShownDetailWithId(InventoryIcon inventoryIcon)
        {
            string recipeId = inventoryIcon.inventoryIconData.name;
            Game.instance.recipeJsonRecords.GetRecordById(recipeId)
                .Match(
                    (recipe) =>
                    {
                        UpdateShownDetails(recipe, inventoryIcon.inventoryIconData.sprite);
                    },
                    () =>
                    {
                        Debug.LogError("Could not get the recipe record for " + recipeId);
                    });
        }

        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            _isFromTravelModule = GetSceneParameter<bool>("isFromTravelModule", sceneParameters, false);
            _toCallOnSceneClosed = GetSceneParameter<UnityAction<PackedItem[]>>("toCallOnSceneClosed", sceneParameters, true);
            PackedItem[] selectedRecipes = GetSceneParameter<PackedItem[]>("selectedRecipes", sceneParameters, true);
            // A null or empty array leaves _selectedRecipes unset so that Start creates a fresh
            // list; a non-empty array is copied into a new list, so later edits do not touch the
            // caller's array.
            if (selectedRecipes != null && selectedRecipes.Length > 0)
            {
                _selectedRecipes = new List<PackedItem>(selectedRecipes);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            string[] fieldsToCheck = {
                "inventoryContainer",
                "searchFilterField",
                "sceneTitle",
                "nameLabel",
                "categoryFilter",
                "detailsLabel",
                "descriptionLabel",
                "iconImage",
                "ingredient1",
                "ingredient2",
                "ingredient3",
                "ingredient4",
                "ingredient5",
                "packButton"
            };
            // Every listed reference is asserted before any of them is used below.
            MiscUtils.AssertIfNullFields(this, fieldsToCheck);

            // A list filled earlier by ReceiveSceneParameters is kept as it is.
            if (_selectedRecipes == null)
            {
                _selectedRecipes = new List<PackedItem>();
            }

            // Deselection in the container is allowed only in travel mode, matching
            // OnDeselectedRecipe, which ignores calls otherwise.
            bool allowDeselect = false;
            if (_isFromTravelModule)
            {
                allowDeselect = true;
            }
            inventoryContainer.Setup(tooltip, OnSelectedRecipe, OnDeselectedRecipe, allowDeselect);
            Player player = Game.GetComponent<Player>();
            string[] availableRecipeIds = player.unlockedRecipes.ToArray();

            // With no unlocked recipes, the detail panel is blanked (a null recipe hides its
            // labels), the loading overlay is dismissed and no assets are fetched.
            if (availableRecipeIds.Length <= 0)
            {
                UpdateShownDetails(null, null);
                Game.instance.loadingOverlay.Hide();
                return;
            }

            // The pack button's parent is toggled, so the whole pack area shows only in travel
            // mode.
            if (_isFromTravelModule)
            {
                packButton.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                packButton.transform.parent.gameObject.SetActive(false);
            }

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();
            string[] bundlesToCheck = {
                "recipes_bundle"
            };

            // firstRecipe and inventoryIconDataList are filled inside the chained callbacks below
            // and read in later steps of the chain.
            List<InventoryIconData> inventoryIconDataList = new List<InventoryIconData>();
            Recipe firstRecipe = null;
            localizationManager.GetLocalizedText("UI_RECIPES_SCENE_HEADER", assetManager)
                .Then((sceneHeaderString) =>
                {
                    // Example: with 4 unlocked recipes and 20 recipe records, the title becomes
                    // the header text followed by a blue (4/20).
                    string sceneTitleString = sceneHeaderString + " <color=#0E7EECFF>(" + availableRecipeIds.Length.ToString() + "/" + Game.instance.recipeJsonRecords.GetRecordsCount() + ")";
                    sceneTitle.text = sceneTitleString;
                    // Recipe sprites are requested by the unlocked ids; the next step treats each
                    // returned sprite's name as the recipe id.
                    return assetManager.FetchAssets<Sprite>(bundlesToCheck, availableRecipeIds, true);
                })
                .Then((sprites) =>
                {
                    List<string> ingredientIds = new List<string>();
                    List<string> recipeTypes = new List<string>();
                    foreach (Sprite sprite in sprites)
                    {
                        string recipeId = sprite.name;
                        Game.instance.recipeJsonRecords.GetRecordById(recipeId)
                        .Match(
                            (recipe) =>
                            {
                                // firstRecipe is the first recipe whose record lookup succeeds,
                                // which is also the first entry added to inventoryIconDataList, so
                                // the initial panel and the first grid icon belong to the same
                                // recipe.
                                if (firstRecipe == null)
                                {
                                    firstRecipe = recipe;
                                }
                                List<string> searchableStrings = new List<string>
                                {
                                    recipe.recipeName
                                };

                                // Each non-empty ingredient slot adds its id to ingredientIds for
                                // the sprite fetch in the next step and, when its record exists,
                                // adds the ingredient's name as a search term.
                                if (recipe.ingredient1 != null && recipe.ingredient1 != string.Empty)
                                {
                                    ingredientIds.Add(recipe.ingredient1);
                                    Game.instance.ingredientJsonRecords.GetRecordById(recipe.ingredient1).Match(
                                        (ingredient) => searchableStrings.Add(ingredient.name),
                                        () => Debug.LogError("Could not get the ingredient record for " + recipe.ingredient1)
                                    );
                                }
                                if (recipe.ingredient2 != null && recipe.ingredient2 != string.Empty)
                                {
                                    ingredientIds.Add(recipe.ingredient2);
                                    Game.instance.ingredientJsonRecords.GetRecordById(recipe.ingredient2).Match(
                                        (ingredient) => searchableStrings.Add(ingredient.name),
                                        () => Debug.LogError("Could not get the ingredient record for " + recipe.ingredient2)
                                    );
                                }
                                if (recipe.ingredient3 != null && recipe.ingredient3 != string.Empty)
                                {
                                    ingredientIds.Add(recipe.ingredient3);
                                    Game.instance.ingredientJsonRecords.GetRecordById(recipe.ingredient3).Match(
                                        (ingredient) => searchableStrings.Add(ingredient.name),
                                        () => Debug.LogError("Could not get the ingredient record for " + recipe.ingredient3)
                                    );
                                }
                                if (recipe.ingredient4 != null && recipe.ingredient4 != string.Empty)
                                {
                                    ingredientIds.Add(recipe.ingredient4);
                                    Game.instance.ingredientJsonRecords.GetRecordById(recipe.ingredient4).Match(
                                        (ingredient) => searchableStrings.Add(ingredient.name),
                                        () => Debug.LogError("Could not get the ingredient record for " + recipe.ingredient4)
                                    );
                                }
                                if (recipe.ingredient5 != null && recipe.ingredient5 != string.Empty)
                                {
                                    ingredientIds.Add(recipe.ingredient5);
                                    Game.instance.ingredientJsonRecords.GetRecordById(recipe.ingredient5).Match(
                                        (ingredient) => searchableStrings.Add(ingredient.name),
                                        () => Debug.LogError("Could not get the ingredient record for " + recipe.ingredient5)
                                    );
                                }

                                // Example: geography "asia" gives the id RECIPE_GEOGRAPHY_ASIA;
                                // the localized text is added as a search term only if it is not
                                // already present.
                                string geoLocalizationId = "RECIPE_GEOGRAPHY_" + recipe.geography.ToUpper();
                                Game.GetComponent<LocalizationManager>().GetLocalizedText(geoLocalizationId, assetManager)
                                .Then((text) =>
                                {
                                    if (!searchableStrings.Contains(text))
                                    {
                                        searchableStrings.Add(text);
                                    }
                                })
                                .Catch((exception) =>
                                {
                                    Debug.LogError("Cannot get the localized text for " + geoLocalizationId);
                                });

                                // Each space-separated word of the descriptive name becomes its
                                // own search term.
                                string[] words = recipe.descriptiveName.Split(' ');
                                searchableStrings.AddRange(words);

                                // An icon starts selected when its recipe id is among the
                                // preselected items, so earlier picks show as selected.
                                bool selected = false;
                                foreach (PackedItem recipeToGo in _selectedRecipes)
                                {
                                    if (recipeToGo.id == recipe.id)
                                    {
                                        selected = true;
                                        break;
                                    }
                                }

                                // The localized type text feeds both the category list, without
                                // duplicates, and this recipe's search terms, which is what lets a
                                // category click find recipes through the search field.
                                string recipeTypeLocalizationId = "RECIPE_TYPE_" + recipe.type.ToUpper();
                                Game.GetComponent<LocalizationManager>().GetLocalizedText(recipeTypeLocalizationId, assetManager)
                                .Then((text) =>
                                {
                                    if (!recipeTypes.Contains(text))
                                    {
                                        recipeTypes.Add(text);
                                    }
                                    if (!searchableStrings.Contains(text))
                                    {
                                        searchableStrings.Add(text);
                                    }
                                })
                                .Catch((exception) =>
                                {
                                    Debug.LogError("Cannot get localized texts");
                                });

                                inventoryIconDataList.Add(
                                    new InventoryIconData(
                                        recipe.id,
                                        recipe.recipeName,
                                        sprite,
                                        searchableStrings.ToArray(),
                                        selected,
                                        false
                                    )
                                );
                            },
                            () =>
                            {
                                Debug.LogError("Cannot get record: " + recipeId);
                            });
                    }

                    // The categories are the distinct localized type names gathered above;
                    // clicking one calls ToCallOnCategoryFilterClicked.
                    categoryFilter.Setup(recipeTypes.ToArray(), ToCallOnCategoryFilterClicked, true);

                    // The complete list is kept for restoring after a search, and the container
                    // and the search field each get their own array copy.
                    _completeInventoryIconDataArray = inventoryIconDataList.ToArray();
                    inventoryContainer.SetInventoryIcons(inventoryIconDataList.ToArray());
                    inventoryContainer.UpdateContents();

                    searchFilterField.Setup(inventoryIconDataList.ToArray(), OnFinishedSearching);

                    // ingredientIds is not deduplicated, so an ingredient shared by several
                    // recipes is requested more than once.
                    bundlesToCheck = new string[]{
                        "ingredients_bundle"
                    };

                    return assetManager.FetchAssets<Sprite>(bundlesToCheck, ingredientIds.ToArray(), true);
                })
                .Then((sprites) =>
                {
                    _ingredientSprites = new Dictionary<string, Sprite>();
                    foreach (Sprite sprite in sprites)
                    {
                        // Shared ingredients can return several sprites with the same name; the
                        // ContainsKey check keeps the first, since Dictionary.Add throws on a
                        // duplicate key.
                        if (!_ingredientSprites.ContainsKey(sprite.name))
                        {
                            _ingredientSprites.Add(sprite.name, sprite);
                        }
                    }
                    // The panel is filled only at this step, after the ingredient sprites exist,
                    // because UpdateShownDetails reads them.
                    InventoryIconData firstInventoryIconData = _completeInventoryIconDataArray[0];
                    UpdateShownDetails(firstRecipe, firstInventoryIconData.sprite);
                    Game.instance.loadingOverlay.Hide();
                })
                .Catch((exception) =>
                {
                    // Any rejection in the chain ends up here, and the overlay is hidden on this
                    // path too.
                    Debug.LogError("There was an error in RecipeScene start. " + exception.ToString());
                    Game.instance.loadingOverlay.Hide();
                });
        }

        /// <summary>
        /// Fills the detail panel, or hides its labels and icon when recipe is null. Geography and
        /// type text is appended to detailsLabel when the localization call answers, after the
        /// purple descriptive-name line when there is one.
        /// </summary>
        void UpdateShownDetails(Recipe recipe, Sprite sprite)
        {
            if (recipe == null)
            {
                nameLabel.gameObject.SetActive(false);
                descriptionLabel.gameObject.SetActive(false);
                iconImage.gameObject.SetActive(false);
                detailsLabel.gameObject.SetActive(false);
            }
            else
            {
                nameLabel.gameObject.SetActive(true);
                descriptionLabel.gameObject.SetActive(true);
                iconImage.gameObject.SetActive(true);
                detailsLabel.gameObject.SetActive(true);

                nameLabel.text = recipe.recipeName;
                // Reset before appending so that the previous recipe's text does not carry over.
                detailsLabel.text = string.Empty;
                if (recipe.descriptiveName != string.Empty)
                {
                    detailsLabel.text += "<color=#832389FF>" + recipe.descriptiveName + "\n";
                }

                AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
                LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

                // The callback below reads texts[0] as geography and texts[1] as type, joined as
                // "geography - type", so this order must stay in step with it.
                string[] localizationIds = {
                    "RECIPE_GEOGRAPHY_" + recipe.geography.ToUpper(),
                    "RECIPE_TYPE_" + recipe.type.ToUpper()
                };
                localizationManager.GetLocalizedTexts(localizationIds, assetManager)
                    .Then((texts) =>
                    {
                        // localized_strings is parsed once and kept, so this reply comes within
                        // the same call, before another recipe can be picked.
                        detailsLabel.text += "<color=#0E7EECFF>" + texts[0] + " - " + texts[1];
                    })
                    .Catch((exception) =>
                    {
                        Debug.LogError("Error getting the localization texts. " + exception.ToString());
                    });
                descriptionLabel.text = recipe.description;
                iconImage.sprite = sprite;

                // Each of the five slots shows its parent only when the recipe names an ingredient
                // there. Slots are checked independently, so an empty second slot with a filled
                // third hides slot 2 and shows slot 3.
                if (recipe.ingredient1 != null && recipe.ingredient1 != string.Empty)
                {
                    ingredient1.sprite = _ingredientSprites[recipe.ingredient1];
                    ingredient1.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    ingredient1.transform.parent.gameObject.SetActive(false);
                }
                if (recipe.ingredient2 != null && recipe.ingredient2 != string.Empty)
                {
                    ingredient2.sprite = _ingredientSprites[recipe.ingredient2];
                    ingredient2.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    ingredient2.transform.parent.gameObject.SetActive(false);
                }
                if (recipe.ingredient3 != null && recipe.ingredient3 != string.Empty)
                {
                    ingredient3.sprite = _ingredientSprites[recipe.ingredient3];
                    ingredient3.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    ingredient3.transform.parent.gameObject.SetActive(false);
                }
                if (recipe.ingredient4 != null && recipe.ingredient4 != string.Empty)
                {
                    ingredient4.sprite = _ingredientSprites[recipe.ingredient4];
                    ingredient4.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    ingredient4.transform.parent.gameObject.SetActive(false);
                }
                if (recipe.ingredient5 != null && recipe.ingredient5 != string.Empty)
                {
                    ingredient5.sprite = _ingredientSprites[recipe.ingredient5];
                    ingredient5.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    ingredient5.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        void ToCallOnCategoryFilterClicked(string category)
        {
            // A category click runs a search with the category text, which finds recipes because
            // their localized type was added to their search terms in Start.
            searchFilterField.ManualSearch(category, 1f);
        }

        void OnFinishedSearching(InventoryIconData[] results)
        {
            // null means the search was cleared and restores the full list; an empty array shows
            // an empty grid; otherwise only the matches are shown, and UpdateContents then
            // refreshes the grid in every case.
            if (results == null)
            {
                inventoryContainer.SetInventoryIcons(_completeInventoryIconDataArray);
            }
            else if (results.Length <= 0)
            {
                inventoryContainer.SetInventoryIcons(new InventoryIconData[0]);
            }
            else
            {
                inventoryContainer.SetInventoryIcons(results);
            }
            inventoryContainer.UpdateContents();
        }

        public void OnPackButtonClicked()
        {
            // The callback gets an array copy of the selection, and the scene is then unloaded by
            // name.
            if (_toCallOnSceneClosed != null)
            {
                _toCallOnSceneClosed(_selectedRecipes.ToArray());
            }
            SceneManager.UnloadScene("RecipesScene");
        }
    }
}
