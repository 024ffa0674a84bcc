/*
 * NUnit tests of the invention scene and of the recipe and ingredient books. Boot brings the game
 * up through TestWorld, loads the records and unloads the notification scene. It then sets the
 * player's ingredients, recipes and the finished INVENT_FIRST_TIME tutorial. OpenInvention opens
 * the invention scene and waits for its icons. Tests press icons by their shown names through
 * TestWorld.PressIcon and check the selected slots, the possible-recipe count, disabled icons, and
 * the player's recipes and fame.
 */
using System.Collections.Generic;
using System.Linq;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Wellador;

namespace Tests
{
	public class InventionTests
	{
		/// <summary>
		/// Tomato, basil and garlic make bruschetta here, and rice, egg and soy sauce are egg fried
		/// rice's three ingredients.
		/// </summary>
		static readonly string[] StartIngredients = { "tomato", "basil", "garlic", "rice", "egg", "soy_sauce" };

		/// <summary>Boots as the start does and loads what the base scene would: the ingredient and recipe records and bundles.</summary>
		static Player Boot(string[] ingredients, params string[] recipes)
		{
			Player player = TestWorld.Boot();
			TestWorld.LoadRecords();
			SceneManager.UnloadScene("NotificationScene");
			player.unlockedIngredients = new List<string>(ingredients);
			player.unlockedRecipes = new List<string>(recipes);
			player.finishedTutorials.Add(TutorialId.INVENT_FIRST_TIME);
			return player;
		}

		static InventionScene OpenInvention(System.Action onClosed = null)
		{
			// onClosed is wrapped so a null callback is allowed; the wait needs at least one
			// inventory icon, so the list is filled before the test presses anything.
			SceneSwitcher.SwitchToInventionScene(Game.instance.recipeJsonRecords, null, () => { if(onClosed != null) onClosed(); });
			TestWorld.RunUntil(() => TestWorld.Find<InventionScene>() != null && TestWorld.Live<InventoryIcon>().Count > 0);
			return TestWorld.Find<InventionScene>();
		}

		[Test]
		public void PickingARecipesIngredientsInventsIt()
		{
			Player player = Boot(StartIngredients);
			bool closed = false;
			InventionScene scene = OpenInvention(() => closed = true);
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo(Game.instance.recipeJsonRecords.GetRecordsCount().ToString()), "every recipe");

			TestWorld.PressIcon("Tomato");
			TestWorld.PressIcon("Basil");
			TestWorld.PressIcon("Garlic");
			Assert.That(TestWorld.Live<InventionSelectedIcon>().Select(slot => slot.nameLabel.text), Is.EqualTo(new[] { "Tomato", "Basil", "Garlic" }));
			// With tomato, basil and garlic picked, one recipe remains possible and the icons of
			// the other three ingredients are disabled.
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo("1"));
			Assert.That(TestWorld.ShownIcons(icon => icon.inventoryIconData.isDisabled), Is.EquivalentTo(new[] { "Rice", "Egg", "Soy Sauce" }));

			uint fame = player.currentFameCount;
			scene.OnInventButtonClicked();
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			// Inventing adds the config's inventFame, records bruschetta and saves it; the
			// callback passed to OpenInvention has run once the scene is unloaded.
			Assert.That(player.currentFameCount, Is.EqualTo(fame + Game.instance.globalConfig.inventFame));
			Assert.That(player.unlockedRecipes, Is.EqualTo(new[] { "bruschetta" }));
			Assert.That(TestWorld.Saved("bruschetta"), Is.True, "saved");
			Assert.That(TestWorld.Live<InventionSelectedIcon>(), Is.Empty, "the pick is cleared");

			SceneManager.UnloadScene("InventionScene");
			StandIn.RunSeconds(0.2f);
			Assert.That(closed, Is.True);
		}

		[Test]
		public void SlotsNarrowTheListCapAtFiveAndGiveIngredientsBack()
		{
			Boot(StartIngredients.Concat(new[] { "shrimp" }).ToArray());
			InventionScene scene = OpenInvention();

			TestWorld.PressIcon("Garlic");
			// Garlic alone leaves three possible recipes, and garlic with shrimp leaves two;
			// basil, disabled after that, is ignored when pressed.
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo("3"));
			TestWorld.PressIcon("Shrimp");
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo("2"));
			Assert.That(TestWorld.ShownIcons(icon => icon.inventoryIconData.isDisabled), Is.EqualTo(new[] { "Basil" }));
			TestWorld.PressIcon("Basil");
			TestWorld.PressIcon("Rice");
			TestWorld.PressIcon("Egg");
			TestWorld.PressIcon("Soy Sauce");
			Assert.That(TestWorld.Live<InventionSelectedIcon>().Select(slot => slot.nameLabel.text), Is.EqualTo(new[] { "Garlic", "Shrimp", "Rice", "Egg", "Soy Sauce" }), "a disabled icon does nothing");
			// Tomato is offered straight through OnSelectedIngredient, bypassing its icon, to
			// check that a sixth pick is dropped while five slots are full.
			scene.OnSelectedIngredient(TestWorld.Live<InventoryIcon>().First(icon => icon.name == "Tomato").inventoryIconData);
			Assert.That(TestWorld.Live<InventionSelectedIcon>().Count, Is.EqualTo(5), "a sixth pick is ignored");

			// A slot pressed gives its ingredient back, also when a search hides its icon.
			Button[] categories = TestWorld.Live<Button>().Where(b => b.transform.parent == scene.categoryFilter.transform).ToArray();
			Assert.That(categories.Select(b => b.name), Is.EquivalentTo(new[] { "Vegetable", "Herb", "Grain", "Protein", "Sauce", "Seafood" }));
			// The category buttons are the children of categoryFilter. After Herb is pressed and
			// 1.1 s pass only basil is shown, yet clicking the first slot still returns garlic,
			// whose icon is hidden.
			categories.First(b => b.name == "Herb").onClick.Invoke();
			StandIn.RunSeconds(1.1f);
			Assert.That(TestWorld.ShownIcons(), Is.EqualTo(new[] { "Basil" }));
			TestWorld.Live<InventionSelectedIcon>()[0].OnClicked();
			Assert.That(TestWorld.Live<InventionSelectedIcon>().Select(slot => slot.nameLabel.text), Is.EqualTo(new[] { "Shrimp", "Rice", "Egg", "Soy Sauce" }));

			// Pressing a selected icon gives it back too; ClearAllSelected empties every slot.
			TestWorld.PressIcon("Egg");
			// Pressing Egg, already selected, takes it out of the four slots and leaves three.
			Assert.That(TestWorld.Live<InventionSelectedIcon>().Count, Is.EqualTo(3));
			scene.ClearAllSelected();
			Assert.That(TestWorld.Live<InventionSelectedIcon>(), Is.Empty);
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo(Game.instance.recipeJsonRecords.GetRecordsCount().ToString()), "every recipe");
			Assert.That(TestWorld.ShownIcons(icon => icon.inventoryIconData.isSelected || icon.inventoryIconData.isDisabled), Is.Empty);
		}

		[Test]
		public void AKnownRecipeIsNotGrantedAgainAndAPickMakingTwoInventsBoth()
		{
			Player player = Boot(StartIngredients.Concat(new[] { "shrimp" }).ToArray(), "bruschetta");
			InventionScene scene = OpenInvention();
			uint fame = player.currentFameCount;

			foreach(string name in new[] { "Tomato", "Basil", "Garlic" })
			{
				TestWorld.PressIcon(name);
			}
			scene.OnInventButtonClicked();
			// Bruschetta is already known: the cross shows, is gone after 1.1 s, and fame is
			// unchanged.
			Assert.That(scene.xMark.gameObject.activeSelf, Is.True);
			StandIn.RunSeconds(1.1f);
			Assert.That(scene.xMark.gameObject.activeSelf, Is.False, "the cross shows for a second");
			Assert.That(player.currentFameCount, Is.EqualTo(fame));

			// Sprites cached before (as the quiz list's set icons are) come back at once.
			bool cached = false;
			// The two fried rice pictures are first fetched with caching on; the five ingredients
			// picked below make both recipes, each granting inventFame.
			Game.GetComponent<AssetBundleManager>().FetchAssets<Sprite>("recipes_bundle", new[] { "egg_fried_rice", "shrimp_fried_rice" }, true).Then(sprites => cached = true);
			TestWorld.RunUntil(() => cached);
			scene.ClearAllSelected();
			foreach(string name in new[] { "Rice", "Egg", "Soy Sauce", "Shrimp", "Garlic" })
			{
				TestWorld.PressIcon(name);
			}
			scene.OnInventButtonClicked();
			Assert.That(player.unlockedRecipes, Is.EquivalentTo(new[] { "bruschetta", "egg_fried_rice", "shrimp_fried_rice" }));
			Assert.That(player.currentFameCount, Is.EqualTo(fame + 2 * Game.instance.globalConfig.inventFame));
		}

		[Test]
		public void InventPressedTwiceBeforeThePictureLoadsInventsTheRecipeOnce()
		{
			Player player = Boot(StartIngredients);
			// An invent quest needing two inventions checks that the double press counts once in
			// the quest as well.
			player.ongoingQuests.Add(new OngoingQuest(new Quest { id = "invent_any_2", questType = "invent_general", questQuantity = 2 }));
			InventionScene scene = OpenInvention();
			uint fame = player.currentFameCount;

			foreach(string name in new[] { "Tomato", "Basil", "Garlic" })
			{
				TestWorld.PressIcon(name);
			}
			scene.OnInventButtonClicked();
			scene.OnInventButtonClicked();
			StandIn.RunSeconds(0.5f);
			Assert.That(player.unlockedRecipes, Is.EqualTo(new[] { "bruschetta" }));
			Assert.That(player.currentFameCount, Is.EqualTo(fame + Game.instance.globalConfig.inventFame));
			Assert.That(player.ongoingQuests[0].progress, Is.EqualTo(1));
		}

		[Test]
		public void AnIngredientOfATypeWithNoTranslationIsStillShown()
		{
			Boot(StartIngredients);
			// Tomato's type is set to a combined value that has no translation before the scene
			// opens.
			Game.instance.ingredientJsonRecords.GetRecordById("tomato").MatchSome(tomato => tomato.ingredientType = "vegetable, spicy");
			OpenInvention();
			Assert.That(TestWorld.ShownIcons(), Does.Contain("Tomato"));
		}

		[Test]
		public void TheBooksAndTheInventionHideTheLoadingOverlayWhenTheIngredientPicturesFailToLoad()
		{
			Boot(StartIngredients, "bruschetta");
			// With the ingredients bundle unloaded, each of the three scenes is opened in turn.
			// After a second the loading overlay must be hidden, and a failure reports the topmost
			// scene.
			Game.GetComponent<AssetBundleManager>().UnloadAssetBundle("ingredients_bundle", true);
			System.Action[] opens = { () => SceneSwitcher.SwitchToIngredientsScene(null), () => SceneSwitcher.SwitchToRecipesScene(false), () => SceneSwitcher.SwitchToInventionScene(Game.instance.recipeJsonRecords) };
			foreach(System.Action open in opens)
			{
				open();
				StandIn.RunSeconds(1f);
				Assert.That(Game.instance.loadingOverlay.gameObject.activeSelf, Is.False, SceneManager.GetTopmostScene());
			}
		}

		[Test]
		public void TheRecipeBookShowsARecipesDetails()
		{
			Boot(StartIngredients, "bruschetta", "egg_fried_rice");
			SceneSwitcher.SwitchToRecipesScene(false);
			TestWorld.RunUntil(() => TestWorld.Find<RecipesScene>() != null && TestWorld.Find<RecipesScene>().nameLabel.text == "Bruschetta");
			RecipesScene scene = TestWorld.Find<RecipesScene>();
			// The title counts unlocked recipes against all records, here 2 of the total.
			Assert.That(scene.sceneTitle.text, Does.StartWith("Recipes").And.Contain("(2/" + Game.instance.recipeJsonRecords.GetRecordsCount() + ")"));

			TestWorld.PressIcon("egg_fried_rice");
			Assert.That(scene.nameLabel.text, Is.EqualTo("Egg Fried Rice"));
			Assert.That(scene.detailsLabel.text, Does.Contain("Chinese - Main"));
			Assert.That(scene.descriptionLabel.text, Is.Not.Empty);
			Assert.That(new[] { scene.ingredient1, scene.ingredient2, scene.ingredient3 }.Select(image => image.sprite.name), Is.EqualTo(new[] { "rice", "egg", "soy_sauce" }));
			// Egg fried rice has three ingredients, so the fourth ingredient's holder is hidden.
			Assert.That(scene.ingredient4.transform.parent.gameObject.activeSelf, Is.False);

			// A typed search matches the tags ignoring case; no match shows nothing, a blank search everything.
			System.Func<string, string[]> found = text =>
			{
				// Each search types and submits the text, runs one frame and returns the names of
				// the shown icons.
				scene.searchFilterField.inputField.StandInTypeAndSubmit(text);
				StandIn.Frame();
				return TestWorld.ShownIcons();
			};
			Assert.That(new[] { found("iTALIAN"), found("zzz"), found(" ") }, Is.EqualTo(new[] { new[] { "bruschetta" }, new string[0], new[] { "bruschetta", "egg_fried_rice" } }));
		}

		[Test]
		public void TheIngredientBookShowsAnIngredient()
		{
			Boot(new[] { "tomato", "shrimp" });
			SceneSwitcher.SwitchToIngredientsScene(null);
			// The wait needs exactly two icons, one per unlocked ingredient.
			TestWorld.RunUntil(() => TestWorld.Find<IngredientsScene>() != null && TestWorld.Live<InventoryIcon>().Count == 2);
			IngredientsScene scene = TestWorld.Find<IngredientsScene>();
			Assert.That(scene.sceneTitle.text, Does.StartWith("Ingredients").And.Contain("(2/" + Game.instance.ingredientJsonRecords.GetRecordsCount() + ")"));

			TestWorld.PressIcon("shrimp");
			Assert.That(scene.nameLabel.text, Is.EqualTo("Shrimp"));
			Assert.That(scene.iconImage.sprite.name, Is.EqualTo("shrimp"));

			// The Seafood category is chosen by name on the filter; after 1.1 s only shrimp
			// remains.
			TestWorld.Find<CategoryFilter>().OnCategoryClicked("Seafood");
			StandIn.RunSeconds(1.1f);
			Assert.That(TestWorld.ShownIcons(), Is.EqualTo(new[] { "shrimp" }));
		}
	}
}
