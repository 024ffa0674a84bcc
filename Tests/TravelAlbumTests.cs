using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class TravelAlbumTests
	{
		/// <summary>
		/// Boots as the start does, closes the first-run notice and loads the records the base would;
		/// Antoine and Mei are unlocked, with two recipes.
		/// </summary>
		static Player Boot()
		{
			TestWorld.Reset();
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			SceneManager.UnloadScene("NotificationScene");
			bool ready = false;
			Game.GetComponent<AssetBundleManager>().LoadAssetBundle("ingredients_bundle")
				.Then(bundle => Game.instance.LoadIngredientRecord())
				.Then(() => Game.instance.LoadRecipeRecord())
				.Then(() => Game.instance.LoadPostcardRecord())
				.Then(() => ready = true);
			TestWorld.RunUntil(() => ready);
			Player player = Game.GetComponent<Player>();
			player.unlockedChefs.Add("mei");
			player.unlockedRecipes.AddRange(new[] { "bruschetta", "egg_fried_rice" });
			return player;
		}

		static List<T> Live<T>() where T : Component
		{
			return StandIn.AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Component>().OfType<T>()).ToList();
		}

		static string Notice()
		{
			TestWorld.RunUntil(() => Live<NotificationScene>().Count > 0);
			string title = Live<NotificationScene>()[0].titleLabel.text;
			SceneManager.UnloadScene("NotificationScene");
			StandIn.Frame();
			return title;
		}

		static T Open<T>(Action open, Func<bool> ready = null) where T : Component
		{
			open();
			TestWorld.RunUntil(() => Live<T>().Count > 0 && (ready == null || ready()));
			return Live<T>()[0];
		}

		static void Press(string iconName)
		{
			Live<InventoryIcon>().First(icon => icon.name == iconName).OnClicked();
			StandIn.Frame();
		}

		static void PickRecipes(PackingScene packing, params string[] recipeIds)
		{
			RecipesScene recipes = Open<RecipesScene>(packing.OnRecipeButtonsClicked, () => Live<RecipesScene>()[0].nameLabel.text != "");
			foreach(string recipeId in recipeIds)
			{
				Press(recipeId);
			}
			recipes.OnPackButtonClicked();
			StandIn.Frame();
		}

		static ChefPackingScene OpenChefs(PackingScene packing)
		{
			return Open<ChefPackingScene>(packing.OnChefButtonClicked, () => Live<ChefPackingScene>()[0].chefNameLabel.text != "");
		}

		static void PickChef(PackingScene packing, string chefId)
		{
			ChefPackingScene chefs = OpenChefs(packing);
			Press(chefId);
			chefs.OnChooseButtonClicked();
			StandIn.Frame();
		}

		static string Shown(PackedItemButton button)
		{
			return button.recipeImage.gameObject.activeSelf && button.recipeImage.sprite != null ? button.recipeImage.sprite.name : null;
		}

		/// <summary>The dice: Random.value gives these in turn, then 0.5.</summary>
		class Dice : System.Random
		{
			readonly Queue<double> _rolls;
			public Dice(double[] rolls) { _rolls = new Queue<double>(rolls); }
			public override double NextDouble() { return _rolls.Count > 0 ? _rolls.Dequeue() : 0.5; }
		}

		static void Roll(params double[] rolls)
		{
			typeof(UnityEngine.Random).GetField("_random", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Dice(rolls));
		}

		static Postcard Record(string postcardId)
		{
			Postcard postcard = null;
			Game.instance.postcardJsonRecords.GetRecordById(postcardId).MatchSome(record => postcard = record);
			return postcard;
		}

		[Test]
		public void PackingAChefAndTwoRecipesStartsATripWithAGeneratedPostcardAndSavesIt()
		{
			Player player = Boot();
			PackingScene packing = Open<PackingScene>(() => SceneSwitcher.SwitchToPackingScene(null), () => SceneManager.GetTopmostScene(true) == "TutorialScene");
			SceneManager.UnloadScene("TutorialScene");

			packing.OnGoButtonClicked();
			Assert.That(Notice(), Is.EqualTo("No chef packed"));

			PickChef(packing, "mei");
			Assert.That(Shown(packing.chefButton), Is.EqualTo("chef_mei_portrait"));
			packing.OnClearButtonClicked();
			Assert.That(Shown(packing.chefButton), Is.Null);

			PickRecipes(packing, "bruschetta", "egg_fried_rice");
			PickChef(packing, "mei");
			Assert.That(new[] { Shown(packing.recipeButton1), Shown(packing.recipeButton2), Shown(packing.recipeButton3), Shown(packing.chefButton) },
				Is.EqualTo(new[] { "bruschetta", "egg_fried_rice", null, "chef_mei_portrait" }));

			var drawable = TravelManager.GeneratePostcards("mei", new[] { "bruschetta", "egg_fried_rice" }).Select(p => p.postcard.id);
			packing.OnGoButtonClicked();
			string postcardId = player.travelingChefs.Single().postcardId;
			Assert.That(drawable, Does.Contain(postcardId));
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene(true) == "BaseScene");

			TestWorld.Reset(true);
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene(true) == "BaseScene");
			player = Game.GetComponent<Player>();
			Assert.That(player.travelingChefs.Select(t => t.chefId + " " + t.postcardId), Is.EqualTo(new[] { "mei " + postcardId }));
		}

		[Test]
		public void TheTripsPostcardArrivesAtItsTimeAndTheChefComesBack()
		{
			Player player = Boot();
			var trip = new TravelingChef("mei", Record("china_beijing"));
			TravelManager.StartTravel(trip);
			Assert.That(player.GetAvailableChefs(), Is.EqualTo(new[] { "antoine" }));

			trip.timeToSendPostcard = DateTime.Now.AddMinutes(-1);
			trip.timeToEndTravel = DateTime.Now.AddMinutes(60);
			SceneSwitcher.SwitchToBaseScene();
			TestWorld.RunUntil(() => player.receivedPostcards.Count > 0);
			PlayerPostcard postcard = player.receivedPostcards.Single();
			Assert.That(new object[] { postcard.id, postcard.sender, postcard.isOpened, postcard.isAspiration }, Is.EqualTo(new object[] { "china_beijing", "mei", false, true }));
			Assert.That(player.travelingChefs, Is.EqualTo(new[] { trip }), "still away");

			player.CallTravelersHome();
			SceneSwitcher.SwitchToBaseScene();
			TestWorld.RunUntil(() => player.travelingChefs.Count == 0);
			Assert.That(player.GetAvailableChefs(), Is.EquivalentTo(new[] { "antoine", "mei" }));
		}

		[Test]
		public void TheAlbumShowsAChefsReceivedPostcardsGoldForAspirationOnes()
		{
			Player player = Boot();
			foreach(string[] sent in new[] { new[] { "france_lyon", "antoine" }, new[] { "france_paris", "antoine" }, new[] { "china_beijing", "mei" } })
			{
				player.AddPostcard(new PlayerPostcard(Record(sent[0]), sent[1], DateTime.Now));
			}
			TravelManager.StartTravel(new TravelingChef("mei", Record("usa_new_york")));

			AlbumScene album = Open<AlbumScene>(() => SceneSwitcher.SwitchToAlbumScene("antoine"), () => SceneManager.GetTopmostScene(true) == "TutorialScene");
			SceneManager.UnloadScene("TutorialScene");
			Func<Transform, string, string> thumbnail = (container, name) =>
			{
				Transform child = container.Find(name);
				PostcardThumbnail t = child != null && child.gameObject.activeSelf ? child.GetComponent<PostcardThumbnail>() : null;
				return t == null ? null : t.postcardType + " " + t.postcardImage.sprite.name + " " + t.borderImage.sprite.name;
			};
			Assert.That(new[] { album.chefNameLabel.text, album.chefTitleLabel.text, album.chefPoseImage.sprite.name },
				Is.EqualTo(new[] { "Antoine", "The Pastry Poet", "chef_antoine_neutral" }));
			Assert.That(album.arrivalLabel.gameObject.activeSelf, Is.False);
			Assert.That(new[] { thumbnail(album.goldPostcardsContainer, "GoldPostcard0"), thumbnail(album.goldPostcardsContainer, "GoldPostcard1"),
				thumbnail(album.postcardsContainer, "Postcard0"), thumbnail(album.postcardsContainer, "Postcard1") },
				Is.EqualTo(new[] { "GOLD france_lyon border_gold", "GOLD blank border_gold", "NORMAL france_paris border_normal", null }));

			album.OnNextButtonClicked();
			StandIn.Frame();
			Assert.That(new[] { album.chefNameLabel.text, thumbnail(album.goldPostcardsContainer, "GoldPostcard0"), thumbnail(album.postcardsContainer, "Postcard0") },
				Is.EqualTo(new[] { "Mei", "GOLD china_beijing border_gold", null }));
			Assert.That(album.arrivalLabel.text, Does.StartWith("Back in "));
			album.OnPreviousButtonClicked();
			album.OnPreviousButtonClicked();
			Assert.That(album.chefNameLabel.text, Is.EqualTo("Mei"), "wraps");


			// A thumbnail opens its postcard; next and previous step through all received postcards of its kind.
			PostcardScene open = null;
			Func<string> shown = () =>
			{
				TestWorld.RunUntil(() => Live<PostcardScene>().Any(scene => scene != open && scene.postcardNameLabel.text != ""));
				open = Live<PostcardScene>().Last(scene => scene != open);
				return open.postcardImage.sprite.name;
			};
			album.goldPostcardsContainer.Find("GoldPostcard0").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.That(shown(), Is.EqualTo("china_beijing"));
			album.OnNextButtonClicked();
			Assert.That(shown(), Is.EqualTo("france_lyon"), "the next gold one, Antoine's, wrapping");
			album.OnPreviousButtonClicked();
			Assert.That(shown(), Is.EqualTo("china_beijing"));
		}

		[Test]
		public void PostcardRollsGoInOrderAndFallBackToTheLastDrawable()
		{
			Player player = Boot();
			player.finishedTutorials.Add(TutorialId.TRAVEL_FIRST_TIME);
			string[] drawable = TravelManager.GeneratePostcards("antoine", new[] { "bruschetta" }).Select(p => p.postcard.id).ToArray();
			// italy_rome 80, france_lyon 50, belgium_brussels 10 in a hundred, then the two general ones
			// at 0, won on a roll under 50. Each roll is a hundredth of the dice.
			var cases = new[] {
				new { rolls = new[] { 0.79 }, postcard = "italy_rome" },
				new { rolls = new[] { 0.80, 0.49 }, postcard = "france_lyon" },
				new { rolls = new[] { 0.99, 0.99, 0.99, 0.49 }, postcard = drawable[3] },
				new { rolls = new[] { 0.99, 0.99, 0.99, 0.50, 0.99 }, postcard = drawable[4] },
			};
			foreach(var c in cases)
			{
				player.travelingChefs.Clear();
				PackingScene packing = Open<PackingScene>(() => SceneSwitcher.SwitchToPackingScene(null));
				PickRecipes(packing, "bruschetta");
				PickChef(packing, "antoine");
				Roll(c.rolls);
				packing.OnGoButtonClicked();
				Assert.That(player.travelingChefs.Single().postcardId, Is.EqualTo(c.postcard), string.Join(", ", c.rolls));
				TestWorld.RunUntil(() => SceneManager.GetCurrentSceneName() == "BaseScene" && Live<PackingScene>().Count == 0);
			}
		}

		[Test]
		public void TripAndPostcardTimesFollowTheFameTier()
		{
			Boot();
			var config = Game.instance.globalConfig;
			var average = new Dictionary<int, float> { { 5, config.gone5 }, { 10, config.gone10 }, { 20, config.gone20 }, { 50, config.gone50 } };
			foreach(int fame in average.Keys)
			{
				foreach(double dice in new[] { 0.0, 0.999 })
				{
					Roll(dice, dice);
					var trip = new TravelingChef("mei", new Postcard { id = "p", fame = fame });
					double tripMinutes = (trip.timeToEndTravel - trip.timeStartedTravel).TotalMinutes;
					Assert.That(tripMinutes, Is.EqualTo(average[fame] * (0.5 + dice)).Within(0.01), "fame " + fame);
					Assert.That((trip.timeToSendPostcard - trip.timeStartedTravel).TotalMinutes, Is.EqualTo(tripMinutes * (0.5 + dice / 2)).Within(0.01));
				}
			}

			// Unknown fame, or sped up: the trip lasts at least 3 minutes and the postcard takes at least 2.
			Roll(0.0, 0.0);
			var unknown = new TravelingChef("mei", new Postcard { id = "p", fame = 7 });
			Game.GetComponent<DebugConfig>().speedUpTime = true;
			Roll(0.999, 0.999);
			var spedUp = new TravelingChef("mei", new Postcard { id = "p", fame = 50 });
			Assert.That(new[] { unknown.timeToEndTravel, unknown.timeToSendPostcard, spedUp.timeToEndTravel, spedUp.timeToSendPostcard }
				.Select((time, i) => Math.Round((time - (i < 2 ? unknown : spedUp).timeStartedTravel).TotalMinutes, 1)), Is.EqualTo(new[] { 3, 2, 3, 3 }));
		}

		[Test]
		public void ATravellingChefIsNotOfferedAgainAndTheLastOneStaysHome()
		{
			Player player = Boot();
			player.finishedTutorials.Add(TutorialId.TRAVEL_FIRST_TIME);
			TravelManager.StartTravel(new TravelingChef("mei", Record("china_beijing")));
			bool closed = false;
			PackingScene packing = Open<PackingScene>(() => SceneSwitcher.SwitchToPackingScene(() => closed = true));

			ChefPackingScene chefs = OpenChefs(packing);
			Assert.That(Live<InventoryIcon>().Select(icon => icon.name), Is.EqualTo(new[] { "antoine" }), "Mei is away");
			Press("antoine");
			chefs.OnChooseButtonClicked();
			Assert.That(Notice(), Is.EqualTo("Can't travel"));
			Assert.That(Shown(packing.chefButton), Is.Not.EqualTo("chef_antoine_portrait"), "nothing handed back");
			chefs.CloseScene();

			packing.CloseScene();
			StandIn.Frame();
			Assert.That(new[] { closed, Live<PackingScene>().Count > 0 }, Is.EqualTo(new[] { true, false }));
		}
	}
}
