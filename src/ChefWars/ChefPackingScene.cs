/*
 * Lets the player pick one chef from the chefs the player has available. Start first fetches
 * portrait sprites to fill an inventory grid, then fetches neutral pose sprites for a details
 * panel that shows the chosen chef's pose, name, title and biography. The values read in
 * ReceiveSceneParameters feed both Start's callbacks, which preselect a matching icon, and the
 * choose button, which falls back to that preselected chef. Selection lives in _selectedChef and
 * is changed by clicks through OnSelectedChef. Choosing passes a PackedItem to the caller's
 * callback and unloads the scene, unless the player has one chef or fewer, in which case a
 * notification is shown and the scene stays open.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars {
    public class ChefPackingScene : SceneComponent {

        public TMP_Text chefNameLabel;
        public TMP_Text chefTitleLabel;
        public TMP_Text chefDescriptionLabel;
        public Image chefPoseImage;
        public InventoryContainer inventoryContainer;
        public Tooltip tooltip;

        /// <summary>
        /// Null until the pose bundle fetch in Start completes; UpdateDetailsSection searches this
        /// array by sprite name.
        /// </summary>
        private Sprite[] _posesSprites;
        /// <summary>
        /// The icon currently highlighted; null until a click or until a preselected chef is
        /// matched to a grid icon.
        /// </summary>
        private InventoryIcon _selectedChef;
        /// <summary>
        /// May be null; used to preselect an icon and as the result of the choose button when
        /// nothing was clicked.
        /// </summary>
        private PackedItem _selectedChefOnStart;
        /// <summary>
        /// Receives the chosen chef when the choose button is pressed; it may be null, and then the
        /// scene just closes.
        /// </summary>
        private UnityAction<PackedItem> _toCallOnChosenChef;

        public override void ReceiveSceneParameters(SceneParameters sceneParameters) {
            _toCallOnChosenChef = GetSceneParameter<UnityAction<PackedItem>>("toCallOnChosenChef", sceneParameters, false);
            _selectedChefOnStart = GetSceneParameter<PackedItem>("selectedChef", sceneParameters, true);
        }

        private void Start() {
            MiscUtils.AssertIfNullFields(this, new string[] {
                nameof(chefNameLabel),
                nameof(chefTitleLabel),
                nameof(chefDescriptionLabel),
                nameof(chefPoseImage),
                nameof(inventoryContainer),
                nameof(tooltip)
            });

            // OnSelectedChef becomes the click handler for every icon the container shows.
            inventoryContainer.Setup(tooltip, OnSelectedChef, null, true);

            var availableChefIds = Game.GetComponent<Player>().GetAvailableChefs();
            var assetManager = Game.GetComponent<AssetBundleManager>();

            // Two arrays in the same order as availableChefIds; an id of 3 gives the portrait id
            // "chef_3_portrait" and the neutral pose id from SkinManager.
            var chefIconIds = new string[availableChefIds.Length];
            var chefPoseIds = new string[availableChefIds.Length];
            int index = 0;
            foreach (var availableChefId in availableChefIds) {
                chefIconIds[index] = "chef_" + availableChefId + "_portrait";
                chefPoseIds[index] = SkinManager.GetPoseIdForChef(availableChefId, "neutral");
                index++;
            }

            // Captured by both promise callbacks: the portrait callback sets it and the pose
            // callback reads it.
            InventoryIconData selectedChefIconData = null;
            var inventoryIconDataList = new List<InventoryIconData>();

            // The portrait callback returns the pose fetch, so the next Then receives the pose
            // sprites rather than the portraits.
            assetManager.FetchAssets<Sprite>("chef_icons_bundle", chefIconIds, false, true).Then(sprites => {
                foreach (var chefId in availableChefIds) {

                    // A chef without a record is logged and skipped; a chef whose portrait is
                    // missing from the bundle is skipped without a log.
                    Game.instance.chefRecords.GetRecordById(chefId)
                        .Match(chef => {
                            var iconSprite = GetSpriteForChef("chef_" + chefId + "_portrait", sprites);
                            if (iconSprite != null) {
                                bool isSelected = false;
                                // Only the chef whose id equals the preselected chef's id is
                                // marked as selected.
                                if(_selectedChefOnStart != null && _selectedChefOnStart.id == chefId) {
                                    isSelected = true;
                                }

                                var inventoryIconData = new InventoryIconData(chef.id, chef.name, iconSprite, null, isSelected, false);
                                if(isSelected) {
                                    selectedChefIconData = inventoryIconData;
                                }

                                inventoryIconDataList.Add(inventoryIconData);
                            }
                        }, () => {
                            Debug.LogError("Could not get the record for " + chefId);
                        });
                }

                // The grid is filled before the pose fetch starts, so icons appear while the pose
                // sprites are still loading.
                inventoryContainer.SetInventoryIcons(inventoryIconDataList.ToArray());
                inventoryContainer.UpdateContents();

                return assetManager.FetchAssets<Sprite>("chef_poses_bundle", chefPoseIds, true, true);
            }).Then(sprites => {
                _posesSprites = sprites;
                // A preselected chef dropped from the list (no record or portrait) is not
                // selected, and the first chef's details are shown instead.
                if (selectedChefIconData != null) {
                    // Storing the icon here lets OnSelectedChef deselect it when the player first
                    // clicks another chef.
                    _selectedChef = selectedChefIconData.inventoryIconParent;
                    UpdateDetailsSection(_selectedChefOnStart.id);
                    
                } else  if (inventoryIconDataList.Count > 0) {
                    UpdateDetailsSection(inventoryIconDataList[0].name);
                }

                // The loading overlay is hidden on the success path and in Catch, so a failed
                // fetch does not leave it covering the scene.
                Game.instance.loadingOverlay.Hide();
            }).Catch(exception => {
                Debug.LogError(exception.ToString());
                Game.instance.loadingOverlay.Hide();
            });
        }

        /// <summary>
        /// Deselects the previous icon before selecting the new one so only one stays highlighted;
        /// the icon's name field is used as the chef id for the details lookup.
        /// </summary>
        private void OnSelectedChef(InventoryIconData inventoryIconData) {
            var chefId = inventoryIconData.name;
            if (_selectedChef != null) {
                _selectedChef.Deselect();
            }

            var selectedChef = inventoryIconData.inventoryIconParent;
            _selectedChef = selectedChef;
            selectedChef.Select();

            UpdateDetailsSection(chefId);
        }

        /// <summary>
        /// Finds the neutral pose sprite by name; only when it exists are the image and the three
        /// labels updated from the chef record, otherwise the panel keeps its old contents and an
        /// error is logged.
        /// </summary>
        private void UpdateDetailsSection(string chefId) {
            var portraitSprite = GetSpriteForChef(SkinManager.GetPoseIdForChef(chefId, "neutral"), _posesSprites);
            if (portraitSprite != null) {
                chefPoseImage.sprite = portraitSprite;

                Game.instance.chefRecords.GetRecordById(chefId)
                    .Match(chef => {
                        chefNameLabel.text = chef.name;
                        chefTitleLabel.text = chef.title;
                        chefDescriptionLabel.text = chef.biography;
                    }, () => {
                        Debug.LogError("Could not get the record for " + chefId);
                    });
            } else {
                Debug.LogError("Cannot get sprite for " + chefId);
            }
        }

        /// <summary>
        /// Linear scan comparing sprite names exactly; the first match wins and null is returned
        /// when none matches.
        /// </summary>
        private Sprite GetSpriteForChef(string iconId, Sprite[] sprites) {
            foreach (var spriteFromSheet in sprites) {
                if (spriteFromSheet.name == iconId) {
                    return spriteFromSheet;
                }
            }

            return null;
        }

        public void CloseScene() {
            // Unloads by the class name, so the scene must be registered under that same name.
            SceneManager.UnloadScene(nameof(ChefPackingScene));
        }

        public void OnChooseButtonClicked() {
            // Nothing clicked and no preselected chef means there is nothing to hand back.
            if(_selectedChef == null && _selectedChefOnStart == null) {
                return;
            }

            var availableChefIds = Game.GetComponent<Player>().GetAvailableChefs();
            // With one or zero available chefs, a localized notification is shown and the method
            // returns before the callback runs or the scene closes.
            if (availableChefIds.Length <= 1) {
                var translationKeys = new string[] { "UI_TRAVEL_CANCEL_HEADER", "UI_TRAVEL_CANCEL_MESSAGE", "UI_OK" };
                NotificationScene.LocalizeThenCreateAndShow(translationKeys, null, null, null, null, null, false, false, true);
                return;
            }

            if (_toCallOnChosenChef != null) {
                // A clicked icon wins over the preselected chef; it is turned into a new
                // PackedItem from the icon's name and sprite.
                if (_selectedChef != null) {
                    _toCallOnChosenChef(new PackedItem(_selectedChef.inventoryIconData.name, _selectedChef.inventoryIconData.sprite));
                } else if (_selectedChefOnStart != null) {
                    _toCallOnChosenChef(_selectedChefOnStart);
                }
                
            }

            // Runs whether or not a callback was supplied.
            CloseScene();
        }
    }
}
