using System;
using UnityEngine;
using UnityEngine.Events;
using RSG;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
    /// <summary>
    /// The boot object, kept across scene loads. It carries the game's managers as components and
    /// holds the global config and the record sets that every scene reads. Each record loader
    /// reads its file from pre_setup_bundle into a new record set, localizes the fields shown to
    /// the player in the current language, and only then replaces the held set, so calling it
    /// again after a language change retranslates.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public static Game instance;

        // The overlay shown while scenes and bundles load; SetupLoadingOverlay creates it from
        // this prefab once localization is ready.
        public LoadingOverlay loadingOverlayPrefab;

        [NonSerialized]
        public LoadingOverlay loadingOverlay;

        [NonSerialized]
        public GlobalConfig globalConfig;

        public JsonRecord<FameLevel> fameLevelRecords;
        public JsonRecord<Album> albumRecords;
        public JsonRecord<Trinket> trinketRecords;
        public JsonRecord<StoreItem> storeRecords;
        public JsonRecord<Chef> chefRecords;
        // The three below stay null until the base scene first asks for them.
        public JsonRecord<Ingredient> ingredientJsonRecords;
        public JsonRecord<Recipe> recipeJsonRecords;
        public JsonRecord<Postcard> postcardJsonRecords;

        void Awake()
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// The component of type T on the Game object.
        /// </summary>
        public new static T GetComponent<T>()
        {
            return instance.gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Today, moved by DebugConfig.dayOffset days so daily features can be tried out.
        /// </summary>
        public static DateTime GetCurrentDate()
        {
            return DateTime.Now.AddDays(GetComponent<DebugConfig>().dayOffset);
        }

        /// <summary>
        /// Creates the loading overlay, kept across scene loads and hidden until a scene switch
        /// shows it. Called once at the end of boot, after the language is set, because Show
        /// localizes the overlay's label.
        /// </summary>
        public void SetupLoadingOverlay()
        {
            loadingOverlay = Instantiate(loadingOverlayPrefab);
            loadingOverlay.name = "LoadingOverlay";
            DontDestroyOnLoad(loadingOverlay.gameObject);
            loadingOverlay.Hide();

            DebugOverlay.Log("Game: Loading overlay set up.", true, 2);
        }

        public void LoadGlobalConfig(TextAsset textAsset)
        {
            globalConfig = JsonUtility.FromJson<GlobalConfig>(textAsset.text);

            DebugOverlay.Log("Game: Global config loaded.", true, 2);
        }

        /// <summary>
        /// Loads the player's save into the Player component, then calls toCallOnDone. A missing
        /// or unreadable save still calls back.
        /// </summary>
        public void SetupPlayer(UnityAction toCallOnDone)
        {
            Player.Load(GetComponent<Player>(), toCallOnDone);
        }

        /// <summary>
        /// Deletes the local save files, then starts the running game over as a new player. The
        /// cloud copies are cleared by the caller.
        /// </summary>
        public void ClearSaves()
        {
            SaveManager.ClearSave(SaveList.PLAYER.ToString());
            SaveManager.ClearSave(SaveList.QUIZZES.ToString());

            DebugOverlay.Log("Game: Local saves cleared.", true, 1);

            // The confirmation popup's OK ends here; its callback replaced the popup's own close.
            SceneManager.UnloadScene("NotificationScene");

            // The live Player is loaded from an empty save, so none of the old progress can be
            // saved back, and is then set up as on a first run before the base is built again.
            Player player = GetComponent<Player>();
            SaveManager.GetFieldsToCopy<PlayerSave>().Match(
                fields => SaveManager.CopyFields(new PlayerSave(), player, fields),
                () => DebugOverlay.LogError("Game: Could not get the fields of PlayerSave."));
            player.HandleNullFields();
            player.Initialize(storeRecords);
            SceneSwitcher.SwitchToBaseScene(null, true);
        }

        #region Records

        /// <summary>
        /// Fame level ids are the level numbers "1", "2", … in ascending famePointsMin order;
        /// nothing in them is localized.
        /// </summary>
        public IPromise LoadFameLevelsRecord(AssetBundleManager assetManager)
        {
            JsonRecord<FameLevel> records = new JsonRecord<FameLevel>();

            return records.LoadAllRecordsFromFile(BundleType.PRE_SETUP_BUNDLE, "fame_levels", assetManager, true)
                .Then(() =>
                {
                    fameLevelRecords = records;
                });
        }

        public IPromise LoadAlbumRecords()
        {
            JsonRecord<Album> records = new JsonRecord<Album>();
            string[] localizedFields = { "aspFlavorTalk1", "aspFlavorTalk2", "aspFlavorTalk3" };

            return LoadAndLocalizeRecords(records, "album", localizedFields)
                .Then(() =>
                {
                    albumRecords = records;
                });
        }

        public IPromise LoadTrinketRecords()
        {
            JsonRecord<Trinket> records = new JsonRecord<Trinket>();
            string[] localizedFields = { "description" };

            return LoadAndLocalizeRecords(records, "trinkets", localizedFields)
                .Then(() =>
                {
                    trinketRecords = records;
                });
        }

        public IPromise LoadStoreRecords()
        {
            JsonRecord<StoreItem> records = new JsonRecord<StoreItem>();
            string[] localizedFields = { "name", "description" };

            return LoadAndLocalizeRecords(records, "store", localizedFields)
                .Then(() =>
                {
                    storeRecords = records;
                });
        }

        public IPromise LoadChefsRecord()
        {
            JsonRecord<Chef> records = new JsonRecord<Chef>();
            string[] localizedFields = { "name", "title", "biography" };

            return LoadAndLocalizeRecords(records, "chefs", localizedFields)
                .Then(() =>
                {
                    chefRecords = records;
                });
        }

        public IPromise LoadIngredientRecord()
        {
            JsonRecord<Ingredient> records = new JsonRecord<Ingredient>();
            string[] localizedFields = { "name", "description" };

            return LoadAndLocalizeRecords(records, "ingredients", localizedFields)
                .Then(() =>
                {
                    ingredientJsonRecords = records;
                });
        }

        public IPromise LoadRecipeRecord()
        {
            JsonRecord<Recipe> records = new JsonRecord<Recipe>();
            string[] localizedFields = { "recipeName", "descriptiveName", "description" };

            return LoadAndLocalizeRecords(records, "recipes", localizedFields)
                .Then(() =>
                {
                    recipeJsonRecords = records;
                });
        }

        public IPromise LoadPostcardRecord()
        {
            JsonRecord<Postcard> records = new JsonRecord<Postcard>();
            string[] localizedFields = { "name", "country" };

            return LoadAndLocalizeRecords(records, "postcards", localizedFields)
                .Then(() =>
                {
                    postcardJsonRecords = records;
                });
        }

        /// <summary>
        /// Loads every record of the file into records, then replaces the named fields (keys into
        /// localized_strings) with their text in the current language. Rejects if either step
        /// fails.
        /// </summary>
        private IPromise LoadAndLocalizeRecords<T>(JsonRecord<T> records, string jsonFileName, string[] localizedFields)
        {
            Promise promise = new Promise();
            AssetBundleManager assetManager = GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = GetComponent<LocalizationManager>();

            records.LoadAllRecordsFromFile(BundleType.PRE_SETUP_BUNDLE, jsonFileName, assetManager, true)
                .Then(() =>
                {
                    return localizationManager.LocalizeRecords<T>(records, localizedFields, assetManager);
                })
                .Then(() =>
                {
                    DebugOverlay.Log("Game: Loaded the records of " + jsonFileName + ".", true, 2);
                    promise.Resolve();
                })
                .Catch((Exception exception) =>
                {
                    Debug.LogError("Game: Could not load the records of " + jsonFileName + ". " + exception);
                    promise.Reject(exception);
                });

            return promise;
        }

        #endregion
    }
}
