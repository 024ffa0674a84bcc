using System.Collections.Generic;
using System.Linq;

namespace ChefWars
{
    /// <summary>
    /// Recipe searches for inventing. A recipe's ingredients are its filled slots; recipes are
    /// returned in the order given, so callers shuffle first when they want a random pick.
    /// </summary>
    public static class InventionManager
    {
        /// <summary>
        /// Recipes that are still possible with the current selection: every selected id is one
        /// of the recipe's ingredients. An empty selection allows every recipe. The search stops
        /// once limit recipes are found.
        /// </summary>
        public static Recipe[] GetPossibleRecipes(Recipe[] recipes, List<string> selectedIngredientIds, int limit)
        {
            List<Recipe> possibleRecipes = new List<Recipe>();
            if (recipes == null)
            {
                return possibleRecipes.ToArray();
            }

            foreach (Recipe recipe in recipes)
            {
                if (possibleRecipes.Count >= limit)
                {
                    break;
                }

                bool hasAllSelected = true;
                foreach (string selectedIngredientId in selectedIngredientIds)
                {
                    if (!recipe.ContainsIngredient(selectedIngredientId))
                    {
                        hasAllSelected = false;
                        break;
                    }
                }

                if (hasAllSelected)
                {
                    possibleRecipes.Add(recipe);
                }
            }

            return possibleRecipes.ToArray();
        }

        /// <summary>
        /// Recipes the selection invents: every ingredient of the recipe is among the selected
        /// ones. Several recipes can be invented by one selection.
        /// </summary>
        public static List<Recipe> GetRecipesWithAllIngredients(Recipe[] recipes, List<SelectedIngredient> selectedIngredients)
        {
            List<string> selectedIngredientIds = new List<string>();
            foreach (SelectedIngredient selectedIngredient in selectedIngredients)
            {
                selectedIngredientIds.Add(selectedIngredient.ingredient.id);
            }

            List<Recipe> foundRecipes = new List<Recipe>();
            if (recipes == null)
            {
                return foundRecipes;
            }

            foreach (Recipe recipe in recipes)
            {
                if (IsMadeFromIngredients(recipe, selectedIngredientIds))
                {
                    foundRecipes.Add(recipe);
                }
            }

            return foundRecipes;
        }

        /// <summary>
        /// Up to limit recipes made with some of the given ingredients. With
        /// allowMissingIngredients false, every ingredient of the recipe must be among them (the
        /// recipe can be made now); with true, one shared ingredient is enough. With
        /// sortByMatchCount true, recipes sharing more of the ingredients come first; otherwise
        /// the given order is kept.
        /// </summary>
        public static Recipe[] GetRecipesWithSomeIngredients(Recipe[] recipes, List<string> ingredientIds, bool allowMissingIngredients, bool sortByMatchCount, int limit)
        {
            List<Recipe> foundRecipes = new List<Recipe>();
            if (recipes == null)
            {
                return foundRecipes.ToArray();
            }

            foreach (Recipe recipe in recipes)
            {
                bool isMatch;
                if (allowMissingIngredients)
                {
                    isMatch = CountIngredientsIn(recipe, ingredientIds) > 0;
                }
                else
                {
                    isMatch = IsMadeFromIngredients(recipe, ingredientIds);
                }

                if (isMatch)
                {
                    foundRecipes.Add(recipe);
                }
            }

            if (sortByMatchCount)
            {
                // OrderByDescending is stable, so recipes with the same count keep the given order.
                foundRecipes = foundRecipes.OrderByDescending(recipe => CountIngredientsIn(recipe, ingredientIds)).ToList();
            }

            if (foundRecipes.Count > limit)
            {
                foundRecipes = foundRecipes.GetRange(0, limit);
            }

            return foundRecipes.ToArray();
        }

        /// <summary>
        /// A recipe with no filled slot is never made from anything.
        /// </summary>
        static bool IsMadeFromIngredients(Recipe recipe, List<string> ingredientIds)
        {
            string[] recipeIngredients = recipe.GetIngredientsArray();
            if (recipeIngredients.Length <= 0)
            {
                return false;
            }

            foreach (string recipeIngredient in recipeIngredients)
            {
                if (!ingredientIds.Contains(recipeIngredient))
                {
                    return false;
                }
            }

            return true;
        }

        static int CountIngredientsIn(Recipe recipe, List<string> ingredientIds)
        {
            int count = 0;
            foreach (string recipeIngredient in recipe.GetIngredientsArray())
            {
                if (ingredientIds.Contains(recipeIngredient))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
