using System;
using UnityEngine;
using Wellador;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using RSG;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class MainScene : MonoBehaviour
    {
        public GameObject frontCanvas;
        public TMP_Text loadingLabel;
        public TMP_Text buildLabel;

        private static bool _hasFinishedPreSetup = false;

        private void Awake()
        {
            // wellador
            DebugOverlay.SetVerbosityLevel(1);
            TouchScreenKeyboard.hideInput = true;
            SocialManager.Initialize();

            GameAnalyticsSDK.GameAnalytics.Initialize();

            CloudSaveManagerIOS.Initialize();

            // start here
            DebugOverlay.Log("MainScene: Awake.", true, 1);

            // connect then start pre-setup
            SocialManager.Authenticate(StartPreSetup);
        }

        private void Start()
        {
            buildLabel.text = "v." + Application.version;
        }

        void StartPreSetup(bool isConnected)
        {
            if (!_hasFinishedPreSetup)
            {
                bool hasExistingSave = false;
                
                AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
                assetManager.UnloadAllAssetBundles();

                Player player = Game.GetComponent<Player>();
                LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();
                
                assetManager.
                    LoadAssetBundle(BundleType.PRE_SETUP_BUNDLE).
                    Then(delegate (AssetBundle assetBundle) 
                    {
                        DebugOverlay.Log("MainScene: Pre Setup Bundle now loaded.", true, 2);
                        return assetManager.FetchAsset<TextAsset>(BundleType.PRE_SETUP_BUNDLE, "localized_strings", true);
                    }).
                    Then(delegate (TextAsset textAsset) {
                        DebugOverlay.Log("MainScene: Fetched localized_strings.", true, 2);
                        return assetManager.FetchAsset<TextAsset>(BundleType.PRE_SETUP_BUNDLE, "global_config");
                    }).
                    Then(delegate (TextAsset textAsset){
                        DebugOverlay.Log("MainScene: Fetched global_config.", true, 2);
                        Game.instance.LoadGlobalConfig(textAsset);
                        return Game.instance.LoadFameLevelsRecord(assetManager);
                    }).  
                    Then(delegate () {
                        DebugOverlay.Log("MainScene: Loaded Global config.", true, 2);

                        DebugOverlay.Log("MainScene: Loaded fame level records.", true, 2);

                        if(SaveManager.HasExistingSave<PlayerSave>(SaveList.PLAYER.ToString()))
                        {
                            hasExistingSave = true;
                        }

                        Promise<TextAsset> promise = new Promise<TextAsset>();

                        Game.instance.SetupPlayer(delegate {
                            assetManager.FetchAsset<TextAsset>(BundleType.PRE_SETUP_BUNDLE, "fonts").Then(delegate (TextAsset tTextAsset) {
                                promise.Resolve(tTextAsset);
                            }).Catch(delegate (Exception exception) {
                                promise.Reject(exception);
                            });
                        });

                        return promise;
                    }).
                    Then(delegate (TextAsset textAsset) {
                        DebugOverlay.Log("MainScene: Loaded font records.", true, 2);
                        localizationManager.Setup(textAsset);
                        
                        if (player.gameOptions.selectedLanguage != null && player.gameOptions.selectedLanguage != string.Empty)
                        {
                            localizationManager.ChangeCurrentLanguage(player.gameOptions.selectedLanguage);
                        }
                        else
                        {
                            if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
                            {
                                if(localizationManager.currentLanguage != "zhCN")
                                {
                                    localizationManager.ChangeCurrentLanguage("zhCN");
                                }
                                else
                                {
                                    localizationManager.SetupFontToUse(localizationManager.currentLanguage);
                                }
                            }
                            else
                            {
                                localizationManager.SetupFontToUse(localizationManager.currentLanguage);
                            }
                        }                        

                        loadingLabel.GetComponent<LocalizableText2>().UpdateText();

                        return assetManager.LoadAssetBundle("common_bundle");
                    }).
                    Then(delegate (AssetBundle assetBundle) {
                        DebugOverlay.Log("MainScene: Loaded common_bundle.", true, 2);
                        return Game.GetComponent<TutorialManager>().LoadTutorials();
                    }).
                    Then(delegate () {
                        DebugOverlay.Log("MainScene: Loaded tutorials.", true, 2);
                        return Game.instance.LoadAlbumRecords();
                    }).
                    Then(delegate () {
                        DebugOverlay.Log("MainScene: Loaded album records.", true, 2);
                        return Game.instance.LoadTrinketRecords();
                    }).
                    Then(delegate () {
                        DebugOverlay.Log("MainScene: Loaded trinket records.", true, 2);
                        return Game.instance.LoadStoreRecords();
                    }).
                    Then(delegate () {
                        DebugOverlay.Log("MainScene: Loaded store records.", true, 2);
                        player.Initialize(Game.instance.storeRecords);
                        return Game.instance.LoadChefsRecord();
                    }).
                    Then(delegate () {
                        DebugOverlay.Log("MainScene: Loaded chef records.", true, 2);
                    }).
                    Then(delegate () {

                        Game.instance.SetupLoadingOverlay();

                        AdsManager adsManager = Game.GetComponent<AdsManager>();
                        adsManager.RequestInterstitial();
                        adsManager.RequestRewardBasedVideo();

                        // after loading, mark frontCanvas as do not destroy on load
                        DontDestroyOnLoad(frontCanvas);

                        DebugOverlay.Log("MainScene: graphicsMemorySize: " + SystemInfo.graphicsMemorySize, true, 2);
                        DebugOverlay.Log("MainScene: sistemMemorySize: " + SystemInfo.systemMemorySize, true, 2);

                         if (SystemInfo.graphicsMemorySize <= 128 || SystemInfo.systemMemorySize <= 512)
                         {
                            ShowIncompatibilityWarning(hasExistingSave);
                         }
                         else
                         {
                            ContinueToBaseScene(hasExistingSave);
                         }
                       
                    }).
                    Catch(delegate (Exception exception) {
                        DebugOverlay.LogError("MainScene: An exception occured!! " + exception.ToString(), true);
                    });
            }
        }

        void ContinueToBaseScene(bool hasExistingSave)
        {
            if (hasExistingSave)
            {
                DebugOverlay.Log("MainScene: Has existing save.", true, 1);
                SceneSwitcher.SwitchToBaseScene(null, false);
                _hasFinishedPreSetup = true;
            }
            else
            {
                DebugOverlay.Log("MainScene: Has no existing save.", true, 1);
                ShowCloudNotice();
            }
        }

        void ShowIncompatibilityWarning(bool hasExistingSave)
        {
            Sprite iconSprite = Resources.Load<Sprite>("Images/options_button");

            NotificationScene.CreateAndShow("WARNING",
                       "Your device does not meet the minimum specs needed to run the game. You can still play but may experience performance issues.",
                        "OK",
                       delegate
                       {
                           SceneManager.UnloadScene("NotificationScene");
                           ContinueToBaseScene(hasExistingSave);
                       },
                       null,
                       null,
                       iconSprite
                    );
        }

        void ShowCloudNotice()
        {
            string sourceString = string.Empty;

            Sprite iconSprite = null;
            string[] ids = new string[] { "UI_CLOUD_NOTICE_HEADER", "UI_CLOUD_NOTICE_MESSAGE_IOS", "UI_OK" };
#if UNITY_ANDROID
            ids = new string[] { "UI_CLOUD_NOTICE_HEADER", "UI_CLOUD_NOTICE_MESSAGE_ANDROID", "UI_OK" };
            sourceString = "Google Play Games";
            iconSprite = Resources.Load<Sprite>("Images/gpg_logo");
#endif
#if UNITY_IOS
            sourceString = "iCloud";
            iconSprite = Resources.Load<Sprite>("Images/cloud-icon");
#endif
            LocalizationVariables[] variables = new LocalizationVariables[]
                                                { null, new LocalizationVariables(sourceString, null, null), null };


            NotificationScene.LocalizeThenCreateAndShow(ids, variables,
                    delegate
                    {
                        SceneManager.UnloadScene("NotificationScene");
                        SceneSwitcher.SwitchToBaseScene(null, false);
                        _hasFinishedPreSetup = true;
                    },
                    null,
                    iconSprite
                );
        }

        public void SwitchToBaseScene()
        {
            if(_hasFinishedPreSetup)
            {
                SceneSwitcher.SwitchToBaseScene(null, true);
            }
        }
    }
}
