/*
 * NUnit tests that drive the quest feature through a booted game world and check progress,
 * rewards, saving and how many quests are granted. Boot brings the game up and loads the bundle
 * that holds the quests. Hold seeds ongoing quests on the Player. Open and Close push and unload
 * the quests scene, and Shown, Slot and Held read back the containers on screen and the held ids.
 * Each test changes the Player directly or through QuestManager handlers, then opens the quests
 * scene and asserts on what it shows and stores. Every helper other than Boot assumes Boot has run
 * first.
 */
using System;
using System.Linq;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class QuestTests
	{
		/// <summary>
		/// The quest ids expected in range at fame level 1. NoQuestIsDrawnTwiceAndTheLastCanBeDrawn
		/// depends on their order: it holds the first three and expects exactly the last three to
		/// be drawn.
		/// </summary>
		static readonly string[] FameLevel1 = { "invent_any_2", "invent_main_1", "invent_italian_1", "travel_paris_1", "quiz_question_5", "store_furniture_1" };

		/// <summary>
		/// Boots as the start does and leaves the first-run cloud notice without going on to the base;
		/// the base scene's bundle (which holds the quests) is loaded as the base would have.
		/// </summary>
		static Player Boot()
		{
			Player player = TestWorld.Boot();
			SceneManager.UnloadScene("NotificationScene");
			bool loaded = false;
			// The bundle callback only sets a flag, and RunUntil steps the world until the flag is
			// set, so Boot returns only once the bundle has loaded.
			Game.GetComponent<AssetBundleManager>().LoadAssetBundle("base_scene_bundle").Then(bundle => loaded = true);
			TestWorld.RunUntil(() => loaded);
			return player;
		}

		/// <summary>The player holds these quests (set up before, logged in today), with no progress.</summary>
		static void Hold(Player player, params string[] questIds)
		{
			foreach(string id in questIds)
			{
				// Ids starting with "store_furniture" get that quest type and all others become
				// invent_general. Each quest needs one act and is in range from fame 1 to 3.
				string type = id.StartsWith("store_furniture") ? "store_furniture" : "invent_general";
				player.ongoingQuests.Add(new OngoingQuest(new Quest { id = id, questType = type, questQuantity = 1, fameReqMin = 1, fameReqMax = 3 }));
			}
			// With setup marked done and today's login recorded, opening the quests scene draws
			// nothing extra; EachNewDayBringsOneQuestUpToThree shows no quest is added on the same
			// day.
			player.initialQuestSetup = true;
			player.AddLoginDate(Game.GetCurrentDate());
		}

		static QuestContainer[] Open(Action onClosed = null)
		{
			// The lambda guards against a null onClosed, so callers may omit it; the first test
			// shows it runs once the scene is unloaded by Close.
			SceneSwitcher.SwitchToQuestsScene(() => { if(onClosed != null) onClosed(); });
			// One second of simulated time lets the scene load and create its containers before
			// they are read.
			StandIn.RunSeconds(1f);
			return Shown();
		}

		static void Close()
		{
			SceneManager.UnloadScene("QuestsScene");
			StandIn.RunSeconds(0.2f);
		}

		static QuestContainer[] Shown()
		{
			// Containers are sorted by object name so indexes stay stable between calls;
			// Shown()[0] in the abandon test relies on this.
			return TestWorld.Live<QuestContainer>().OrderBy(c => c.name).ToArray();
		}

		static QuestContainer Slot(string title)
		{
			// Single throws unless exactly one shown container has this title.
			return Shown().Single(c => c.titleLabel.text == title);
		}

		static string[] Held(Player player)
		{
			return player.ongoingQuests.Select(q => q.id).ToArray();
		}

		[Test]
		public void AFirstVisitGrantsThreeQuestsWithinTheFameLevelAndShowsThem()
		{
			Player player = Boot();
			bool closed = false;
			QuestContainer[] shown = Open(() => closed = true);

			// A first visit must grant three distinct ids, all from the level-1 set.
			Assert.That(Held(player), Has.Length.EqualTo(3).And.Unique.And.SubsetOf(FameLevel1));
			Assert.That(player.initialQuestSetup, Is.True);
			Assert.That(player.loginDateStrings, Has.Count.EqualTo(1));
			// The third granted quest must already be in the saved data after the visit.
			Assert.That(TestWorld.Saved(player.ongoingQuests[2].id), Is.True, "saved");
			Assert.That(shown.Select(c => c.progressLabel.text), Has.All.StartsWith("0 / "));
			Assert.That(shown.Select(c => c.titleLabel.text), Has.None.StartsWith("QUEST_"), "titles localized");

			Close();
			Assert.That(closed, Is.True);
		}

		[Test]
		public void InventingARecipeAdvancesTheQuestsOfItsKindTypeAndGeography()
		{
			Player player = Boot();
			Hold(player, "invent_any_2");
			// Unlike Hold's quests, these carry a conditional that the invented recipe's cuisine
			// or course must match.
			player.ongoingQuests.Add(new OngoingQuest(new Quest { id = "invent_italian_1", questType = "invent_geo", questConditional = "italian", questQuantity = 1 }));
			player.ongoingQuests.Add(new OngoingQuest(new Quest { id = "invent_main_1", questType = "invent_type", questConditional = "main", questQuantity = 1 }));
			TestWorld.LoadRecords();
			// Exactly three ingredients, so RunUntil below can wait for three inventory icons.
			player.unlockedIngredients = new System.Collections.Generic.List<string> { "tomato", "basil", "garlic" };
			player.finishedTutorials.Add(TutorialId.INVENT_FIRST_TIME);

			SceneSwitcher.SwitchToInventionScene(Game.instance.recipeJsonRecords, null, null);
			TestWorld.RunUntil(() => TestWorld.Live<InventoryIcon>().Count == 3);
			// Clicking every icon selects all three ingredients, with a frame after each click so
			// it takes effect before inventing.
			foreach(InventoryIcon icon in TestWorld.Live<InventoryIcon>())
			{
				icon.OnClicked();
				StandIn.Frame();
			}
			TestWorld.Find<InventionScene>().OnInventButtonClicked();
			StandIn.Frame();

			// Bruschetta is an Italian appetizer.
			Assert.That(player.ongoingQuests.Select(q => q.progress), Is.EqualTo(new[] { 1, 1, 0 }));
			SceneManager.UnloadScene("InventionScene");
			Open();
			// Expected: the any-recipe quest at 1 of 2, the Italian one complete at 1 of 1, and
			// the main-course one untouched.
			Assert.That(new[] { "Invent 2 recipes", "Invent an Italian recipe", "Invent a main course" }.Select(t => Slot(t).progressLabel.text), Is.EqualTo(new[] { "1 / 2", "1 / 1", "0 / 1" }));
		}

		[Test]
		public void EachActAdvancesOnlyTheQuestsItMatches()
		{
			Player player = Boot();
			// Each entry is "type:conditional"; an empty part after the colon gives an empty
			// conditional. Quantity 5 keeps every quest unfinished.
			var kinds = new[] { "travel_general:", "travel_chef:mei", "travel_location:france_paris", "quiz_question:", "quiz_quiz:", "store_furniture:", "store_skin:" };
			foreach(string kind in kinds)
			{
				string[] parts = kind.Split(':');
				player.ongoingQuests.Add(new OngoingQuest(new Quest { id = kind, questType = parts[0], questConditional = parts[1], questQuantity = 5 }));
			}
			var questManager = Game.GetComponent<QuestManager>();

			// Two postcards: Paris from antoine and Beijing from mei.
			questManager.HandleTravelQuest(new[] { new PlayerPostcard(new Postcard { id = "france_paris" }, "antoine", DateTime.Now), new PlayerPostcard(new Postcard { id = "china_beijing" }, "mei", DateTime.Now) });
			questManager.HandleQuizQuestionQuest(null);
			questManager.HandleQuizSetQuest(null);
			questManager.HandleStoreQuest(new StoreItem { category = "furniture" });
			questManager.HandleStoreQuest(new StoreItem { category = "theme" });

			// travel_general counts both postcards (2), travel_chef:mei and
			// travel_location:france_paris one each, the quiz question and quiz set quests one
			// each, furniture one, and store_skin stays 0 because a "theme" item does not match
			// it.
			Assert.That(player.ongoingQuests.Select(q => q.progress), Is.EqualTo(new[] { 2, 1, 1, 1, 1, 1, 0 }));
			// Only the "skins" category advances store_skin.
			questManager.HandleStoreQuest(new StoreItem { category = "skins" });
			Assert.That(player.ongoingQuests.Last().progress, Is.EqualTo(1));
		}

		[Test]
		public void ClaimingAFinishedQuestAddsItsRewardsRemovesItAndShowsTheLevelUp()
		{
			Player player = Boot();
			Hold(player, "store_furniture_1", "invent_any_2");
			Game.GetComponent<QuestManager>().HandleStoreQuest(new StoreItem { category = "furniture" });
			// Fame and gems are captured before the claim so the rewards can be checked as
			// differences.
			uint fame = player.currentFameCount, gems = player.currentGemCount;
			Open();
			QuestContainer finished = Slot("Buy a piece of furniture");
			Assert.That(new[] { finished.progressLabel.text, finished.fameRewardLabel.text, finished.gemRewardLabel.text }, Is.EqualTo(new[] { "1 / 1", "100", "10" }));
			Assert.That(finished.finishedMark.activeSelf, Is.True);

			// Clicking a finished quest claims it at once, with no confirmation.
			finished.button.onClick.Invoke();
			NotificationScene notice = TestWorld.Notice();
			Assert.That(notice.mainLabel.text, Does.Contain("100 fame and 10 gems"));
			Assert.That(new[] { player.currentFameCount, player.currentGemCount }, Is.EqualTo(new[] { fame + 100, gems + 10 }));
			Assert.That(player.currentFameLevel, Is.EqualTo(2));
			Assert.That(Held(player), Is.EqualTo(new[] { "invent_any_2" }));
			Assert.That(TestWorld.Saved("store_furniture_1"), Is.False, "saved without it");

			// The notice's first button leads on to the level-up rewards scene.
			notice.button1.onClick.Invoke();
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "RewardsScene");
			TestWorld.Find<RewardsScene>().OnCloseButtonClicked();
			StandIn.RunSeconds(0.5f);
			Assert.That(Shown().Select(c => c.titleLabel.text), Is.EqualTo(new[] { "Invent 2 recipes" }));
			// Once the rewards close, a "Free Gems" notice follows.
			Assert.That(TestWorld.Notice().titleLabel.text, Is.EqualTo("Free Gems"), "the video ad is offered");
		}

		[Test]
		public void AbandoningAnUnfinishedQuestAsksThenRemovesIt()
		{
			Player player = Boot();
			Hold(player, "invent_any_2", "store_furniture_1");
			Open();
			// Clicking an unfinished quest only asks; nothing is removed until the notice is
			// confirmed.
			Slot("Invent 2 recipes").button.onClick.Invoke();
			NotificationScene notice = TestWorld.Notice();
			Assert.That(notice.titleLabel.text, Is.EqualTo("Abandon Quest"));
			Assert.That(Held(player), Has.Length.EqualTo(2), "only asked");

			notice.button1.onClick.Invoke();
			StandIn.RunSeconds(0.2f);
			Assert.That(Held(player), Is.EqualTo(new[] { "store_furniture_1" }));
			Assert.That(TestWorld.Saved("invent_any_2"), Is.False, "saved without it");
			Assert.That(Shown().Select(c => c.titleLabel.text), Is.EqualTo(new[] { "Buy a piece of furniture" }));
			// The slot that showed the abandoned quest now answers for the other one only.
			Shown()[0].button.onClick.Invoke();
			Assert.That(TestWorld.Notice().titleLabel.text, Is.EqualTo("Abandon Quest"));
		}

		[Test]
		public void QuestsAreDrawnWithinTheFameRangeBothBoundsIncluded()
		{
			Player player = Boot();
			// At fame level 3, invent_any_2 falls outside its range, so it must not be drawn.
			player.currentFameLevel = 3;
			Open();
			Assert.That(Held(player).Intersect(new[] { "invent_any_2" }), Is.Empty, "max 2");
			QuestsScene scene = TestWorld.Find<QuestsScene>();
			Assert.That(scene.GetQuestsWithFameRange().Select(q => q.id), Has.Member("store_skin_1").And.Member("quiz_set_1").And.No.Member("invent_any_2"));
			player.currentFameLevel = 1;
			// At level 1 the range must return exactly the six level-1 quests.
			Assert.That(scene.GetQuestsWithFameRange().Select(q => q.id), Is.EquivalentTo(FameLevel1));

			// With no quest in range none is granted, and the scene still finishes.
			Close();
			// The player is reset to not set up, with no quests and a fame level where no quest is
			// in range.
			player.ongoingQuests.Clear();
			player.initialQuestSetup = false;
			player.currentFameLevel = 9;
			Assert.That(Open(), Is.Empty);
			// A hidden loading overlay shows the scene got through loading even with nothing to
			// grant.
			Assert.That(Game.instance.loadingOverlay.gameObject.activeSelf, Is.False, "the scene finished");
			Assert.That(player.initialQuestSetup, Is.True);
		}

		[Test]
		public void EachNewDayBringsOneQuestUpToThree()
		{
			Player player = Boot();
			var debugConfig = Game.GetComponent<DebugConfig>();
			// Today is made the 15th, so the same day of last month is the 15th too.
			debugConfig.dayOffset = 15 - DateTime.Now.Day;
			// The first visit grants three; removing two leaves one for the same-day check.
			Open();
			Close();
			player.ongoingQuests.RemoveRange(0, 2);
			Assert.That(Open(), Has.Length.EqualTo(1), "not on the same day");
			Close();

			// The next day adds one quest, 1 becomes 2, and a second login date is logged.
			debugConfig.dayOffset++;
			Assert.That(Open(), Has.Length.EqualTo(2), "one on the next day");
			Close();
			Assert.That(player.loginDateStrings, Has.Count.EqualTo(2));

			// The login history becomes a single date exactly one month back; the visit still
			// grants, taking 2 quests to 3.
			player.loginDateStrings = new System.Collections.Generic.List<string> { Game.GetCurrentDate().AddMonths(-1).ToString() };
			Assert.That(Open(), Has.Length.EqualTo(3), "a month later, on the same day number");
			Close();

			// Already holding three, the next day's visit adds none.
			debugConfig.dayOffset++;
			Assert.That(Open(), Has.Length.EqualTo(3), "never more than three");
			Assert.That(Held(player), Is.Unique);
		}

		[Test]
		public void NoQuestIsDrawnTwiceAndTheLastCanBeDrawn()
		{
			Player player = Boot();
			// Held from before but not set up: the three others in range (the last in the data among them) must be drawn.
			foreach(string id in FameLevel1.Take(3))
			{
				// These quests are held without initialQuestSetup, so the first visit still runs
				// the initial draw.
				player.ongoingQuests.Add(new OngoingQuest(new Quest { id = id, questType = "invent_general" }));
			}
			Open();
			// Quests drawn on top of the held ones must be the remaining three, each appearing
			// once.
			Assert.That(Held(player).Skip(3), Is.EquivalentTo(FameLevel1.Skip(3)));
		}
	}
}
