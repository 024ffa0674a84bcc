/*
 * Provides static calls for switching scenes. Each call shows the loading overlay, packs the
 * arguments the target scene needs into a SceneParameters built from an anonymous object, and
 * hands the scene name plus a set of asset bundles to SceneManager. Most calls use
 * LoadSceneType.PUSH. The quiz list, base, main and quiz scenes use LOAD, and those are also the
 * ones that save the player first or release bundles of the scene being left. Bundle lists are
 * wrapped by CreateBundleLoadingParameter, which ties them to the AssetBundleManager on the Game
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using Wellador;

namespace ChefWars 
{
    public class SceneSwitcher : MonoBehaviour
    {
 
        /// <summary>
        /// The callback travels to the scene inside the parameters; this switch loads no bundles,
        /// so the bundle argument is null.
        /// </summary>
        public static void SwitchToQuestsScene(UnityAction toCallOnSceneClosed) {
            var param = new SceneParameters(new { toCallOnSceneClosed });
            Game.instance.loadingOverlay.Show(false);
            SceneManager.LoadScene("QuestsScene", param, null, LoadSceneType.PUSH);
        }

        public static void SwitchToDailyLoginScene(int currentDayNumber, UnityAction toCallOnSceneClosed) {
            var param = new SceneParameters(new { currentDayNumber, toCallOnSceneClosed });
            Game.instance.loadingOverlay.Show(false);
            SceneManager.LoadScene("DailyLoginScene", param, null, LoadSceneType.PUSH);
        }

        /// <summary>
        /// Saves the player and moves to the quiz list with LOAD, bringing along the ingredient,
        /// chef icon and recipe bundles that scene also needs.
        /// </summary>
        public static void SwitchToQuizListScene() {
            var bundlesToLoad = new string[]{
                    BundleType.QUIZ_LIST_BUNDLE, 
                    BundleType.INGREDIENTS_BUNDLE,
                    BundleType.CHEF_ICONS_BUNDLE,
                    BundleType.RECIPES_BUNDLE
                };
            Game.instance.loadingOverlay.Show(true);

            var topmostSceneName = SceneManager.GetTopmostScene(true);
            var player = Game.GetComponent<Player>();
            string[] bundlesToUnload = null;

            // The base scene's own bundles are released only when it is the topmost scene being
            // left; from anywhere else bundlesToUnload stays null and nothing is unloaded.
            if (topmostSceneName == "BaseScene") {
                // Theme bundles follow a name pattern, so a currentActiveTheme of "forest" gives
                // "base_forest_bundle". SwitchToBaseScene builds the same string, and both must
                // agree for the bundle loaded there to be the one unloaded here.
                var baseBundleThemeString = "base_" + player.currentActiveTheme + "_bundle";
                bundlesToUnload = new string[] {baseBundleThemeString, BundleType.CHEF_POSES_BUNDLE, BundleType.BASE_SCENE_BUNDLE};
            }

            Player.Save(player, true);
            SceneManager.LoadScene("QuizListScene", null, CreateBundleLoadingParameter(bundlesToLoad, bundlesToUnload), LoadSceneType.LOAD);
        }

        /// <summary>
        /// Conversation and tutorial both open TutorialScene with the chef poses bundle. They
        /// differ only in passing chefId and talkId versus tutorialId, and in both the callback
        /// receives a string.
        /// </summary>
        public static void SwitchToConversationScene(string chefId, string talkId, UnityAction<string> toCallOnSequenceEnded) {
            var bundlesToLoad = new string[]{BundleType.CHEF_POSES_BUNDLE};
            var param = new SceneParameters(new { chefId, talkId, toCallOnSequenceEnded });
            Game.instance.loadingOverlay.Show(false);
            SceneManager.LoadScene("TutorialScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        public static void SwitchToTutorialScene(string tutorialId, UnityAction<string> toCallOnSequenceEnded) {
            var bundlesToLoad = new string[]{BundleType.CHEF_POSES_BUNDLE};
            var param = new SceneParameters(new { tutorialId, toCallOnSequenceEnded });
            Game.instance.loadingOverlay.Show(false);
            SceneManager.LoadScene("TutorialScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        /// <summary>
        /// The store loads the default, forest and kindergarten base bundles together, not only the
        /// active theme's one.
        /// </summary>
        public static void SwitchToItemStoreScene() {
            var bundlesToLoad = new string[]{
                    BundleType.STORE_SCENE_BUNDLE,
                    BundleType.BASE_DEFAULT_BUNDLE,
                    BundleType.BASE_FOREST_BUNDLE,
                    BundleType.BASE_KINDERGARTEN_BUNDLE,
                    BundleType.CHEF_POSES_BUNDLE
                };
            Game.instance.loadingOverlay.Show(true);
            SceneManager.LoadScene("ItemStoreScene", null, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        public static void SwitchToOptionsScene() {
            Game.instance.loadingOverlay.Show(false);
            SceneManager.LoadScene("OptionsScene", null, null, LoadSceneType.PUSH);
        }

        /// <summary>
        /// chefToShow defaults to null and is passed to the scene as it is.
        /// </summary>
        public static void SwitchToAlbumScene(string chefToShow = null) {
            var bundlesToLoad = new string[]{
                    BundleType.CHEF_POSES_BUNDLE,
                    BundleType.POSTCARDS_BUNDLE
                };
            Game.instance.loadingOverlay.Show(true);
            var param = new SceneParameters(new { chefToShow });
            SceneManager.LoadScene("AlbumScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }
        public static void SwitchToProgressScene() {
            var bundlesToLoad = new string[]{
                    BundleType.TRINKETS_BUNDLE
                };
            Game.instance.loadingOverlay.Show(true);
            SceneManager.LoadScene("ProgressScene", null, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        public static void SwitchToTrinketsScene() {
            var bundlesToLoad = new string[]{
                    BundleType.TRINKETS_BUNDLE
                };
            Game.instance.loadingOverlay.Show(true);
            SceneManager.LoadScene("TrinketsScene", null, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        /// <summary>
        /// Unlike the other switches, this goes through SceneManager.QueueScene rather than
        /// LoadScene. Every optional argument is packed into the parameters, so a gainedFame of 0,
        /// playConfetti false and a null callback are passed as well.
        /// </summary>
        public static void ShowPostcardScene(PlayerPostcard postcard, Sprite sprite, Sprite borderSprite, string chefId, int gainedFame=0, bool playConfetti=false, UnityAction toCallOnSequenceEnded = null, bool isCalledFromMailbox = false)
        {
            var bundlesToLoad = new string[]{
                    BundleType.CHEF_POSES_BUNDLE,
                    BundleType.POSTCARDS_BUNDLE,
                    BundleType.TRINKETS_BUNDLE
                };
            var param = new SceneParameters(new { postcard, sprite, borderSprite, chefId, gainedFame, playConfetti, toCallOnSequenceEnded, isCalledFromMailbox });
            Game.instance.loadingOverlay.Show(false);
            SceneManager.QueueScene("PostcardScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        /// <summary>
        /// The anonymous object names its members toCallOnChosenChef and selectedChef, so the
        /// parameters carry those names without the t prefix of the arguments.
        /// </summary>
        public static void SwitchToChefPackingScene(UnityAction<PackedItem> tToCallOnChosenChef, PackedItem tSelectedChef = null) {
            Game.instance.loadingOverlay.Show(true);
            var bundlesToLoad = new string[] {
                    BundleType.CHEF_ICONS_BUNDLE,
                    BundleType.CHEF_POSES_BUNDLE
                };
            var param = new SceneParameters(new { toCallOnChosenChef = tToCallOnChosenChef, selectedChef = tSelectedChef });
            SceneManager.LoadScene("ChefPackingScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        /// <summary>
        /// Builds the full base bundle set: the active theme's bundle, the shared base bundles and
        /// one spine bundle per unlocked chef. It then saves the player and replaces the current
        /// scene with LOAD.
        /// </summary>
        public static void SwitchToBaseScene(string departingChef = null, bool showLoadingOverlay = true) {
            var player = Game.GetComponent<Player>();
            var baseBundleThemeString = "base_" + player.currentActiveTheme + "_bundle";
            var bundlesToLoad = new List<string>(new string[] {
                    baseBundleThemeString,
                    BundleType.CHEF_ICONS_BUNDLE,
                    BundleType.BASE_SCENE_BUNDLE,
                    BundleType.RECIPES_BUNDLE,
                    BundleType.INGREDIENTS_BUNDLE,
                    BundleType.POSTCARDS_BUNDLE,
                    BundleType.TRINKETS_BUNDLE
                });

            // Chef bundle names embed the equipped skin unless it is "default". Chef "x" wearing
            // skin "red" needs "chef_spine_x_red_bundle", while with no skin it needs
            // "chef_spine_x_bundle", so equipping a different skin changes which bundle is loaded
            // here.
            foreach (var chefId in player.unlockedChefs) {
                var chefAssetName = "chef_spine_" + chefId;
                var chefEquippedSkin = SkinManager.GetEquippedSkinForChef(chefId);
                if (chefEquippedSkin != "default") {
                    chefAssetName += "_" + chefEquippedSkin;
                }
                chefAssetName += "_bundle";
                bundlesToLoad.Add(chefAssetName);
            }

            // The music bundle is requested only while BGMManager reports that it is not set up.
            if (!BGMManager.isSetup) {
                bundlesToLoad.Add(BundleType.AUDIO_BGM_BUNDLE);
            }

            var param = new SceneParameters(new { departingChef });

            // Callers can pass false to skip showing the overlay here.
            if (showLoadingOverlay) {
                Game.instance.loadingOverlay.Show(true);
            }

            var topmostSceneName = SceneManager.GetTopmostScene(true);

            string[] bundlesToUnload = null;

            Player.Save(player, true);

            // The quiz-side bundles are listed for unloading on every call, whichever scene is
            // being left.
            bundlesToUnload = new string[] {
                BundleType.QUIZ_SCENE_BUNDLE,
                BundleType.QUIZ_LIST_BUNDLE,
                BundleType.DISHES_BUNDLE,
                BundleType.QUIZ_TRIVIA_BUNDLE
            };

            SceneManager.LoadScene("BaseScene", param, CreateBundleLoadingParameter(bundlesToLoad.ToArray(), bundlesToUnload), LoadSceneType.LOAD);
        }

        /// <summary>
        /// Recipe records, optional preselected ingredients and an optional close callback go to
        /// the scene; only the recipes bundle is loaded.
        /// </summary>
        public static void SwitchToInventionScene(JsonRecord<Recipe> recipeJsonRecords, List<string> preselectedIngredients = null, UnityAction toCallOnSceneClosed=null) {
            var bundlesToLoad = new string[]{BundleType.RECIPES_BUNDLE};
            var param = new SceneParameters(new { recipeJsonRecords, preselectedIngredients, toCallOnSceneClosed });
            Game.instance.loadingOverlay.Show(false);
            SceneManager.LoadScene("InventionScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        public static void SwitchToIngredientsScene(JsonRecord<Ingredient> ingredientJsonRecords) {
            var param = new SceneParameters(new { ingredientJsonRecords });
            Game.instance.loadingOverlay.Show(true);
            SceneManager.LoadScene("IngredientsScene", param, null, LoadSceneType.PUSH);
        }

        /// <summary>
        /// As in the chef packing switch, the anonymous members drop the t prefix:
        /// isFromTravelModule, toCallOnSceneClosed and selectedRecipes.
        /// </summary>
        public static void SwitchToRecipesScene(bool tIsFromTravelModule, UnityAction<PackedItem[]> tToCallOnSceneClosed=null, PackedItem[] tSelectedRecipes=null)
        {
            var bundlesToLoad = new string[]{BundleType.RECIPES_BUNDLE};
            var param = new SceneParameters(new { isFromTravelModule = tIsFromTravelModule, toCallOnSceneClosed = tToCallOnSceneClosed, selectedRecipes = tSelectedRecipes });
            Game.instance.loadingOverlay.Show(true);
            SceneManager.LoadScene("RecipesScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.PUSH);
        }

        public static void SwitchToPackingScene(UnityAction toCallOnSceneClosed)
        {
            Game.instance.loadingOverlay.Show(false);
            var param = new SceneParameters(new { toCallOnSceneClosed });
            SceneManager.LoadScene("PackingScene", param, null, LoadSceneType.PUSH);
        }

        /// <summary>
        /// Returns to the main scene with LOAD and no bundle list, then releases the quiz list,
        /// chef icon and ingredient bundles once loading finishes.
        /// </summary>
        public static void SwitchToMainScene()
        {
            var assetManager = Game.GetComponent<AssetBundleManager>();

            // The handler is declared before it is assigned so the lambda can refer to itself and
            // unsubscribe after its first run. Without that, it would unload these bundles again
            // on every later scene load.
            Action onFinishedLoadingScene = null;
            onFinishedLoadingScene = () =>
            {
                // Unload unnecessary assets
                var unloadAssets = new string[]{
                    BundleType.QUIZ_LIST_BUNDLE,
                    BundleType.CHEF_ICONS_BUNDLE,
                    BundleType.INGREDIENTS_BUNDLE,
                };

                foreach (var asset in unloadAssets)
                {
                    assetManager.UnloadAssetBundle(asset, true);
                }

                SceneManager.onFinishedLoadingScene -= onFinishedLoadingScene;
            };

            Game.instance.loadingOverlay.Show(true);
            // Subscribing before LoadScene puts the handler in place for this load's finished
            // event.
            SceneManager.onFinishedLoadingScene += onFinishedLoadingScene;
            SceneManager.LoadScene("MainScene", null, null, LoadSceneType.LOAD);
        }

        /// <summary>
        /// currentQuizType picks the bundles and the quiz type. "trivia" loads the trivia bundle
        /// and "ingredient" loads the ingredients bundle. Any other value, including null, falls to
        /// DISH, which loads both the dishes and ingredients bundles.
        /// </summary>
        public static void SwitchToQuizScene(QuizSet quizSet, string quizNumberId, string currentQuizType) {
            var assetManager = Game.GetComponent<AssetBundleManager>();
            Game.instance.loadingOverlay.Show(true);

            string[] bundlesToLoad = null;
            // Every branch below overwrites this initial value.
            var quizType = QuizType.TRIVIA;

            if (currentQuizType == "trivia") {
                bundlesToLoad = new string[] {
                    BundleType.QUIZ_SCENE_BUNDLE,
                    BundleType.QUIZ_TRIVIA_BUNDLE,
                    BundleType.CHEF_ICONS_BUNDLE
                };
                quizType = QuizType.TRIVIA;
            }
            else if (currentQuizType == "ingredient") {
                bundlesToLoad = new string[] {
                    BundleType.QUIZ_SCENE_BUNDLE,
                    BundleType.INGREDIENTS_BUNDLE,
                    BundleType.CHEF_ICONS_BUNDLE
                };
                quizType = QuizType.INGREDIENT;
            }
            else {
                bundlesToLoad = new string[] {
                    BundleType.QUIZ_SCENE_BUNDLE, 
                    BundleType.DISHES_BUNDLE, 
                    BundleType.INGREDIENTS_BUNDLE,
                    BundleType.CHEF_ICONS_BUNDLE
                };
                quizType = QuizType.DISH;
            }

            var param = new SceneParameters(new { quizNumberId, quizType, quizSet });
            var player = Game.GetComponent<Player>();
            Player.Save(player, true);
            SceneManager.LoadScene("QuizScene", param, CreateBundleLoadingParameter(bundlesToLoad), LoadSceneType.LOAD);

            // After the quiz scene finishes loading, the quiz list bundle is released once and the
            // handler removes itself, using the same self-referencing pattern as
            // SwitchToMainScene.
            Action onFinishedLoadingScene = null;
            onFinishedLoadingScene = () => 
            {
                assetManager.UnloadAssetBundle(BundleType.QUIZ_LIST_BUNDLE, true);
                SceneManager.onFinishedLoadingScene -= onFinishedLoadingScene;
            };
            SceneManager.onFinishedLoadingScene += onFinishedLoadingScene;
        }

        /// <summary>
        /// Pairs the load list and the optional unload list with the AssetBundleManager found on
        /// Game.instance's GameObject; a null unload list is passed through unchanged.
        /// </summary>
        static BundleLoadingParameters CreateBundleLoadingParameter(string[] bundlesToLoad, string[] bundlesToUnload = null)
        {
            return new BundleLoadingParameters(bundlesToLoad, Game.instance.gameObject.GetComponent<AssetBundleManager>(), bundlesToUnload);
        }
	};
};
