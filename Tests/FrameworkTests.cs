using System;
using System.Collections.Generic;
using System.IO;
using ChefWars;
using NUnit.Framework;
using RSG;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class Dish
	{
		public string id;
		public string name;
		public int servings;
	}

	public class Pantry
	{
		public int eggs;
		public List<string> spices;
	}

	[Serializable]
	public struct PantrySave
	{
		public int eggs;
		public List<string> spices;
	}

	public class FrameworkTests
	{
		[SetUp]
		public void SetUp()
		{
			TestWorld.Reset();
			SocialManager.Initialize();
			SocialManager.Authenticate(isConnected => { });
		}

		static AssetBundleManager LoadBundle(string bundleName)
		{
			var assetManager = StandIn.CreateSceneObject("Game", typeof(AssetBundleManager)).GetComponent<AssetBundleManager>();
			bool loaded = false;
			assetManager.LoadAssetBundle(bundleName).Then(bundle => { loaded = true; });
			TestWorld.RunUntil(() => loaded, 1f);
			return assetManager;
		}

		[Test]
		public void JsonRecordLoadsEveryRecordWithItsIdAndKeepsTheParsedFile()
		{
			var assetManager = LoadBundle("test_records_bundle");
			var dishes = new JsonRecord<Dish>();
			bool loaded = false;
			dishes.LoadAllRecordsFromFile("test_records_bundle", "dishes", assetManager).Then(() => loaded = true);
			TestWorld.RunUntil(() => loaded, 1f);

			Assert.That(dishes.GetLoadedRecordKeys(), Is.EqualTo(new[] { "paella", "ramen" }));
			Dish ramen = null;
			dishes.GetRecordById("ramen").MatchSome(dish => ramen = dish);
			Assert.That(ramen.id, Is.EqualTo("ramen"));
			Assert.That(ramen.servings, Is.EqualTo(1));

			// The parsed file is kept: after the bundle is gone, the records come back from it at once.
			assetManager.UnloadAssetBundle("test_records_bundle", true);
			dishes.Dispose();
			bool reloaded = false;
			dishes.LoadRecordsFromFile(new[] { "paella", "sushi" }, "test_records_bundle", "dishes", assetManager).Then(() => reloaded = true);
			Assert.That(reloaded, Is.True);
			Assert.That(dishes.GetLoadedRecordKeys(), Is.EqualTo(new[] { "paella" }), "an id the file lacks is skipped");
		}

		[Test]
		public void JsonRecordRejectsAFileTheBundleLacks()
		{
			var assetManager = LoadBundle("test_records_bundle");
			Exception error = null;
			new JsonRecord<Dish>().LoadAllRecordsFromFile("test_records_bundle", "drinks", assetManager).Catch(e => error = e);
			StandIn.RunSeconds(0.5f);
			Assert.That(error, Is.Not.Null);
		}

		[Test]
		public void SaveManagerWritesTheSaveStructAndLoadsItBack()
		{
			var pantry = new Pantry { eggs = 6, spices = new List<string> { "saffron" } };
			SaveManager.SaveClassObject<Pantry, PantrySave>("pantry", pantry);
			Assert.That(File.Exists(Path.Combine(TestWorld.saveFolder, "pantry.mck")), Is.True);
			Assert.That(SaveManager.HasExistingSave<PantrySave>("pantry", false), Is.True);

			var loaded = new Pantry();
			SaveManager.LoadClassObjectFromFile<Pantry, PantrySave>("pantry", loaded);
			Assert.That(loaded.eggs, Is.EqualTo(6));
			Assert.That(loaded.spices, Is.EqualTo(new[] { "saffron" }));
		}

		[Test]
		public void TheNewerOfFileAndCloudIsChosen()
		{
			var older = new SaveFile<PantrySave> { dateSaved = new DateTime(2026, 1, 1).ToString(), data = new PantrySave { eggs = 1 } };
			var newer = new SaveFile<PantrySave> { dateSaved = new DateTime(2026, 2, 1).ToString(), data = new PantrySave { eggs = 2 } };
			var none = default(SaveFile<PantrySave>);

			Assert.That(SaveManager.ResolveBetweenFileOrCloud("pantry", older, newer).data.eggs, Is.EqualTo(2));
			Assert.That(SaveManager.ResolveBetweenFileOrCloud("pantry", newer, older).data.eggs, Is.EqualTo(2));
			Assert.That(SaveManager.ResolveBetweenFileOrCloud("pantry", none, older).data.eggs, Is.EqualTo(1));
			Assert.That(SaveManager.ResolveBetweenFileOrCloud("pantry", none, none).dateSaved, Is.Null);
		}

		[Test]
		public void TheCloudCopyCallsBackWithWhatWasSavedOrAnEmptySave()
		{
			var saved = new SaveFile<PantrySave> { dateSaved = DateTime.Now.ToString(), data = new PantrySave { eggs = 12, spices = new List<string> { "cumin" } } };
			CloudSaveManagerAndroid.SaveGameData("pantry", saved);

			SaveFile<PantrySave> loaded = default(SaveFile<PantrySave>);
			SaveFile<PantrySave> missing = saved;
			CloudSaveManagerAndroid.LoadGameData<PantrySave>("pantry", save => loaded = save);
			CloudSaveManagerAndroid.LoadGameData<PantrySave>("larder", save => missing = save);
			StandIn.RunSeconds(0.5f);

			Assert.That(loaded.data.eggs, Is.EqualTo(12));
			Assert.That(loaded.data.spices, Is.EqualTo(new[] { "cumin" }));
			Assert.That(missing.dateSaved, Is.Null);
		}
	}
}
