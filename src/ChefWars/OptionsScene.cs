/*
 * Drives the options screen. Start fills the cloud connection section, the sound button label and
 * the language dropdown, shows the build version and hides the shared loading overlay. A language
 * change is applied and saved at once but only sets a flag. On close, OnCloseButtonClicked checks
 * that flag: it either just unloads OptionsScene, or reloads the base scene bundle and a run of
 * record sets before switching to the base scene. The sound toggle and the connect button change
 * Player options or the sign-in state, then redraw their own part of the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Wellador;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using RSG;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class OptionsScene : MonoBehaviour
    {
        public Button soundButton;
        public TMP_Text lastCloudSavedLabel;
        public LocalizableDropdown languageDropdown;
        public Image cloudConnectionIcon;
        public Image cloudConnectionIcon2;
        public TMP_Text cloudConnectionLabel;
        public TMP_Text buildVersionLabel;
        public Button connectButton;

        /// <summary>
        /// Only OnDropdownChanged sets this, and nothing here clears it. Once it is true, closing
        /// takes the reload path even if the user picks the original language again.
        /// </summary>
        private bool _shouldRefreshGame = false;

        void Start()
        {
            string[] fields = {"soundButton",
                               "languageDropdown",  "lastCloudSavedLabel",
                               "cloudConnectionIcon", "cloudConnectionIcon2", "cloudConnectionLabel", "buildVersionLabel", "connectButton" };
            MiscUtils.AssertIfNullFields(this, fields);

            UpdateConnectionSection();
            UpdateButton();
            SetupDropdown();

            buildVersionLabel.text = "v." + Application.version;

            Game.instance.loadingOverlay.Hide();
        }

        /// <summary>
        /// The main entry shows the current language. The list holds each id in languageIds whose
        /// display string is neither null nor empty, paired with that string. onValueChanged is
        /// assigned rather than added to, so any earlier handler is replaced.
        /// </summary>
        void SetupDropdown()
        {
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            string currentLanguage = localizationManager.currentLanguage;
            string currentLanguageString = localizationManager.GetLanguageString(currentLanguage);
            var dropdownData = new List<LocalizableDropdownData>();

            // setup the main data of the dropdown to be the current language
            languageDropdown.SetMainData(new LocalizableDropdownData(currentLanguageString, currentLanguage));

            // iterate through all available languages and add them to drop down if they are available / valid
            foreach (var languageId in localizationManager.languageIds)
            {
                var languageDisplayName = localizationManager.GetLanguageString(languageId);
                if (languageDisplayName == null || languageDisplayName == String.Empty) continue;

                dropdownData.Add(new LocalizableDropdownData(languageDisplayName, languageId));
            }

            // add items to the dropdown
            languageDropdown.AddItems(dropdownData.ToArray());
            languageDropdown.onValueChanged = OnDropdownChanged;
        }

        /// <summary>
        /// Both icons and the connect button are first reset, then shown or hidden from
        /// CloudSaveManagerAndroid.IsConnected. The label texts arrive later, when their localized
        /// strings resolve, so they can appear a moment after Start. A failed lookup is only logged
        /// and leaves the old text.
        /// </summary>
        void UpdateConnectionSection()
        {
            // get connection status
            bool isConnected = false;
            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();
            string localizationString = string.Empty;

            // initial update before checking if connected
            connectButton.gameObject.SetActive(true);

            // initial update before checking if connected
            cloudConnectionIcon.sprite= Resources.Load<Sprite>("Images/gpg_logo");
            cloudConnectionIcon2.sprite = cloudConnectionIcon.sprite;

            if (CloudSaveManagerAndroid.IsConnected())
            {
                isConnected = true;
                // update elements
                connectButton.gameObject.SetActive(false);
                cloudConnectionIcon.gameObject.SetActive(true);
                cloudConnectionLabel.gameObject.SetActive(true);
                localizationString = "UI_OPTIONS_SCENE_CONNECTED_ANDROID";
            }
            else
            {            
                cloudConnectionIcon.gameObject.SetActive(false);
                cloudConnectionLabel.gameObject.SetActive(false);
                localizationString = "UI_OPTIONS_SCENE_NOT_CONNECTED_ANDROID";
            }

            localizationManager.GetLocalizedText(localizationString, assetManager).
                                Then(delegate (string str) {
                                    cloudConnectionLabel.text = str;
                                }).
                                Catch(delegate (Exception exception)
                                {
                                    Debug.LogError(exception);
                                });

            if (isConnected)
            {
                localizationManager.GetLocalizedText("UI_OPTIONS_SCENE_LAST_SAVED", assetManager).
                                Then(delegate (string str) {
                                    // The label is turned on only after the prefix arrives. Its
                                    // text is the localized prefix, a space, then
                                    // CloudSaveManager.lastCloudSaveDate.ToString().
                                    lastCloudSavedLabel.text = str + " " + CloudSaveManager.lastCloudSaveDate.ToString();
                                    lastCloudSavedLabel.gameObject.SetActive(true);  
                                }).
                                Catch(delegate (Exception exception)
                                {
                                    Debug.LogError(exception);
                                });
            }
            else
            {
                lastCloudSavedLabel.gameObject.SetActive(false);
            }

            // The click handler is attached only while disconnected, because the connected state
            // hides the button.
            if (!isConnected)
            {                  
                connectButton.onClick.AddListener(OnConnectButtonClicked);
            }
        }

        /// <summary>
        /// The language id is recovered from the chosen item's display text through GetLanguageId,
        /// so this relies on each language having a distinct display string. The saved
        /// selectedLanguage is what MainScene applies on the next start in preference to the system
        /// language.
        /// </summary>
        void OnDropdownChanged(int dropdownIndex, LocalizableDropdownData dropdownData)
        {
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            var languageDisplayName = languageDropdown.items[dropdownIndex].text;
            var language = localizationManager.GetLanguageId(languageDisplayName);
            localizationManager.ChangeCurrentLanguage(language);

            // save preference of user
            Player player = Game.GetComponent<Player>();
            player.gameOptions.selectedLanguage = language;
            Player.Save(player);

            // flag to determine whether or not to refresh game bundles when closing scene
            _shouldRefreshGame = true;
        }

        /// <summary>
        /// The overlay stays up until SocialManager.Authenticate reports back, then it is hidden
        /// whatever the result. Only a successful connection redraws the connection section.
        /// </summary>
        public void OnConnectButtonClicked()
        {
            Game.instance.loadingOverlay.Show(false);

            SocialManager.Authenticate(delegate (bool isConnected) 
            {
                Game.instance.loadingOverlay.Hide();

                if (isConnected)
                {
                    UpdateConnectionSection();
                }
            });
        }

        public void OnSoundButtonClicked()
        {
            Player player = Game.GetComponent<Player>();

            if(player.gameOptions.isSoundOn)
            {
                player.gameOptions.isSoundOn = false;
            }
            else
            {
                player.gameOptions.isSoundOn = true;
            }

            // Initialize and Player.Save run after the flag flips, and UpdateButton relabels the
            // button last.
            player.gameOptions.Initialize();
            Player.Save(player);
            UpdateButton();
        }

        public void OnCloseButtonClicked()
        {
            if(_shouldRefreshGame)
            {
                LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();
                AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
                TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();


                // The overlay stays up on success because the scene switch replaces this screen.
                // On an error the load logs and hides the overlay, and the screen stays open.
                Game.instance.loadingOverlay.Show(true);

                string[] bundleNamesToLoad = {"base_scene_bundle"};

                // One load starts per name in bundleNamesToLoad, all at once, and Promise.All
                // waits for every one. A single failed bundle rejects the set and reaches the
                // outer Catch.
                IPromise<AssetBundle>[] promises = new IPromise<AssetBundle>[bundleNamesToLoad.Length]; 

                for(int i = 0 ; i < promises.Length; i++)
                {
                    promises[i] = assetManager.LoadAssetBundle(bundleNamesToLoad[i]);
                }

                Promise<AssetBundle>.All(promises).
                        Then(delegate (IEnumerable<AssetBundle> assetBundles)
                        {
                            DebugOverlay.Log("Done loading necessary bundles.",true,1);
                            
                           // The record loads run one after another, because each Then returns the
                           // next promise; the first rejection skips the rest and the scene
                           // switch. This chain is not returned from the outer callback, so its
                           // errors never reach the outer Catch and need their own.
                           Game.instance.LoadStoreRecords().
                                      Then(delegate () {
                                          return Game.instance.LoadAlbumRecords();
                                      }).
                                      Then(delegate () {
                                          return Game.instance.LoadTrinketRecords();
                                      }).
                                      Then(delegate () {
                                          return Game.instance.LoadChefsRecord();
                                      }).
                                      Then(delegate () {
                                          return Game.instance.LoadIngredientRecord();
                                      }).
                                      Then(delegate () {
                                          return Game.instance.LoadRecipeRecord();
                                      }).
                                      Then(delegate () {
                                          return Game.instance.LoadPostcardRecord();
                                      }).
                                        Then(delegate () {
                                            return tutorialManager.LoadTutorials();
                                        }).
                                      Then(delegate () {
                                          SceneSwitcher.SwitchToBaseScene(null, true);
                                      }).
                                      Catch(delegate (Exception exception) {
                                          DebugOverlay.LogError(exception.ToString(), true);
                                          Game.instance.loadingOverlay.Hide();
                                      });
                        }).
                        Catch(delegate(Exception exception)
                        {
                            DebugOverlay.LogError(exception.ToString(), true);
                            Game.instance.loadingOverlay.Hide();
                        });
            }
            else
            {
                SceneManager.UnloadScene("OptionsScene");
            }
        }

        /// <summary>
        /// All the clearing is done by Player.ClearAllSaves; nothing on this screen is refreshed
        /// afterwards.
        /// </summary>
        public void OnClearSavesButtonClicked()
        {
            Player player = Game.GetComponent<Player>();
            player.ClearAllSaves();
        }

        /// <summary>
        /// ON and OFF are fixed strings, not localized text. Call this after any change to
        /// isSoundOn, because the label is read only here.
        /// </summary>
        void UpdateButton()
        {
            TMP_Text text = soundButton.GetComponentInChildren<TMP_Text>();
            Player player = Game.GetComponent<Player>();

            if (player.gameOptions.isSoundOn)
            {
                text.text = "ON";
            }
            else
            {
                text.text = "OFF";
            }
        }
    }
}
