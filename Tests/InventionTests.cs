using System.Collections.Generic;
using System.IO;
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
		static readonly string[] StartIngredients = { "tomato", "basil", "garlic", "rice", "egg", "soy_sauce" };

		/// <summary>Boots as the start does and loads what the base scene would: the ingredient and recipe records and bundles.</summary>
		static Player Boot(string[] ingredients, params string[] recipes)
		{
			TestWorld.Reset();
			TestWorld.BootUntil(() => Game.instance != null && Game.instance.loadingOverlay != null);
			TestWorld.LoadIngredientsAndRecipes();
			SceneManager.UnloadScene("NotificationScene");
			var player = Game.GetComponent<Player>();
			player.unlockedIngredients = new List<string>(ingredients);
			player.unlockedRecipes = new List<string>(recipes);
			player.finishedTutorials.Add(TutorialId.INVENT_FIRST_TIME);
			return player;
		}

		static List<T> Live<T>() where T : Component
		{
			return StandIn.AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Component>().OfType<T>()).ToList();
		}

		static InventionScene OpenInvention(System.Action onClosed = null)
		{
			SceneSwitcher.SwitchToInventionScene(Game.instance.recipeJsonRecords, null, () => { if(onClosed != null) onClosed(); });
			TestWorld.RunUntil(() => Live<InventionScene>().Count > 0 && Live<InventoryIcon>().Count > 0);
			return Live<InventionScene>()[0];
		}

		static void Press(string iconName)
		{
			Live<InventoryIcon>().First(icon => icon.name == iconName).OnClicked();
			StandIn.Frame();
		}

		static string[] Shown<T>(System.Func<T, bool> which = null) where T : Component
		{
			return Live<T>().Where(c => which == null || which(c)).Select(c => c.name).ToArray();
		}

		[Test]
		public void PickingARecipesIngredientsInventsIt()
		{
			Player player = Boot(StartIngredients);
			bool closed = false;
			InventionScene scene = OpenInvention(() => closed = true);
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo(Game.instance.recipeJsonRecords.GetRecordsCount().ToString()), "every recipe");

			Press("Tomato");
			Press("Basil");
			Press("Garlic");
			Assert.That(Live<InventionSelectedIcon>().Select(slot => slot.nameLabel.text), Is.EqualTo(new[] { "Tomato", "Basil", "Garlic" }));
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo("1"));
			Assert.That(Shown<InventoryIcon>(icon => icon.inventoryIconData.isDisabled), Is.EquivalentTo(new[] { "Rice", "Egg", "Soy Sauce" }));

			uint fame = player.currentFameCount;
			scene.OnInventButtonClicked();
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			Assert.That(player.currentFameCount, Is.EqualTo(fame + Game.instance.globalConfig.inventFame));
			Assert.That(player.unlockedRecipes, Is.EqualTo(new[] { "bruschetta" }));
			Assert.That(Directory.GetFiles(TestWorld.saveFolder, "*", SearchOption.AllDirectories).Any(f => File.ReadAllText(f).Contains("bruschetta")), Is.True, "saved");
			Assert.That(Live<InventionSelectedIcon>(), Is.Empty, "the pick is cleared");

			SceneManager.UnloadScene("InventionScene");
			StandIn.RunSeconds(0.2f);
			Assert.That(closed, Is.True);
		}

		[Test]
		public void SlotsNarrowTheListCapAtFiveAndGiveIngredientsBack()
		{
			Boot(StartIngredients.Concat(new[] { "shrimp" }).ToArray());
			InventionScene scene = OpenInvention();

			Press("Garlic");
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo("3"));
			Press("Shrimp");
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo("2"));
			Assert.That(Shown<InventoryIcon>(icon => icon.inventoryIconData.isDisabled), Is.EqualTo(new[] { "Basil" }));
			Press("Basil");
			Press("Rice");
			Press("Egg");
			Press("Soy Sauce");
			Assert.That(Live<InventionSelectedIcon>().Select(slot => slot.nameLabel.text), Is.EqualTo(new[] { "Garlic", "Shrimp", "Rice", "Egg", "Soy Sauce" }), "a disabled icon does nothing");
			scene.OnSelectedIngredient(Live<InventoryIcon>().First(icon => icon.name == "Tomato").inventoryIconData);
			Assert.That(Live<InventionSelectedIcon>().Count, Is.EqualTo(5), "a sixth pick is ignored");

			// A slot pressed gives its ingredient back, also when a search hides its icon.
			Button[] categories = Live<Button>().Where(b => b.transform.parent == scene.categoryFilter.transform).ToArray();
			Assert.That(categories.Select(b => b.name), Is.EquivalentTo(new[] { "Vegetable", "Herb", "Grain", "Protein", "Sauce", "Seafood" }));
			categories.First(b => b.name == "Herb").onClick.Invoke();
			StandIn.RunSeconds(1.1f);
			Assert.That(Shown<InventoryIcon>(), Is.EqualTo(new[] { "Basil" }));
			Live<InventionSelectedIcon>()[0].OnClicked();
			Assert.That(Live<InventionSelectedIcon>().Select(slot => slot.nameLabel.text), Is.EqualTo(new[] { "Shrimp", "Rice", "Egg", "Soy Sauce" }));

			// Pressing a selected icon gives it back too; ClearAllSelected empties every slot.
			Press("Egg");
			Assert.That(Live<InventionSelectedIcon>().Count, Is.EqualTo(3));
			scene.ClearAllSelected();
			Assert.That(Live<InventionSelectedIcon>(), Is.Empty);
			Assert.That(scene.possibleCountLabel.text, Is.EqualTo(Game.instance.recipeJsonRecords.GetRecordsCount().ToString()), "every recipe");
			Assert.That(Shown<InventoryIcon>(icon => icon.inventoryIconData.isSelected || icon.inventoryIconData.isDisabled), Is.Empty);
		}

		[Test]
		public void AKnownRecipeIsNotGrantedAgainAndAPickMakingTwoInventsBoth()
		{
			Player player = Boot(StartIngredients.Concat(new[] { "shrimp" }).ToArray(), "bruschetta");
			InventionScene scene = OpenInvention();
			uint fame = player.currentFameCount;

			foreach(string name in new[] { "Tomato", "Basil", "Garlic" })
			{
				Press(name);
			}
			scene.OnInventButtonClicked();
			Assert.That(scene.xMark.gameObject.activeSelf, Is.True);
			StandIn.RunSeconds(1.1f);
			Assert.That(scene.xMark.gameObject.activeSelf, Is.False, "the cross shows for a second");
			Assert.That(player.currentFameCount, Is.EqualTo(fame));

			// Sprites cached before (as the quiz list's set icons are) come back at once.
			bool cached = false;
			Game.GetComponent<AssetBundleManager>().FetchAssets<Sprite>("recipes_bundle", new[] { "egg_fried_rice", "shrimp_fried_rice" }, true).Then(sprites => cached = true);
			TestWorld.RunUntil(() => cached);
			scene.ClearAllSelected();
			foreach(string name in new[] { "Rice", "Egg", "Soy Sauce", "Shrimp", "Garlic" })
			{
				Press(name);
			}
			scene.OnInventButtonClicked();
			Assert.That(player.unlockedRecipes, Is.EquivalentTo(new[] { "bruschetta", "egg_fried_rice", "shrimp_fried_rice" }));
			Assert.That(player.currentFameCount, Is.EqualTo(fame + 2 * Game.instance.globalConfig.inventFame));
		}

		[Test]
		public void InventionManagerFindsPossibleAndInventedRecipes()
		{
			Recipe soup = new Recipe { id = "soup", ingredient1 = "tomato", ingredient2 = "garlic", ingredient3 = "", ingredient4 = null, ingredient5 = "" };
			Recipe salad = new Recipe { id = "salad", ingredient1 = "tomato", ingredient2 = "basil", ingredient3 = "egg" };
			Recipe empty = new Recipe { id = "empty" };
			Recipe[] recipes = { soup, salad, empty };

			Assert.That(InventionManager.GetPossibleRecipes(recipes, new List<string>(), 100), Is.EqualTo(recipes));
			Assert.That(InventionManager.GetPossibleRecipes(recipes, new List<string> { "tomato" }, 100), Is.EqualTo(new[] { soup, salad }));
			Assert.That(InventionManager.GetPossibleRecipes(recipes, new List<string> { "tomato" }, 1), Is.EqualTo(new[] { soup }));

			var pick = new[] { "tomato", "garlic", "egg" }.Select(id => new SelectedIngredient(new Ingredient { id = id }, null)).ToList();
			Assert.That(InventionManager.GetRecipesWithAllIngredients(recipes, pick), Is.EqualTo(new[] { soup }), "every ingredient of the recipe is picked");
			pick.Add(new SelectedIngredient(new Ingredient { id = "basil" }, null));
			Assert.That(InventionManager.GetRecipesWithAllIngredients(recipes, pick), Is.EqualTo(new[] { soup, salad }));
		}

		[Test]
		public void SearchCallsBackWithNullEmptyOrTheMatchesAndCategoriesSearchTheirText()
		{
			TestWorld.Reset();
			var search = StandIn.CreateSceneObject("Search", typeof(SearchFilterField)).GetComponent<SearchFilterField>();
			var tomato = new InventoryIconData("tomato", "Tomato", null, new[] { "Tomato", "Vegetable" }, false, false);
			var basil = new InventoryIconData("basil", "Basil", null, new[] { "Basil", "Herb" }, false, false);
			var chef = new InventoryIconData("mei", "Mei", null, null, false, false);
			var results = new List<InventoryIconData[]>();
			search.Setup(new[] { tomato, basil, chef }, found => results.Add(found));

			search.ManualSearch("  ", 0f);
			search.ManualSearch("zzz", 0f);
			search.ManualSearch("vEG", 0f);
			search.inputField.StandInTypeAndSubmit("A");
			Assert.That(results, Is.EqualTo(new[] { null, new InventoryIconData[0], new[] { tomato }, new[] { tomato, basil } }));

			var categories = StandIn.CreateSceneObject("Categories", typeof(CategoryFilter)).GetComponent<CategoryFilter>();
			categories.Setup(new[] { "Vegetable", "Herb" }, category => search.ManualSearch(category, 0f), true);
			var buttons = Live<Button>().Where(b => b.transform.parent == categories.transform).ToList();
			Assert.That(buttons.Select(b => b.name), Is.EqualTo(new[] { "Herb", "Vegetable" }));
			results.Clear();
			buttons[1].onClick.Invoke();
			Assert.That(results, Is.EqualTo(new[] { new[] { tomato } }));
		}

		[Test]
		public void TheRecipeBookShowsARecipesDetails()
		{
			Boot(StartIngredients, "bruschetta", "egg_fried_rice");
			SceneSwitcher.SwitchToRecipesScene(false);
			TestWorld.RunUntil(() => Live<RecipesScene>().Count > 0 && Live<RecipesScene>()[0].nameLabel.text == "Bruschetta");
			RecipesScene scene = Live<RecipesScene>()[0];
			Assert.That(scene.sceneTitle.text, Does.StartWith("Recipes").And.Contain("(2/" + Game.instance.recipeJsonRecords.GetRecordsCount() + ")"));

			Press("egg_fried_rice");
			Assert.That(scene.nameLabel.text, Is.EqualTo("Egg Fried Rice"));
			Assert.That(scene.detailsLabel.text, Does.Contain("Chinese - Main"));
			Assert.That(scene.descriptionLabel.text, Is.Not.Empty);
			Assert.That(new[] { scene.ingredient1, scene.ingredient2, scene.ingredient3 }.Select(image => image.sprite.name), Is.EqualTo(new[] { "rice", "egg", "soy_sauce" }));
			Assert.That(scene.ingredient4.transform.parent.gameObject.activeSelf, Is.False);

			scene.searchFilterField.ManualSearch("Italian", 0f);
			Assert.That(Shown<InventoryIcon>(), Is.EqualTo(new[] { "bruschetta" }));
		}

		[Test]
		public void TheIngredientBookShowsAnIngredient()
		{
			Boot(new[] { "tomato", "shrimp" });
			SceneSwitcher.SwitchToIngredientsScene(null);
			TestWorld.RunUntil(() => Live<IngredientsScene>().Count > 0 && Live<InventoryIcon>().Count == 2);
			IngredientsScene scene = Live<IngredientsScene>()[0];
			Assert.That(scene.sceneTitle.text, Does.StartWith("Ingredients").And.Contain("(2/" + Game.instance.ingredientJsonRecords.GetRecordsCount() + ")"));

			Press("shrimp");
			Assert.That(scene.nameLabel.text, Is.EqualTo("Shrimp"));
			Assert.That(scene.iconImage.sprite.name, Is.EqualTo("shrimp"));

			Live<CategoryFilter>()[0].OnCategoryClicked("Seafood");
			StandIn.RunSeconds(1.1f);
			Assert.That(Shown<InventoryIcon>(), Is.EqualTo(new[] { "shrimp" }));
		}
	}
}
