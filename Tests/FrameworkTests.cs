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

			var file = SimpleJSON.JSON.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "pre_setup_bundle", "recipes.json")));
			Assert.That(recipes.GetLoadedRecordKeys(), Is.EqualTo(file.Keys));
			Recipe bruschetta = null;
			recipes.GetRecordById("bruschetta").MatchSome(recipe => bruschetta = recipe);
			Assert.That(new[] { bruschetta.id, bruschetta.geography, bruschetta.ingredient1 }, Is.EqualTo(new[] { "bruschetta", "italian", "tomato" }));

			Exception error = null;
			new JsonRecord<Recipe>().LoadAllRecordsFromFile(BundleType.PRE_SETUP_BUNDLE, "drinks", assetManager).Catch(e => error = e);
			StandIn.RunSeconds(0.5f);
			Assert.That(error, Is.Not.Null);

			// The parsed file is kept: after the bundle is gone, the records come back from it at once.
			assetManager.UnloadAssetBundle(BundleType.PRE_SETUP_BUNDLE, true);
			recipes.Dispose();
			bool reloaded = false;
			recipes.LoadRecordsFromFile(new[] { "bruschetta", "sushi" }, BundleType.PRE_SETUP_BUNDLE, "recipes", assetManager).Then(() => reloaded = true);
			Assert.That(reloaded, Is.True);
			Assert.That(recipes.GetLoadedRecordKeys(), Is.EqualTo(new[] { "bruschetta" }), "an id the file lacks is skipped");
		}

		[Test]
		public void AnUnreadableSaveFileGivesWayToTheCloudCopy()
		{
			Player player = TestWorld.Boot();
			player.currentGemCount = 42;
			Player.Save(player, true);
			File.WriteAllText(Path.Combine(TestWorld.saveFolder, "player.mck"), "not a save");

			TestWorld.Reset(true);
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "BaseScene");
			Assert.That(Game.GetComponent<Player>().currentGemCount, Is.EqualTo(42));
		}
	}
}
