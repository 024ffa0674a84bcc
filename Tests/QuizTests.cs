/*
 * NUnit tests for the quiz list and quiz scenes, covering list order and filters, buying
 * gem-priced sets and hints, grading of typed answers with fame deductions, finishing a set, load
 * failures and resuming saved progress. ToQuizList boots to the base, opens the list and fills the
 * player field, which OpenDishes and the player assertions need. Container and Names read the
 * list's children by name. Open, Opened and OpenDishes enter a set and wait until a question is
 * shown. Current and Choose read QuizScene's private _quizzes, _currentQuizIds and
 * _currentQuizIndex by reflection to find the question on screen and click a right or wrong
 * choice.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using ChefWars;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class QuizTests
	{
		/// <summary>
		/// Set only by ToQuizList; tests that boot without it never read it.
		/// </summary>
		Player player;

		static QuizSetContainer Container(int n)
		{
			Transform t = TestWorld.Find<QuizListScene>().scrollContentContainer.Find("QuizSetContainer " + n);
			// A missing or inactive container counts as absent and gives null.
			return t == null || !t.gameObject.activeSelf ? null : t.GetComponent<QuizSetContainer>();
		}

		static string[] Names()
		{
			// Containers 1 to 5 are read in turn, stopping at the first absent one, so at most
			// five names are returned.
			return Enumerable.Range(1, 5).Select(Container).TakeWhile(c => c != null).Select(c => c.quizNameLabel.text).ToArray();
		}

		/// <summary>Boots to the base as the start does, then opens the quiz list.</summary>
		void ToQuizList()
		{
			TestWorld.ToBase();
			SceneSwitcher.SwitchToQuizListScene();
			TestWorld.RunUntil(() => TestWorld.Find<QuizListScene>() != null && Container(1) != null, 5f);
			player = Game.GetComponent<Player>();
		}

		static void Press(string title)
		{
			// PressNotice returns the title of the notice it pressed, so this checks that the
			// expected notice was the one answered.
			Assert.That(TestWorld.PressNotice(), Is.EqualTo(title));
		}

		static QuizScene Open(int container)
		{
			Container(container).OnClicked();
			return Opened();
		}

		static QuizScene Opened()
		{
			TestWorld.RunUntil(() => TestWorld.Find<QuizScene>() != null, 5f);
			QuizScene quiz = TestWorld.Find<QuizScene>();
			// The scene holds these labels in panels of their own, which QuizScene shows and hides;
			// the stand-in's placeholders sit on the scene's root object.
			foreach(TMP_Text label in new[] { quiz.questionLabel, quiz.finalAnswerLabel })
			{
				// Labels are moved only when they sit directly under the scene root; labels
				// already in a panel are left alone.
				if(label.transform.parent == quiz.transform)
				{
					var panel = new GameObject(label.name + "Panel");
					panel.transform.SetParent(quiz.transform);
					label.transform.SetParent(panel.transform);
				}
			}
			quiz.gameObject.SetActive(true);
			// An empty question indicator means no question has been shown yet.
			TestWorld.RunUntil(() => quiz.quizNumberIndicatorLabel.text != "", 5f);
			return quiz;
		}

		/// <summary>Buys the gem-priced dish set (10 gems) and opens it, leaving the given gems.</summary>
		QuizScene OpenDishes(uint gemsLeft)
		{
			// For example, gemsLeft 3 sets 13 gems, and the 10-gem unlock leaves 3, as
			// AGemSetIsBoughtBeforeItOpens asserts.
			player.currentGemCount = 10 + gemsLeft;
			// Container 2 is the gem set, listed last while unbought.
			Container(2).OnClicked();
			Press("Unlock Quiz");
			return Opened();
		}

		static QuizQuestion Current(QuizScene quiz)
		{
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			var quizzes = (Quizzes)typeof(QuizScene).GetField("_quizzes", flags).GetValue(quiz);
			var ids = (string[])typeof(QuizScene).GetField("_currentQuizIds", flags).GetValue(quiz);
			// The current index picks an id from _currentQuizIds, and that id keys the question in
			// quizQuestions.
			return quizzes.quizQuestions[ids[(int)typeof(QuizScene).GetField("_currentQuizIndex", flags).GetValue(quiz)]];
		}

		static void Choose(QuizScene quiz, bool right)
		{
			QuizQuestion q = Current(quiz);
			// Takes the first choice whose correctness equals right: the answer itself when right
			// is true, otherwise the first wrong choice.
			int i = System.Array.FindIndex(q.randomizedChoices, c => (c == q.triviaAnswer) == right);
			// Answer buttons are numbered from 1, so index 0 calls OnAnswerButton1Clicked.
			typeof(QuizScene).GetMethod("OnAnswerButton" + (i + 1) + "Clicked").Invoke(quiz, null);
		}

		static void CloseRewards()
		{
			// Waits up to three seconds for a rewards scene, then closes it.
			TestWorld.RunUntil(() => TestWorld.Find<RewardsScene>() != null, 3f);
			TestWorld.Find<RewardsScene>().OnCloseButtonClicked();
			StandIn.Frame();
		}

		[Test]
		public void TheListShowsUnlockedSetsWithUnboughtGemSetsLastAndSwitchesFilters()
		{
			ToQuizList();
			// The list must show Food Trivia, then World Dishes, with the 1500-fame set left out.
			Assert.That(Names(), Is.EqualTo(new[] { "Food Trivia", "World Dishes" }), "the 1500-fame set hidden, the gem set (first in the file) last");
			Assert.That(Container(2).gemCostLabel.gameObject.activeSelf && Container(2).categoryLabel.text == "Dishes", Is.True);
			TestWorld.RunUntil(() => Container(1).quizIconImage.sprite != null, 2f);
			Assert.That(Container(1).quizIconImage.sprite.name, Is.EqualTo("chef_antoine_portrait"));
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("TutorialScene"), "the quiz-list tutorial");

			QuizListScene list = TestWorld.Find<QuizListScene>();
			// With 1500 fame the hidden set becomes available, and finishing quizset_001 moves
			// Food Trivia to the completed filter.
			player.currentFameCount = 1500;
			player.finishedQuizSets.Add("quizset_001");
			list.ShowCompletedQuizSets();
			Assert.That(Names(), Is.EqualTo(new[] { "Food Trivia" }));
			// The set counts as finished, yet none of its questions has been answered, so the
			// count is 0 of 10.
			Assert.That(Container(1).countLabel.text, Is.EqualTo("0 / 10"));
			list.ShowAvailableQuizSets();
			Assert.That(Names(), Is.EqualTo(new[] { "Know Your Ingredients", "World Dishes" }));
		}

		[Test]
		public void LeavingTheListWaitsForTheQuizTutorial()
		{
			ToQuizList();
			// While the quiz tutorial is unfinished, the switch to the base does nothing for at
			// least a second.
			TestWorld.Find<QuizListScene>().SwitchToBaseScene();
			StandIn.RunSeconds(1);
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("QuizListScene"));

			// Once QUIZ_FIRST_TIME_END is finished, the switch happens within the same call.
			Game.GetComponent<TutorialManager>().MarkAsFinished(TutorialId.QUIZ_FIRST_TIME_END);
			TestWorld.Find<QuizListScene>().SwitchToBaseScene();
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("BaseScene"));
		}

		[Test]
		public void AGemSetIsBoughtBeforeItOpensAndRefusedWhenGemsAreShort()
		{
			ToQuizList();
			// Nine gems, one short of the set's price of 10.
			player.currentGemCount = 9;
			Container(2).OnClicked();
			Press("Not Enough Gems");
			Assert.That(player.currentGemCount, Is.EqualTo(9));
			Assert.That(player.purchasedQuizSets, Is.Empty);

			// The list is reopened after the refusal before the purchase is retried.
			SceneSwitcher.SwitchToQuizListScene();
			TestWorld.RunUntil(() => Container(1) != null, 5f);
			QuizScene quiz = OpenDishes(3);
			Assert.That(player.currentGemCount, Is.EqualTo(3));
			Assert.That(player.purchasedQuizSets, Is.EqualTo(new[] { "quizset_003" }));
			Assert.That(Current(quiz).id, Is.EqualTo("003_01"));
			Assert.That(quiz.answerInputSection.activeSelf, Is.True, "dishes are typed");
		}

		[Test]
		public void AGreenTypedAnswerGivesFameMovesOnAndALevelUpShowsTheRewardsThenTheTutorial()
		{
			ToQuizList();
			QuizScene quiz = OpenDishes(0);
			// An exact typed answer on the first question gives 100 fame from 0 and a level-up.
			quiz.answerInputField.StandInTypeAndSubmit("Bruschetta");
			Assert.That(player.currentFameCount, Is.EqualTo(100));
			Assert.That(player.HasFinishedQuizQuestion("003_01"), Is.True);
			Assert.That(player.currentFameLevel, Is.EqualTo(2));

			Assert.That(player.unlockedIngredients, Is.SupersetOf(new[] { "rice", "egg", "soy_sauce" }));
			Assert.That(player.unlockedChefs, Does.Contain("mei"));
			// After 1.1 seconds the scene has moved on to question 2.
			StandIn.RunSeconds(1.1f);
			Assert.That(quiz.quizNumberIndicatorLabel.text, Is.EqualTo("2 / 10"));

			// The quiz scene's level-up listener shows the level's rewards.
			TestWorld.RunUntil(() => TestWorld.Find<RewardsScene>() != null && TestWorld.Find<RewardsScene>().chefIcon.sprite.name == "chef_mei_portrait");
			RewardsScene rewards = TestWorld.Find<RewardsScene>();
			Assert.That(rewards.fameLevelLabel.text, Is.EqualTo("2"));
			Assert.That(new[] { rewards.ingrIcon1, rewards.ingrIcon2, rewards.ingrIcon3 }.Select(icon => icon.sprite.name), Is.EqualTo(new[] { "rice", "egg", "soy_sauce" }));
			// Level 2 gives three ingredients, so the fourth icon stays hidden.
			Assert.That(rewards.ingrIcon4.gameObject.activeSelf, Is.False);
			CloseRewards();
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("TutorialScene"), "the level 2 tutorial");
		}

		[Test]
		public void YellowAndRedDeductARepeatIsRefusedAndFameStopsAtTheFloor()
		{
			ToQuizList();
			QuizScene quiz = OpenDishes(0);
			// A partial answer is yellow (−5); a wrong one is red, taking the total to −25.
			quiz.answerInputField.StandInTypeAndSubmit("brus");
			Assert.That(Current(quiz).fameRewardDeductions, Is.EqualTo(-5), "YELLOW");
			quiz.answerInputField.StandInTypeAndSubmit("pizza");
			Assert.That(Current(quiz).fameRewardDeductions, Is.EqualTo(-25), "RED");
			// Submitting the same wrong answer again is not recorded and costs nothing more.
			quiz.answerInputField.StandInTypeAndSubmit("pizza");
			Assert.That(Current(quiz).fameRewardDeductions, Is.EqualTo(-25));
			Assert.That(Current(quiz).answerHistory, Is.EqualTo(new[] { "brus", "pizza" }));
			quiz.answerInputField.StandInTypeAndSubmit("bruschetta");
			// The right answer then pays 100 − 25 = 75.
			Assert.That(player.currentFameCount, Is.EqualTo(75));

			StandIn.RunSeconds(1.1f);
			// Five red answers on question 2 would bring 100 down to 0, yet the right answer still
			// pays 10 (85 − 75), the floor named scoreMin.
			foreach(string wrong in new[] { "apple", "banana", "cherry", "melon", "onion" })
			{
				quiz.answerInputField.StandInTypeAndSubmit(wrong);
			}
			quiz.answerInputField.StandInTypeAndSubmit("fried rice");
			Assert.That(player.currentFameCount, Is.EqualTo(85), "scoreMin");
		}

		[Test]
		public void HintsAreBoughtInOrderTheThirdGivesChoicesAndTooFewGemsAreRefused()
		{
			ToQuizList();
			QuizScene quiz = OpenDishes(19);
			// Hint 2 before hint 1 is ignored and no notice opens.
			quiz.OnHintButton2Clicked();
			StandIn.Frame();
			Assert.That(TestWorld.Find<NotificationScene>(), Is.Null, "out of order");
			// Each hint is confirmed and then acknowledged; three hints take 19 gems down to 4, 15
			// in all.
			for(int i = 1; i <= 3; i++)
			{
				typeof(QuizScene).GetMethod("OnHintButton" + i + "Clicked").Invoke(quiz, null);
				Press("Buy a Hint");
				Press("Success!");
			}
			Assert.That(player.currentGemCount, Is.EqualTo(4));
			Assert.That(Current(quiz).hintsPurchased, Is.EqualTo(3));
			// After the third hint, choice buttons replace the typed answer input.
			Assert.That(quiz.answerButtonsSection.activeSelf && !quiz.answerInputSection.activeSelf, Is.True, "choices");

			// On the next question, hints start again at 0 and 4 gems are too few for hint 1.
			quiz.OnNextQuizButtonClicked();
			quiz.OnHintButton1Clicked();
			Assert.That(TestWorld.Notice().titleLabel.text, Is.EqualTo("Not Enough Gems"));
			Assert.That(player.currentGemCount, Is.EqualTo(4));
			Assert.That(Current(quiz).hintsPurchased, Is.EqualTo(0));
		}

		[Test]
		public void AHintConfirmedWithFewerGemsThanItsCostTakesNoGems()
		{
			ToQuizList();
			QuizScene quiz = OpenDishes(5);
			quiz.OnHintButton1Clicked();
			TestWorld.Notice();
			// Gems drop to 3 after the confirm notice opens and before it is pressed; the purchase
			// must then take nothing.
			player.currentGemCount = 3;
			Press("Buy a Hint");
			Assert.That(player.currentGemCount, Is.EqualTo(3));
		}

		/// <summary>Opens a trivia set by its number and runs until the loading overlay is hidden.</summary>
		static void OpenUntilTheOverlayHides(string quizNumberId)
		{
			// An empty QuizSet opened as trivia with only a set number.
			SceneSwitcher.SwitchToQuizScene(new QuizSet(), quizNumberId, "trivia");
			TestWorld.RunUntil(() => TestWorld.Find<QuizScene>() != null && !Game.instance.loadingOverlay.gameObject.activeSelf, 5f);
		}

		[Test]
		public void AQuizSetThatCannotLoadHidesTheOverlay()
		{
			TestWorld.Boot();
			// TestWorld.Without hides the file only for the using block.
			using(TestWorld.Without("quiz_scene_bundle/quiz_questions.json"))
			{
				OpenUntilTheOverlayHides("001");
				// The second attempt also has saved quiz progress on disk, so loading starts from
				// a save file.
				SaveManager.SaveToFile("quizzes", SaveManager.GenerateSaveFile(new System.Collections.Generic.List<QuizQuestionSave> { new QuizQuestionSave { id = "001_01" } }));
				OpenUntilTheOverlayHides("001");
			}
			// With the file restored, an unknown set number must still hide the overlay.
			OpenUntilTheOverlayHides("999");
		}

		[Test]
		public void AQuizListThatCannotLoadHidesTheOverlay()
		{
			TestWorld.ToBase();
			using(TestWorld.Without("quiz_list_bundle/quiz.json"))
			{
				SceneSwitcher.SwitchToQuizListScene();
				TestWorld.RunUntil(() => TestWorld.Find<QuizListScene>() != null && !Game.instance.loadingOverlay.gameObject.activeSelf, 5f);
			}
		}

		[Test]
		public void TheTenthAnswerFinishesTheSetWithTheMedalOfItsFame()
		{
			ToQuizList();
			QuizScene quiz = Open(1);
			// Nine right answers, each followed by 1.1 seconds for the scene to advance; two
			// rewards scenes appear along the way and are closed.
			for(int i = 0; i < 9; i++)
			{
				Choose(quiz, true);
				StandIn.RunSeconds(1.1f);
			}
			CloseRewards();
			CloseRewards();
			// A wrong choice and then the right one finish the tenth question.
			Choose(quiz, false);
			Choose(quiz, true);
			StandIn.RunSeconds(1);
			NotificationScene notice = TestWorld.Notice();
			Assert.That(notice.titleLabel.text, Is.EqualTo("Congratulations!"));
			Assert.That(notice.iconImage.sprite.name, Is.EqualTo("medal_silver"), "100 - 30 fame");
			Assert.That(player.finishedQuizSets, Is.EqualTo(new[] { "quizset_001" }));
			Assert.That(player.currentFameCount, Is.EqualTo(970));

			// Pressing the congratulations notice returns to the list.
			TestWorld.PressNotice();
			TestWorld.RunUntil(() => TestWorld.Find<QuizListScene>() != null && Container(1) != null, 5f);
			TestWorld.Find<QuizListScene>().ShowCompletedQuizSets();
			Assert.That(Container(1).countLabel.text, Is.EqualTo("10 / 10"));
		}

		[Test]
		public void LeavingAndComingBackShowsTheSavedAnswersHintsAndFinishedQuestions()
		{
			ToQuizList();
			QuizScene quiz = OpenDishes(5);
			// A lowercase answer is accepted as right.
			quiz.answerInputField.StandInTypeAndSubmit("bruschetta");
			StandIn.RunSeconds(1.1f);
			CloseRewards();
			// Hint 1 is bought on question 2, then a wrong answer is typed and left in the field.
			quiz.OnHintButton1Clicked();
			Press("Buy a Hint");
			Press("Success!");
			quiz.answerInputField.StandInTypeAndSubmit("apple");
			quiz.OnQuizListSceneButtonClicked();
			TestWorld.RunUntil(() => TestWorld.Find<QuizScene>() == null && TestWorld.Find<QuizListScene>() != null && Container(1) != null, 5f);
			// Leaving the set saves its progress both to a local .mck file and to a cloud copy.
			Assert.That(File.Exists(Path.Combine(TestWorld.saveFolder, "quizzes.mck")), Is.True);
			Assert.That(File.Exists(Path.Combine(TestWorld.saveFolder, "cloud", "quizzes")), Is.True);

			// Once bought, World Dishes is no longer moved last and takes its file position at the
			// top.
			Assert.That(Names()[0], Is.EqualTo("World Dishes"), "bought, so in file order");
			quiz = Open(1);
			Assert.That(quiz.quizNumberIndicatorLabel.text, Is.EqualTo("2 / 10"));
			Assert.That(quiz.answerInputField.text, Is.EqualTo("apple"));
			Assert.That(Current(quiz).hintsPurchased, Is.EqualTo(1));
			Assert.That(Current(quiz).fameRewardDeductions, Is.EqualTo(-20));
			quiz.OnPreviousQuizButtonClicked();
			StandIn.Frame();
			Assert.That(quiz.finalAnswerLabel.text, Does.EndWith("Bruschetta"));
		}
	}
}
