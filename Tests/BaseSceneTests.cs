/*
 * NUnit tests that drive the base scene and the scenes it opens, stepping frames and game time
 * through StandIn and TestWorld rather than waiting in real time. Most tests start with
 * TestWorld.ToBase. They pass it a delegate that edits the player and, where the room matters, one
 * that builds the room with Room. They then run until a condition holds and assert on labels, the
 * topmost scene and the Player component's fields. Board and CloseQuests are shared steps: Board
 * sets up a login history and swaps seven fresh buttons into the daily login scene, and
 * CloseQuests removes the quests scene.
 */
using System;
using System.Linq;
using ChefWars;
using NUnit.Framework;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Wellador;

namespace Tests
{
	public class BaseSceneTests
	{
		/// <summary>
		/// Fetched from Game on each read rather than stored, so it is the Player component present
		/// at the moment of use.
		/// </summary>
		static Player Player { get { return Game.GetComponent<Player>(); } }

		/// <summary>The room the scene holds: a floor with a chef position per entry (null: any chef).</summary>
		static CharacterPosition[] Room(params string[] onlyChef)
		{
			var container = new GameObject("DefaultObjectsContainer");
			new GameObject("departure_area").transform.SetParent(container.transform);
			var floor = new GameObject("floor");
			floor.transform.SetParent(container.transform);
			var baseObject = floor.AddComponent<BaseObject>();
			baseObject.objectPositions = new ObjectPosition[0];
			// One idle-only CharacterPosition per argument. A null entry gets an empty exclusive
			// list and a name gets a one-name list, so Room(null, "mei") makes one open position
			// and one kept for mei.
			baseObject.characterPositions = onlyChef.Select(chef =>
			{
				var position = new GameObject("position").AddComponent<CharacterPosition>();
				position.transform.SetParent(floor.transform);
				position.validAnimations = new[] { CharacterAnimation.IDLE };
				position.exclusiveCharacters = chef == null ? new string[0] : new[] { chef };
				return position;
			}).ToArray();
			return baseObject.characterPositions;
		}

		/// <summary>A player back after logging in on the given days before today (none today): the board's seven days.</summary>
		static LoginRewardButton[] Board(params int[] daysAgo)
		{
			TestWorld.ToBase(player =>
			{
				player.finishedTutorials.Add(TutorialId.START);
				// One login date per entry, counted back from Game.GetCurrentDate: Board(3, 2)
				// logs in three and two days ago and leaves yesterday out.
				foreach(int day in daysAgo) player.AddLoginDate(Game.GetCurrentDate().AddDays(-day));
			});
			TestWorld.RunUntil(() => TestWorld.Find<DailyLoginScene>() != null);
			// The scene's own buttons are replaced by seven created ones, day1 to day7 in order;
			// the wait below runs until the scene has written "30" into the seventh button's
			// quantity label.
			LoginRewardButton[] days = Enumerable.Range(1, 7).Select(i => StandIn.CreateSceneObject("day" + i, typeof(LoginRewardButton)).GetComponent<LoginRewardButton>()).ToArray();
			TestWorld.Find<DailyLoginScene>().loginRewardButtons = days;
			TestWorld.RunUntil(() => days[6].quantityLabel.text == "30");
			return days;
		}

		/// <summary>Closes the quests scene the base opens for a returning player.</summary>
		static void CloseQuests()
		{
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "QuestsScene");
			SceneManager.UnloadScene("QuestsScene");
		}

		[Test]
		public void TheBaseLoadsCountsChefsMusicAndMailThenRunsTheStartTutorial()
		{
			CharacterPosition[] positions = null;
			// The trip's times are zeroed, and the test expects it to be over once the base is up:
			// its postcard received and travelingChefs empty. Room((string)null) casts so the
			// params array holds one null rather than being null itself.
			BaseScene baseScene = TestWorld.ToBase(player =>
			{
				var trip = new TravelingChef("antoine", new Postcard { id = "france_lyon", fame = 10 });
				trip.ZeroOutTimes();
				player.travelingChefs.Add(trip);
			}, () => positions = Room((string)null));
			Assert.That(baseScene.chefCountLabel.text, Is.EqualTo("1 / " + Game.instance.chefRecords.GetRecordsCount()));
			Assert.That(baseScene.ingredientCountLabel.text, Is.EqualTo("3 / " + Game.instance.ingredientJsonRecords.GetRecordsCount()));
			Assert.That(baseScene.progressCountLabel.text, Is.EqualTo(ProgressScene.ComputeProgressPercentage().ToString("F2") + "%"));
			Assert.That(positions[0].GetComponent<SkeletonAnimation>().AnimationName, Is.EqualTo("idle"));
			Assert.That(Game.GetComponent<BGMManager>().currentlyPlaying, Is.Not.Null);
			Assert.That(baseScene.mailboxIcon.GetComponent<Image>().sprite, Is.SameAs(baseScene.mailboxIcon.fullSprite));
			Assert.That(Player.receivedPostcards.Select(c => c.id), Is.EqualTo(new[] { "france_lyon" }));
			Assert.That(Player.travelingChefs, Is.Empty, "back from the trip");
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("TutorialScene"));
		}

		[Test]
		public void ABaseWhoseRoomCannotLoadStillHidesTheLoadingOverlay()
		{
			TestWorld.ToBase(TestWorld.Returning);
			CloseQuests();
			TestWorld.RunUntil(() => !Game.instance.loadingOverlay.gameObject.activeSelf);
			Player.currentActiveTheme = "forest";
			// Inside the using block the forest theme's bundle cannot be loaded; the overlay must
			// show at once on the switch and be hidden again within five seconds.
			using(TestWorld.Without("base_forest_bundle"))
			{
				SceneSwitcher.SwitchToBaseScene();
				Assert.That(Game.instance.loadingOverlay.gameObject.activeSelf, Is.True);
				TestWorld.RunUntil(() => !Game.instance.loadingOverlay.gameObject.activeSelf, 5f);
			}
		}

		[Test]
		public void OnANewDayTheBoardOffersTheDaysRewardAndCollectingAddsIt()
		{
			// Eight days in a row: a full week starts again, so this is day 2.
			LoginRewardButton[] days = Board(8, 7, 6, 5, 4, 3, 2, 1);
			// After eight straight days the week restarts: day 1 is marked collected and only day
			// 2's button can be pressed; collecting adds 10 fame, and after the notice the quests
			// scene is topmost.
			Assert.That(days.Select(d => d.collectedMark.activeSelf), Is.EqualTo(new[] { true, false, false, false, false, false, false }));
			Assert.That(days.Select(d => d.collectButton.interactable), Is.EqualTo(new[] { false, true, false, false, false, false, false }));
			uint fame = Player.currentFameCount;
			TestWorld.Find<DailyLoginScene>().OnCollectButtonClicked();
			Assert.That(Player.currentFameCount, Is.EqualTo(fame + 10));
			TestWorld.PressNotice();
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("QuestsScene"));
		}

		[Test]
		public void AMissedDayStartsTheBoardAgainAtDayOne()
		{
			// Logins three and two days ago but not yesterday break the streak: nothing is marked
			// collected and only day 1 can be collected.
			LoginRewardButton[] days = Board(3, 2);
			Assert.That(days.Select(d => d.collectedMark.activeSelf), Has.None.True);
			Assert.That(days.Select(d => d.collectButton.interactable), Is.EqualTo(new[] { true, false, false, false, false, false, false }));
		}

		[Test]
		public void TheHintBubbleFollowsAChefAndBuyingTheHintCostsAGem()
		{
			CharacterPosition[] positions = null;
			// No gems, and a room with one open position and one kept for mei; the open one is
			// expected to get antoine.
			BaseScene baseScene = TestWorld.ToBase(p =>
			{
				TestWorld.Returning(p);
				p.unlockedIngredients.AddRange(new[] { "rice", "egg", "soy_sauce" });
				p.currentGemCount = 0;
			}, () => positions = Room(null, "mei"));
			Assert.That(positions[0].assignedChef, Is.EqualTo("antoine"), "the last in the base's order");
			CloseQuests();
			var hints = baseScene.GetComponent<BaseHintManager>();
			TestWorld.RunUntil(() => hints.thoughtBubble.gameObject.activeSelf, 5f);

			// Without gems the second notice reads "Not Enough Gems" and the item store opens;
			// after it is unloaded, the next bubble may take up to 30 seconds.
			hints.OnThoughtBubbleClicked();
			TestWorld.PressNotice();
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Not Enough Gems"));
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("ItemStoreScene"));
			SceneManager.UnloadScene("ItemStoreScene");

			// The next hint, with gems.
			TestWorld.RunUntil(() => hints.thoughtBubble.gameObject.activeSelf, 30f);
			// With three gems the hint costs one, and three selected ingredient icons appear.
			Player.currentGemCount = 3;
			hints.OnThoughtBubbleClicked();
			TestWorld.PressNotice();
			Assert.That(Player.currentGemCount, Is.EqualTo(2));
			TestWorld.RunUntil(() => TestWorld.Live<InventionSelectedIcon>().Count == 3);
		}

		[Test]
		public void HintsMadeAgainAfterTheLastWasPassedStartAtTheFirst()
		{
			BaseScene baseScene = TestWorld.ToBase(p =>
			{
				TestWorld.Returning(p);
				p.unlockedIngredients.AddRange(new[] { "rice", "egg", "soy_sauce" });
			}, () => Room((string)null));
			CloseQuests();
			var hints = baseScene.GetComponent<BaseHintManager>();
			// Every hinted recipe already invented: each hint is passed over, to the end of the list.
			Game.instance.recipeJsonRecords.GetAllRecords().MatchSome(all => Player.unlockedRecipes = all.Select(r => r.id).ToList());
			// With every recipe unlocked the hints are passed over for three seconds; after the
			// list is cleared, a new GenerateHint must show a bubble within three seconds.
			StandIn.RunSeconds(3f);
			Player.unlockedRecipes.Clear();
			hints.GenerateHint();
			TestWorld.RunUntil(() => hints.thoughtBubble.gameObject.activeSelf, 3f);
		}

		[Test]
		public void TheStoreNoticeThenTheRatingNoticeShowAtTheirLevelsWhenTheQuestsClose()
		{
			// Level 8: the store notice never shown yet, the rating notice last shown at 3 (levels 3, 8, 13...).
			TestWorld.ToBase(p => { TestWorld.Returning(p); p.currentFameLevel = 8; p.noticeRatingLastLevel = 3; });
			CloseQuests();
			// The store notice is pressed first, then the rating notice is on top; both last-shown
			// levels become 8.
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Visit the Store"));
			Assert.That(TestWorld.Notice().titleLabel.text, Is.EqualTo("Enjoying the Game?"));
			Assert.That(new[] { Player.noticeStoreLastLevel, Player.noticeRatingLastLevel }, Is.EqualTo(new[] { 8, 8 }));
		}

		[Test]
		public void ANoticeWaitsForALevelAboveTheOneItLastShowedAt()
		{
			// Level 7: the store notice last shown at 7, the rating notice at 4 (none of 3, 8, 13... since).
			TestWorld.ToBase(p => { TestWorld.Returning(p); p.currentFameLevel = 7; p.noticeStoreLastLevel = 7; p.noticeRatingLastLevel = 4; });
			CloseQuests();
			// After a second no notice has opened, the base is still topmost and neither
			// last-shown level has changed.
			StandIn.RunSeconds(1f);
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("BaseScene"));
			Assert.That(new[] { Player.noticeStoreLastLevel, Player.noticeRatingLastLevel }, Is.EqualTo(new[] { 7, 4 }));
		}

		[Test]
		public void FameAddedWhereNothingListensStillRaisesTheLevel()
		{
			TestWorld.ToBase(TestWorld.Returning);
			// IncreaseFame(100) is called while no scene listens for it; the level must still
			// reach 2.
			Player.IncreaseFame(100);
			Assert.That(Player.currentFameLevel, Is.EqualTo(2));
		}

		[Test]
		public void ALevelUpInTheInventionSceneRefreshesTheBasesChefAndIngredientCountsWhenItCloses()
		{
			BaseScene baseScene = TestWorld.ToBase(TestWorld.Returning);
			CloseQuests();
			// Fame rises while the invention scene is open. The rewards scene that follows is
			// closed and the invention scene unloaded, and after a second the base's labels must
			// show the new counts.
			baseScene.OpenInventionScene();
			TestWorld.RunUntil(() => TestWorld.Find<InventionScene>() != null);
			StandIn.Frame();
			Player.IncreaseFame(100);
			TestWorld.RunUntil(() => TestWorld.Find<RewardsScene>() != null);
			TestWorld.Find<RewardsScene>().OnCloseButtonClicked();
			SceneManager.UnloadScene("InventionScene");
			StandIn.RunSeconds(1f);
			Assert.That(baseScene.chefCountLabel.text, Is.EqualTo("2 / 2"));
			Assert.That(baseScene.ingredientCountLabel.text, Is.EqualTo("6 / 8"));
		}

		[Test]
		public void TheQuizListsTopBarStopsFollowingThePlayerOnceLeft()
		{
			BaseScene baseScene = TestWorld.ToBase(TestWorld.Returning);
			CloseQuests();
			baseScene.SwitchToQuizListScene();
			// The top bar is captured while the quiz list is open. topUI == null uses Unity's
			// overloaded equality, which is true once the object is destroyed, and gems added
			// afterwards must leave its label unchanged.
			TestWorld.RunUntil(() => TestWorld.Find<TopUI>() != null && TestWorld.Find<TopUI>().gemCountLabel.text != "");
			TopUI topUI = TestWorld.Find<TopUI>();
			string gems = topUI.gemCountLabel.text;
			SceneSwitcher.SwitchToBaseScene();
			TestWorld.RunUntil(() => topUI == null);
			Player.IncreaseGems(5);
			Assert.That(topUI.gemCountLabel.text, Is.EqualTo(gems));
		}

		[Test]
		public void TheButtonsOpenTheirScenesAndTheDropUp()
		{
			BaseScene b = TestWorld.ToBase(TestWorld.Returning);
			CloseQuests();
			b.OnDropUpContainerClicked();
			Assert.That(b.dropUpContainer.activeSelf, Is.True);
			b.OnDropUpContainerClicked();
			Assert.That(b.dropUpContainer.activeSelf, Is.False);
			// Each method is looked up by name as "Open" + name + "Scene" and must make that scene
			// topmost; each scene is unloaded before the next.
			foreach(string scene in "Invention Trinkets Progress Ingredients Recipes Packing Quests Album".Split(' '))
			{
				typeof(BaseScene).GetMethod("Open" + scene + "Scene").Invoke(b, null);
				Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo(scene + "Scene"));
				SceneManager.UnloadScene(scene + "Scene");
			}
			b.OpenMailScene();
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("BaseScene"), "no mail");
			b.GoToMainScene();
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("MainScene"));
			b.SwitchToQuizListScene();
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("QuizListScene"));
		}

		[Test]
		public void ProgressShowsThePercentageAndUnlocksTheTrinketsAtTheirThresholds()
		{
			TestWorld.ToBase();
			Game game = Game.instance;
			var player = Player;
			game.recipeJsonRecords.GetAllRecords().MatchSome(all => player.unlockedRecipes = all.Select(r => r.id).ToList());
			game.ingredientJsonRecords.GetAllRecords().MatchSome(all => player.unlockedIngredients = all.Select(r => r.id).ToList());
			player.receivedPostcards.Add(new PlayerPostcard(new Postcard { id = "italy_rome" }, "antoine", DateTime.Now) { isAspiration = true });
			player.receivedPostcards.Add(new PlayerPostcard(new Postcard { id = "italy_rome" }, "antoine", DateTime.Now) { isAspiration = false });
			player.unlockedTrinkets.Add("general_collection20");
			int recipes = player.unlockedRecipes.Count, ingredients = player.unlockedIngredients.Count;
			// The expected percentage as this test computes it: with 2 chefs, 10 recipes, 8
			// ingredients and 5 postcards it is 100 × (1 + 10 + 8 + 1 + 1) / (2 × 4 + 10 + 8 + 5)
			// = 2100 / 31 ≈ 67.74, shown as "67.74%".
			float expected = 100f * (1 + recipes + ingredients + 1 + 1) / (game.chefRecords.GetRecordsCount() * 4 + recipes + ingredients + game.postcardJsonRecords.GetRecordsCount());

			SceneSwitcher.SwitchToProgressScene();
			TestWorld.RunUntil(() => TestWorld.Find<ProgressScene>() != null && TestWorld.Find<ProgressScene>().progressLabel.text != "");
			ProgressScene progress = TestWorld.Find<ProgressScene>();
			Assert.That(progress.progressLabel.text, Is.EqualTo(expected.ToString("F2") + "%"));
			var trinkets = new[] { 1, 2, 3, 4, 5 }.Select(i => (UnlockableTrinket)typeof(ProgressScene).GetField("unlockableTrinket" + i).GetValue(progress)).ToArray();
			// A trinket is expected to be newly unlocked only at thresholds above 20 that the
			// percentage reaches; the 20 one, already in unlockedTrinkets, is instead shown with
			// its cover hidden.
			Assert.That(trinkets.Select(t => t.isUnlocked), Is.EqualTo(new[] { 20, 40, 60, 80, 100 }.Select(t => t > 20 && expected >= t)));
			Assert.That(trinkets[0].imageCover.gameObject.activeSelf, Is.False, "unlocked before: shown open");

			UnlockableTrinket newest = trinkets.Last(t => t.isUnlocked);
			// Opening the newest unlocked trinket adds its id to the player and shows the trinket
			// notice.
			newest.Open();
			Assert.That(player.unlockedTrinkets, Does.Contain(newest._trinketId));
			Assert.That(TestWorld.Notice().titleLabel.text, Is.EqualTo("You unlocked a trinket!"));
		}
	}
}
