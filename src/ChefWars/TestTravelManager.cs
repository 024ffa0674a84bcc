/*
 * NUnit test for TravelManager.GeneratePostcards, which is fed a companion, the meals eaten, no
 * owned postcards, postcard definitions and the recipe table. Each postcard lists conditions
 * (chef, recipe geography, recipe type, one recipe) with a chance for each. The expected results
 * are the postcards whose conditions hold, ordered from the highest successChance down. Two rounds
 * use different meals, postcards and recipes with the same companion.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Wellador;
using RSG;


namespace ChefWars
{
    public class TestTravelManager : MonoBehaviour
    {
        [Test]
        public void TestGeneratePostcard()
        {
            string companion = "sylvie";
            string[] meals = { "raclette", "ensaymada", "saganaki" };

            Postcard[] postcards = new Postcard[3];
            postcards[0] = new Postcard()
            {
                id = "postcard_test_1",
                chef = "astrid",
                chefChance = 50,
                recipeGeo = "",
                recipeGeoChance = 0,
                recipeType = "sandwich",
                recipeTypeChance = 10,
                recipe = "",
                recipeChance = 0,
            };

            postcards[1] = new Postcard()
            {
                id = "postcard_test_2",
                chef = "",
                chefChance = 0,
                recipeGeo = "swiss",
                recipeGeoChance = 5,
                recipeType = "bread",
                recipeTypeChance = 10,
                recipe = "",
                recipeChance = 0,
            };

            postcards[2] = new Postcard()
            {
                id = "postcard_test_3",
                chef = "sylvie",
                chefChance = 50,
                recipeGeo = "",
                recipeGeoChance = 0,
                recipeType = "cheese",
                recipeTypeChance = 10,
                recipe = "ensaymada",
                recipeChance = 5,
            };

            Recipe[] allRecipes = new Recipe[3];

            // Meals are named by these ids, which gives each eaten meal a type and a geography to
            // test postcards against.
            allRecipes[0] = new Recipe() { id = "raclette", type = "cheese", geography = "swiss" };
            allRecipes[1] = new Recipe() { id = "ensaymada", type = "bread", geography = "filipino" };
            allRecipes[2] = new Recipe() { id = "saganaki", type = "cheese", geography = "greek" };

            // Empty, so the player owns no postcards in either round.
            PlayerPostcard[] playerPostcards = new PlayerPostcard[] { };

            GeneratedPostcard[] generatedPostcards = TravelManager.GeneratePostcards(companion, meals, playerPostcards, postcards, allRecipes);

            Assert.That(generatedPostcards[0].postcard.id == "postcard_test_3");
            // The expected 75 adds up as 50 for companion sylvie matching the chef, 10 for each of
            // the two cheese meals (raclette and saganaki), and 5 for having eaten ensaymada.
            Assert.That(generatedPostcards[0].successChance == 75);

            Assert.That(generatedPostcards[1].postcard.id == "postcard_test_2");
            // 15 is 5 for the swiss raclette plus 10 for the bread ensaymada; postcard_test_1,
            // which matches nothing, is not checked.
            Assert.That(generatedPostcards[1].successChance == 15);





            meals = new string[] { "taiyang_bing", "sarde_in_saor" };

            postcards = new Postcard[3];
            postcards[0] = new Postcard()
            {
                id = "france_paris",
                chef = "astrid",
                chefChance = 50,
                recipeGeo = "france",
                recipeGeoChance = 10,
                recipeType = "pastry, dessert",
                recipeTypeChance = 10,
                recipe = "",
                recipeChance = 0,
            };
            postcards[1] = new Postcard()
            {
                id = "belgium_bruges",
                chef = "sylvie",
                chefChance = 50,
                recipeGeo = "belgion",
                recipeGeoChance = 10,
                recipeType = "seafood",
                recipeTypeChance = 10,
                recipe = "",
                recipeChance = 0,
            };
            postcards[2] = new Postcard()
            {
                id = "taiwan_taipei",
                chef = "kiki",
                chefChance = 50,
                recipeGeo = "taiwanese",
                recipeGeoChance = 10,
                recipeType = "dessert, pastry",
                recipeTypeChance = 10,
                recipe = "",
                recipeChance = 0,
            };

            allRecipes = new Recipe[2];
            allRecipes[0] = new Recipe() { id = "taiyang_bing", type = "pastry", geography = "taiwanese" };
            allRecipes[1] = new Recipe() { id = "sarde_in_saor", type = "seafood", geography = "italian" };

            generatedPostcards = TravelManager.GeneratePostcards(companion, meals, playerPostcards, postcards, allRecipes);

            Assert.That(generatedPostcards[0].postcard.id == "belgium_bruges");
            // 60 is 50 for sylvie plus 10 for the seafood sarde_in_saor; the geography "belgion"
            // matches no recipe.
            Assert.That(generatedPostcards[0].successChance == 60);

            Assert.That(generatedPostcards[1].postcard.id == "taiwan_taipei");
            // 20 is 10 for the taiwanese taiyang_bing plus 10 because its type, pastry, is one
            // item of the comma-separated "dessert, pastry".
            Assert.That(generatedPostcards[1].successChance == 20);

            Assert.That(generatedPostcards[2].postcard.id == "france_paris");
            // France matches no meal, so only the pastry type adds its 10, which ranks this
            // postcard last.
            Assert.That(generatedPostcards[2].successChance == 10);
        }
    }
}
