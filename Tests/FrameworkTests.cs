/*
 * NUnit tests of the framework pieces below the scenes: JSON records, localization, the asset
 * bundle cache and the input manager, plus one save-file case. Most tests reset TestWorld and
 * create a Game object holding only the managers under test. They then chain the promise-style
 * Then and Catch calls and run frames with RunUntil or RunSeconds until the chain has settled.
 */
using System;
using System.IO;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class FrameworkTests
	{
		[Test]
		public void JsonRecordLoadsEveryRecordWithItsIdKeepsTheParsedFileAndRejectsAMissingFile()
		{
			TestWorld.Reset();
			var assetManager = StandIn.CreateSceneObject("Game", typeof(AssetBundleManager)).GetComponent<AssetBundleManager>();
			var recipes = new JsonRecord<Recipe>();
			bool loaded = false;
			assetManager.LoadAssetBundle(BundleType.PRE_SETUP_BUNDLE)
				.Then(bundle => recipes.LoadAllRecordsFromFile(BundleType.PRE_SETUP_BUNDLE, "recipes", assetManager))
				.Then(() => loaded = true);
			TestWorld.RunUntil(() => loaded);

			// The expected keys come straight from the streaming-assets file, so each record in it
			// must load under its own key.
			var file = SimpleJSON.JSON.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "pre_setup_bundle", "recipes.json")));
			Assert.That(recipes.GetLoadedRecordKeys(), Is.EqualTo(file.Keys));
			Recipe bruschetta = null;
			recipes.GetRecordById("bruschetta").MatchSome(recipe => bruschetta = recipe);
			Assert.That(new[] { bruschetta.id, bruschetta.geography, bruschetta.ingredient1 }, Is.EqualTo(new[] { "bruschetta", "italian", "tomato" }));

			Exception error = null;
			// There is no drinks file, so this chain must reject within half a second.
			new JsonRecord<Recipe>().LoadAllRecordsFromFile(BundleType.PRE_SETUP_BUNDLE, "drinks", assetManager).Catch(e => error = e);
			StandIn.RunSeconds(0.5f);
			Assert.That(error, Is.Not.Null);

			// The parsed file is kept: after the bundle is gone, the records come back from it at once.
			assetManager.UnloadAssetBundle(BundleType.PRE_SETUP_BUNDLE, true);
			recipes.Dispose();
			bool reloaded = false;
			// reloaded is checked without running a frame, so the records must come from the
			// parsed file kept in memory; sushi, absent from the file, is skipped.
			recipes.LoadRecordsFromFile(new[] { "bruschetta", "sushi" }, BundleType.PRE_SETUP_BUNDLE, "recipes", assetManager).Then(() => reloaded = true);
			Assert.That(reloaded, Is.True);
			Assert.That(recipes.GetLoadedRecordKeys(), Is.EqualTo(new[] { "bruschetta" }), "an id the file lacks is skipped");
		}

		[Test]
		public void TwoLoadsOfTheSameFileInFlightBothLoadTheirRecords()
		{
			TestWorld.Reset();
			var assetManager = StandIn.CreateSceneObject("Game", typeof(AssetBundleManager)).GetComponent<AssetBundleManager>();
			var recipes = new JsonRecord<Recipe>();
			int loaded = 0;
			assetManager.LoadAssetBundle(BundleType.PRE_SETUP_BUNDLE).Then(bundle =>
			{
				// Both loads start from the same callback, before either has finished; each must
				// still resolve with its record.
				recipes.LoadRecordFromFile("bruschetta", BundleType.PRE_SETUP_BUNDLE, "recipes", assetManager).Then(() => loaded++);
				recipes.LoadRecordFromFile("garlic_shrimp", BundleType.PRE_SETUP_BUNDLE, "recipes", assetManager).Then(() => loaded++);
			});
			TestWorld.RunUntil(() => loaded == 2, 2f);
			Assert.That(recipes.GetLoadedRecordKeys(), Is.EquivalentTo(new[] { "bruschetta", "garlic_shrimp" }));
		}

		[Test]
		public void LocalizingRecordsRejectsWhenTheLocalizedStringsCannotBeFetched()
		{
			TestWorld.Reset();
			var game = StandIn.CreateSceneObject("Game", typeof(AssetBundleManager), typeof(LocalizationManager));
			var assetManager = game.GetComponent<AssetBundleManager>();
			var recipes = new JsonRecord<Recipe>();
			Exception error = null;
			using(TestWorld.Without("pre_setup_bundle/localized_strings.json"))
			{
				assetManager.LoadAssetBundle(BundleType.PRE_SETUP_BUNDLE)
					.Then(bundle => recipes.LoadAllRecordsFromFile(BundleType.PRE_SETUP_BUNDLE, "recipes", assetManager))
					.Then(() => game.GetComponent<LocalizationManager>().LocalizeRecords(recipes, new[] { "recipeName" }, assetManager))
					.Catch(e => error = e);
				// With the localized strings hidden, the chain's Catch must run within two
				// seconds.
				TestWorld.RunUntil(() => error != null, 2f);
			}
		}

		struct Dish
		{
			public string name;
			public string description;
			public int price;
		}

		[Test]
		public void LocalizingAStructKeepsTheFieldsThatHaveNoLocalizedString()
		{
			var strings = SimpleJSON.JSON.Parse("{\"DISH_SOUP\": {\"enUS\": \"Soup\"}}");
			var dish = new Dish { name = "DISH_SOUP", description = "", price = 3 };
			// Dish is a struct, so the localized copy is returned and assigned back; description,
			// empty and with no entry, and price, not listed, keep their values.
			dish = JsonUtils.ReplaceWithLocalizedStrings(dish, new[] { "name", "description" }, strings, new[] { "enUS" });
			Assert.That(new object[] { dish.name, dish.description, dish.price }, Is.EqualTo(new object[] { "Soup", "", 3 }));
		}

		[Test]
		public void TheAssetCacheTellsTypesApartAndForgetsUnloadedAssets()
		{
			TestWorld.Reset();
			var assetManager = StandIn.CreateSceneObject("Game", typeof(AssetBundleManager)).GetComponent<AssetBundleManager>();
			Assert.That(Fetch<Sprite>(assetManager, "trinkets_bundle", "trinket_antoine_whisk") != null, Is.True);
			// The same asset name is fetched as two types, and the AudioClip fetch must find an
			// asset of its own type.
			Assert.That(Fetch<AudioClip>(assetManager, "trinkets_bundle", "trinket_antoine_whisk") != null, Is.True, "not the cached sprite");

			// An uppercase asset name: unloading the bundle with its objects drops it from the cache.
			Assert.That(Fetch<Spine.Unity.SkeletonDataAsset>(assetManager, "chef_spine_mei_bundle", "mei_SkeletonData") != null, Is.True);
			assetManager.UnloadAssetBundle("chef_spine_mei_bundle", true);
			// Unloading with its objects must drop the cache entry, so this fetch loads the bundle
			// again.
			Assert.That(Fetch<Spine.Unity.SkeletonDataAsset>(assetManager, "chef_spine_mei_bundle", "mei_SkeletonData") != null, Is.True, "not the destroyed one");

			assetManager.UnloadAllAssetBundles();
			Assert.That(Fetch<Sprite>(assetManager, "trinkets_bundle", "trinket_antoine_whisk") != null, Is.True, "from the bundle loaded anew");
		}

		/// <summary>Loads the bundle (if not loaded) and fetches the asset with caching on; null if either fails.</summary>
		static T Fetch<T>(AssetBundleManager assetManager, string bundleName, string assetName) where T : UnityEngine.Object
		{
			T fetched = null;
			bool done = false;
			assetManager.LoadAssetBundle(bundleName).Then(bundle => assetManager.FetchAsset<T>(bundleName, assetName))
				.Then(asset => fetched = asset).Catch(e => { }).Then(() => done = true);
			TestWorld.RunUntil(() => done, 2f);
			return fetched;
		}

		[Test]
		public void TheFirstTouchAfterStartIsMeasuredFromItsPress()
		{
			TestWorld.Reset();
			var input = StandIn.CreateSceneObject("Game", typeof(InputManager)).GetComponent<InputManager>();
			bool pressed = false;
			input.onFirstTouchPressed += () => pressed = true;
			StandIn.RunSeconds(2f);
			// The Input stand-in gives no touches; the touch handlers are called as Update calls them.
			Touch(input, "OnPressed", new Vector2(100f, 100f));
			// Pressed at (100, 100) two seconds after start and released 0.5 s later at (100,
			// 103): the touch lasted 0.5 s and moved 3 units.
			StandIn.RunSeconds(0.5f);
			Touch(input, "OnReleased", new Vector2(100f, 103f));
			Assert.That(pressed, Is.True);
			Assert.That(new[] { input.durationOfLastTouch, input.distanceOfLastTouch }, Is.EqualTo(new[] { 0.5f, 3f }).Within(0.01f));
		}

		static void Touch(InputManager input, string handler, Vector2 position)
		{
			// The handlers are non-public instance methods taking a Vector2 position, so they are
			// reached by reflection.
			typeof(InputManager).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(input, new object[] { position });
		}

		[Test]
		public void AnUnreadableSaveFileGivesWayToTheCloudCopy()
		{
			Player player = TestWorld.Boot();
			player.currentGemCount = 42;
			Player.Save(player, true);
			// The local save is overwritten with text that cannot be read; the next boot must take
			// the 42 gems from the cloud copy.
			File.WriteAllText(Path.Combine(TestWorld.saveFolder, "player.mck"), "not a save");

			TestWorld.Reset(true);
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "BaseScene");
			Assert.That(Game.GetComponent<Player>().currentGemCount, Is.EqualTo(42));
		}
	}
}
