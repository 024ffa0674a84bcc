using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ChefWars;
using NUnit.Framework;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Wellador;

namespace Tests
{
	public class BaseSceneTests
	{
		static List<T> Live<T>() where T : Component
		{
			return StandIn.AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList();
		}

		static Player Player { get { return Game.GetComponent<ChefWars.Player>(); } }

		static object Invoke(object target, string method, params object[] args)
		{
			Type type = target as Type ?? target.GetType();
			return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target is Type ? null : target, args);
		}

		// A first run up to the base's setup; setUp changes the player before the base is asked for.
		static BaseScene ToBase(Action<ChefWars.Player> setUp = null, Action inRoom = null)
		{
			TestWorld.Reset();
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			if(setUp != null) setUp(Player);
			Live<NotificationScene>()[0].button1.onClick.Invoke();
			TestWorld.RunUntil(() => Live<BaseScene>().Count > 0);
			if(inRoom != null) inRoom();
			TestWorld.RunUntil(() => Live<BaseScene>()[0].characterPositions != null);
			return Live<BaseScene>()[0];
		}

		static void Returning(ChefWars.Player player)
		{
			player.finishedTutorials.Add(TutorialId.START);
			player.AddLoginDate(Game.GetCurrentDate());
		}

		/// <summary>The room the scene holds: a floor with a chef position per entry (null: any chef).</summary>
		static CharacterPosition[] Room(params string[] onlyChef)
		{
			var container = new GameObject("DefaultObjectsContainer");
			new GameObject("departure_area").transform.SetParent(container.transform);
			var floor = new GameObject("floor");
			floor.transform.SetParent(container.transform);
			var baseObject = floor.AddComponent<BaseObject>();
			baseObject.objectPositions = new ObjectPosition[0];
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

		static NotificationScene Notice()
		{
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "NotificationScene" && Live<NotificationScene>().Count > 0);
			return Live<NotificationScene>()[0];
		}

		[Test]
		public void TheBaseLoadsCountsChefsMusicAndMailThenRunsTheStartTutorial()
		{
			CharacterPosition[] positions = null;
			BaseScene baseScene = ToBase(player =>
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
		public void OnANewDayTheBoardOffersTheDaysRewardAndCollectingAddsIt()
		{
			ToBase(p => { p.finishedTutorials.Add(TutorialId.START); p.AddLoginDate(Game.GetCurrentDate().AddDays(-1)); });
			TestWorld.RunUntil(() => Live<DailyLoginScene>().Count > 0);
			DailyLoginScene board = Live<DailyLoginScene>()[0];
			LoginRewardButton[] days = Enumerable.Range(1, 7).Select(i => StandIn.CreateSceneObject("day" + i, typeof(LoginRewardButton)).GetComponent<LoginRewardButton>()).ToArray();
			board.loginRewardButtons = days;
			TestWorld.RunUntil(() => days[6].quantityLabel.text == "30");

			Assert.That(days.Select(d => d.collectedMark.activeSelf), Is.EqualTo(new[] { true, false, false, false, false, false, false }));
			Assert.That(days.Select(d => d.collectButton.interactable), Is.EqualTo(new[] { false, true, false, false, false, false, false }));
			uint fame = Player.currentFameCount;
			board.OnCollectButtonClicked();
			Assert.That(Player.currentFameCount, Is.EqualTo(fame + 10));
			Notice().button1.onClick.Invoke();
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("QuestsScene"));
		}

		[Test]
		public void TheBoardIsDueOncePerDayAndItsDayCountsTheLoginsInARow()
		{
			TestWorld.Reset();
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			var player = Player;
			Func<int[], int> day = daysAgo =>
			{
				player.loginDateStrings.Clear();
				foreach(int d in daysAgo) player.AddLoginDate(Game.GetCurrentDate().AddDays(-d));
				return (int)Invoke(typeof(DailyLoginManager), "GetCurrentDayNumber");
			};
			Assert.That(day(new int[0]), Is.EqualTo(1));
			Assert.That(DailyLoginManager.CanShowDailyLogin(), Is.True);
			// days in a row; a missed day or a full week starts again
			Assert.That(new[] { day(new[] { 2, 1 }), day(new[] { 3, 2 }), day(new[] { 6, 5, 4, 3, 2, 1 }), day(new[] { 7, 6, 5, 4, 3, 2, 1 }) }, Is.EqualTo(new[] { 3, 1, 7, 1 }));
			day(new[] { 1, 0 });
			Assert.That(DailyLoginManager.CanShowDailyLogin(), Is.False, "already logged in today");
		}

		[Test]
		public void TheHintBubbleFollowsAChefAndBuyingTheHintCostsAGem()
		{
			CharacterPosition[] positions = null;
			BaseScene baseScene = ToBase(p => { Returning(p); p.currentGemCount = 0; }, () => positions = Room(null, "mei"));
			Assert.That(positions[0].assignedChef, Is.EqualTo("antoine"), "the last in the base's order");
			SceneManager.UnloadScene("QuestsScene");
			var hints = baseScene.GetComponent<BaseHintManager>();
			TestWorld.RunUntil(() => hints.thoughtBubble.gameObject.activeSelf, 5f);

			hints.OnThoughtBubbleClicked();
			Notice().button1.onClick.Invoke();
			NotificationScene noGems = Notice();
			Assert.That(noGems.titleLabel.text, Is.EqualTo("Not Enough Gems"));
			noGems.button1.onClick.Invoke();
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("ItemStoreScene"));
			SceneManager.UnloadScene("ItemStoreScene");

			var player = Player;
			player.currentGemCount = 3;
			Invoke(hints, "OnContinuePurchaseHint", 0);
			Assert.That(player.currentGemCount, Is.EqualTo(2));
			FieldInfo selected = typeof(InventionScene).GetField("_selectedIngredients", BindingFlags.NonPublic | BindingFlags.Instance);
			TestWorld.RunUntil(() => Live<InventionScene>().Count > 0 && ((List<SelectedIngredient>)selected.GetValue(Live<InventionScene>()[0])).Count == 3);
		}

		[Test]
		public void AHintShowsThreeOfTheRecipesFilledSlotsOneToFive()
		{
			TestWorld.Reset();
			Type hintType = typeof(BaseHintManager).Assembly.GetType("ChefWars.InventionHint");
			object hint = Activator.CreateInstance(hintType, new Recipe { ingredient1 = "", ingredient2 = "", ingredient3 = "a", ingredient4 = "b", ingredient5 = "c" });
			var ids = new[] { "ingredient1Id", "ingredient2Id", "ingredient3Id" }.Select(f => hintType.GetField(f).GetValue(hint));
			Assert.That(ids, Is.EquivalentTo(new[] { "a", "b", "c" }));
		}

		[Test]
		public void TheStoreNoticeThenTheRatingNoticeShowAtTheirLevels()
		{
			BaseScene baseScene = ToBase(Returning);
			var player = Player;
			player.currentFameLevel = 4;
			Invoke(baseScene, "HandleShowingStoreNotice");
			NotificationScene store = Notice();
			Assert.That(store.titleLabel.text, Is.EqualTo("Visit the Store"));
			store.button1.onClick.Invoke();
			Assert.That(Notice().titleLabel.text, Is.EqualTo("Enjoying the Game?"));
			Assert.That(new[] { player.noticeStoreLastLevel, player.noticeRatingLastLevel }, Is.EqualTo(new[] { 4, 4 }));

			// Levels min + k * frequency (3, 8, 13...), each above the level last shown at.
			int last = 0;
			Func<uint, bool> shows = level =>
			{
				player.currentFameLevel = level;
				bool cancelled = false;
				object[] args = { last, 3, 5, "UI_OK", "UI_OK", "UI_OK", (UnityAction)(() => { }), null, (UnityAction)(() => cancelled = true), "x" };
				Invoke(baseScene, "HandleNoticeLogic", args);
				last = (int)args[0];
				return !cancelled;
			};
			Assert.That(new[] { shows(2), shows(3), shows(7), shows(8), shows(8), shows(12) }, Is.EqualTo(new[] { false, true, false, true, false, false }));
		}

		[Test]
		public void TheButtonsOpenTheirScenesAndTheDropUp()
		{
			BaseScene b = ToBase(Returning);
			SceneManager.UnloadScene("QuestsScene");
			b.OnDropUpContainerClicked();
			Assert.That(b.dropUpContainer.activeSelf, Is.True);
			b.OnDropUpContainerClicked();
			Assert.That(b.dropUpContainer.activeSelf, Is.False);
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
			ToBase();
			Game game = Game.instance;
			var player = Player;
			game.recipeJsonRecords.GetAllRecords().MatchSome(all => player.unlockedRecipes = all.Select(r => r.id).ToList());
			game.ingredientJsonRecords.GetAllRecords().MatchSome(all => player.unlockedIngredients = all.Select(r => r.id).ToList());
			player.receivedPostcards.Add(new PlayerPostcard(new Postcard { id = "italy_rome" }, "antoine", DateTime.Now) { isAspiration = true });
			player.receivedPostcards.Add(new PlayerPostcard(new Postcard { id = "italy_rome" }, "antoine", DateTime.Now) { isAspiration = false });
			player.unlockedTrinkets.Add("general_collection20");
			int recipes = player.unlockedRecipes.Count, ingredients = player.unlockedIngredients.Count;
			float expected = 100f * (1 + recipes + ingredients + 1 + 1) / (game.chefRecords.GetRecordsCount() * 4 + recipes + ingredients + game.postcardJsonRecords.GetRecordsCount());

			SceneSwitcher.SwitchToProgressScene();
			TestWorld.RunUntil(() => Live<ProgressScene>().Count > 0 && Live<ProgressScene>()[0].progressLabel.text != "");
			ProgressScene progress = Live<ProgressScene>()[0];
			Assert.That(progress.progressLabel.text, Is.EqualTo(expected.ToString("F2") + "%"));
			var trinkets = new[] { 1, 2, 3, 4, 5 }.Select(i => (UnlockableTrinket)typeof(ProgressScene).GetField("unlockableTrinket" + i).GetValue(progress)).ToArray();
			Assert.That(trinkets.Select(t => t.isUnlocked), Is.EqualTo(new[] { 20, 40, 60, 80, 100 }.Select(t => t > 20 && expected >= t)));
			Assert.That(trinkets[0].imageCover.gameObject.activeSelf, Is.False, "unlocked before: shown open");

			UnlockableTrinket newest = trinkets.Last(t => t.isUnlocked);
			newest.Open();
			Assert.That(player.unlockedTrinkets, Does.Contain(newest._trinketId));
			Assert.That(Notice().titleLabel.text, Is.EqualTo("You unlocked a trinket!"));
		}

		[Test]
		public void TheTrinketShelfShowsTheUnlockedTrinketsWithTheirArt()
		{
			BaseScene baseScene = ToBase();
			Player.unlockedTrinkets.AddRange(new[] { "antoine_whisk", "mei_wok" });
			baseScene.OpenTrinketsScene();
			TestWorld.RunUntil(() => Live<TrinketsScene>().Count > 0 && Live<TrinketsScene>()[0].trinketsContainer.childCount == 2);
			Image whisk = Live<TrinketsScene>()[0].trinketsContainer.GetChild(0).GetComponent<Image>();
			Assert.That(whisk.sprite.name, Is.EqualTo("trinket_antoine_whisk"));
			Assert.That(whisk.GetComponentInChildren<TMPro.TMP_Text>().text, Is.Not.Empty.And.Not.EqualTo("TRINKET_ANTOINE_WHISK_DESC"));
		}
	}
}
