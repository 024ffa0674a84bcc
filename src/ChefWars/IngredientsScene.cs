/*
 * Lists the ingredients the player has unlocked in an inventory grid with a details panel, a text
 * search and category filter buttons. Start writes the header with an unlocked-over-total count,
 * fetches one sprite per unlocked id, and for each sprite that matches an ingredient record builds
 * icon data whose searchable strings are the ingredient name plus its localized type names. The
 * full icon array is kept so a search result of null can restore it; category buttons simply run a
 * search with the type text. With no unlocked ingredients the details widgets are hidden, the
 * overlay is hidden and nothing is fetched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars {
    public class IngredientsScene : SceneComponent {

        public InventoryContainer inventoryContainer;
        public Tooltip tooltip;
        public TMP_Text sceneTitle;
        public TMP_Text nameLabel;
        public TMP_Text descriptionLabel;
        public Image iconImage;
        public SearchFilterField searchFilterField;
        public CategoryFilter categoryFilter;

        /// <summary>
        /// The unfiltered icon list, restored by OnFinishedSearching when a search returns null.
        /// </summary>
        private InventoryIconData[] _completeInventoryIconDataArray;

        /// <summary>
        /// Looks up the record by the icon's name and shows it with the icon's sprite; a missing
        /// record is only logged.
        /// </summary>
        private void OnSelectedIngredient(InventoryIconData inventoryIconData) {
            var ingredientId = inventoryIconData.name;

            Game.instance.ingredientJsonRecords.GetRecordById(ingredientId)
                .Match(ingredient => {
                    UpdateShownDetails(ingredient, inventoryIconData.sprite);
                }, () => {
                    Debug.LogError("Could not get the ingredient record for " + ingredientId);
                });
        }

        /// <summary>
        /// The scene takes no parameters.
        /// </summary>
        public override void ReceiveSceneParameters(SceneParameters sceneParameters) {

        }

        private void Start() {
            MiscUtils.AssertIfNullFields(this, new string[] {
                nameof(inventoryContainer),
                nameof(tooltip),
                nameof(sceneTitle),
                nameof(nameLabel),
                nameof(descriptionLabel),
                nameof(iconImage),
                nameof(categoryFilter),
                nameof(searchFilterField)
            });

            inventoryContainer.Setup(tooltip, OnSelectedIngredient, null, false);
            var assetManager = Game.GetComponent<AssetBundleManager>();
            var localizationManager = Game.GetComponent<LocalizationManager>();

            //Setup the data
            var bundlesToCheck = new string[] { "ingredients_bundle" };
            var player = Game.GetComponent<Player>();
            // Unlocked ingredient ids double as sprite names in the ingredients bundle.
            var availableIngredientIds = player.unlockedIngredients.ToArray();
            if(availableIngredientIds == null || availableIngredientIds.Length <= 0) {
                // The details widgets are hidden and Start returns before any header, grid, search
                // or filter setup.
                nameLabel.gameObject.SetActive(false);
                descriptionLabel.gameObject.SetActive(false);
                iconImage.gameObject.SetActive(false);
                Game.instance.loadingOverlay.Hide();
                return;
            }

            var inventoryIconDataList = new List<InventoryIconData>();

            localizationManager.GetLocalizedText("UI_INGREDIENTS_SCENE_HEADER", assetManager, null)
                .Then(sceneHeaderString => {
                    // With 12 unlocked out of 40 records the title reads the localized header
                    // followed by "(12/40)" in blue.
                    sceneTitle.text = sceneHeaderString + " <color=#0E7EECFF>(" + availableIngredientIds.Length + "/" + Game.instance.ingredientJsonRecords.GetRecordsCount() + ")";
                    return assetManager.FetchAssets<Sprite>(bundlesToCheck, availableIngredientIds, true, true);
                })
                .Then(sprites => {

                    // Shared by all ingredients and kept free of duplicates; becomes the category
                    // filter's list.
                    List<string> ingredientTypes = new List<string>();

                    // Only the first ingredient with a record is shown in the details panel at
                    // load.
                    bool isFirstIngredient = true;
                    foreach (var sprite in sprites) {
                        {
                            // Each fetched sprite's name is taken as the ingredient id; a sprite
                            // without a matching record is logged and left out.
                            var ingredientId = sprite.name;
                            Game.instance.ingredientJsonRecords.GetRecordById(ingredientId)
                                .Match(ingredient => {

                                    var searchableStrings = new List<string>();
                                    searchableStrings.Add(ingredient.name);
                                    var ingredientTypesTranslationKeys = new List<string>();
                                    foreach (var ingredientType in ingredient.ingredientTypes) {
                                        if (!ingredientTypesTranslationKeys.Contains(ingredientType)) {
                                            // A type of "spicy" becomes the key
                                            // "INGREDIENT_TYPE_SPICY".
                                            var translationKey = "INGREDIENT_TYPE_" + (ingredientType.ToUpper());
                                            ingredientTypesTranslationKeys.Add(translationKey);
                                        }
                                    }

                                    if (ingredientTypesTranslationKeys.Count > 0) {
                                        // The localized names are appended inside this promise's
                                        // callback, so they reach searchableStrings and
                                        // ingredientTypes only when that promise resolves.
                                        Game.GetComponent<LocalizationManager>().GetLocalizedTexts(ingredientTypesTranslationKeys.ToArray(), assetManager, null)
                                            .Then(texts => {
                                                foreach (var text in texts) {
                                                    if (!ingredientTypes.Contains(text)) {
                                                        ingredientTypes.Add(text);
                                                    }
                                                    if (!searchableStrings.Contains(text)) {
                                                        searchableStrings.Add(text);
                                                    }
                                                }
                                            })
                                            .Catch(exception => {
                                                // On failure the ingredient is still added, with
                                                // only its name as a searchable string.
                                                Debug.LogError("Canno t get localized texts");
                                            });
                                    }

                                    var stringList = "";
                                    foreach(var searchableString in searchableStrings) {
                                        stringList += searchableString + "; ";
                                    }

                                    Debug.Log("Searchable strings for " + ingredientId + ": " + stringList);

                                    // Icon data is created unselected; ToArray copies the
                                    // searchable strings as they are at this point.
                                    inventoryIconDataList.Add(new InventoryIconData(ingredient.id, ingredient.name, sprite, searchableStrings.ToArray(), false, false));
                                    if (isFirstIngredient) {
                                        UpdateShownDetails(ingredient, sprite);
                                        isFirstIngredient = false;
                                    }
                                }, () => {
                                    Debug.LogError("Cannot get record: " + ingredientId);
                                });
                        }
                    }
                    // Each consumer gets its own array copied from the same list.
                    _completeInventoryIconDataArray = inventoryIconDataList.ToArray();
                    inventoryContainer.SetInventoryIcons(inventoryIconDataList.ToArray());
                    inventoryContainer.UpdateContents();
                    searchFilterField.Setup(inventoryIconDataList.ToArray(), OnFinishedSearching);
                    // The category buttons are built from the localized type names collected
                    // above.
                    categoryFilter.Setup(ingredientTypes.ToArray(), OnCategoryFilterButtonClicked, true);

                    Game.instance.loadingOverlay.Hide();
                })
                .Catch(exception => {
                    Debug.LogError("There was an error in IngredientScene start. " + exception.ToString());
                    Game.instance.loadingOverlay.Hide();
                });
        }

        private void OnCategoryFilterButtonClicked(string ingredientType) {
            // Clicking a category runs the text search with that type's name.
            searchFilterField.ManualSearch(ingredientType, 1f);
        }

        private void UpdateShownDetails(Ingredient ingredient, Sprite sprite) {
            nameLabel.text = ingredient.name;
            descriptionLabel.text = ingredient.description;
            iconImage.sprite = sprite;
        }

        /// <summary>
        /// Null means no active filter and restores the full list; an empty array shows an empty
        /// grid; otherwise only the results are shown.
        /// </summary>
        private void OnFinishedSearching(InventoryIconData[] results) {
            if(results == null) {
                inventoryContainer.SetInventoryIcons(_completeInventoryIconDataArray);
            }else if(results.Length <= 0) {
                inventoryContainer.SetInventoryIcons(new InventoryIconData[] { });
            } else {
                inventoryContainer.SetInventoryIcons(results);
            }
            inventoryContainer.UpdateContents();
        }
    }

    /// <summary>
    /// Pairs an ingredient record with the icon data that shows it.
    /// </summary>
    public class SelectedIngredient {

        public InventoryIconData inventoryIconData;
        public Ingredient ingredient;

        public SelectedIngredient(Ingredient ingredient, InventoryIconData inventoryIconData) {
            this.ingredient = ingredient;
            this.inventoryIconData = inventoryIconData;
        }
    }
}
