/*
 * Tests packing a chef and recipes for a trip, the timing and drawing of the trip's postcard, the
 * postcard album and which chefs may travel, working through scene components and TravelManager
 * after a seeded boot. Boot here builds on TestWorld.Boot by removing the first notice, loading
 * the records and unlocking mei and two recipes, so the packing and album scenes have data to
 * show. Open, PickRecipes, PickChef and OpenChefs each start a scene, run frames until its labels
 * are filled, then click; Shown and Record read back what a button displays and a postcard record.
 * Several tests compare the drawn postcard with TravelManager.GeneratePostcards, the list of
 * drawable postcards for a chef and recipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class TravelAlbumTests
	{
		/// <summary>
		/// Boots as the start does (Random seeded), closes the first-run notice and loads the records the
		/// base would; Antoine and Mei are unlocked, with two recipes.
		/// </summary>
		static Player Boot(int seed = 1)
		{
			// The seed reaches TestWorld.Reset, so a given seed always produces the same random
			// rolls, which the postcard roll test relies on.
			Player player = TestWorld.Boot(seed);
			SceneManager.UnloadScene("NotificationScene");
			// LoadRecords must run before any Record lookup or packing, since the recipe and
			// postcard records are loaded there.
			TestWorld.LoadRecords();
			player.unlockedChefs.Add("mei");
			player.unlockedRecipes.AddRange(new[] { "bruschetta", "egg_fried_rice" });
			return player;
		}

		/// <summary>
		/// ready is evaluated only after Find succeeds, so it may read fields of the found scene
		/// without a null check.
		/// </summary>
		static T Open<T>(Action open, Func<bool> ready = null) where T : Component
		{
			open();
			TestWorld.RunUntil(() => TestWorld.Find<T>() != null && (ready == null || ready()));
			return TestWorld.Find<T>();
		}

		static void PickRecipes(PackingScene packing, params string[] recipeIds)
		{
			// The recipe scene counts as ready once its name label has text; each id is pressed as
			// an inventory icon, and the pack button hands the choice back to the packing scene.
			RecipesScene recipes = Open<RecipesScene>(packing.OnRecipeButtonsClicked, () => TestWorld.Find<RecipesScene>().nameLabel.text != "");
			foreach(string recipeId in recipeIds)
			{
				TestWorld.PressIcon(recipeId);
			}
			recipes.OnPackButtonClicked();
			StandIn.Frame();
		}

		static ChefPackingScene OpenChefs(PackingScene packing)
		{
			// Ready once the chef name label is filled, which tests then read to see which chef is
			// selected.
			return Open<ChefPackingScene>(packing.OnChefButtonClicked, () => TestWorld.Find<ChefPackingScene>().chefNameLabel.text != "");
		}

		static void PickChef(PackingScene packing, string chefId)
		{
			ChefPackingScene chefs = OpenChefs(packing);
			TestWorld.PressIcon(chefId);
			chefs.OnChooseButtonClicked();
			StandIn.Frame();
		}

		static string Shown(PackedItemButton button)
		{
			// Null when the image is hidden or has no sprite, so an empty slot compares as null in
			// the arrays below.
			return button.recipeImage.gameObject.activeSelf && button.recipeImage.sprite != null ? button.recipeImage.sprite.name : null;
		}

		static Postcard Record(string postcardId)
		{
			Postcard postcard = null;
			// An unknown id leaves postcard null, as MatchSome runs only when the record exists.
			Game.instance.postcardJsonRecords.GetRecordById(postcardId).MatchSome(record => postcard = record);
			return postcard;
		}

		[Test]
		public void PackingAChefAndTwoRecipesStartsATripWithAGeneratedPostcardAndSavesIt()
		{
			Player player = Boot();
			// No close callback is passed; the scene is ready once its first-time tutorial is on
			// top, and that tutorial is unloaded so the clicks reach the packing scene.
			PackingScene packing = Open<PackingScene>(() => SceneSwitcher.SwitchToPackingScene(null), () => SceneManager.GetTopmostScene(true) == "TutorialScene");
			SceneManager.UnloadScene("TutorialScene");

			packing.OnGoButtonClicked();
			// Go with no chef packed is refused by a notice.
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("No chef packed"));

			PickChef(packing, "mei");
			Assert.That(Shown(packing.chefButton), Is.EqualTo("chef_mei_portrait"));
			// Clearing empties the chef slot, so the packing below starts from an empty chef slot.
			packing.OnClearButtonClicked();
			Assert.That(Shown(packing.chefButton), Is.Null);

			PickRecipes(packing, "bruschetta", "egg_fried_rice");
			PickChef(packing, "mei");
			// Two recipes fill slots 1 and 2, slot 3 stays empty and the chef slot shows mei's
			// portrait.
			Assert.That(new[] { Shown(packing.recipeButton1), Shown(packing.recipeButton2), Shown(packing.recipeButton3), Shown(packing.chefButton) },
				Is.EqualTo(new[] { "bruschetta", "egg_fried_rice", null, "chef_mei_portrait" }));

			// The drawable ids for this chef and these recipes; the postcard the trip draws on Go
			// must be one of them.
			var drawable = TravelManager.GeneratePostcards("mei", new[] { "bruschetta", "egg_fried_rice" }).Select(p => p.postcard.id);
			packing.OnGoButtonClicked();
			string postcardId = player.travelingChefs.Single().postcardId;
			Assert.That(drawable, Does.Contain(postcardId));
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene(true) == "BaseScene");

			// Reset(true) restores the statics but keeps the save folder, so the second boot reads
			// the saved trip as a restarted game would.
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
			// StartTravel takes mei off the available chefs, leaving antoine.
			Assert.That(player.GetAvailableChefs(), Is.EqualTo(new[] { "antoine" }));

			// The send time is moved into the past and the end an hour ahead, so entering the base
			// delivers the postcard while mei stays away.
			trip.timeToSendPostcard = DateTime.Now.AddMinutes(-1);
			trip.timeToEndTravel = DateTime.Now.AddMinutes(60);
			SceneSwitcher.SwitchToBaseScene();
			TestWorld.RunUntil(() => player.receivedPostcards.Count > 0);
			PlayerPostcard postcard = player.receivedPostcards.Single();
			Assert.That(new object[] { postcard.id, postcard.sender, postcard.isOpened, postcard.isAspiration }, Is.EqualTo(new object[] { "china_beijing", "mei", false, true }));
			Assert.That(player.travelingChefs, Is.EqualTo(new[] { trip }), "still away");

			// Once called home, the next base entry ends the trip and mei is available again.
			player.CallTravelersHome();
			SceneSwitcher.SwitchToBaseScene();
			TestWorld.RunUntil(() => player.travelingChefs.Count == 0);
			Assert.That(player.GetAvailableChefs(), Is.EquivalentTo(new[] { "antoine", "mei" }));
		}

		[Test]
		public void TheAlbumShowsAChefsReceivedPostcardsGoldForAspirationOnes()
		{
			Player player = Boot();
			// Antoine receives lyon and paris, mei beijing; mei is also sent to new_york so her
			// album page shows a return time.
			foreach(string[] sent in new[] { new[] { "france_lyon", "antoine" }, new[] { "france_paris", "antoine" }, new[] { "china_beijing", "mei" } })
			{
				player.AddPostcard(new PlayerPostcard(Record(sent[0]), sent[1], DateTime.Now));
			}
			TravelManager.StartTravel(new TravelingChef("mei", Record("usa_new_york")));

			AlbumScene album = Open<AlbumScene>(() => SceneSwitcher.SwitchToAlbumScene("antoine"), () => SceneManager.GetTopmostScene(true) == "TutorialScene");
			SceneManager.UnloadScene("TutorialScene");
			// Maps a container child to its type, postcard sprite and border sprite, or null when
			// the child is missing, inactive or has no thumbnail.
			Func<Transform, string, string> thumbnail = (container, name) =>
			{
				Transform child = container.Find(name);
				PostcardThumbnail t = child != null && child.gameObject.activeSelf ? child.GetComponent<PostcardThumbnail>() : null;
				return t == null ? null : t.postcardType + " " + t.postcardImage.sprite.name + " " + t.borderImage.sprite.name;
			};
			Assert.That(new[] { album.chefNameLabel.text, album.chefTitleLabel.text, album.chefPoseImage.sprite.name },
				Is.EqualTo(new[] { "Antoine", "The Pastry Poet", "chef_antoine_neutral" }));
			Assert.That(album.arrivalLabel.gameObject.activeSelf, Is.False);
			// Antoine's gold row holds lyon and then a blank gold slot, his normal row paris and
			// no second card, so gold and normal cards fill separate rows.
			Assert.That(new[] { thumbnail(album.goldPostcardsContainer, "GoldPostcard0"), thumbnail(album.goldPostcardsContainer, "GoldPostcard1"),
				thumbnail(album.postcardsContainer, "Postcard0"), thumbnail(album.postcardsContainer, "Postcard1") },
				Is.EqualTo(new[] { "GOLD france_lyon border_gold", "GOLD blank border_gold", "NORMAL france_paris border_normal", null }));

			// Next moves to mei: her beijing card is gold, she has no normal card, and as she is
			// travelling the arrival label reads Back in.
			album.OnNextButtonClicked();
			StandIn.Frame();
			Assert.That(new[] { album.chefNameLabel.text, thumbnail(album.goldPostcardsContainer, "GoldPostcard0"), thumbnail(album.postcardsContainer, "Postcard0") },
				Is.EqualTo(new[] { "Mei", "GOLD china_beijing border_gold", null }));
			Assert.That(album.arrivalLabel.text, Does.StartWith("Back in "));
			// From mei, two steps back lead through antoine to mei again, so with two chefs the
			// album wraps around.
			album.OnPreviousButtonClicked();
			album.OnPreviousButtonClicked();
			Assert.That(album.chefNameLabel.text, Is.EqualTo("Mei"), "wraps");


			// A thumbnail opens its postcard; next and previous step through all received postcards of its kind.
			PostcardScene open = null;
			// Waits for a PostcardScene other than the one last seen to fill its name label, then
			// remembers it, so each call returns the newly opened postcard's image.
			Func<string> shown = () =>
			{
				TestWorld.RunUntil(() => TestWorld.Live<PostcardScene>().Any(scene => scene != open && scene.postcardNameLabel.text != ""));
				open = TestWorld.Live<PostcardScene>().Last(scene => scene != open);
				return open.postcardImage.sprite.name;
			};
			// Mei's gold card opens first; next goes to antoine's lyon, the only other gold card,
			// and previous comes back.
			album.goldPostcardsContainer.Find("GoldPostcard0").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.That(shown(), Is.EqualTo("china_beijing"));
			album.OnNextButtonClicked();
			Assert.That(shown(), Is.EqualTo("france_lyon"), "the next gold one, Antoine's, wrapping");
			album.OnPreviousButtonClicked();
			Assert.That(shown(), Is.EqualTo("china_beijing"));
		}

		[Test]
		public void PosesThatFailToLoadStillHideTheLoadingOverlay()
		{
			Player player = Boot();
			var postcard = new PlayerPostcard(Record("china_beijing"), "mei", DateTime.Now);
			player.AddPostcard(postcard);
			Func<bool> hidden = () => !Game.instance.loadingOverlay.gameObject.activeSelf;
			// The poses bundle is moved aside only for this block; each scene is opened until the
			// loading overlay is hidden, which RunUntil asserts.
			using(TestWorld.Without("chef_poses_bundle"))
			{
				Open<AlbumScene>(() => SceneSwitcher.SwitchToAlbumScene("antoine"), hidden);
				SceneManager.UnloadScene("AlbumScene");
				Open<PostcardScene>(() => SceneSwitcher.ShowPostcardScene(postcard, new Sprite(), new Sprite(), "mei", 0, false, null, true), hidden);
			}
		}

		[Test]
		public void WithNoRecordsAConversationEndsAndNoPostcardIsDrawn()
		{
			Boot();
			// Empty record sets replace the loaded ones; the conversation must still end and call
			// back, and no postcard can be drawn.
			Game.instance.albumRecords = new JsonRecord<Album>();
			Game.instance.postcardJsonRecords = new JsonRecord<Postcard>();
			string ended = "not yet";
			SceneSwitcher.SwitchToConversationScene("mei", "aspFlavorTalk1", id => ended = id);
			TestWorld.RunUntil(() => ended != "not yet");
			Assert.That(TravelManager.GeneratePostcards("mei", new[] { "bruschetta" }), Is.Empty);
		}

		[Test]
		public void PostcardRollsGoInOrderAndFallBackToTheLastDrawable()
		{
			// italy_rome 80, france_lyon 50, belgium_brussels 10 in a hundred, then the two general ones at 0,
			// won on a roll under 50. Seeds whose rolls draw italy_rome at once, france_lyon once italy_rome
			// fails, the first general one, and none, so the last drawable.
			foreach(int[] seedAndDrawn in new[] { new[] { 1, 0 }, new[] { 8, 1 }, new[] { 4, 3 }, new[] { 6, 4 } })
			{
				// Each seed boots a fresh world so its rolls start over; marking the travel
				// tutorial done lets Open find the packing scene without a tutorial on top.
				Player player = Boot(seedAndDrawn[0]);
				player.finishedTutorials.Add(TutorialId.TRAVEL_FIRST_TIME);
				PackingScene packing = Open<PackingScene>(() => SceneSwitcher.SwitchToPackingScene(null));
				PickRecipes(packing, "bruschetta");
				PickChef(packing, "antoine");
				packing.OnGoButtonClicked();
				string[] drawable = TravelManager.GeneratePostcards("antoine", new[] { "bruschetta" }).Select(p => p.postcard.id).ToArray();
				// The second number is the index into the drawable list that the trip's postcard
				// must match; the message names the seed on failure.
				Assert.That(player.travelingChefs.Single().postcardId, Is.EqualTo(drawable[seedAndDrawn[1]]), "seed " + seedAndDrawn[0]);
			}
		}

		[Test]
		public void TripAndPostcardTimesFollowTheFameTier()
		{
			Boot();
			var config = Game.instance.globalConfig;
			// Average trip minutes keyed by postcard fame; five trips per tier make a lucky
			// in-range duration less likely.
			var average = new Dictionary<int, float> { { 5, config.gone5 }, { 10, config.gone10 }, { 20, config.gone20 }, { 50, config.gone50 } };
			// Each trip lasts 50% to 150% of its tier's average, and its postcard comes in its second half.
			foreach(int fame in average.Keys)
			{
				for(int trips = 0; trips < 5; trips++)
				{
					var trip = new TravelingChef("mei", new Postcard { id = "p", fame = fame });
					double tripMinutes = (trip.timeToEndTravel - trip.timeStartedTravel).TotalMinutes;
					Assert.That(tripMinutes, Is.InRange(average[fame] * 0.5, average[fame] * 1.5), "fame " + fame);
					Assert.That((trip.timeToSendPostcard - trip.timeStartedTravel).TotalMinutes, Is.InRange(tripMinutes / 2, tripMinutes));
				}
			}

			// Unknown fame, or sped up: the trip lasts at least 3 minutes and the postcard takes at least 2.
			var unknown = new TravelingChef("mei", new Postcard { id = "p", fame = 7 });
			// With speedUpTime on, even a fame 50 trip lasts the 3-minute minimum, its postcard
			// between 2 and 3 minutes in.
			Game.GetComponent<DebugConfig>().speedUpTime = true;
			var spedUp = new TravelingChef("mei", new Postcard { id = "p", fame = 50 });
			// Rounding to three decimals lets the exact 3 and 2 minute results compare equal as
			// doubles.
			Func<TravelingChef, DateTime, double> minutes = (trip, time) => Math.Round((time - trip.timeStartedTravel).TotalMinutes, 3);
			Assert.That(new[] { minutes(unknown, unknown.timeToEndTravel), minutes(unknown, unknown.timeToSendPostcard), minutes(spedUp, spedUp.timeToEndTravel) }, Is.EqualTo(new[] { 3, 2, 3 }));
			Assert.That(minutes(spedUp, spedUp.timeToSendPostcard), Is.InRange(2, 3));
		}

		[Test]
		public void ATravellingChefIsNotOfferedAgainAndTheLastOneStaysHome()
		{
			Player player = Boot();
			player.finishedTutorials.Add(TutorialId.TRAVEL_FIRST_TIME);
			bool closed = false;
			// The close callback records that closing the packing scene reports back.
			PackingScene packing = Open<PackingScene>(() => SceneSwitcher.SwitchToPackingScene(() => closed = true));
			PickChef(packing, "mei");
			// Mei is packed first and only then sent away, so the chef picker must drop her.
			TravelManager.StartTravel(new TravelingChef("mei", Record("china_beijing")));

			ChefPackingScene chefs = OpenChefs(packing);
			Assert.That(TestWorld.ShownIcons(), Is.EqualTo(new[] { "antoine" }), "Mei is away");
			// Only antoine is shown and selected, and the loading overlay is off.
			Assert.That(new object[] { chefs.chefNameLabel.text, Game.instance.loadingOverlay.gameObject.activeSelf }, Is.EqualTo(new object[] { "Antoine", false }), "the packed Mei, now away, is not selected");
			TestWorld.PressIcon("antoine");
			chefs.OnChooseButtonClicked();
			// Choosing antoine, the last chef at home, is refused by a notice, and the packing
			// chef slot does not take his portrait.
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Can't travel"));
			Assert.That(Shown(packing.chefButton), Is.Not.EqualTo("chef_antoine_portrait"), "nothing handed back");
			chefs.CloseScene();

			// Closing the packing scene runs the callback and removes the scene.
			packing.CloseScene();
			StandIn.Frame();
			Assert.That(new[] { closed, TestWorld.Find<PackingScene>() != null }, Is.EqualTo(new[] { true, false }));
		}
	}
}
