/*
 * Holds one recipe's descriptive text and up to five ingredient ids in fixed slots, where a null
 * or empty slot means no ingredient. Every method walks the same five slots in order with that
 * same emptiness test, so membership, the compacted array, the count and the slot lookup all agree
 * on which slots are filled.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace ChefWars
{
    public class Recipe
    {
        public string id;
        public string recipeName;
        public string descriptiveName;
        public string description;
        public string type;
        public string geography;
        /// <summary>
        /// Ingredient slots are numbered 1 to 5, and filled slots need not be contiguous; a recipe
        /// may fill slots 1 and 3 and leave slot 2 empty.
        /// </summary>
        public string ingredient1;
        public string ingredient2;
        public string ingredient3;
        public string ingredient4;
        public string ingredient5;

        /// <summary>
        /// Matching is exact, case-sensitive string equality. Empty slots are skipped, so a null or
        /// empty ingredientId always returns false, even when some slots are null or empty.
        /// </summary>
        public bool ContainsIngredient(string ingredientId) {

            if (ingredient1 != null && ingredient1 != string.Empty && ingredientId == ingredient1) {
                return true;
            }

            if (ingredient2 != null && ingredient2 != string.Empty && ingredientId == ingredient2) {
                return true;
            }
            
            if (ingredient3 != null && ingredient3 != string.Empty && ingredientId == ingredient3) {
                return true;
            }
            
            if (ingredient4 != null && ingredient4 != string.Empty && ingredientId == ingredient4) {
                return true;
            }
            
            if (ingredient5 != null && ingredient5 != string.Empty && ingredientId == ingredient5) {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Filled slots are copied in slot order with the gaps removed. For example, slots "a", "",
        /// "b", null, null give ["a", "b"]. The array's length always equals GetIngredientsCount().
        /// </summary>
        public string[] GetIngredientsArray() {
            List<string> ingredients = new List<string>();

            if (ingredient1 != null && ingredient1 != string.Empty) {
                ingredients.Add(ingredient1);
            }

            if (ingredient2 != null && ingredient2 != string.Empty) {
                ingredients.Add(ingredient2);
            }

            if (ingredient3 != null && ingredient3 != string.Empty) {
                ingredients.Add(ingredient3);
            }

            if (ingredient4 != null && ingredient4 != string.Empty) {
                ingredients.Add(ingredient4);
            }

            if (ingredient5 != null && ingredient5 != string.Empty) {
                ingredients.Add(ingredient5);
            }

            return ingredients.ToArray();
        }

        /// <summary>
        /// Counts filled slots with the same null-or-empty test that GetIngredientsArray uses. A
        /// recipe with no ingredients gives 0.
        /// </summary>
        public int GetIngredientsCount() {
            int count = 0;
            
            if (ingredient1 != null && ingredient1 != string.Empty) {
                count = count + 1;
            }
            
            if (ingredient2 != null && ingredient2 != string.Empty) {
                count = count + 1;
            }
            
            if (ingredient3 != null && ingredient3 != string.Empty) {
                count = count + 1;
            }
            
            if (ingredient4 != null && ingredient4 != string.Empty) {
                count = count + 1;
            }
            
            if (ingredient5 != null && ingredient5 != string.Empty) {
                count = count + 1;
            }

            return count;
        }

        /// <summary>
        /// The number is a 1-based slot number, not an index into the compacted array. With slots
        /// "a", "", "b", passing 2 returns null, while GetIngredientsArray()[1] is "b". An empty
        /// slot, or any number outside 1 to 5, returns null.
        /// </summary>
        public string GetIngredientIdByNumber(int number) {
            if(number == 1 && ingredient1 != null && ingredient1 != string.Empty) {
                return ingredient1;
            }

            if(number == 2 && ingredient2 != null && ingredient2 != string.Empty) {
                return ingredient2;
            }
            
            if(number == 3 && ingredient3 != null && ingredient3 != string.Empty) {
                return ingredient3;
            }
            
            if(number == 4 && ingredient4 != null && ingredient4 != string.Empty) {
                return ingredient4;
            }
            
            if(number == 5 && ingredient5 != null && ingredient5 != string.Empty) {
                return ingredient5;
            }
            
            return null;
        }
    }
}
